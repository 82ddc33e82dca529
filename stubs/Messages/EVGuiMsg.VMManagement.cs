// Stand-in for the product's GUI message library EVGuiMsg (outside code): VM destination browse,
// block-level replication and replication store messages of the VM management handler.
using System.Collections.Generic;

namespace EVGuiMsg
{
    public class GenericResp : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public enum VMBrowseReqType
    {
        BROWSE_NONE = 0,
        BROWSE_HOST = 1,
        BROWSE_DATASTORE = 2,
        BROWSE_NETWORK = 3,
        BROWSE_VMS = 4,
        BROWSE_PUBLIC_CLOUD_VOLUMES = 5
    }

    public class GetVirtualMachineDestinationsReq : ProcessingInfoBase
    {
        public VMBrowseReqType browseReqType { get; set; }
        public string filterSet { get; set; }
        public bool includeVMs { get; set; }
        public CvEntitiesMsg.InstanceEntity instanceEntity { get; set; }
        public string browseDatastore { get; set; }
        public string browseHost { get; set; }
        public int clientId { get; set; }
        public string esxServerName { get; set; }
        public CommonMsg.UserPassword userPassword { get; set; }
    }

    public class VirtualMachineDestination : ProcessingInfoBase
    {
        public List<string> datastores { get; set; }
        public List<string> hosts { get; set; }
    }

    public enum SetReplicationOPType
    {
        EADD = 1,
        EEDIT_MODIFY = 2,
        ADDVMS_PERIODICTOCONTINUOUS = 3
    }

    public class SetVMBlockLevelReplicationReq : ProcessingInfoBase
    {
        public int subclientId { get; set; }
        public SetReplicationOPType opType { get; set; }
        public AppMsg.SubClientInfo subClientProperties { get; set; }
        public string blockLevelReplicationTaskXML { get; set; }
    }

    public class SetVMBlockLevelReplicationResp : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public class RPStoreLibraryReq : ProcessingInfoBase
    {
        public int opType { get; set; }
        public string storeName { get; set; }
    }

    public class RPStoreLibraryResp : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
        public int libraryId { get; set; }
    }

    public class SetBlockLevelReplicationRequest : ProcessingInfoBase
    {
        public AppMsg.SubClientInfo subClientProperties { get; set; }
        public string blockLevelReplicationTaskXML { get; set; }
    }

    public class SetBlockLevelReplicationResp : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }
}
