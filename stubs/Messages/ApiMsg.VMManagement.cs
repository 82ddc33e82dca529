// Stand-in for the product's API message library ApiMsg (outside code): the replication group,
// DR group (virtual app), hypervisor proxy, cloud director and VM group messages of the VM management handler.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace ApiMsg
{
    public class ProxyInfoResp : ProcessingInfoBase
    {
        public List<GenericEntity> entity { get; set; }
    }

    public class UpdateProxyInfoReq : ProcessingInfoBase
    {
        public List<GenericEntity> entity { get; set; }
    }

    public class GetPlanDetailsResp : ProcessingInfoBase
    {
        public PlanInfo plan { get; set; }
    }

    public class PlanReplicationTargets : ProcessingInfoBase
    {
        public List<TMMsgMsg.TaskInfo> taskInfo { get; set; }
    }

    /// <summary>Guest credentials of a replication group's VMs: a user and password, or a saved credential.</summary>
    public class VMGuestCredentials : ProcessingInfoBase
    {
        private CommonMsg.UserPassword userPasswordValue;
        private CredentialEntity credentialEntityValue;
        public CommonMsg.UserPassword userPassword { get => userPasswordValue; set { userPasswordValue = value; isuserPasswordSet = true; } }
        public bool isuserPasswordSet { get; private set; }
        public CredentialEntity credentialEntity { get => credentialEntityValue; set { credentialEntityValue = value; iscredentialEntitySet = true; } }
        public bool iscredentialEntitySet { get; private set; }
    }

    public class ReplicationGroupInfo : ProcessingInfoBase
    {
        private VMGuestCredentials vmGuestCredentialsValue;
        public ReplicationGroupEntity replicationGroup { get; set; }
        public TMMsgMsg.ReplicationType type { get; set; }
        public AppMsg.SubClientInfo sourceInfo { get; set; }
        public PlanInfo replicationInfo { get; set; }
        public VMGuestCredentials vmGuestCredentials { get => vmGuestCredentialsValue; set { vmGuestCredentialsValue = value; isvmGuestCredentialsSet = true; } }
        public bool isvmGuestCredentialsSet { get; private set; }
    }

    public class CreateReplicationGroupReq : ProcessingInfoBase
    {
        public ReplicationGroupInfo replicationGroupInfo { get; set; }
    }

    public class CreateReplicationGroupResp : ProcessingInfoBase
    {
        public ReplicationGroupEntity replicationGroup { get; set; }
    }

    public enum ReplicationGroupContentOpType
    {
        NONE = 0,
        BLOCKLEVEL_ADD = 1,
        BLOCKLEVEL_DEL = 2
    }

    public enum CredentialOperationType
    {
        CRED_OP_ADD = 1,
        CRED_OP_REMOVE = 2
    }

    public class ReplicationGroupDetails : ProcessingInfoBase
    {
        private List<BlockReplicationMsg.BlockReplicationInfo> siteInfoValue;
        private BlockReplicationMsg.BLRRecoveryOptions blrRecoveryOptsValue;
        private VMGuestCredentials vmGuestCredentialsValue;
        public ReplicationGroupEntity replicationGroup { get; set; }
        public TMMsgMsg.ReplicationType type { get; set; }
        public ReplicationGroupContentOpType repGroupContentOpType { get; set; }
        public List<TMMsgMsg.VMWAdvancedRestoreOptions> replicationGroupContent { get; set; }
        public List<BlockReplicationMsg.BlockReplicationInfo> siteInfo { get => siteInfoValue; set { siteInfoValue = value; issiteInfoSet = true; } }
        public bool issiteInfoSet { get; private set; }
        public BlockReplicationMsg.BLRRecoveryOptions blrRecoveryOpts { get => blrRecoveryOptsValue; set { blrRecoveryOptsValue = value; isblrRecoveryOptsSet = true; } }
        public bool isblrRecoveryOptsSet { get; private set; }
        public VMGuestCredentials vmGuestCredentials { get => vmGuestCredentialsValue; set { vmGuestCredentialsValue = value; isvmGuestCredentialsSet = true; } }
        public bool isvmGuestCredentialsSet { get; private set; }
    }

    public class GetReplicationGroupResp : ProcessingInfoBase
    {
        public PlanInfo replicationInfo { get; set; }
        public ReplicationGroupDetails replicationGroupDetails { get; set; }
    }

    public class ModifyReplicationGroupReq : ProcessingInfoBase
    {
        public ReplicationGroupDetails replicationGroupDetails { get; set; }
    }

    public class ModifyReplicationGroupResp : ProcessingInfoBase
    {
        public ReplicationGroupEntity replicationGroup { get; set; }
    }

    public enum ReplicationGroupOpType
    {
        TEST_FAILOVER = 1,
        FAILOVER = 2,
        FAILBACK = 3,
        PLANNEDFAILOVER = 4,
        UNDOFAILOVER = 5,
        UNDOFAILBACK = 6,
        UNDOPLANNEDFAILBACK = 7,
        FAILBACK_PLANNEDFAILOVER = 8,
        FAILOVER_INPLACE = 9,
        FAILBACK_INPLACE = 10,
        REPLICATION_ENABLE = 11,
        REPLICATION_DISABLE = 12
    }

    public class ReplicationGroupJobs : ProcessingInfoBase
    {
        public List<string> jobIds { get; set; }
    }

    public class ReplicationGroupOperationResp : ProcessingInfoBase
    {
        public List<ReplicationGroupJobs> repGroupJobIds { get; set; }
    }

    public class ReplicationGroupOperationReq : ProcessingInfoBase
    {
        public List<ReplicationGroupEntity> replicationGroups { get; set; }
    }

    public class DrEntities
    {
        public enum VM_VENDORS_NAMES
        {
            vendor_hyperv = 2
        }
    }

    public class VirtualAppFilters : ProcessingInfoBase
    {
        public IdaMsg.VAppOperation operationType { get; set; }
        public IdaMsg.VappVersionType version { get; set; }
    }

    public class GetVirtualAppReq : ProcessingInfoBase
    {
        public VirtualAppFilters filters { get; set; }
        public bool deep { get; set; }
        public int vappId { get; set; }
    }

    public enum VirtualAppAction
    {
        Create = 1,
        Modify = 2,
        Delete = 3
    }

    public class VirtualApp : ProcessingInfoBase
    {
        public VirtualAppEntity vAppEntity { get; set; }
        public IdaMsg.VappVersionType version { get; set; }
        public IdaMsg.VAppOperation operationType { get; set; }
    }

    public class GetVirtualAppResp : ProcessingInfoBase
    {
        public GenericResp resp { get; set; }
        public List<VirtualApp> vApp { get; set; }
    }

    public class VirtualAppReq : ProcessingInfoBase
    {
        public VirtualAppAction action { get; set; }
        public VirtualApp vApp { get; set; }
    }

    public class VirtualAppResp : ProcessingInfoBase
    {
        public GenericResp resp { get; set; }
        public VirtualAppEntity vAppEntity { get; set; }
    }

    public class VirtualAppJobDetailsReq : ProcessingInfoBase
    {
        public int jobId { get; set; }
        public int replicationId { get; set; }
        public VirtualAppEntity entity { get; set; }
        public ClientEntity client { get; set; }
    }

    public class VirtualAppJobDetailsResp : ProcessingInfoBase
    {
        public GenericResp resp { get; set; }
        public int totalJobs { get; set; }
        public int failedJobs { get; set; }
    }

    public class AutoFailoverOpReq : ProcessingInfoBase
    {
        public VirtualAppEntity entity { get; set; }
    }

    public enum VCDContentOperationType
    {
        VCDContentAdd = 1,
        VCDContentModify = 2,
        VCDContentRemove = 3
    }

    /// <summary>One cloud director object (organization, VDC, vApp) to protect.</summary>
    public class VCDContent : ProcessingInfoBase
    {
        private VirtualServerMsg.VSObjType contentTypeValue;
        public string contentGUID { get; set; }
        public string contentDisplayName { get; set; }
        public VirtualServerMsg.VSObjType contentType { get => contentTypeValue; set { contentTypeValue = value; iscontentTypeSet = true; } }
        public bool iscontentTypeSet { get; private set; }
    }

    public class VCDContentDetail : ProcessingInfoBase
    {
        public SubClientEntity vmGroup { get; set; }
        public PlanEntity plan { get; set; }
        public List<VCDContent> VCDContent { get; set; }
        public bool backupActivity { get; set; } = true;
    }

    public class VCloudDirectorContentManageRequest : ProcessingInfoBase
    {
        private VCDContentOperationType opTypeValue;
        private List<VCDContentDetail> contentsAssocValue;
        public VCDContentOperationType opType { get => opTypeValue; set { opTypeValue = value; isopTypeSet = true; } }
        public bool isopTypeSet { get; private set; }
        public List<VCDContentDetail> contentsAssoc { get => contentsAssocValue; set { contentsAssocValue = value; iscontentsAssocSet = true; } }
        public bool iscontentsAssocSet { get; private set; }
        public ClientEntity virtulizationClient { get; set; }
    }

    public class VCloudDirectorContentManageResponse : ProcessingInfoBase
    {
        public GenericResp response { get; set; }
        public List<VCDContentDetail> content { get; set; }
    }

    public class VCDMetadata : ProcessingInfoBase
    {
        public ClientEntity hypervisorInfo { get; set; }
        public string keyName { get; set; }
        public string keyValue { get; set; }
        public string objGUID { get; set; }
        public VirtualServerMsg.VSObjType objType { get; set; }
    }

    public class VMGroupInfo : ProcessingInfoBase
    {
        public SubClientEntity vmGroupEntity { get; set; }
        public ClientEntity clientEntity { get; set; }
        public PlanEntity planEntity { get; set; }
        public List<VMSubClientEntity> content { get; set; }
        public List<VMSubClientEntity> filters { get; set; }
    }

    public class VMGroupReq : ProcessingInfoBase
    {
        public VMGroupInfo vmGroupInfo { get; set; }
    }

    public class VMGroupResp : ProcessingInfoBase
    {
        public List<VMGroupInfo> vmGroupInfo { get; set; }
    }
}
