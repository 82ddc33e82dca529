/*
 * Authenticates a user against a Domino server and turns the outcome into a CheckCredentialResp.
 * Both public entry points build a DominoLoginReq from the credential request and the domain
 * settings, then run the login through DominoAuthenticator, which reports failures in an error
 * list instead of throwing. DDSLogin adds more steps. It falls back to a database lookup when the
 * canonical name is missing, then validates the user through an XML result that supplies the user
 * GUID. Finally it caches a UserInfo under a key built from the canonical name. HandleDominoLogin
 * only copies the login result, or its errors, into the response.
 */
using System;
using System.Collections.Generic;
using DM2WebLib.Security.domino;
using DM2ContentIndexingMsg;
using System.Security.Cryptography.X509Certificates;
using DM2WebLib;
using DM2WebDB;
using DM2WebDB.dmInterface;
using System.Net.Http;
using GALLANIX.WebServer.Services;
using System.Xml.Linq;
using pelvevel.utils;
using System.Net.Http.Headers;
using System.Linq;
using static com.pelvevel.biz.common.utils;

namespace GALLANIX.WebServer.Handlers.Authentication
{
    class DominoLogin:CVWebHandlerBase
    {
        /// <summary>
        /// Proceeds only when capability equals the DDS app type; any other value adds a
        /// not-supported error. The method returns nothing, so callers detect failure by a
        /// non-empty resp.errList, which must already exist because errors are appended to it.
        /// </summary>
        public void DDSLogin(int capability, CheckCredentialReq req, ref CheckCredentialResp resp, UserDomainItem item)
        {
            // Prefix put in front of every error message this method creates or copies.
            string _className = "_Login:DDSLogin";
            Logger.Write(Severity.Debug, "Init DDS Login...", "DDSLogin", 25);
            if (capability == Convert.ToInt32(SAML.supportedAppType.DDS))
            {
                // CreateDominoLoginReq always builds a new request, so the null check below always
                // passes.
                DominoLoginReq loginReq = CreateDominoLoginReq(req, item);
                DominoLoginResp loginResp = null;

                if (loginReq != null)
                {
                    // DoDominoLogin always returns a response object, and login failures arrive in
                    // its errList.
                    loginResp = DoDominoLogin(loginReq, req);

                    if (loginResp != null)
                    {
                        if (loginResp.errList != null && loginResp.errList.Count > 0)
                        {
                            // Each login error is copied with this method's prefix added and its
                            // code kept. For example, "Login to domino server failed." becomes
                            // "_Login:DDSLogin:Login to domino server failed.".
                            foreach (Error e in loginResp.errList)
                            {
                                Error e1 = new Error();
                                e1.errLogMessage = string.Format("{0}:{1}", _className, e.errLogMessage);
                                e1.errorCode = e.errorCode;
                                resp.errList.Add(e1);
                                Logger.Write(Severity.Error, e1.errLogMessage, "DDSLogin", 45);
                            }
                        }
                        else
                        {
                            //if canonicalName is null, fetch it from table dmAppGuid
                            if (string.IsNullOrEmpty(loginResp.canonicalName))
                            {
                                string canonicalName = string.Empty;
                                string nsfFile = string.Empty;
                                // The lookup uses the username typed at login, not a canonical
                                // name. If it fails, an error is added but the flow goes on:
                                // validation then gets an empty name and returns false, which adds
                                // a second DDS login error.
                                if (dmSecurity.GetNotesUserCanonicalName(loginReq.userInformation.userName, out canonicalName, out nsfFile))
                                {
                                    loginResp.canonicalName = canonicalName;
                                    loginResp.nsfFile = nsfFile;
                                }
                                else
                                {
                                    Error e = new Error();
                                    e.errLogMessage = string.Format("{0}:{1}", new object[] { _className, "User details not present in DB" });
                                    e.errorCode = (Int32)Error.errorCodes.FAILED_TO_VALIDATE_CANONICALNAME;
                                    resp.errList.Add(e);

                                    Logger.Write(Severity.Error, "unable to fetch canonical name from APP_GUID for user [" + loginReq.userInformation.userName + "]", "DDSLogin", 67);
                                }
                            }
                            Logger.Write(Severity.Debug, string.Format(@"DominoLogin response params:  CanonicalName='{0}' and nsfFileField='{1}'", loginResp.canonicalName, loginResp.nsfFile), "DDSLogin", 71);

                            // On success ValidateDDSUser has already set resp.userGUID and
                            // resp.userName from its XML, and resp.userName is then overwritten
                            // with the Domino canonical name.
                            if (ValidateDDSUser(loginResp.canonicalName, req, ref resp))
                            {
                                resp.userName = loginResp.canonicalName;

                                //storing user info for temporary use
                                UserInfo userInfo = new UserInfo();
                                // The NSF file name is stored as the alias. DoDominoLogin
                                // substitutes the login username when the server returns none.
                                userInfo.aliasName = loginResp.nsfFile; 
                                userInfo.userName = loginResp.canonicalName;
                                userInfo.userGuid = resp.userGUID;
                                // Without a domain the UserInfo is still cached, only with no
                                // domain info.
                                if (!string.IsNullOrWhiteSpace(req.domain))
                                {
                                    userInfo.domain = req.domain.GetFullDomainInfo();
                                }
                                else
                                {
                                    Logger.Write(Severity.Error, $"domain name couldnot be fetched. User : [{loginReq.userInformation.userName}]", "DDSLogin", 94);
                                }

                                //temporary caching the userInfo object
                                string key = string.Format("TEMP_USERINFO_FOR_USERNAME_{0}", loginResp.canonicalName);
                                // For canonical name "CN=User1/O=Org" the key is
                                // "TEMP_USERINFO_FOR_USERNAME_CN=User1/O=Org". A later login with
                                // the same canonical name uses the same key.
                                CVWebLibStandard.CVWebCache.CacheImpl.Add(key, userInfo);
                            }
                            else
                            {
                                resp.errList.Add(AddMsgError((int)pelvevel.utils.ErrorCode.DDS_LOGIN_ERROR,string.Format("UserCould not be validated. CS doesnt hold the details of the logged in user: [{0}]", loginResp.canonicalName),_className));
                                Logger.Write(Severity.Error, string.Format("UserCould not be validated. CS doesnt hold the details of the logged in user: [{0}]", loginResp.canonicalName), "DDSLogin", 104);
                            }
                        }
                    }
                }
            }
            else
            {
                string _desc = "Compliance Login not supported for DDS";
                Logger.Write(Severity.Error, _desc, "DDSLogin", 113);
                Error e = new Error();
                e.errLogMessage = string.Format("{0}:{1}", _className, _desc);
                e.errorCode = (Int32)pelvevel.utils.ErrorCode.DDS_LOGIN_NOT_SUPPORTED;
                resp.errList.Add(e);
            }

            Logger.Write(Severity.Debug, "Completed DDS Login...", "DDSLogin", 121);
        }

