// Stand-in for the product's message library TMMsgMsg (outside code): the schedule task
// messages the server plan handler reads and modifies.
using System.Collections.Generic;

namespace TMMsgMsg
{
    /// <summary>How often a schedule pattern runs; 4096 is the continuous (interval) kind.</summary>
    public enum FreqType
    {
        FREQ_ONETIME = 1,
        FREQ_DAILY = 4,
        FREQ_WEEKLY = 8,
        FREQ_MONTHLY = 16,
        FREQ_MONTHLY_RELATIVE = 32,
        FREQ_YEARLY = 64,
        FREQ_YEARLY_RELATIVE = 128,
        FREQ_AUTOMATIC = 1024,
        FREQ_CONTINUOUS = 4096
    }

    /// <summary>Backup levels; the names used for the same level share a value.</summary>
    public enum BackupLevel
    {
        FULL = 1, FULL_BACKUP = 1,
        INCREMENTAL = 2, INCREMENTAL_BACKUP = 2,
        DIFFERENTIAL = 4,
        SYNTHETIC_FULL = 8
    }

    public enum RelativeWeek
    {
        FIRST = 1,
        SECOND = 2,
        THIRD = 3,
        FOURTH = 4,
        LAST = 5
    }

    public enum RelativeDay
    {
        SUNDAY = 1,
        MONDAY = 2,
        TUESDAY = 3,
        WEDNESDAY = 4,
        THURSDAY = 5,
        FRIDAY = 6,
        SATURDAY = 7
    }

    public class DaysToRun : ProcessingInfoBase
    {
        public bool Sunday { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public RelativeWeek week { get; set; }
        public RelativeDay day { get; set; }
    }

    public class Pattern : ProcessingInfoBase
    {
        public int patternId { get; set; }
        public FreqType freq_type { get; set; }
        public int freq_interval { get; set; }
        public int freq_recurrence_factor { get; set; }
        public int freq_relative_interval { get; set; }
        public int active_start_time { get; set; }
        public DaysToRun daysToRun { get; set; }
    }

    public class BackupOpts : ProcessingInfoBase
    {
        public MediaBkpOption mediaOpt { get; set; }
        public BackupLevel backupLevel { get; set; }
    }

    public class AutomaticSchedulePattern : ProcessingInfoBase
    {
        public int sweepStartTime { get; set; }
        public bool useStorageSpaceFromMA { get; set; }
    }

    public class ModifyTaskReq : ProcessingInfoBase
    {
        public TaskInfo taskInfo { get; set; }
    }
}
