// Stand-in for the product's task manager message library TMMsgMsg (outside code): replication
// restore options, DR orchestration and block-level operations, and the task messages of the VM
// management handler.
using System.Collections.Generic;

namespace TMMsgMsg
{
    /// <summary>Replication types; the names used for one type share its value.</summary>
    public enum ReplicationType
    {
        INVALID = 0,
        PERIODIC = 1,
        RT_CONTINUOUS_REPLICATION = 2, BLOCKLEVEL = 2,
        RT_VIRTUAL_DR_SAVER_REPLICATION = 3
    }

    public enum DRReplicationType
    {
        PERIODIC = 1,
        BLOCK_LEVEL = 2,
        CONTINUOUSEDGEDR = 3
    }

    public enum VolumeLevelRestoreType
    {
        ESXServer = 1
    }

    public enum TModifyOperationType
    {
        ADD = 1,
        MODIFY = 2,
        DELETE = 3
    }

    public enum DROrchestrationType
    {
        TEST_FAILOVER = 1,
        FAILOVER = 2,
        FAIL_BACK = 3,
        PLANNED_FAILOVER = 4,
        UNDO_FAILOVER = 5,
        UNDO_FAILBACK = 6,
        UNDO_PLAN_FAILBACK = 7,
        FAILBACK_PLANNEDFAILOVER = 8,
        FAILOVER_INPLACE = 9,
        FAIL_BACK_INPLACE = 10,
        REPLICATION_ENABLE = 11,
        REPLICATION_DISABLE = 12
    }

    public class VMNic : ProcessingInfoBase
    {
        public string name { get; set; }
        public string networkName { get; set; }
    }

    public class VMIPAddressOption : ProcessingInfoBase
    {
        public string sourceIP { get; set; }
        public string destinationIP { get; set; }
    }

    public class VMWAdvancedRestoreOptions : ProcessingInfoBase
    {
        public string name { get; set; }
        public string guid { get; set; }
        public string esxHost { get; set; }
        public string resourcePoolPath { get; set; }
        public string Datastore { get; set; }
        public string destComputerName { get; set; }
        public List<VMNic> nics { get; set; }
        public List<VMIPAddressOption> vmIPAddressOptions { get; set; }
        public BlockReplicationMsg.BLRRecoveryOptions blrRecoveryOpts { get; set; }
    }

    public class DiskLevelVMRestoreOption : ProcessingInfoBase
    {
        public List<VMWAdvancedRestoreOptions> advancedRestoreOptions { get; set; }
        public bool createVmsDuringFailover { get; set; }
        public string esxServerName { get; set; }
        public bool powerOnVmAfterRestore { get; set; }
        public VMWAdvancedRestoreOptions defaultRestoreSettings { get; set; }
    }

    public class VirtualServerRstOption : ProcessingInfoBase
    {
        public DiskLevelVMRestoreOption diskLevelVMRestoreOption { get; set; }
        public string replicationGuid { get; set; }
        public CvEntitiesMsg.InstanceEntity vCenterInstance { get; set; }
        public bool isBlockLevelReplication { get; set; }
    }

    public class CopyPrecedence : ProcessingInfoBase
    {
        public int copyPrecedence { get; set; }
        public bool copyPrecedenceApplicable { get; set; }
    }

    public class MediaBrowseOption : ProcessingInfoBase
    {
        public CopyPrecedence copyPrecedence { get; set; }
    }

    public class BrowseOption : ProcessingInfoBase
    {
        public CvEntitiesMsg.BackupSetEntity backupset { get; set; }
        public MediaBrowseOption mediaOption { get; set; }
    }

    public class VolumeRestoreOption : ProcessingInfoBase
    {
        public CommonMsg.VSVendor destinationVendor { get; set; }
        public VolumeLevelRestoreType volumeLevelRestoreType { get; set; }
    }

    public class RestoreCommonOptions : ProcessingInfoBase
    {
        public bool syncRestore { get; set; }
    }

