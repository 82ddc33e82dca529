// Stand-in for the product's application message library AppMsg (outside code): the subclient
// policy, storage policy and pseudo client messages the plan engine uses.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace AppMsg
{
    /// <summary>How a list in a request changes the list it names.</summary>
    public enum ListOperationType
    {
        LIST_MODIFY = 5,
        LIST_ADD = 1, ADD = 1,
        RESET = 2, Replace = 2, OVERWRITE = 2, LIST_REPLACE = 2,
        delList = 3, DELETE = 3, LOPT_REMOVE = 3,
        CLEAR = 4
    }

    public enum PlanRestrictions : uint
    {
        ISSEALED_PROTECTBACKUPPLAN = 1
    }

    public enum FlagEnum
    {
        No = 0, NO = 0,
        Yes = 1, YES = 1, YES_VAL = 1,
        UNSET = 2
    }

    public class SubClientContents : ProcessingInfoBase
    {
        private string _path;
        private string _excludePath;

        public string path { get => _path; set { _path = value; ispathSet = true; } }
        public bool ispathSet { get; private set; }
        public string excludePath { get => _excludePath; set { _excludePath = value; isexcludePathSet = true; } }
        public bool isexcludePathSet { get; private set; }
        public string includePath { get; set; }
    }

    public class DiskCleanupRules : ProcessingInfoBase
    {
        public bool enableArchivingWithRules { get; set; }
        public int fileAccessTimeOlderThan { get; set; }
        public int fileModifiedTimeOlderThan { get; set; }
        public int fileSizeGreaterThan { get; set; }
    }

    public class EdgeSubclientPolicyProp : ProcessingInfoBase
    {
        public long quotaInBytes { get; set; }
    }

    /// <summary>A file system subclient's properties: its retention and archive rules.</summary>
    public class FSSubclientProp : ProcessingInfoBase
    {
        public BackupConfiguration backupConfiguration { get; set; }
        private bool _archiverRetention;
        private int _archiverRetentionMode;
        private int _extendRetentionForNDays;
        private bool _backupRetention;
        private int _backupRetentionMode;
        private int _afterDeletionKeepItemsForNDays;
        private int _olderFileVersionsMode;
        private int _keepOlderVersionsForNDays;
        private int _keepVersions;
        private int _retainPerDayPeriod;
        private int _retainPerWeekPeriod;
        private int _retainPerMonthPeriod;
        private DiskCleanupRules _diskCleanupRules;
        private bool _backupSystemState;
        private bool _useVSSForSystemState;
        private bool _backupSystemStateforFullBkpOnly;

        public bool archiverRetention { get => _archiverRetention; set { _archiverRetention = value; isarchiverRetentionSet = true; } }
        public bool isarchiverRetentionSet { get; set; }
        public int archiverRetentionMode { get => _archiverRetentionMode; set { _archiverRetentionMode = value; isarchiverRetentionModeSet = true; } }
        public bool isarchiverRetentionModeSet { get; set; }
        public int extendRetentionForNDays { get => _extendRetentionForNDays; set { _extendRetentionForNDays = value; isextendRetentionForNDaysSet = true; } }
        public bool isextendRetentionForNDaysSet { get; set; }
        public bool backupRetention { get => _backupRetention; set { _backupRetention = value; isbackupRetentionSet = true; } }
        public bool isbackupRetentionSet { get; set; }
        public int backupRetentionMode { get => _backupRetentionMode; set { _backupRetentionMode = value; isbackupRetentionModeSet = true; } }
        public bool isbackupRetentionModeSet { get; set; }
        public int afterDeletionKeepItemsForNDays { get => _afterDeletionKeepItemsForNDays; set { _afterDeletionKeepItemsForNDays = value; isafterDeletionKeepItemsForNDaysSet = true; } }
        public bool isafterDeletionKeepItemsForNDaysSet { get; set; }
        public int olderFileVersionsMode { get => _olderFileVersionsMode; set { _olderFileVersionsMode = value; isolderFileVersionsModeSet = true; } }
        public bool isolderFileVersionsModeSet { get; set; }
        public int keepOlderVersionsForNDays { get => _keepOlderVersionsForNDays; set { _keepOlderVersionsForNDays = value; iskeepOlderVersionsForNDaysSet = true; } }
        public bool iskeepOlderVersionsForNDaysSet { get; set; }
        public int keepVersions { get => _keepVersions; set { _keepVersions = value; iskeepVersionsSet = true; } }
        public bool iskeepVersionsSet { get; set; }
        public int retainPerDayPeriod { get => _retainPerDayPeriod; set { _retainPerDayPeriod = value; isretainPerDayPeriodSet = true; } }
        public bool isretainPerDayPeriodSet { get; set; }
        public int retainPerWeekPeriod { get => _retainPerWeekPeriod; set { _retainPerWeekPeriod = value; isretainPerWeekPeriodSet = true; } }
        public bool isretainPerWeekPeriodSet { get; set; }
        public int retainPerMonthPeriod { get => _retainPerMonthPeriod; set { _retainPerMonthPeriod = value; isretainPerMonthPeriodSet = true; } }
        public bool isretainPerMonthPeriodSet { get; set; }
        public DiskCleanupRules diskCleanupRules { get => _diskCleanupRules; set { _diskCleanupRules = value; isdiskCleanupRulesSet = true; } }
        public bool isdiskCleanupRulesSet { get; set; }
        public EdgeSubclientPolicyProp edgeSubclientPolicyProp { get; set; }
        public bool backupSystemState { get => _backupSystemState; set { _backupSystemState = value; isbackupSystemStateSet = true; } }
        public bool isbackupSystemStateSet { get; private set; }
        public bool useVSSForSystemState { get => _useVSSForSystemState; set { _useVSSForSystemState = value; isuseVSSForSystemStateSet = true; } }
        public bool isuseVSSForSystemStateSet { get; private set; }
        public bool backupSystemStateforFullBkpOnly { get => _backupSystemStateforFullBkpOnly; set { _backupSystemStateforFullBkpOnly = value; isbackupSystemStateforFullBkpOnlySet = true; } }
        public bool isbackupSystemStateforFullBkpOnlySet { get; private set; }
    }

    public class SubClientInfo : ProcessingInfoBase
    {
        public CvEntitiesMsg.PlanEntity planEntity { get; set; }
        public SubClientCommonProp commonProperties { get; set; }
        public ListOperationType vmContentOperationType { get; set; }
        public VMSubClientEntity vmContent { get; set; }
        public ListOperationType vmFilterOperationType { get; set; }
        public VMSubClientEntity vmFilter { get; set; }
        public SubClientEntity subClientEntity { get; set; }
        public List<SubClientContents> content { get; set; }
        public ListOperationType fsContentOperationType { get; set; }
        public ListOperationType fsExcludeFilterOperationType { get; set; }
        public ListOperationType fsIncludeFilterOperationType { get; set; }
        public FSSubclientProp fsSubClientProp { get; set; }
    }

    public class BackupSetInfo : ProcessingInfoBase
    {
        public List<SubClientInfo> subClientList { get; set; }
    }

    /// <summary>A plan's subclient policy for the file systems of one idatype.</summary>
    public class SubClientPolicy : ProcessingInfoBase
    {
        public int idatype { get; set; }
        public SubclientPolicyEntity subclientPolicyEntity { get; set; }
        public BackupSetInfo subClientPolicy { get; set; }
    }

    public class SubClientPoliciesInfo : ProcessingInfoBase
    {
        public BackupSetInfo subClientPolicy { get; set; }
    }

    public class GetSubClientPolicyInfoRequest : ProcessingInfoBase
    {
        public SubclientPolicyEntity subclientPolicyEntity { get; set; }
    }

    public class GetSubClientPolicyInfoResponse : ProcessingInfoBase
    {
        public SubClientPoliciesInfo subClientPoliciesInfo { get; set; }
    }

    public class UpdateSubClientPropertiesRequest : ProcessingInfoBase
    {
        /// <summary>By default one subclient entity, to be named by the sender.</summary>
        public Associations association { get; set; } = new Associations { entity = new List<GenericEntity> { new GenericEntity() } };
        public SubClientInfo subClientProperties { get; set; }
    }

    public class UpdateSubClientPropertiesResponse : ProcessingInfoBase
    {
        public List<GenericEntityResponse> response { get; set; }
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public class RetentionRules : ProcessingInfoBase
    {
        private ExtendedRetentionRule _extendedRetentionRuleOne;
        private ExtendedRetentionRule _extendedRetentionRuleTwo;
        private ExtendedRetentionRule _extendedRetentionRuleThree;

        public long retainBackupDataForDays { get; set; }
        public int retainBackupDataForCycles { get; set; }
        public long retainArchiverDataForDays { get; set; }
        public int jobs { get; set; }
        public RetentionFlags retentionFlags { get; set; }
        public ExtendedRetentionRule extendedRetentionRuleOne { get => _extendedRetentionRuleOne; set { _extendedRetentionRuleOne = value; isextendedRetentionRuleOneSet = true; } }
        public bool isextendedRetentionRuleOneSet { get; private set; }
        public ExtendedRetentionRule extendedRetentionRuleTwo { get => _extendedRetentionRuleTwo; set { _extendedRetentionRuleTwo = value; isextendedRetentionRuleTwoSet = true; } }
        public bool isextendedRetentionRuleTwoSet { get; private set; }
        public ExtendedRetentionRule extendedRetentionRuleThree { get => _extendedRetentionRuleThree; set { _extendedRetentionRuleThree = value; isextendedRetentionRuleThreeSet = true; } }
        public bool isextendedRetentionRuleThreeSet { get; private set; }
    }

    public class StoragePolicyCopyInfo : ProcessingInfoBase
    {
        private StoragePolicyCopyEntity _sourceCopy;
        private CVDate _startTime;
        private FlagEnum _isSnapCopy;
        private FlagEnum _isMirrorCopy;

        public string copyName { get; set; }
        public FlagEnum isDefault { get; set; }
        public RetentionRules retentionRules { get; set; }
        public StoragePolicyCopyEntity StoragePolicyCopy { get; set; }
        public StoragePolicyEntity useGlobalPolicy { get; set; }
        public StoragePolicyCopyEntity sourceCopy { get => _sourceCopy; set { _sourceCopy = value; issourceCopySet = true; } }
        public bool issourceCopySet { get; private set; }
        public CVDate startTime { get => _startTime; set { _startTime = value; isstartTimeSet = true; } }
        public bool isstartTimeSet { get; private set; }
        public FlagEnum isSnapCopy { get => _isSnapCopy; set { _isSnapCopy = value; isisSnapCopySet = true; } }
        public bool isisSnapCopySet { get; private set; }
        public FlagEnum isMirrorCopy { get => _isMirrorCopy; set { _isMirrorCopy = value; isisMirrorCopySet = true; } }
        public bool isisMirrorCopySet { get; private set; }
        public CopyType copyType { get; set; }
        public SelectiveCopyRules selectiveCopyRules { get; set; }
        public DedupeFlags dedupeFlags { get; set; }
        public StoragePolicyCopyExtendedFlags extendedFlags { get; set; }
        public List<CopyAppRegionMap> regionMap { get; set; }
        public List<MMSMArrayReplicaPair> replPairList { get; set; }
    }

    public class StoragePolicyInfoResp : ProcessingInfoBase
    {
        public bool enableBackupCopy { get; set; }
        public StoragePolicyEntity storagePolicy { get; set; }
        public List<StoragePolicyCopyInfo> copy { get; set; }
    }

    public class CreateStoragePolicyReq : ProcessingInfoBase
    {
        public string storagePolicyName { get; set; }
        public string description { get; set; }
        public List<StoragePolicyCopyInfo> copy { get; set; }
    }

    public class CreateStoragePolicyResp : ProcessingInfoBase
    {
        public Error error { get; set; }
        public StoragePolicyEntity storagePolicy { get; set; }
    }

    public class DeleteStoragePolicyReq : ProcessingInfoBase
    {
        public StoragePolicyEntity storagePolicy { get; set; }
    }

    public class DeleteStoragePolicyResp : ProcessingInfoBase
    {
        public Error error { get; set; }
    }

    public enum ClientType
    {
        CLIENT_TYPE_EDGE_DRIVE_OS_CLIENT = 19,
        VIRTUAL_SERVER_CLIENT = 12,
        SQL_REPLICATION = 14,
        SHAREPOINT_CLIENT = 15,
        CLOUD_APPS_CLIENT = 15 + 2,
        eCVPseudoAWS = 40,
        eCVPseudoAzure = 41
    }

    public class PseudoClientsInfo : ProcessingInfoBase
    {
        private IdaInfo idaInfoValue;
        public ApiMsg.EdgeDrivePseudoClientProperties edgeDrivePseudoClientProperties { get; set; }
        public ClientType clientType { get; set; }
        public ClientAppType clientAppType { get; set; }
        public VirtualServerClientProperties virtualServerClientProperties { get; set; }
        public List<ClientCustomAttribute> customAttributes { get; set; }
        public NonNDMPClientProperties nonNDMPClientProperties { get; set; }
        public IdaInfo idaInfo { get => idaInfoValue; set { idaInfoValue = value; isidaInfoSet = true; } }
        public bool isidaInfoSet { get; private set; }
        public SubClientInfo subclientInfo { get; set; }
    }

    public class CreatePseudoClientRequest : ProcessingInfoBase
    {
        public GenericEntity entity { get; set; }
        public ClientType clientType { get; set; }
        public PseudoClientsInfo clientInfo { get; set; }
        public string description { get; set; }
    }

    public class CreatePseudoClientResponse : ProcessingInfoBase
    {
        public GenericEntityResponse response { get; set; }
    }

    public class ConfigureEdgeAnalyticsReq : ProcessingInfoBase
    {
        public ClientEntity indexServer { get; set; }
    }

    public class ConfigureEdgeAnalyticsResp : ProcessingInfoBase
    {
        public Error error { get; set; }
        public ClientEntity indexServer { get; set; }
    }
}