        /// <summary>
        /// Returns true only when all of these hold: the canonical name is non-empty, the security
        /// call returns XML whose UserGuidCanonicalNameMap root holds an errorObj with errorCode 0
        /// (a missing attribute counts as 0), and a userInfo element carries a non-empty
        /// canonicalName. Any exception, such as a parse error or a missing root element, is logged
        /// and gives false.
        /// </summary>
        private bool ValidateDDSUser(string canonicalName, CheckCredentialReq req, ref CheckCredentialResp resp)
        {
            string _className = "Login:validateDDSUser";
            bool ret = false;
            try
            {
                if (!string.IsNullOrEmpty(canonicalName))
                {
                    IdmSecurity security = new dmSecurity();
                    string outputXml = security.ValidateDDSUser(req.username, req.domain, canonicalName);

                    if (!string.IsNullOrEmpty(outputXml))
                    {
                        XElement xmlResult = XDocument.Parse(outputXml).Element("UserGuidCanonicalNameMap");
                        XElement XEleErrObj = xmlResult.Element("errorObj");
                        if (XEleErrObj != null)
                        {
                            int errCode = ((int?)XEleErrObj.Attribute("errorCode")).GetValueOrDefault();
                            string errString = (string)XEleErrObj.Attribute("errorString") ?? string.Empty;
                            if (errCode == 0)
                            {
                                XEleErrObj = xmlResult.Element("userInfo");
                                if (XEleErrObj != null)
                                {
                                    // Missing attributes become empty strings, and resp is written
                                    // even when the method then returns false.
                                    resp.userGUID = (string)XEleErrObj.Attribute("userGuid") ?? string.Empty;
                                    resp.userName = (string)XEleErrObj.Attribute("canonicalName") ?? string.Empty;

                                    Logger.Write(Severity.Debug, "Assigned(temporary) userGuid = [{0}], userName : [{1}]", resp.userGUID, resp.userName, 156);

                                    if (!string.IsNullOrEmpty(resp.userName)) ret = true;
                                }
                            }
                            else
                            {
                                Logger.Write(Severity.Info, "Error occurred while validating the DDS user." +
                                                                "Error MSg : [" + errString + "]", "ValidateDDSUser", 165);
                            }
                        }
                    }
                    else Logger.Write(Severity.Info, "Stored procedure could not validate the input userGuid", "ValidateDDSUser", 170);
                }
                else Logger.Write(Severity.Info, "canonicalName is empty/Null", "ValidateDDSUser", 173);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex, "ValidateDDSUser", 177);
            }
            return ret;
        }

