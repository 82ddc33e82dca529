// Stand-in for the product's agent message library IdaMsg (outside code): DR group (virtual app)
// enums and client lists, and the distributed datastore list, of the VM management handler.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace IdaMsg
{
    public enum VAppOperation
    {
        VAPP_OPERATION_NONE = 0,
        VAPP_OPERATION_BACKUP = 1,
        VAPP_OPERATION_REPLICATION = 2
    }

    /// <summary>Versions of a virtual app; the names used for one version share its value.</summary>
    public enum VappVersionType
    {
        VappVersion1 = 1, VAPP_VERSION_1 = 1,
        VappVersion2 = 2, VAPP_VERSION_2 = 2,
        VappVersion3 = 3, VAPP_VERSION_3 = 3
    }

    public enum VAppSource
    {
        VAPP_SOURCE_NONE = 0,
        VAPP_SOURCE_BACKUP = 1,
        VAPP_SOURCE_REPLICATION = 2
    }

    public class ClientListForVAppReq : ProcessingInfoBase
    {
        public VAppSource source { get; set; }
        public List<GenericEntity> entity { get; set; }
    }

    public class ClientListForVAppResp : ProcessingInfoBase
    {
        public GenericResp resp { get; set; }
        public List<ClientEntity> clients { get; set; }
    }

    public class HedVigDatastoreInfo : ProcessingInfoBase
    {
        public DistributedStorageEntity distributedStorage { get; set; }
        public string targetHost { get; set; }
        public ClientEntity hypervisorDetails { get; set; }
        public string datastoreName { get; set; }
    }

    public class GetHedvigDataStoreReq : ProcessingInfoBase
    {
        public ProcessingInstructionInfo processinginstructioninfo { get; set; }
        public HedVigDatastoreInfo HedvigRequest { get; set; }
    }

    public class GetHedvigDataStoreResp : ProcessingInfoBase
    {
        public List<HedVigDatastoreInfo> datastores { get; set; }
    }
}
