// Stand-in for the product's content index message library DM2ContentIndexingMsg (outside code):
// the search result item of the edge drive's index, with its share permissions.
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    /// <summary>Ids of the groups and users a right is given to (or taken from).</summary>
    public class SharePrincipals : ProcessingInfoBase
    {
        public List<string> groups { get; set; }
        public List<string> users { get; set; }
    }

    public class ShareRights : ProcessingInfoBase
    {
        public SharePrincipals edit { get; set; }
        public SharePrincipals view { get; set; }
    }

    public class SharePermissions : ProcessingInfoBase
    {
        public ShareRights allow { get; set; }
        public ShareRights deny { get; set; }
    }

    public class ShareDetails : ProcessingInfoBase
    {
        private SharePermissions _permissions;

        public SharePermissions permissions
        {
            get { return _permissions; }
            set { _permissions = value; isPermissionSet = value != null; }
        }

        public bool isPermissionSet { get; set; }
    }

    public class GResultItem : ProcessingInfoBase
    {
        public string documentId { get; set; }
        public string turboGuid { get; set; }
        public string filePath { get; set; }
        public string folderPath { get; set; }
        public int ownerId { get; set; }
        public ShareDetails shareDetails { get; set; }
    }
}
