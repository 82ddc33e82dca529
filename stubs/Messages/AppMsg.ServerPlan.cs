// Stand-in for the product's application message library AppMsg (outside code): the storage
// policy copy messages the server plan handler and its storage lookups use.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace AppMsg
{
    public enum CopyType
    {
        ALLDATA = 1,
        SELECTIVE = 2,
        PERSISTENT = 3,
        SNAP = 4
    }

    /// <summary>Which full backups a selective copy (or an extended retention rule) takes.</summary>
    public enum SelectiveRule
    {
        ALL_FULLS = 0,
        HOURLY_FULLS = 1,
        DAILY_FULLS = 2,
        WEEKLY_FULLS = 3,
        MONTHLY_FULLS = 4,
        QUARTERLY_FULLS = 5,
        HALF_YEARLY_FULLS = 6,
        YEARLY_FULLS = 7
    }

    public enum DayOfTheWeek
    {
        SUNDAY = 0,
        MONDAY = 1,
        TUESDAY = 2,
        WEDNESDAY = 3,
        THURSDAY = 4,
        FRIDAY = 5,
        SATURDAY = 6
    }

    public enum AmOrPm
    {
        AM = 0,
        PM = 1
    }

    public class IdName : ProcessingInfoBase
    {
        public uint id { get; set; }
        public string name { get; set; }
    }

    public class DedupeFlags : ProcessingInfoBase
    {
        public FlagEnum enableDeduplication { get; set; }
        public FlagEnum useGlobalDedupStore { get; set; }
        public FlagEnum enableDASHFull { get; set; }
    }

    public class StoragePolicyCopyExtendedFlags : ProcessingInfoBase
    {
        public FlagEnum isConfiguredForReplication { get; set; }
        public FlagEnum useGlobalStoragePolicy { get; set; }
        public FlagEnum arrayReplicaCopy { get; set; }
        public FlagEnum defaultReplicaCopy { get; set; }
        public FlagEnum useOfflineArrayReplication { get; set; }
    }

    public class RetentionFlags : ProcessingInfoBase
    {
        public FlagEnum enableDataAging { get; set; }
        public FlagEnum jobBasedRetention { get; set; }
        public FlagEnum ignoreJobDependencyCheck { get; set; }
    }

    public class ExtendedRetentionRule : ProcessingInfoBase
    {
        public FlagEnum isEnabled { get; set; }
        public FlagEnum isInfiniteRetention { get; set; }
        public int endDays { get; set; }
        public SelectiveRule rule { get; set; }
    }

    public class HoursMinutesSeconds : ProcessingInfoBase
    {
        public int hours { get; set; }
        public int minutes { get; set; }
        public int seconds { get; set; }
    }

    public class DayStartsAt : ProcessingInfoBase
    {
        public AmOrPm amOrPm { get; set; }
        public HoursMinutesSeconds dayStartsHoursMinutes { get; set; }
    }

    public class SelectiveCopyRules : ProcessingInfoBase
    {
        private SelectiveRule _selectiveRule;

        public SelectiveRule selectiveRule { get => _selectiveRule; set { _selectiveRule = value; isselectiveRuleSet = true; } }
        public bool isselectiveRuleSet { get; private set; }
        public DayOfTheWeek weekDayStartsOn { get; set; }
        public int monthStartsOn { get; set; }
        public DayStartsAt dayStartsAt { get; set; }
    }

    public class CopyAppRegionMap : ProcessingInfoBase
    {
        public string sourceRegion { get; set; }
        public string destinationRegion { get; set; }
    }

    public class MMSMArrayReplicaPair : ProcessingInfoBase
    {
        public IdName srcArray { get; set; }
        public IdName tgtArray { get; set; }
    }

    public class CreateStoragePolicyCopyReq : ProcessingInfoBase
    {
        public string copyName { get; set; }
        public StoragePolicyCopyInfo storagePolicyCopyInfo { get; set; }
    }

    public class CreateStoragePolicyCopyResp : ProcessingInfoBase
    {
        public Error error { get; set; }
        public StoragePolicyCopyEntity storagePolicyCopy { get; set; }
    }

    public class GetSnapReplicaSourceCopiesReq : ProcessingInfoBase
    {
        public int storagePolicyId { get; set; }
    }

    public class GetSnapReplicaSourceCopiesResp : ProcessingInfoBase
    {
        public List<StoragePolicyCopyInfo> copy { get; set; }
    }

    public class GetCopyRegionMapReq : ProcessingInfoBase
    {
        public int copyId { get; set; }
    }

    public class GetCopyRegionMapResp : ProcessingInfoBase
    {
        public List<CopyAppRegionMap> regionMap { get; set; }
    }

    public class GetArrayReplicaPairsReq : ProcessingInfoBase
    {
        public int copyId { get; set; }
    }

    public class GetArrayReplicaPairsResp : ProcessingInfoBase
    {
        public List<MMSMArrayReplicaPair> replPairList { get; set; }
    }
}
