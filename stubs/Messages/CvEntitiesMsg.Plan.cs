// Stand-in for the product's entity message library CvEntitiesMsg (outside code): the entities
// the plan engine uses.
namespace CvEntitiesMsg
{
    /// <summary>Kinds of entity. Names the code gives the same kind share a value.</summary>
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
        private int planIdValue;
        public int planId { get => planIdValue; set { planIdValue = value; isplanIdSet = true; } }
        public bool isplanIdSet { get; private set; }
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

    public class ExternalUserGroupEntity : ProcessingInfoBase
    {
        public int groupId { get; set; }
        public string externalGroupName { get; set; }
        public int providerId { get; set; }
    }

    public class StoragePolicyEntity : ProcessingInfoBase
    {
        private int _storagePolicyId;
        private string _storagePolicyName;

        public int storagePolicyId { get => _storagePolicyId; set { _storagePolicyId = value; isstoragePolicyIdSet = true; } }
        public bool isstoragePolicyIdSet { get; private set; }
        public string storagePolicyName { get => _storagePolicyName; set { _storagePolicyName = value; isstoragePolicyNameSet = true; } }
        public bool isstoragePolicyNameSet { get; private set; }
    }

    public class RegionEntity : ProcessingInfoBase
    {
        public int regionId { get; set; }
        public string regionName { get; set; }
        public string displayName { get; set; }
    }

    public class TagEntity : ProcessingInfoBase
    {
        public int tagId { get; set; }
        public string tagName { get; set; }
    }
}
