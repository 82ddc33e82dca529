/*
 * Serves laptop and device queries for the web layer. Client lists and device properties come from
 * ILaptopClientDbContext, and when asked, CVBrowse first refreshes the client's cloud backup
 * details. GetAllDevices tries the commcell entity cache when query arguments are present and
 * otherwise sends the request XML to the AppGetDeviceList stored procedure through
 * ICVClientDbContext. GetUserGroupGuids builds the GUID string that GetLapTopClientList takes as
 * sUserGroupGuids.
 */
namespace GALLANIX.WebServer.Handlers
{
    using System;
    using System.Collections.Generic;

    using ApiMsg;
    using AppMsg;
    using CvEntitiesMsg;
    using CVGuiMsg;
    using GALLANIX.WebServer.Handlers.Common;
    using TMMsgMsg;
    using GALLANIX.WebServer.Services;
    using System.Linq;
    using AppMgrCppSharp;
    using XmlManagedMsg;
    using Newtonsoft.Json;
    using System.Reflection;
    using GALLANIX.Util.CommcellEntityCache;
    using DM2WebLib.Security;
    using DM2ContentIndexingMsg;
    using Newtonsoft.Json.Linq;
    using System.Security.Cryptography.X509Certificates;
    using GALLANIX.Util.CommcellEntityCache.Query;

