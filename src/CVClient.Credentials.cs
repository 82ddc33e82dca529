using System.Collections.Generic;
using AppMsg;
using CommonMsg;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVClient : CVWebHandlerBase
    {
        /// <summary>
        /// The texts of the codes the credential request builders return.
        /// </summary>
        private static readonly Dictionary<int, string> VSCredentialsErrorMapping = new Dictionary<int, string>
        {
            { 1002, "Virtualization instance information is not specified." },
            { 1003, "Host name or client name is not specified." },
            { 1004, "Credentials are not specified or cannot be read." },
            { 1006, "User name or its related fields are not specified." },
            { 1009, "Unsupported vendor type specified." },
            { 1010, "Server is not specified." },
            { 1011, "Google cloud service account id is not specified." }
        };

        /// <summary>
        /// Fills the SQL cloud validation request with the cloud account's server and credentials,
        /// built as for the account's vendor. Returns 0, else the vendor request's error code.
        /// </summary>
        int PopulateValidateSQLCloudCredentialsReq(ref ValidateSQLCloudCredentialsReq validateReq, ref CreatePseudoClientRequest createReq)
        {
            var vsReq = new ValidateVSCredentialsReq();
            int retVal = PopulateValidateVSCredentialsReq(ref vsReq, ref createReq);
            if (retVal == 0)
            {
                validateReq.vsInstanceType = vsReq.vsInstanceType;
                validateReq.serverName = vsReq.serverName;
                validateReq.userPassword = vsReq.userPassword;
            }
            return retVal;
        }

        /// <summary>
        /// Builds Azure Resource Manager credentials: the stored credential when one is named, else
        /// the inline ones, with the subscription and tenant of the request. Returns 0, else 1004
        /// when no credentials can be had.
        /// </summary>
        int GetCloudCredentialsForAzureRM(ref CreatePseudoClientRequest createReq, out UserPassword userPassword, out string subscriptionId, out string tenantId)
        {
            int retvalue = 0;
            var instanceInfo = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo;
            userPassword = new UserPassword();
            subscriptionId = instanceInfo.azureResourceManager?.subscriptionId;
            tenantId = instanceInfo.azureResourceManager?.tenantId;

            if (instanceInfo.isvirtualServerCredentialinfoSet && instanceInfo.virtualServerCredentialinfo != null)
            {
                if ((retvalue = GetCloudCredentialsFromCM(instanceInfo.virtualServerCredentialinfo.credentialId, out string login, out string pwd, out string sCredInfoXML)) == 0)
                {
                    userPassword.userName = login;
                    userPassword.password = pwd == null ? null : System.Text.Encoding.ASCII.GetBytes(pwd);
                }
            }
            else if (instanceInfo.azureResourceManager?.credentials != null)
            {
                userPassword = instanceInfo.azureResourceManager.credentials;
            }
            else
            {
                retvalue = 1004;
                Logger.Write(Severity.Error, "Azure Resource Manager credentials are not specified.", nameof(GetCloudCredentialsForAzureRM));
            }
            return retvalue;
        }

        /// <summary>
        /// Builds Alibaba Cloud credentials: the stored credential when one is named, else the
        /// inline access key and secret key. Returns 0, else 1004 when no credentials can be had.
        /// </summary>
        int GetCloudCredentialsForAlibaba(ref CreatePseudoClientRequest createReq, out UserPassword userPassword)
        {
            int retvalue = 0;
            var instanceInfo = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo;
            userPassword = new UserPassword();

            if (instanceInfo.isvirtualServerCredentialinfoSet && instanceInfo.virtualServerCredentialinfo != null)
            {
                if ((retvalue = GetCloudCredentialsFromCM(instanceInfo.virtualServerCredentialinfo.credentialId, out string accessKey, out string pwd, out string sCredInfoXML)) == 0)
                {
                    userPassword.userName = accessKey;
                    userPassword.password = pwd == null ? null : System.Text.Encoding.ASCII.GetBytes(pwd);
                }
            }
            else if (instanceInfo.alibabaCloud != null)
            {
                userPassword.userName = instanceInfo.alibabaCloud.accessKey;
                userPassword.password = instanceInfo.alibabaCloud.secretkey;
            }
            else
            {
                retvalue = 1004;
                Logger.Write(Severity.Error, "Alibaba cloud credentials are not specified.", nameof(GetCloudCredentialsForAlibaba));
            }
            return retvalue;
        }
    }
}
