// Stand-in for the product's REST message library ApiMsg (outside code): the plan messages the
// plan engine uses.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace ApiMsg
{
    /// <summary>
    /// The parts of a plan. The file system subclient policies are 256 (Windows), 512 (Linux)
    /// and 1024 (Mac); their content, retention and archive rule components follow 65536.
    /// </summary>
    public enum PlanEntities
    {
        Storage = 1,
        PLAN_STORAGE_POLICY = 2, storagePolicyId = 2,
        Client = 4,
        Users = 8,
        Subclient = 16,
        ePlanEntity_Options = 32,
        StorageRules = 64,
        EntityRules = 128,
        Subclient3 = 256,
        Subclient4 = 512,
        Subclient5 = 1024,
        PlanEntity_ClientGroup = 2048,
        EdgeDrive = 4096,
        ePlanEntity_EDisc_AnalyticsEngine = 8192,
        FileSystem = 16384,
        CollectFile = 32768,
        Content2ContentIndexing = 65536,
        ExchangeMBArchiving = 65537,
        ExchangeMBRetention = 65538,
        ExchangeMBCleanup = 65539,
        ExchangeMBJournal = 65540,
        EntityExtraction = 65541,
        ContentConfig = 65542,
        CACSBackup = 65543,
        CACSCleanup = 65544,
        CACSRetention = 65545,
        Office365MBArchiving = 65546,
        Office365MBRetention = 65547,
        Office365MBCleanup = 65548,
        Subclient3Retention = 65549, SUBCLIENT_RETENTION_WIN = 65549,
        Subclient4Retention = 65550, SUBCLIENT_RETENTION_LIN = 65550,
        Subclient5Retention = 65551, SUBCLIENT_RETENTION_MAC = 65551,
        Subclient3Content = 65552, SUBCLIENT_CONTENT_WIN = 65552,
        Subclient4Content = 65553, SUBCLIENT_CONTENT_LIN = 65553,
        Subclient5Content = 65554, SUBCLIENT_CONTENT_MAC = 65554,
        Subclient3ArcRules = 65555, SUBCLIENT_ARCRULES_WIN = 65555,
        Subclient4ArcRules = 65556, SUBCLIENT_ARCRULES_LIN = 65556,
        Schedule = 131072
    }

    public enum PlanSubtype
    {
        ANY = 0, _NONE = 0,
        CVPlanNULL = 1,
        CVPlanArchiver = 2,
        CVPlanDLO = 3,
        CVPlanDataClassification = 4,
        CVPlanDatabase = 5, SQL_SERVER = 5,
        CVPlanDynamics365 = 6,
        CVPlanExchangeJournal = 7,
        CVPlanExchangeUser = 8,
        CVPlanFSIBMiVTL = 9,
        CVPlanServer = 10,
        CVPlanLaptop = 11, LAPTOP = 11, cvEdgePlan = 11,
        CVPlanOffice365 = 12,
        CVPlanServer2 = 13,
        CVPlanSnap = 14,
        CVPlanVSAReplication = 15,
        CVPlanVSAServer = 16,
        EDiscovery = 17,
        Agent = 18,
        Generic = 19,
        BASIC_LOCAL = 20,
        BASIC_EXT_DEDUP = 21,
        ADVANCED_PLAN4 = 22
    }

    public enum PlanClass
    {
        cvUnknownPlanEntity = 0,
        BACKUP_PLAN = 1,
        VIRTUAL = 2
    }

    public enum PlanType
    {
        ANY = 0,
        SERVER = 1,
        DATA_PROTECTION = 2,
        REPLICATION = 3, cvReplication = 3,
        SYNTHETIC_FULL = 4
    }

    /// <summary>
    /// Whether a derived plan may set an entity itself (none) or must take its base plan's
    /// (enforced).
    /// </summary>
    public enum PlanEntityOverride
    {
        PLAN_ENTITITY_OVERRIDE_NONE = 0, None = 0, ePlanEntity_NoOverride = 0, SPEC_AUTHORIZED = 0,
        OVERRIDE_ENFORCED = 1, ePlanEntity_Override = 1, SPEC_RESTRICTED = 1
    }

    public class EntityProperties : ProcessingInfoBase
    {
        public bool definesEntity { get; set; }
        public PlanEntityOverride overrideEntity { get; set; }
    }

    public class PlanSummary : ProcessingInfoBase
    {
        public CvEntitiesMsg.PlanStatus planStatusFlag { get; set; }
        private PlanSubtype _subtype;
        private PlanAddons _addons;

        public PlanEntity plan { get; set; }
        public PlanEntity parent { get; set; }
        public PlanSubtype subtype { get => _subtype; set { _subtype = value; issubtypeSet = true; } }
        public bool issubtypeSet { get; set; }
        public uint restrictions { get; set; }
        public int rpoInMinutes { get; set; }
        public int slaInterval { get; set; }
        public PlanType type { get; set; }
        public string description { get; set; }
        public UserEntity planOwner { get; set; }
        public PlanAddons addons { get => _addons; set { _addons = value; isaddonsSet = true; } }
        public bool isaddonsSet { get; private set; }
    }

    public class InheritanceRules : ProcessingInfoBase
    {
        public bool isSealed { get; set; }
        public List<PlanEntities> enforcedEntities { get; set; }
        public List<PlanEntities> privateEntities { get; set; }
    }

    public class UpdatePlanInheritanceRules : ProcessingInfoBase
    {
        public bool isSealed { get; set; }
        public AppMsg.ListOperationType enforcedEntitiesOperationType { get; set; }
        public List<PlanEntities> enforcedEntities { get; set; }
        public AppMsg.ListOperationType privateEntitiesOperationType { get; set; }
        public List<PlanEntities> privateEntities { get; set; }
    }

    public class PlanDefinition : ProcessingInfoBase
    {
        public PlanSubtype basePlanSubtype { get; set; }
        public List<PlanEntities> required { get; set; }
        public List<PlanEntities> forbidden { get; set; }
        public List<PlanEntities> possible { get; set; }
    }

    public class PlanUser : ProcessingInfoBase
    {
        public UserEntity user { get; set; }
        public UserGroupEntity userGroup { get; set; }
        public ExternalUserGroupEntity externalUserGroup { get; set; }
    }

    public class PlanUsers : ProcessingInfoBase
    {
        public List<PlanUser> users { get; set; }
    }

    public class UpdatePlanUsers : ProcessingInfoBase
    {
        public AppMsg.ListOperationType userOperationType { get; set; }
        public List<PlanUser> users { get; set; }
    }

    public class CategoryPermission : ProcessingInfoBase
    {
        public uint permissionId { get; set; }
    }

    public class CategoryPermissionList : ProcessingInfoBase
    {
        public List<CategoryPermission> categoriesPermissionList { get; set; }
    }

    public class PlanFeature : ProcessingInfoBase
    {
        public CategoryPermissionList categoryPermission { get; set; }
    }

    public class PlanFeatures : ProcessingInfoBase
    {
        public PlanFeature feature { get; set; }
    }

    /// <summary>
    /// A plan's backup content: one subclient policy entry per operating system (idatype), and
    /// whether the plan defines each one and its parts itself.
    /// </summary>
    public class PlanContent : ProcessingInfoBase
    {
        public List<AppMsg.SubClientPolicy> backupContent { get; set; }
        public EntityProperties definesSubclientWin { get; set; }
        public EntityProperties definesSubclientLin { get; set; }
        public EntityProperties definesSubclientMac { get; set; }
        public EntityProperties definesSubclientContentWin { get; set; }
        public EntityProperties definesSubclientContentLin { get; set; }
        public EntityProperties definesSubclientContentMac { get; set; }
        public EntityProperties definesSubclientRetentionWin { get; set; }
        public EntityProperties definesSubclientRetentionLin { get; set; }
        public EntityProperties definesSubclientRetentionMac { get; set; }
        public EntityProperties definesSubclientArcRulesWin { get; set; }
        public EntityProperties definesSubclientArcRulesLin { get; set; }
    }

    public class UpdatePlanContent : ProcessingInfoBase
    {
        private EntityProperties _definesSubclientWin;
        private EntityProperties _definesSubclientLin;
        private EntityProperties _definesSubclientMac;

        public List<AppMsg.SubClientPolicy> backupContent { get; set; }
        public EntityProperties definesSubclientWin { get => _definesSubclientWin; set { _definesSubclientWin = value; isdefinesSubclientWinSet = true; } }
        public bool isdefinesSubclientWinSet { get; set; }
        public EntityProperties definesSubclientLin { get => _definesSubclientLin; set { _definesSubclientLin = value; isdefinesSubclientLinSet = true; } }
        public bool isdefinesSubclientLinSet { get; set; }
        public EntityProperties definesSubclientMac { get => _definesSubclientMac; set { _definesSubclientMac = value; isdefinesSubclientMacSet = true; } }
        public bool isdefinesSubclientMacSet { get; set; }
        public EntityProperties definesSubclientContentWin { get; set; }
        public EntityProperties definesSubclientContentLin { get; set; }
        public EntityProperties definesSubclientContentMac { get; set; }
        public EntityProperties definesSubclientRetentionWin { get; set; }
        public EntityProperties definesSubclientRetentionLin { get; set; }
        public EntityProperties definesSubclientRetentionMac { get; set; }
        public EntityProperties definesSubclientArcRulesWin { get; set; }
        public EntityProperties definesSubclientArcRulesLin { get; set; }
    }

    public class PlanLaptopInfo : ProcessingInfoBase
    {
        public PlanContent content { get; set; }
        public PlanUsers users { get; set; }
        public PlanFeatures features { get; set; }
    }

    public class UpdatePlanLaptopInfo : ProcessingInfoBase
    {
        public UpdatePlanContent content { get; set; }
        public UpdatePlanUsers users { get; set; }
        public PlanFeatures features { get; set; }
    }

    public class EncryptionInfo : ProcessingInfoBase
    {
        public bool encryptData { get; set; }
        public string encryptionCipher { get; set; }
        public int encryptionKeyLength { get; set; }
    }

    public class PlanOptions : ProcessingInfoBase
    {
        private EncryptionInfo _encryptionInfo;

        public EncryptionInfo encryptionInfo { get => _encryptionInfo; set { _encryptionInfo = value; isencryptionInfoSet = true; } }
        public bool isencryptionInfoSet { get; set; }
    }

    public class SetEncryptionInfoReq : ProcessingInfoBase
    {
        public PlanEntity planEntity { get; set; }
        public EncryptionInfo encryptionInfo { get; set; }
    }

    public class PlanDBInfo : ProcessingInfoBase
    {
        public int rpoInMinutes { get; set; }
        public TMMsgMsg.TaskInfo scheduleLog { get; set; }
    }

    public class UpdatePlanDBInfo : ProcessingInfoBase
    {
        public int rpoInMinutes { get; set; }
        public int slaInMinutes { get; set; }
    }

    public class EdiscoveryInfo : ProcessingInfoBase
    {
        public ClientEntity analyticsIndexServer { get; set; }
        public EntityProperties definesAnalyticsIndexServer { get; set; }
    }

    public class UserGroupCapability : ProcessingInfoBase
    {
        public long capabilities { get; set; }
        public UserGroupEntity group { get; set; }
    }

    public class ExternalGroups : ProcessingInfoBase
    {
        public int id { get; set; }
        public string name { get; set; }
        public int umdsProviderId { get; set; }
    }

    public class ExternalGroupCapability : ProcessingInfoBase
    {
        public long capabilities { get; set; }
        public ExternalGroups externalGroup { get; set; }
    }

    public class EdgeDriveAssociation : ProcessingInfoBase
    {
        public ClientEntity clientEntity { get; set; }
        public ClientEntity indexServer { get; set; }
        public StoragePolicyEntity storagePolicy { get; set; }
        public List<UserGroupCapability> userGroupCapabilities { get; set; }
        public List<ExternalGroupCapability> externalGroupCapabilities { get; set; }
    }

    public class EdgeDrivePseudoClientProperties : ProcessingInfoBase
    {
        public EdgeDriveAssociation edgeDriveAssociations { get; set; }
        public AppMsg.EdgeSubclientPolicyProp edgeSubclientPolicyProp { get; set; }
        public SubClientEntity subClientEntity { get; set; }
    }

    public class AdditionalFeatureInfo : ProcessingInfoBase
    {
        public EdgeDrivePseudoClientProperties edgedriveInfo { get; set; }
        public EntityProperties definesEdgeDriveInfo { get; set; }
    }

    public class PlanInternalEntities : ProcessingInfoBase
    {
        public ClientGroupEntity clientGroup { get; set; }
        public UserGroupEntity localUserGroup { get; set; }
    }

    public class PlanRuleInfo : ProcessingInfoBase
    {
        public PlanRuleEntity rule { get; set; }
        public AppMsg.StoragePolicyInfoResp storage { get; set; }
        public int retentionDays { get; set; }
        public int rank { get; set; }
        public RegionList regions { get; set; }
    }

    public class PlanRulesInfoResp : ProcessingInfoBase
    {
        private List<PlanRuleInfo> _rules;

        public GenericResp error { get; set; }
        public List<PlanRuleInfo> rules { get => _rules; set { _rules = value; isrulesSet = true; } }
        public bool isrulesSet { get; private set; }
    }

    public class CreateUpdatePlanRuleReq : ProcessingInfoBase
    {
        public PlanRuleInfo ruleInfo { get; set; }
        public PlanEntity plan { get; set; }
    }

    public enum PlanEntityRuleOperator
    {
        OR = 0,
        AND = 1
    }

    public enum EntityRuleType
    {
        INCLUDE = 0,
        EXCLUDE = 1
    }

    public enum PlanEntityRuleOperation
    {
        SET = 0
    }

    public class PlanEntityRuleInfo : ProcessingInfoBase
    {
        private PlanEntityRuleOperator _serverGroupsOperator;
        private PlanEntityRuleOperator _agentsOperator;
        private EntityRuleType _type;

        public PlanRuleEntity rule { get; set; }
        public List<RegionEntity> regions { get; set; }
        public List<ClientGroupEntity> serverGroups { get; set; }
        public List<AgentTypeEntity> agents { get; set; }
        public List<TagEntity> tags { get; set; }
        public PlanEntityRuleOperator serverGroupsOperator { get => _serverGroupsOperator; set { _serverGroupsOperator = value; isserverGroupsOperatorSet = true; } }
        public bool isserverGroupsOperatorSet { get; set; }
        public PlanEntityRuleOperator agentsOperator { get => _agentsOperator; set { _agentsOperator = value; isagentsOperatorSet = true; } }
        public bool isagentsOperatorSet { get; set; }
        public PlanEntityRuleOperator regionsOperator { get; set; }
        public PlanEntityRuleOperator tagsOperator { get; set; }
        public EntityRuleType type { get => _type; set { _type = value; istypeSet = true; } }
        public bool istypeSet { get; set; }
        public string summary { get; set; }
        public PlanEntityRuleOperation ruleOperation { get; set; }
    }

    public class PlanEntityRulesInfoResp : ProcessingInfoBase
    {
        private PlanEntityRuleOperation _ruleOperation;

        public List<PlanEntityRuleInfo> rules { get; set; }
        public AppMsg.ListOperationType opType { get; set; }
        public PlanEntityRuleOperation ruleOperation { get => _ruleOperation; set { _ruleOperation = value; isruleOperationSet = true; } }
        public bool isruleOperationSet { get; set; }
    }

    public class CreateUpdatePlanEntityRuleReq : ProcessingInfoBase
    {
        public PlanEntityRuleInfo ruleInfo { get; set; }
        public PlanEntity plan { get; set; }
    }

    public class PlanConfigurationPolicy : ProcessingInfoBase
    {
        public PlanEntities planEntity { get; set; }
        public ConfigurationPolicyEntity policy { get; set; }
    }

    /// <summary>An entity a plan made for itself.</summary>
    public class PlanCreatedEntity : ProcessingInfoBase
    {
        public PlanEntities planEntity { get; set; }
        public EntityType entityType { get; set; }
        public int entityId { get; set; }
    }

    public class UpdatePlanSnapInfo : ProcessingInfoBase
    {
        public bool enableBackupCopy { get; set; }
        public int backupCopyRPO { get; set; }
    }

    public class PlanTemplateParameter : ProcessingInfoBase
    {
        public PlanEntities planEntity { get; set; }
        public string value { get; set; }
    }

    public class PlanComponentError : ProcessingInfoBase
    {
        public PlanEntities planEntity { get; set; }
        public EntityLevel entity { get; set; }
        public GenericResp status { get; set; }
    }

    public class PlanInfo : ProcessingInfoBase
    {
        public PlanReplicationTargets replicationTargets { get; set; }
        private PlanSummary _summary;
        private PlanSnapInfo _snapInfo;

        public PlanSummary summary { get => _summary; set { _summary = value; issummarySet = true; } }
        public bool issummarySet { get; private set; }
        public TMMsgMsg.TaskInfo schedule { get; set; }
        public OperationWindow operationWindow { get; set; }
        public OperationWindow fullOperationWindow { get; set; }
        public PlanSnapInfo snapInfo { get => _snapInfo; set { _snapInfo = value; issnapInfoSet = true; } }
        public bool issnapInfoSet { get; private set; }
        public InheritanceRules inheritance { get; set; }
        public PlanLaptopInfo laptop { get; set; }
        public AppMsg.StoragePolicyInfoResp storage { get; set; }
        public EntityProperties definesStorage { get; set; }
        public PlanRulesInfoResp storageRules { get; set; }
        public PlanEntityRulesInfoResp entityRules { get; set; }
        public PlanOptions options { get; set; }
        public PlanDBInfo database { get; set; }
        public EdiscoveryInfo eDiscoveryInfo { get; set; }
        public AdditionalFeatureInfo featureInfo { get; set; }
        public PlanInternalEntities autoCreatedEntities { get; set; }
        public List<PlanConfigurationPolicy> configurationPolicies { get; set; }
    }

    public class UpdatePlanReq : ProcessingInfoBase
    {
        public PlanSummary summary { get; set; }
        public UpdatePlanInheritanceRules inheritance { get; set; }
        public PlanDefinition definition { get; set; }
        public UpdatePlanLaptopInfo laptop { get; set; }
        public AppMsg.StoragePolicyInfoResp storage { get; set; }
        public EntityProperties definesStorage { get; set; }
        public PlanRulesInfoResp storageRules { get; set; }
        public PlanEntityRulesInfoResp entityRules { get; set; }
        public PlanOptions options { get; set; }
        public UpdatePlanDBInfo database { get; set; }
        public EdiscoveryInfo eDiscoveryInfo { get; set; }
        public AdditionalFeatureInfo featureInfo { get; set; }
        public List<PlanConfigurationPolicy> configurationPolicies { get; set; }
        public List<PlanCreatedEntity> createdEntities { get; set; }
        public UpdatePlanSnapInfo snapInfo { get; set; }
        public OperationWindow operationWindow { get; set; }
        public OperationWindow fullOperationWindow { get; set; }
    }

    public class UpdatePlanResp : ProcessingInfoBase
    {
        public PlanInfo plan { get; set; }
        public List<PlanComponentError> errors { get; set; }
    }

    public class CreatePlanReq : ProcessingInfoBase
    {
        public PlanInfo plan { get; set; }
    }

    public class CreatePlanResp : ProcessingInfoBase
    {
        public PlanInfo plan { get; set; }
        public List<PlanComponentError> errors { get; set; }
    }
}
