// Stand-in for the product's entity message library CvEntitiesMsg (outside code): the rule,
// copy, date and task entities the server plan handler uses.
using System.Collections.Generic;

namespace CvEntitiesMsg
{
    public class PlanRuleEntity : ProcessingInfoBase
    {
        public int ruleId { get; set; }
        public string ruleName { get; set; }
    }

    /// <summary>A point in time, in seconds since 1970 (-1: none).</summary>
    public class StoragePolicyCopyEntity : ProcessingInfoBase
    {
        private int _copyId;
        private string _copyName;

        public int storagePolicyId { get; set; }
        public string storagePolicyName { get; set; }
        public int copyId { get => _copyId; set { _copyId = value; iscopyIdSet = true; } }
        public bool iscopyIdSet { get; private set; }
        public string copyName { get => _copyName; set { _copyName = value; iscopyNameSet = true; } }
        public bool iscopyNameSet { get; private set; }
    }

    public class CVDate : ProcessingInfoBase
    {
        public long time { get; set; }
    }

    public class TaskEntity : ProcessingInfoBase
    {
        public uint taskId { get; set; }
        public string taskName { get; set; }
        public uint ownerId { get; set; }
        public TMMsgMsg.TaskType taskType { get; set; }
        public TMMsgMsg.InitFromType initiatedFrom { get; set; }
        public TMMsgMsg.TaskFlags taskFlags { get; set; }
    }
}
