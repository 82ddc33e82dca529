// Stand-in for the CommServe database's edge drive and share tables (host): records read from
// commserve.json ("shares", "edgeDrives", "edgeIndex", "securityAssociations"), kept in memory so
// that what a job makes is found by the next one.
using System.Collections.Generic;
using System.Linq;

namespace GALLANIX.WebServer.CommServe
{
    /// <summary>A right given on a share to a user.</summary>
    public class ShareGrant
    {
        public int userId { get; set; }
        public AppMsg.SharePermission permission { get; set; }
    }

    public class ShareRecord
    {
        public int shareId { get; set; }
        public string shareName { get; set; }
        public string sharePath { get; set; }
        public int clientId { get; set; }
        public string clientName { get; set; }
        public int apptypeId { get; set; }
        public int subclientId { get; set; }
        public int userId { get; set; }
        public string userName { get; set; }
        public string userGUID { get; set; }
        public int status { get; set; }
        public int ciEnabled { get; set; }
        public int cloudId { get; set; }
        public int directory { get; set; }
        public string xmlConfig { get; set; }
        public int sharedBy { get; set; }
        public string password { get; set; }
        public bool isPasswordSet { get; set; }
        /// <summary>The GUID of the shared file or folder in the drive's index.</summary>
        public string itemGuid { get; set; }
        public List<ShareGrant> grants { get; set; } = new List<ShareGrant>();
    }

    /// <summary>The index items of one drive (subclient).</summary>
    public class EdgeIndexRecord
    {
        public int subclientId { get; set; }
        public List<DM2ContentIndexingMsg.GResultItem> items { get; set; }
    }

    /// <summary>The rights ("View", "Browse", "Download", "Edit") a user has on a drive.</summary>
    public class SecurityAssociation
    {
        public int userId { get; set; }
        public int subclientId { get; set; }
        public List<string> permissions { get; set; }
    }

    public static class EdgeData
    {
        public static List<ShareRecord> Shares { get; } = CommServ.Instance.Data<List<ShareRecord>>("shares") ?? new List<ShareRecord>();
        public static List<ApiMsg.GetEdgeDriveUserInfoResponse> Drives { get; } = CommServ.Instance.Data<List<ApiMsg.GetEdgeDriveUserInfoResponse>>("edgeDrives") ?? new List<ApiMsg.GetEdgeDriveUserInfoResponse>();
        public static List<EdgeIndexRecord> Index { get; } = CommServ.Instance.Data<List<EdgeIndexRecord>>("edgeIndex") ?? new List<EdgeIndexRecord>();
        public static List<SecurityAssociation> Associations { get; } = CommServ.Instance.Data<List<SecurityAssociation>>("securityAssociations") ?? new List<SecurityAssociation>();

        public static ShareRecord Share(int shareId)
        {
            return Shares.FirstOrDefault(s => s.shareId == shareId);
        }
    }
}