        /// <summary>
        /// Returns true and fills ccn, userName and aliasName when the login produced no errors.
        /// Otherwise it replaces returnResp.errList with the login's list and returns false. It
        /// does no database fallback, validation or caching.
        /// </summary>
        public bool HandleDominoLogin(CheckCredentialReq req, UserDomainItem item, ref CheckCredentialResp returnResp)
        {
            DominoLoginReq loginReq = CreateDominoLoginReq(req, item);
            DominoLoginResp loginResp = DoDominoLogin(loginReq, req);
            bool ret = false;
            // DoDominoLogin never returns null, so the else branch can read loginResp.
            if (loginResp != null && loginResp.errList != null && loginResp.errList.Count > 0)
            {
                returnResp.errList = loginResp.errList;
            }
            else
            {
                returnResp.ccn = req.ccn;
                returnResp.userName = loginResp.canonicalName;
                returnResp.aliasName = loginResp.nsfFile;
                ret = true;
            }            
            return ret;
        }

        /// <summary>
        /// Copies the request and the domain item settings into a new DominoLoginReq; isCS is
        /// always false.
        /// </summary>
        private DominoLoginReq CreateDominoLoginReq(CheckCredentialReq req, UserDomainItem item)
        {
            DominoLoginReq dReq = null;
            dReq = new DominoLoginReq();
            dReq.userInformation = new UserInfo();
            dReq.userInformation.domain = new DomainInfo()
            {
                commServ = req.commserver,
                domainName = req.domain,
                enabled = item.isDomainControllerEnabled,
                hostName = item.HostName,
                isCS = false,
                port = item.Port,
                secureLDAP = item.UseSecureLDAP,
                servicePassword = item.ServicePass,
                serviceType = item.ServiceType,
                serviceUserName = item.ServiceUser
            };
            dReq.userInformation.userName = req.username;
            // The password is kept encoded and DoDominoLogin decodes it just before the Domino
            // call, so the two must use the matching dmConf pair.
            dReq.userInformation.password = dmConf.encodePass(req.password);
            // No user GUID is known before login, so Guid.Empty is sent.
            dReq.userInformation.userGuid = System.Guid.Empty.ToString();

            return dReq;
        }

        /// <summary>
        /// Never throws and never returns null. A successful login fills canonicalName and nsfFile;
        /// a rejected login or an exception adds exactly one Error. A null loginReq yields a
        /// response with no errors and no names.
        /// </summary>
        private DominoLoginResp DoDominoLogin(DominoLoginReq loginReq, DM2ContentIndexingMsg.CheckCredentialReq req)
        {
            DominoLoginResp loginResp = new DominoLoginResp();
            loginResp.errList = new List<Error>();
            bool loginResult = false;

            if (loginReq != null)
            {
                try
                {
                    DominoAuthenticator dominoAuth = new DominoAuthenticator();
                    loginResult = dominoAuth.DominoLogin(loginReq.userInformation.userName, dmConf.decodePass(loginReq.userInformation.password), loginReq.userInformation.domain.hostName,
                                                            loginReq.userInformation.domain.domainName, loginReq.userInformation.domain.port);
                    if (loginResult)
                    {
                        loginResp.canonicalName = dominoAuth.CanonicalName;
                        Logger.Write(Severity.Debug, "dominoAuth.GetCanonicalName response params: canonicalName: [" + loginResp.canonicalName + "]", "DoDominoLogin", 251);

                        if (string.IsNullOrEmpty(dominoAuth.NSFFileName))
                        {
                            //When user does not have a mail, the NSF File is empty. In such cases, 
                            //we'll use the username as NSF File
                            loginResp.nsfFile = loginReq.userInformation.userName;
                            Logger.Write(Severity.Error, "[WARNING]: The NSF File Name was not returned. Assuming it to be the username: [" + loginResp.nsfFile + "]", "DoDominoLogin", 257);
                        }
                        else
                        {
                            loginResp.nsfFile = dominoAuth.NSFFileName;
                        }
                    }
                    else
                    {
                        string _desc = "Login to domino server failed.";
                        Logger.Write(Severity.Error, _desc, "DoDominoLogin", 268);
                        Error e = new Error()
                        {                            
                            errorCode = (Int32)pelvevel.utils.ErrorCode.AUTH_LOGIN_FAILURE,
                            errLogMessage = _desc
                        };
                        loginResp.errList.Add(e);
                    }
                }
                catch (System.Exception ex)
                {
                    string message = ex.Message;
                    Error e = new Error();
                    if (message.Contains(", Data to be decoded"))
                    {
                        Logger.Write(Severity.Error, message, "DoDominoLogin", 285);
                        Int32 errCode = (Int32)ErrorCodeEntity.ErrorCodes.AUTH_DOMINO_AUTHENTICATION_FAILURE;
                        if (req.username.Contains("\\"))
                        {
                            errCode = (Int32)ErrorCodeEntity.ErrorCodes.AUTH_AD_AUTHENTICATION_FAILURE;
                        }
                        e.errLogMessage = "Username/Password are incorrect";
                        e.errorCode = errCode;
                    }
                    else
                    {
                        Logger.Write(Severity.Error, ex, "DoDominoLogin", 297);
                        // Any other exception keeps its raw message, with the fixed code 8502.
                        e.errorCode = 8502;
                        e.errLogMessage = ex.Message;
                    }
                    loginResp.errList.Add(e);

                }
            }

            return loginResp;
        }
    }
}