    public class CVWebHandlerLaptop : CVWebHandlerBase
    {
        public LapTopClientLstResp GetLapTopClientList(LapTopClientListReq req, string sUserGroupGuids = "")
        {

            
            // The refresh runs only when the filter flag is true and clientId is positive. A null
            // request, filter or client makes both lifted comparisons false, so nothing is
            // refreshed.
            if (req?.filter?.refreshCloudBackupInfo == true && req?.client?.clientId > 0)
            {
                CVBrowse.CVBrowse cvBrowse = new CVBrowse.CVBrowse();
                cvBrowse.UpdateCloudLaptopClientDetails(req.client.clientId);
            }
            
            var service = this.GetService<ILaptopClientDbContext>();
            return service.GetClientSummary(req, sUserGroupGuids);
        }
        /// <summary>
        /// Get User GUIDs for Groups to which this user belongs.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public string GetUserGroupGuids(UserEntity user)
        {
            // The result starts as the user's own GUID, or null for a null user. Every failure
            // path, including exceptions, which are only logged, returns this value.
            string sUserGroupGuids = user?.userGUID;
            if (user != null && (!string.IsNullOrEmpty(user.userName) || !string.IsNullOrEmpty(user.userGUID)))
            {
                try
                {
                   
                    DM2ContentIndexingMsg.UserInfo ui = global::_Login.GetUserInfoObject(user.userName, user.userGUID);

                    // The AD lookup is attempted only for a domain that is not isCS and whose
                    // serviceType is not 5.
                    if (ui.domain != null && (!ui.domain.isCS && ui.domain.serviceType != 5))
                    {
                        //Check if EnableADGroupLevelDelegation is enabled. Default is disabled.
                        var key = "EnableADGroupLevelDelegation";
                        // The global parameter is read as a uint with default 0; any nonzero value
                        // turns delegation on.
                        var enableADGroupLevelDelegation = CommServRef.GetGlobalParam<uint>(key, 0, "GetUserGroupGuids", 37);
                        Logger.Write(Severity.MessageDebug, string.Format("EnableADGroupLevelDelegation value is [{0}]", enableADGroupLevelDelegation), MethodBase.GetCurrentMethod().Name, 39);

                        if (enableADGroupLevelDelegation != 0)
                        {
                            //If above key is enabled, get the User GUID of this user, set in the return value.
                            DM2WebLib.Security.Authenticator adAuth = new DM2WebLib.Security.Authenticator();
                            adAuth.ADServerName = ui.domain.hostName;
                            adAuth.SearchUserName = user.userName;

                            Util util = new Util();
                            // Binds to the domain host with the domain's service account, whose
                            // stored password is decrypted first. Only a successful bind replaces
                            // the result with the user-and-group GUID list; a failed bind keeps
                            // the user's own GUID.
                            bool adauth = adAuth.AuthenticateAgainstAD(ui.domain.serviceUserName, util.GetDecryptedPassword(ui.domain.servicePassword), ui.domain.domainName, ui.domain.secureLDAP, 0, "");
                            if (adauth)
                            {
                                sUserGroupGuids = adAuth.ADUserAndGroupGUIDs;
                                Logger.Write(Severity.MessageDebug, "sUserGroupGuids: [" + user.userGUID + "]", MethodBase.GetCurrentMethod().Name, 49);
                            }
                            else
                            {
                                Logger.Write(Severity.MessageError, "Authentication failed for service user:[" + ui.domain.serviceUserName + "] to domain:[" + ui.domain.domainName + "]", MethodBase.GetCurrentMethod().Name, 53);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(Severity.MessageError, ex, MethodBase.GetCurrentMethod().Name, 61);
                }
            }
            return sUserGroupGuids;
        }


        public LapTopClientLstResp GetAllDevices(LapTopClientListReq request, int userId,Dictionary<string, object> args)
        {
            var ret = new LapTopClientLstResp();

            //checking for null since query parser will be null in cometProcessing
            if (args != null && args.Count > 0)
            {
                // The arguments are built into a CommcellEntityListReq for the laptop-client
                // cache. Only a reply of type LapTopClientLstResp is returned from the cache;
                // anything else falls through to the stored procedure.
                QueryParser queryParser = new QueryParser(args);
                CommcellEntityListReq req = queryParser.Build();
                
                var cacheRes = CacheReqProcessor.Instance.ProcessGETEntityReq(CacheType.eLaptopClient, userId, req);
                if (cacheRes is LapTopClientLstResp)
                    return cacheRes as LapTopClientLstResp;

                this.Logger.Write(Severity.MessageError, "Cache failed to return data. Letting regular flow handle the request", "GetAllDevices", 83);
            }
            int ierrorCode = 0;
            string errString = string.Empty;
            this.Logger.Write(Severity.MessageDebug, "Sending request to Stored Proc [AppGetDeviceList] to fetch device list.", "GetAllDevices", 91);

            string xmlRequest = XMLEncoder.encode(request);
            
            this.Logger.Write(Severity.MessageAll, "Request XML to Stored Proc [AppGetDeviceList]  : " + xmlRequest, "GetAllDevices", 93);

            // ierrorCode and errString are filled by reference but only logged. The caller gets
            // whatever AppGetDeviceList returns, possibly null.
            ret = GetService<ICVClientDbContext>().AppGetDeviceList(xmlRequest, ref ierrorCode, ref errString);

            if (ret != null)
            {
                this.Logger.Write(Severity.MessageInformation, "Stored Proc [AppGetDeviceList] returned response : " + XMLEncoder.encode(ret), "GetAllDevices", 98);
            }
            
            this.Logger.Write(Severity.MessageDebug, string.Format("Failed to get device list from Stored Proc. ErrCode : [{0}], errorString: [{1}]", ierrorCode,errString), "GetAllDevices", 101);
            return ret;
        }

        public LapTopClientLstResp GetDeviceProperties(int clientId, bool refreshCloudBackupInfo = false)
        {
            if (refreshCloudBackupInfo)
            {
                CVBrowse.CVBrowse cvBrowse = new CVBrowse.CVBrowse();
                cvBrowse.UpdateCloudLaptopClientDetails(clientId);
            }

            var smsDbContext = this.GetService<ILaptopClientDbContext>();
            // Properties are read for the session user's id, not for a caller-supplied user.
            return smsDbContext.GetDeviceProperties(this.WebSessionUser.userId, clientId);
        }
        public LaptopActivatedByUserOrUserGroupResp GetActivatedLaptops(int userid, int localeId, LaptopActivatedByUserOrUserGroupReq req)
        {
            var smsDbContext = this.GetService<ILaptopClientDbContext>();
            return smsDbContext.GetActivatedLaptops(userid,localeId,req);
        }
    }
}
