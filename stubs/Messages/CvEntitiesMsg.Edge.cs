// Stand-in for the product's entity message library CvEntitiesMsg (outside code): the edge drive
// and share entities the handlers use.
namespace CvEntitiesMsg
{
    public class SubClientEntity : ProcessingInfoBase
    {
        private int subclientIdValue;
        public int subclientId { get => subclientIdValue; set { subclientIdValue = value; issubclientIdSet = true; } }
        public bool issubclientIdSet { get; private set; }
        public int instanceId { get; set; }
        public int backupsetId { get; set; }
        public string appName { get; set; }
        public string subclientName { get; set; }
        public int clientId { get; set; }
        public string clientName { get; set; }
        public int applicationId { get; set; }
    }

    public class SyncWebFolderEntity : ProcessingInfoBase
    {
        public int syncWebFolderId { get; set; }
        public string syncWebFolderName { get; set; }
    }

    public class UserGroupEntity : ProcessingInfoBase
    {
        public int userGroupId { get; set; }
        public string userGroupName { get; set; }
        public string newName { get; set; }
    }

    public class ExternalGroupEntity : ProcessingInfoBase
    {
        public int groupId { get; set; }
        public string externalGroupName { get; set; }
        public string providerDomainName { get; set; }
        public string newName { get; set; }
    }
}