    public class RestoreDestination : ProcessingInfoBase
    {
        public CvEntitiesMsg.ClientEntity destClient { get; set; }
        public string destPath { get; set; }
    }

    public class FileRstOption : ProcessingInfoBase
    {
        public List<string> sourceItem { get; set; }
    }

    public class RestoreOptions : ProcessingInfoBase
    {
        public DRReplicationType replicationType { get; set; }
        public VirtualServerRstOption virtualServerRstOption { get; set; }
        public bool useAllocationPolicyForRestore { get; set; }
        public BrowseOption browseOption { get; set; }
        public RestoreDestination destination { get; set; }
        public VolumeRestoreOption volumeRstOption { get; set; }
        public CvEntitiesMsg.StoragePolicyCopyEntity storagePolicy { get; set; }
        public FileRstOption fileOption { get; set; }
        public RestoreCommonOptions commonOptions { get; set; }
    }

    public class VMBrowsePathNode : ProcessingInfoBase
    {
        public string vmGUID { get; set; }
        public string esxHost { get; set; }
        public string vmEsxHost { get; set; }
        public string datastore { get; set; }
        public string vmDataStore { get; set; }
        public bool isMetadataAvaiable { get; set; }
        public string resourcePoolPath { get; set; }
        public string vmeResourcePoolPath { get; set; }
        public string browsePath { get; set; }
        public string DisplayName { get; set; }
    }

    public class DRReplicationInfo : ProcessingInfoBase
    {
        public int replicationGroupId { get; set; }
        public List<string> vmNames { get; set; }
    }

    public class DROrchestrationOption : ProcessingInfoBase
    {
        public DROrchestrationType operationType { get; set; }
        public bool deleteDestVmFromHypervisor { get; set; }
        public bool initiatedfromMonitor { get; set; }
        public DRReplicationInfo replicationInfo { get; set; }
    }

    public class BlockLevelOperation : ProcessingInfoBase
    {
        public List<BlockReplicationMsg.BLRVMOpReq> operations { get; set; }
    }

    public class AuxcopyOption : ProcessingInfoBase
    {
        public bool allCopies { get; set; }
        public bool useMaximumStreams { get; set; }
    }

    public class MediaBkpOption : ProcessingInfoBase
    {
        public AuxcopyOption auxcopyJobOption { get; set; }
    }

    /// <summary>The backup options of a job (the same element as BackupOpts).</summary>
    public class BackupOption : BackupOpts
    {
    }

    public class ReplicationOverrideOptions : ProcessingInfoBase
    {
        public int pairId { get; set; }
        public VMWAdvancedRestoreOptions advancedRestoreOptions { get; set; }
    }

    public class UpdateReplicationOverrideOptionsReq : ProcessingInfoBase
    {
        public List<ReplicationOverrideOptions> updateOverrideOptionsReq { get; set; }
    }

    public class ReplicationTaskInfo : ProcessingInfoBase
    {
        public int pairId { get; set; }
        public TaskInfo taskInfo { get; set; }
    }

    public class UpdateReplicationTaskInfoReq : ProcessingInfoBase
    {
        public List<ReplicationTaskInfo> replicationTaskInfo { get; set; }
    }

    public class ReplicationGroupListResp : ProcessingInfoBase
    {
        public List<CvEntitiesMsg.ReplicationGroupEntity> replicationGroups { get; set; }
    }

    public class VMProvisioningOption : ProcessingInfoBase
    {
        public int operationType { get; set; }
        public IdaMsg.HedVigDatastoreInfo datastore { get; set; }
    }

    public class GetTaskListReq : ProcessingInfoBase
    {
        public int taskType { get; set; }
        public int vAppId { get; set; }
    }

    public class GetTaskListResp : ProcessingInfoBase
    {
        public List<TaskInfo> taskDetail { get; set; }
    }

    public class GetTaskDetailReq : ProcessingInfoBase
    {
        public int taskId { get; set; }
    }

    public class SvcGetTaskDetailReq : ProcessingInfoBase
    {
        public GetTaskDetailReq taskReq { get; set; }
    }
}
