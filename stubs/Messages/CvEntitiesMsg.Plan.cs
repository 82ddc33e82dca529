// Stand-in for the product's entity message library CvEntitiesMsg (outside code): the entities
// the plan engine uses.
namespace CvEntitiesMsg
{
    /// <summary>Kinds of entity. Names the code gives the same kind share a value.</summary>
    public enum EntityType
    {
        ENT_CLIENT = 3, OptivanType_client = 3,
        TYPE_AGENT = 4,
        ENTITY_SUBCLIENT = 7, TYPE_SUBCLIENT = 7,
        TYPE_SCHEDULE = 9,
        ENTITY_USER = 13,
        TYPE_STORAGEPOLICY = 17,
        ClientGroup = 28,
        TYPE_SCHEDULE_POLICY = 35,
        TYPE_RESOURCEPOOL = 90,
        TYPE_CONFIG_POLICY_SCHEDULE = 104,
        StorageRules = 158, StoreRule = 158,
        OptivanType_optaWorkDone = 159
    }

    public enum SubclientType
    {
        KINDWINFILESYSTEM = 1,
        KINDLEUNIXFILESYSTEM = 2,
        KINDLESETYPE_DB = 3,
        KINDCLOUDSTORAGESYSTEM = 4
    }

    public enum ScheduleKind
    {
        SKIND_Backup = 1,
        SKIND_BACKUP_COPY = 2,
        SKIND_SNAP = 3
    }

    public enum ResourcePoolKind
    {
        KINDDISASTERROLE = 1,
        kFeaturesRole = 2,
        KINDACCESSPOLICYOBJECT = 3
    }

    public class PlanEntity : ProcessingInfoBase
    {
        public int planId { get; set; }
        public string planName { get; set; }
    }

    public class EntityLevel : ProcessingInfoBase
    {
        public EntityType _type_ { get; set; }
    }

    public class SubclientPolicyEntity : ProcessingInfoBase
    {
        public int subclientPolicyId { get; set; }
        public string subclientPolicyName { get; set; }
    }

    public class SubClientEntity : ProcessingInfoBase
    {
        public int subclientId { get; set; }
        public string subclientName { get; set; }
    }

    public class UserGroupEntity : ProcessingInfoBase
    {
        public int userGroupId { get; set; }
        public string userGroupName { get; set; }
    }

    public class ExternalUserGroupEntity : ProcessingInfoBase
    {
        public int groupId { get; set; }
        public string externalGroupName { get; set; }
        public int providerId { get; set; }
    }

    public class StoragePolicyEntity : ProcessingInfoBase
    {
        public int storagePolicyId { get; set; }
        public string storagePolicyName { get; set; }
    }

    public class RegionEntity : ProcessingInfoBase
    {
        public int regionId { get; set; }
        public string regionName { get; set; }
    }

    public class TagEntity : ProcessingInfoBase
    {
        public int tagId { get; set; }
        public string tagName { get; set; }
    }
}
