/*
 * Builds the credential-validation request for a new virtual-server pseudo client from its create
 * request. For each hypervisor or cloud vendor it picks the host or endpoint string and the
 * user/password pair to send. PopulateValidateVSCredentialsReq reads vsInstanceType and checks
 * that vendor's fields in a fixed order. It returns the code of the first check that fails, or 0
 * with validateReq filled. When a credential id is given instead of inline credentials, the saved
 * login is read from the auth database for the logged-in web session, either through
 * GetCloudCredentialsFromCM or through the same call made inline. GetCloudCredentialsForAmazon
 * chooses between saved and inline Amazon keys, and IsCreateSQLPseudoClientRequest is a separate
 * check on client type and app list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using CommonMsg;
using AppMsg;
using XmlManagedMsg;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVClient : CVWebHandlerBase
        {
        /// <summary>
        /// Fills validateReq.vsInstanceType, serverName and userPassword from createReq and returns
        /// 0, or the code of the first failed check. createReq is passed by ref, and in the
        /// vCenter/Nutanix/vSphere and Hyper-V branches resolved saved credentials are stored back
        /// into it. Each failure logs an error and jumps to the error label. Codes set here: 1002
        /// no instance info, 1003 missing host or client name, 1004 missing credentials or no
        /// access to the credential id, 1006 missing user name or identity fields, 1009 unsupported
        /// vendor, 1010 missing server, 1011 missing service account, plus any code a credential
        /// helper returns.
        /// </summary>
        int PopulateValidateVSCredentialsReq(ref ValidateVSCredentialsReq validateReq, ref CreatePseudoClientRequest createReq)
        {
            int credentialid;
            // These three are filled only in the Hyper-V branch. sess is the session id passed to
            // the credential lookup, and sessionUserName appears only in the error log.
            string sessionUserName = null;
            Guid clientGuid = Guid.Empty;
            int sess = 0;
            // Stays 0 unless a check fails or a helper returns non-zero; it is the method's
            // result.
            int retVal = 0;

            // Every vendor-specific section hangs off virtualServerInstanceInfo, so without it no
            // vendor can be read. This is the only check made before the vendor switch.
            if (createReq.clientInfo == null || createReq.clientInfo.virtualServerClientProperties == null || createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo == null)
            {
                retVal = 1002;
                Logger.Write(Severity.Error, "VCenter type is not specified.", nameof(PopulateValidateVSCredentialsReq));
                goto error;
            }

            // The vendor type is copied into validateReq first, because the final user-name check
            // after the switch reads it from there.
            validateReq.vsInstanceType = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vsInstanceType;
            // vCenter, Nutanix and vSphere share one path: the host comes from
            // vmwareVendor.vcenterHostName and the credentials from vmwareVendor.virtualCenter.
            if (validateReq.vsInstanceType == VSVendor.VCENTER || validateReq.vsInstanceType == VSVendor.Nutanix || validateReq.vsInstanceType == VSVendor.vSphere)
            {
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor == null || createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.vcenterHostName == null)
                {
                    retVal = 1003;
                    Logger.Write(Severity.Error, "VCenter/Nutanix host name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                validateReq.serverName = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.vcenterHostName;
                // Inline credentials in virtualCenter take precedence. The saved credential id is
                // used only when they are absent, and then it must be present or the result is
                // 1004.
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.virtualCenter == null)
                {
                    if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.virtualServerCredentialinfo == null)
                    {
                        retVal = 1004;
                        Logger.Write(Severity.Error, "VCenter/Nutanix user credentials are not specified.", nameof(PopulateValidateVSCredentialsReq));
                        goto error;
                    }

                    credentialid = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.virtualServerCredentialinfo.credentialId;

                    // Reads the saved login for the current web session. A non-zero code, 1004
                    // when the session has no access to this id, is returned unchanged.
                    retVal = GetCloudCredentialsFromCM(credentialid, out string login, out string sPwd, out string sCredInfoXML);
                    if (retVal != 0)
                        goto error;

                    // Only both values missing counts as no credentials. A login with a null
                    // password is accepted, and so is the reverse; a null password then becomes an
                    // empty byte array.
                    if (login == null && sPwd == null)
                    {
                        retVal = 1004;
                        Logger.Write(Severity.Error, "VCenter/Nutanix user credentials are not specified.", nameof(PopulateValidateVSCredentialsReq));
                        goto error;
                    }

                    // Stores the resolved login in createReq, which the caller holds by ref, and
                    // the line after the block then uses it as the credentials to validate. sPwd
                    // is converted with ASCII encoding, and null gives an empty array.
                    createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.virtualCenter = new CommonMsg.UserPassword
                    {
                        userName = login,
                        password = System.Text.Encoding.ASCII.GetBytes(sPwd ?? string.Empty)
                    };
                }
                // At this point virtualCenter is set, either as the caller gave it or from the
                // lookup above.
                validateReq.userPassword = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.virtualCenter;
            }
            else if (validateReq.vsInstanceType == VSVendor.MSVS)
            {
                // Hyper-V requires the client name to be present, even though only the Hyper-V
                // server name and credentials go into validateReq.
                if (createReq.entity == null || createReq.entity.clientName == null)
                {
                    retVal = 1003;
                    Logger.Write(Severity.Error, "HyperV client name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.hyperV.serverName == null)
                {
                    retVal = 1010;
                    Logger.Write(Severity.Error, "HyperV server is not specified - can not valdate credentials.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                validateReq.serverName = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.hyperV.serverName;
                // As in the vCenter branch, inline hyperV.credentials take precedence over a saved
                // credential id.
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.hyperV.credentials == null)
                {
                    if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.virtualServerCredentialinfo == null)
                    {
                        retVal = 1004;
                        Logger.Write(Severity.Error, "HyperV user credentials are not specified.", nameof(PopulateValidateVSCredentialsReq));
                        goto error;
                    }

                    // Gets the session id and user name of the logged-in web user. The session id
                    // scopes the auth-database lookup below.
                    WebSessionInfo.GetLoggedInUserInfo(ref clientGuid, ref sess, ref sessionUserName);
                    credentialid = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.virtualServerCredentialinfo.credentialId;

                    // User id 0 is passed to the lookup, the same value GetCloudCredentialsFromCM
                    // uses.
                    int userid = 0;
                    string login = null, sPwd = null;
                    // Makes the same auth-database lookup as GetCloudCredentialsFromCM, written
                    // inline. A false result means the session may not use this credential id,
                    // which gives 1004 with the session user named in the log.
                    if (base.GetService<ICVAuthDbContext>().GetAssocToCMCredentials(credentialid, userid, sess, out String sUserName, out String pwd, out String sCredInfoXML))
                    {
                        login = sUserName;
                        sPwd = pwd;
                    }
                    else
                    {
                        retVal = 1004;
                        Logger.Write(Severity.Error, $"user [{sessionUserName}] doesn't have permissions on credentialId [{credentialid}]", nameof(PopulateValidateVSCredentialsReq));
                        goto error;
                    }
                    // Only whether login and password are null is logged, never their values.
                    Logger.Write(Severity.Info, $"{(login == null ? string.Empty : "non-")}null login value read from db for credential id {credentialid}.", nameof(PopulateValidateVSCredentialsReq));
                    Logger.Write(Severity.Info, $"{(sPwd == null ? string.Empty : "non-")}null password value read from db for credential id {credentialid}.", nameof(PopulateValidateVSCredentialsReq));
                    if (login == null && sPwd == null)
                    {
                        retVal = 1004;
                        Logger.Write(Severity.Error, "HyperV user credentials are not specified.", nameof(PopulateValidateVSCredentialsReq));
                        goto error;
                    }
                    // Stores the resolved Hyper-V credentials into createReq the same way the
                    // vCenter branch does, with a null password becoming an empty byte array.
                    createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.hyperV.credentials = new CommonMsg.UserPassword
                    {
                        userName = login,
                        password = System.Text.Encoding.ASCII.GetBytes(sPwd ?? string.Empty)
                    };
                }
                validateReq.userPassword = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.hyperV.credentials;
            }
            else if (validateReq.vsInstanceType == VSVendor.Amazon)
            {
                // Amazon takes its host from the same vmwareVendor.vcenterHostName field as
                // vCenter.
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor == null || createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.vcenterHostName == null)
                {
                    retVal = 1003;
                    Logger.Write(Severity.Error, "Amazon host name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                validateReq.serverName = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.vcenterHostName;
                // If the helper fails, its code is kept and validateReq.userPassword is not set.
                // The final user-name check skips Amazon, so that code is what the method returns.
                // On success an empty access key is not rejected here.
                if ((retVal = GetCloudCredentialsForAmazon(ref createReq, out CommonMsg.UserPassword cloudUP)) == 0)
                {
                    validateReq.userPassword = cloudUP;
                }
            }
            else if (validateReq.vsInstanceType == VSVendor.Openstack)
            {
                // OpenStack checks the client name first (1003), then the host (1010), then the
                // credentials (1004). The first missing item decides the code.
                if (createReq.entity == null || createReq.entity.clientName == null)
                {
                    retVal = 1003;
                    Logger.Write(Severity.Error, "OpenStack client name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor == null || createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.vcenterHostName == null)
                {
                    retVal = 1010;
                    Logger.Write(Severity.Error, "Openstack server is not specified - can not valdate credentials.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                validateReq.serverName = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.vcenterHostName;
                // OpenStack has no credential-id path; only inline openStack.credentials are
                // accepted.
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.openStack == null || createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.openStack.credentials == null)
                {
                    retVal = 1004;
                    Logger.Write(Severity.Error, "Openstack user credentials are not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                // A new UserPassword is built from the three fields, so the domain prefix added
                // below is set on this new object.
                validateReq.userPassword = new CommonMsg.UserPassword
                {
                    userName = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.openStack.credentials.userName,
                    password = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.openStack.credentials.password,
                    domainName = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.openStack.credentials.domainName
                };
                if (!string.IsNullOrEmpty(validateReq.userPassword.domainName))
                {
                    if (!validateReq.userPassword.userName.StartsWith($"{validateReq.userPassword.domainName}\\", StringComparison.CurrentCultureIgnoreCase))
                        validateReq.userPassword.userName = $"{validateReq.userPassword.domainName}\\{validateReq.userPassword.userName}";
                }
            }
            else if (validateReq.vsInstanceType == VSVendor.Azure)
            {
                if (createReq.entity == null || createReq.entity.clientName == null)
                {
                    retVal = 1003;
                    Logger.Write(Severity.Error, "HyperV client name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                // Azure takes its host from vmwareVendor.vcenterHostName and accepts only inline
                // azure.credentials.
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor == null || createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.vcenterHostName == null)
                {
                    retVal = 1010;
                    Logger.Write(Severity.Error, "Azure server is not specified - can not valdate credentials.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                validateReq.serverName = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.vcenterHostName;
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.azure == null || createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.azure.credentials == null)
                {
                    retVal = 1004;
                    Logger.Write(Severity.Error, "Azure user credentials are not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                validateReq.userPassword = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.azure.credentials;
            }
            else if (validateReq.vsInstanceType == VSVendor.AzureResourceManager)
            {
                // Azure Resource Manager needs a subscription id in the request before the helper
                // is called. serverName is then built from the helper's subscription and tenant
                // outputs, not from a host field.
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.azureResourceManager == null || createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.azureResourceManager.subscriptionId == null)
                {
                    retVal = 1010;
                    Logger.Write(Severity.Error, "Azure V2 server is not specified - can not valdate credentials.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                // If the helper returns non-zero, that code becomes the result and
                // validateReq.userPassword is not set.
                if ((retVal = GetCloudCredentialsForAzureRM(ref createReq, out CommonMsg.UserPassword userpass, out string subId, out string tenanId)) == 0)
                {
                    // serverName is built as subscription\tenant: subId "s1" with tenanId "t1"
                    // gives "s1\t1", and with no tenant it is "s1\". When subId is empty,
                    // serverName is not set in this branch.
                    if (!string.IsNullOrEmpty(subId))
                    {
                        validateReq.serverName = $"{subId}\\";
                        if (!string.IsNullOrEmpty(tenanId))
                        {
                            validateReq.serverName += tenanId;
                        }
                    }
                    validateReq.userPassword = userpass;
                }
            }
            else if (validateReq.vsInstanceType == VSVendor.AzureStack)
            {
                // Azure Stack needs all three of the section, its subscription id and its server
                // name; any one missing gives 1010.
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.azureResourceManager == null
                    || createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.azureResourceManager.subscriptionId == null
                    || createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.azureResourceManager.serverName == null)
                {
                    retVal = 1010;
                    Logger.Write(Severity.Error, "Azure Stack server is not specified - can not valdate credentials.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                // The server name and ids are joined in query style. Server "stackhost",
                // subscription "s1" and tenant "t1" give
                // "stackhost?SubscriptionId=s1&TenantId=t1". The TenantId part is left out when
                // the tenant is null or empty.
                validateReq.serverName = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.azureResourceManager.serverName;
                validateReq.serverName += "?SubscriptionId=" + createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.azureResourceManager.subscriptionId;
                string tenantId = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.azureResourceManager.tenantId;
                if (!string.IsNullOrEmpty(tenantId))
                {
                    validateReq.serverName += "&TenantId=" + tenantId;
                }
                // Azure Stack credentials are accepted only inline from
                // azureResourceManager.credentials.
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.azureResourceManager.credentials == null)
                {
                    retVal = 1004;
                    Logger.Write(Severity.Error, "Azure Stack user credentials are not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                validateReq.userPassword = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.azureResourceManager.credentials;
            }
            else if (validateReq.vsInstanceType == VSVendor.OracleCloud)
            {
                if (createReq.entity == null || createReq.entity.clientName == null)
                {
                    retVal = 1003;
                    Logger.Write(Severity.Error, "Oracle cloud client name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                // Oracle Cloud takes both its server name and its credentials from the oracleCloud
                // section, and both are required.
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.oracleCloud == null || createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.oracleCloud.serverName == null)
                {
                    retVal = 1010;
                    Logger.Write(Severity.Error, "Oracle cloud server name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                validateReq.serverName = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.oracleCloud.serverName;
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.oracleCloud.credentials == null)
                {
                    retVal = 1004;
                    Logger.Write(Severity.Error, "Oracle cloud user credentials are not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                validateReq.userPassword = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.oracleCloud.credentials;
            }
            else if (validateReq.vsInstanceType == VSVendor.ORACLE_VM)
            {
                if (createReq.entity == null || createReq.entity.clientName == null)
                {
                    retVal = 1003;
                    Logger.Write(Severity.Error, "Oracle VM client name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                // Oracle VM takes its host from vmwareVendor.vcenterHostName and its credentials
                // from oracleVMInfo.credentials.
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor == null || createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.vcenterHostName == null)
                {
                    retVal = 1010;
                    Logger.Write(Severity.Error, "Oracle VM server name is not specified - can not valdate credentials.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                validateReq.serverName = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.vcenterHostName;
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.oracleVMInfo.credentials == null)
                {
                    retVal = 1004;
                    Logger.Write(Severity.Error, "Oracle cloud user credentials are not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                validateReq.userPassword = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.oracleVMInfo.credentials;
            }
            else if (validateReq.vsInstanceType == VSVendor.GOOGLECLOUD)
            {
                // Google Cloud reads everything from the googleCloud section. Its serverName is
                // copied below without a check.
                GoogleCloud vsInstanceInfo = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.googleCloud;

                if (createReq.entity == null || createReq.entity.clientName == null)
                {
                    retVal = 1003;
                    Logger.Write(Severity.Error, "Google Cloud client name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                // Google Cloud checks the client name (1003), then the service account (1011),
                // then the credentials (1004). The first missing item decides the code.
                if (vsInstanceInfo.serviceAccountId == null)
                {
                    retVal = 1011;
                    Logger.Write(Severity.Error, "Google cloud service account id is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                if (vsInstanceInfo.credentials == null)
                {
                    retVal = 1004;
                    Logger.Write(Severity.Error, "Google cloud credentials is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                // The service account id is appended to the credential user name with a pipe. For
                // example, user name "key" and account "sa1" give "key|sa1".
                string delim = "|";
                string userName = vsInstanceInfo.credentials.userName + delim + vsInstanceInfo.serviceAccountId;

                validateReq.serverName = vsInstanceInfo.serverName;
                validateReq.userPassword = vsInstanceInfo.credentials;
                // Set after userPassword is assigned, so the combined name replaces the plain user
                // name in the credentials sent for validation.
                validateReq.userPassword.userName = userName;
            }
            else if (validateReq.vsInstanceType == VSVendor.OracleCloudInfrastructure)
            {
                // Oracle Cloud Infrastructure has no plain user/password pair; its key-based
                // fields are packed into one user name below.
                OracleCloudInfrastructure OCIVsInstanceInfo = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.oracleCloudInfrastructure;

                if (createReq.entity == null || createReq.entity.clientName == null)
                {
                    retVal = 1003;
                    Logger.Write(Severity.Error, "Oracle cloud infrastructure client name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                else if (OCIVsInstanceInfo == null || string.IsNullOrWhiteSpace(OCIVsInstanceInfo.tenancyOCId))
                {
                    retVal = 1010;
                    Logger.Write(Severity.Error, "Oracle cloud infrastructure tenancy ocid is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                // A blank user OCID or region name gives 1006; a blank fingerprint or private key
                // file name gives 1004. Whitespace-only counts as blank.
                if (string.IsNullOrWhiteSpace(OCIVsInstanceInfo.userOCId) || string.IsNullOrWhiteSpace(OCIVsInstanceInfo.regionName))
                {
                    retVal = 1006;
                    Logger.Write(Severity.Error, "Oracle cloud infrastructure user ocid or region name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                else if (string.IsNullOrWhiteSpace(OCIVsInstanceInfo.fingerPrint) || string.IsNullOrWhiteSpace(OCIVsInstanceInfo.privateKeyFileName))
                {
                    retVal = 1004;
                    Logger.Write(Severity.Error, "Oracle cloud infrastructure fingerPrint/privateFileName is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                // Four fields are joined with pipes in a fixed order: user OCID, fingerprint, key
                // file name, region. For example "u", "f", "k" and "r" give "u|f|k|r". The tenancy
                // OCID becomes serverName, and the private key password becomes the password.
                string Delim = "|";
                string userName = OCIVsInstanceInfo.userOCId + Delim + OCIVsInstanceInfo.fingerPrint + Delim + OCIVsInstanceInfo.privateKeyFileName + "|" + OCIVsInstanceInfo.regionName;

                validateReq.serverName = OCIVsInstanceInfo.tenancyOCId;
                validateReq.userPassword = new CommonMsg.UserPassword();
                validateReq.userPassword.userName = userName;
                validateReq.userPassword.password = OCIVsInstanceInfo.privateKeyPassword;
            }
            else if (validateReq.vsInstanceType == VSVendor.AlibabaCloud)
            {
                if (createReq.entity == null || createReq.entity.clientName == null)
                {
                    retVal = 1003;
                    Logger.Write(Severity.Error, "Alibaba cloud client name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                // Alibaba takes its host from vmwareVendor.vcenterHostName; its credentials come
                // from GetCloudCredentialsForAlibaba.
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor == null || createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.vcenterHostName == null)
                {
                    retVal = 1010;
                    Logger.Write(Severity.Error, "Alibaba cloud host name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                validateReq.serverName = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.vcenterHostName;
                // When the helper succeeds, a blank access key (the user name) gives 1006 here,
                // because the final user-name check skips Alibaba. When the helper fails, its code
                // becomes the result.
                if ((retVal = GetCloudCredentialsForAlibaba(ref createReq, out CommonMsg.UserPassword cloudUP)) == 0)
                {
                    if (string.IsNullOrWhiteSpace(cloudUP.userName))
                    {
                        retVal = 1006;
                        Logger.Write(Severity.Error, "Alibaba cloud acccess key is not specified.", nameof(PopulateValidateVSCredentialsReq));
                        goto error;
                    }
                    validateReq.userPassword = cloudUP;
                }
            }
            else if (validateReq.vsInstanceType == VSVendor.Redhat)
            {
                if (createReq.entity == null || createReq.entity.clientName == null)
                {
                    retVal = 1003;
                    Logger.Write(Severity.Error, "Redhat client name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                // Red Hat takes its host from vmwareVendor.vcenterHostName and its credentials
                // from rhevInfo.credentials.
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor == null || createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.vcenterHostName == null)
                {
                    retVal = 1010;
                    Logger.Write(Severity.Error, "Redhat server name is not specified - can not valdate credentials.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                validateReq.serverName = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.vcenterHostName;
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.rhevInfo.credentials == null)
                {
                    retVal = 1004;
                    Logger.Write(Severity.Error, "Redhat user credentials are not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                validateReq.userPassword = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.rhevInfo.credentials;
            }
            else if (validateReq.vsInstanceType == VSVendor.RedHatOpenShift)
            {
                // Red Hat OpenShift checks the user name (1006) and the password (1004)
                // separately. serverName is copied from the openShift section without a check.
                RedHatOpenShift openShiftInfo = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.redHatOpenShift;
                if (createReq.entity == null || createReq.entity.clientName == null)
                {
                    retVal = 1003;
                    Logger.Write(Severity.Error, "Red Hat OpenShift client name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                if (openShiftInfo.credentials == null || openShiftInfo.credentials.userName == null)
                {
                    retVal = 1006;
                    Logger.Write(Severity.Error, "Red Hat OpenShift user name not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                if (openShiftInfo.credentials == null || openShiftInfo.credentials.password == null)
                {
                    retVal = 1004;
                    Logger.Write(Severity.Error, "Red Hat OpenShift password is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }
                validateReq.serverName = openShiftInfo.serverName;
                validateReq.userPassword = openShiftInfo.credentials;
            }
            else if (validateReq.vsInstanceType == VSVendor.K8S)
            {
                // Kubernetes needs the endpoint URL, secret name and secret type (1006) and a
                // secret key (1004).
                K8s k8sInfo = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.k8s;
                if (createReq.entity == null || createReq.entity.clientName == null)
                {
                    retVal = 1003;
                    Logger.Write(Severity.Error, "Red Hat OpenShift client name is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                if (k8sInfo.endpointurl == null || k8sInfo.secretName == null || k8sInfo.secretType == null)
                {
                    retVal = 1006;
                    Logger.Write(Severity.Error, "Kubernetes credentials missing details.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                if (k8sInfo.secretKey == null)
                {
                    retVal = 1004;
                    Logger.Write(Severity.Error, "Kubernetes password is not specified.", nameof(PopulateValidateVSCredentialsReq));
                    goto error;
                }

                // The secret fields are packed into the user name as type|name|key; for example
                // "t", "n" and "k" give "t|n|k". The password is always the ASCII bytes of "none",
                // so the secret key is carried only in the user name.
                string delim = "|";
                string userName = k8sInfo.secretType + delim + k8sInfo.secretName + delim + k8sInfo.secretKey;

                validateReq.serverName = k8sInfo.endpointurl;
                validateReq.userPassword = new CommonMsg.UserPassword
                {
                    userName = userName,
                    password = System.Text.Encoding.ASCII.GetBytes("none"),
                };
            }
            else
            {
                // Any vendor value not handled above gives 1009.
                retVal = 1009;
                Logger.Write(Severity.Error, "Unsupported Vendor type specified.", nameof(PopulateValidateVSCredentialsReq));
                goto error;
            }

            // This check covers the remaining vendors and is reached only when no branch jumped to
            // error. A null user name gives 1006. Amazon, Google Cloud, Oracle Cloud
            // Infrastructure, Alibaba and OpenShift are excluded. retVal may already hold a
            // non-zero code from the Amazon helper, and that code is returned as is.
            if (validateReq.vsInstanceType != VSVendor.Amazon && validateReq.vsInstanceType != VSVendor.GOOGLECLOUD && validateReq.vsInstanceType != VSVendor.OracleCloudInfrastructure &&
                validateReq.vsInstanceType != VSVendor.AlibabaCloud && validateReq.vsInstanceType != VSVendor.RedHatOpenShift
                && validateReq.userPassword.userName == null)
            {
                retVal = 1006;
                Logger.Write(Severity.Error, "User name is not specified.", nameof(PopulateValidateVSCredentialsReq));
            }

        // This is the single exit for every path. retVal is 0 on success, or the code set just
        // before the jump.
        error:
            return retVal;
        }

        /// <summary>
        /// Returns true only for a SQL replication client whose virtual-server properties list
        /// exactly one app type, with application id 81. Missing properties, a missing list or any
        /// other count gives false. clientInfo is read without a null check, so it must be set.
        /// </summary>
        bool IsCreateSQLPseudoClientRequest(CreatePseudoClientRequest createReq)
        {
            if (createReq.clientInfo.clientType == ClientType.SQL_REPLICATION && createReq.clientInfo.virtualServerClientProperties != null
                    && createReq.clientInfo.virtualServerClientProperties.appTypes != null && createReq.clientInfo.virtualServerClientProperties.appTypes.Count == 1
                    && createReq.clientInfo.virtualServerClientProperties.appTypes[0].applicationId == 81)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads a saved credential by id for the logged-in web session. Returns 0 with the login,
        /// password and extra credential XML, or 1004 when the auth database reports no access. The
        /// outputs are cleared to null first, so all three are null on failure; on success each may
        /// still be null, and only whether each is null is logged.
        /// </summary>
        int GetCloudCredentialsFromCM(int credentialId, out string userName, out string password, out string credInfoXML)
        {
            int retVal = 0;
            int userid;
            string userName1 = null;
            Guid clientGuid = Guid.Empty;
            int sess = 0;
            credInfoXML = null;
            password = null;
            userName = null;
            // The session id scopes the lookup, and the user name is used only in the error log.
            WebSessionInfo.GetLoggedInUserInfo(ref clientGuid, ref sess, ref userName1);
            userid = 0;
            if (!base.GetService<ICVAuthDbContext>().GetAssocToCMCredentials(credentialId, userid, sess, out String sUserName, out String pwd, out String sCredInfoXML))
            {
                retVal = 1004;
                Logger.Write(Severity.Error, $"user [{userName1}] doesn't have permissions on credentialId [{credentialId}]", nameof(GetCloudCredentialsFromCM));
                goto error;
            }
            userName = sUserName;
            password = pwd;
            credInfoXML = sCredInfoXML;
            Logger.Write(Severity.Info, $"{(userName == null ? string.Empty : "non-")}null login value read from db for credential id {credentialId}.", nameof(GetCloudCredentialsFromCM));
            Logger.Write(Severity.Info, $"{(password == null ? string.Empty : "non-")}null password value read from db for credential id {credentialId}.", nameof(GetCloudCredentialsFromCM));
            Logger.Write(Severity.Info, $"{(credInfoXML == null ? string.Empty : "non-")}null sCredInfoXML value read from db for credential id {credentialId}.", nameof(GetCloudCredentialsFromCM));

        error:
            return retVal;
        }

        /// <summary>
        /// Returns Amazon credentials as a UserPassword whose user name is the access key, or a
        /// role ARN, and whose password is the secret. userPassword is always a new object, so the
        /// caller gets a non-null value even when the saved-credential lookup fails; in that case
        /// it is left empty and the lookup's code is returned.
        /// </summary>
        int GetCloudCredentialsForAmazon(ref CreatePseudoClientRequest createReq, out CommonMsg.UserPassword userPassword)
        {
            int retvalue = 0;
            userPassword = new CommonMsg.UserPassword();

            // A saved credential id takes precedence; otherwise the keys are read inline from
            // amazonInstanceInfo.
            if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.isvirtualServerCredentialinfoSet)
            {
                int creditId = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.virtualServerCredentialinfo.credentialId;
                if ((retvalue = GetCloudCredentialsFromCM(creditId, out string accessKey, out string pwd, out string sCredInfoXML)) == 0)
                {
                    // When no access key is stored, the extra credential XML is unserialized. If
                    // it carries an Amazon storage section with a role ARN set, that ARN becomes
                    // the user name. Otherwise the user name stays null or empty.
                    if (string.IsNullOrEmpty(accessKey))
                    {
                        if (sCredInfoXML != null)
                        {
                            AdditionalCredInfo additionalCredInfo = (AdditionalCredInfo)XMLDecoder.Unserialize(sCredInfoXML);
                            if (additionalCredInfo != null && additionalCredInfo.cloudCredentialInfo != null && additionalCredInfo.cloudCredentialInfo.amazonStorageCredInfo != null
                                && additionalCredInfo.cloudCredentialInfo.amazonStorageCredInfo.isroleARNSet)
                            {
                                accessKey = additionalCredInfo.cloudCredentialInfo.amazonStorageCredInfo.roleARN;
                            }
                        }
                    }
                    userPassword.userName = accessKey;
                    // The saved secret is converted with ASCII encoding; a null secret, such as
                    // with a role ARN alone, gives an empty array.
                    userPassword.password = System.Text.Encoding.ASCII.GetBytes(pwd ?? string.Empty);
                }
            }
            else
            {
                // The inline access key and secret key are used as given, with no check for null
                // or empty.
                userPassword.userName = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.amazonInstanceInfo.accessKey;
                userPassword.password = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.amazonInstanceInfo.secretkey;
            }
            return retvalue;
        }

    }
}
