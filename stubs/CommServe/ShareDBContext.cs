// Stand-in for the CommServe database's share procedures (host): answers from the share records
// of commserve.json and keeps the notification subscriptions it is given.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    /// <summary>
    /// Looks shares up by id in EdgeData and copies their fields into the ref outputs, parsing
    /// non-empty xmlConfig. It also groups shares by client and finds a user's granted shares by
    /// item GUID. Subscriptions go into a locked set only when every requested share exists.
    /// </summary>
    public class ShareDBContext : IShareDBContext
    {
        /// <summary>The (user, share) pairs subscribed to notifications and alerts.</summary>
        public HashSet<(int userId, int shareId)> Subscriptions { get; } = new HashSet<(int, int)>();

        public bool GetShareInfoForShareId(int shareId, ref string sharePath, ref string shareName, ref int clientId, ref string clientName, ref int apptypeId, ref int subclientId,
            ref int userId, ref string userName, ref string userGuid, ref int status, ref int ciEnabled, ref int cloudId, ref int directory,
            ref XElement xmlConfig, ref int sharedBy, ref string password, ref bool isPasswordSet)
        {
            var share = EdgeData.Share(shareId);
            if (share == null)
            {
                return false;
            }
            sharePath = share.sharePath;
            shareName = share.shareName;
            clientId = share.clientId;
            clientName = share.clientName;
            apptypeId = share.apptypeId;
            subclientId = share.subclientId;
            userId = share.userId;
            userName = share.userName;
            userGuid = share.userGUID;
            status = share.status;
            ciEnabled = share.ciEnabled;
            cloudId = share.cloudId;
            directory = share.directory;
            xmlConfig = string.IsNullOrEmpty(share.xmlConfig) ? null : XElement.Parse(share.xmlConfig);
            sharedBy = share.sharedBy;
            password = share.password;
            isPasswordSet = share.isPasswordSet;
            return true;
        }

        public Dictionary<int, List<int>> GetClientIdByShareIds(List<int> shareIds)
        {
            return EdgeData.Shares.Where(s => shareIds.Contains(s.shareId))
                .GroupBy(s => s.clientId)
                .ToDictionary(g => g.Key, g => g.Select(s => s.shareId).ToList());
        }

        /// <summary>The shares of these items that are given to the user.</summary>
        public List<int> GetShareIdsForTheUserByFileGuids(List<string> fileGuids, int userId)
        {
            return EdgeData.Shares.Where(s => fileGuids.Contains(s.itemGuid) && s.grants.Any(g => g.userId == userId))
                .Select(s => s.shareId).ToList();
        }

        public ApiMsg.GenericResp ToggleNotificationAndAlertSubscriptionsForUserOnShare(string requestXml, int userId, int localeId)
        {
            var req = (ApiMsg.AddShareNotificationSubscriptionReq)XmlManagedMsg.XMLDecoder.ReadXml(requestXml, new ApiMsg.AddShareNotificationSubscriptionReq());
            var unknown = req.shares?.FirstOrDefault(s => EdgeData.Share(s.shareId) == null);
            if (unknown != null)
            {
                return new ApiMsg.GenericResp { errorCode = 1, errorMessage = $"Share [{unknown.shareId}] does not exist." };
            }
            lock (Subscriptions)
            {
                req.shares?.ForEach(s => Subscriptions.Add((userId, s.shareId)));
            }
            return new ApiMsg.GenericResp { errorCode = 0, errorMessage = string.Empty };
        }
    }
}
