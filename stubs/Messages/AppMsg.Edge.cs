// Stand-in for the product's application message library AppMsg (outside code): the edge drive
// and share types the handlers use.
using System;
using System.Collections.Generic;
using CvEntitiesMsg;

namespace AppMsg
{
    /// <summary>Kinds of principal a share is given to; the upper-case names are aliases.</summary>
    public enum ShareUserType
    {
        User = 1, USER = 1,
        UserGroup = 2, USER_GROUP = 2,
        ExternalUser = 3, EXTERNAL_USER = 3,
        ExternalGroup = 4, EXTERNAL_GROUP = 4
    }

    /// <summary>
    /// Rights on a share, as flags: view and edit. The e* names (none, public view only, public
    /// read-write) are aliases of the same levels.
    /// </summary>
    [Flags]
    public enum SharePermission
    {
        None = 0, eNoPermission = 0,
        ViewPermission = 1, eSharePublicViewOnly = 1,
        EditPermission = 2, eSharePublicReadWrite = 2
    }

    /// <summary>Kinds of edge drive: a restored sync drive and a disk (file store) object store.</summary>
    public enum EdgeSystemDriveTypes
    {
        SYNC_RESTORED = 1,
        eDiskStore = 2
    }

    public class SharePathInfo : ProcessingInfoBase
    {
        public string path { get; set; }
        public bool directory { get; set; }
    }

    public class SharePassword : ProcessingInfoBase
    {
        public byte[] password { get; set; }
        public bool isSet { get; set; }
    }

    public class ShareBrowseInfo : ProcessingInfoBase
    {
        public List<SharePathInfo> paths { get; set; }
        public int cloudId { get; set; }
        public SharePassword password { get; set; }
    }

    public class ShareInfo : ProcessingInfoBase
    {
        public SyncWebFolderEntity shareFolder { get; set; }
        public ShareBrowseInfo browseInfo { get; set; }
        public SubClientEntity client { get; set; }
        public UserEntity owner { get; set; }
        public int status { get; set; }
        public bool ciEnabled { get; set; }
    }

    public class GetSharedFoldersReq : ProcessingInfoBase
    {
        public ShareInfo shareInfo { get; set; }
    }

    public class GetSharedFoldersResp : ProcessingInfoBase
    {
        public GenericResp resp { get; set; }
        public List<ShareInfo> shares { get; set; }
    }

    public class ConfigureEdgeDriveRequest : ProcessingInfoBase
    {
    }

    public class SyncWebFolderResponse : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorString { get; set; }
        public GenericEntity entity { get; set; }
    }

    public class EdgeDriveInfo : ProcessingInfoBase
    {
        public string rootGUID { get; set; }
        public EdgeSystemDriveTypes driveType { get; set; }
    }

    public class CreateSyncWebFolderResp : ProcessingInfoBase
    {
        public SyncWebFolderResponse response { get; set; }
        public SyncWebFolderEntity syncWebFolder { get; set; }
        public EdgeDriveInfo edgeDriveInfo { get; set; }
    }
}
