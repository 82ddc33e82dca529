// Stand-in for the product's application message library AppMsg (outside code): the VM guest
// browse, instance update and subclient creation messages of the VM management handler.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace AppMsg
{
    public class VirtualMachineBrowseReq : ProcessingInfoBase
    {
        public int clientId { get; set; }
        public bool foldersOnly { get; set; }
        public string path { get; set; }
        public string serverName { get; set; }
        public string vmGuid { get; set; }
        public InstanceEntity instanceEntity { get; set; }
        public CommonMsg.UserPassword userPassword { get; set; }
        public CommonMsg.UserPassword guestUserPassword { get; set; }
        public ClientEntity proxyClientEntity { get; set; }
    }

    /// <summary>An entry of a VM guest browse: a file or a folder.</summary>
    public class VMBrowseItem : ProcessingInfoBase
    {
        private ulong fileTypeValue;
        public string name { get; set; }
        public string path { get; set; }
        public ulong fileType { get => fileTypeValue; set { fileTypeValue = value; isfileTypeSet = true; } }
        public bool isfileTypeSet { get; private set; }
    }

    public class SubClientCommonProp : ProcessingInfoBase
    {
        public bool enableBackup { get; set; }
        public bool enableBackupAfterDelay { get; set; }
        public bool isSubclientHidden { get; set; }
        public bool isSnapbackupEnabled { get; set; }
    }

    public class CreateSubClientRequest : ProcessingInfoBase
    {
        public SubClientInfo subClientProperties { get; set; }
    }

    public class CreateSubClientResponse : ProcessingInfoBase
    {
        public GenericEntityResponse response { get; set; }
    }

    public class UpdateInstancePropertiesRequest : ProcessingInfoBase
    {
        public InstanceInformation instanceProperties { get; set; }
        public Associations association { get; set; }
    }

    public class UpdateInstancePropertiesResponse : ProcessingInfoBase
    {
        public List<GenericEntityResponse> response { get; set; }
    }

    public class VirtualMachineBrowseResp : ProcessingInfoBase
    {
        public List<VMBrowseItem> browseItems { get; set; }
    }
}
