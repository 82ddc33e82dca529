/*
 * Declares the CommServe database calls for shares: reading one share's details, grouping share
 * and client ids, finding a user's shares by file GUIDs, and toggling a user's notification and
 * alert subscriptions on a share.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's share procedures.
    /// </summary>
    public interface IShareDBContext
    {
        /// <summary>
        /// Returns a bool and passes every share field back through ref arguments, so callers must
        /// assign each variable before the call.
        /// </summary>
        bool GetShareInfoForShareId(int shareId, ref string sharePath, ref string shareName, ref int clientId, ref string clientName, ref int apptypeId, ref int subclientId,
            ref int userId, ref string userName, ref string userGuid, ref int status, ref int ciEnabled, ref int cloudId, ref int directory,
            ref XElement xmlConfig, ref int sharedBy, ref string password, ref bool isPasswordSet);
        Dictionary<int, List<int>> GetClientIdByShareIds(List<int> shareIds);
        List<int> GetShareIdsForTheUserByFileGuids(List<string> fileGuids, int userId);
        ApiMsg.GenericResp ToggleNotificationAndAlertSubscriptionsForUserOnShare(string requestXml, int userId, int localeId);
    }
}
