// Stand-in for the product's REST message library ApiMsg (outside code): the edge drive and share
// types the handlers use.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace ApiMsg
{
    public class GenericResp : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public class EdgeWebEditFileInfo : ProcessingInfoBase
    {
        public int userId { get; set; }
        public string fileGUID { get; set; }
        public string shareId { get; set; }
        public bool isPublicShare { get; set; }
        public int flag { get; set; }
        public string filePathWithName { get; set; }
        public string passCode { get; set; }
    }

    public class PermissionUserInfo : ProcessingInfoBase
    {
        public AppMsg.ShareUserType userType { get; set; }
        public UserEntity user { get; set; }
        public UserGroupEntity userGroup { get; set; }
        public ExternalGroupEntity externalGroup { get; set; }
    }

    public class ShareControl : ProcessingInfoBase
    {
        public PermissionUserInfo userInfo { get; set; }
        public List<AppMsg.SharePermission> allowPermissions { get; set; }
        public List<AppMsg.SharePermission> denyPermissions { get; set; }
    }

    public class GetPermissionsResp : ProcessingInfoBase
    {
        public List<ShareControl> permissions { get; set; }
        public GenericResp error { get; set; }
    }

    public class GetEdgeDriveUserInfoRequest : ProcessingInfoBase
    {
        public UserEntity user { get; set; }
        public SubClientEntity subclient { get; set; }
        public SyncWebFolderEntity syncwebfolder { get; set; }
    }

    public class GetEdgeDriveUserInfoResponse : ProcessingInfoBase
    {
        public AppMsg.Error error { get; set; }
        public GenericEntity entity { get; set; }
        public SyncWebFolderEntity syncwebfolder { get; set; }
        public string rootGUID { get; set; }
        public AppMsg.EdgeSystemDriveTypes driveType { get; set; }
    }

    public class ShareNotificationSubscription : ProcessingInfoBase
    {
        public int shareId { get; set; }
    }

    public class AddShareNotificationSubscriptionReq : ProcessingInfoBase
    {
        public List<ShareNotificationSubscription> shares { get; set; }
    }
}
