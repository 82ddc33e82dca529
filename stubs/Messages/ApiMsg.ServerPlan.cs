// Stand-in for the product's REST message library ApiMsg (outside code): the plan schedule,
// window, region and summary messages the server plan handler uses.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace ApiMsg
{
    public class PlanAddons : ProcessingInfoBase
    {
        private bool _snap;

        public bool snap { get => _snap; set { _snap = value; issnapSet = true; } }
        public bool issnapSet { get; private set; }
        public bool database { get; set; }
    }

    /// <summary>A window of days and times, in seconds from midnight.</summary>
    public class PlanSnapInfo : ProcessingInfoBase
    {
        public int noOfRecoveryPoints { get; set; }
        private int _backupCopyRPO;

        public int backupCopyRPO { get => _backupCopyRPO; set { _backupCopyRPO = value; isbackupCopyRPOSet = true; } }
        public bool isbackupCopyRPOSet { get; private set; }
    }

    public class DayAndTime : ProcessingInfoBase
    {
        public List<AppMsg.DayOfTheWeek> dayOfWeek { get; set; }
        public int startTime { get; set; }
        public int endTime { get; set; }
    }

    public class OperationWindow : ProcessingInfoBase
    {
        public List<DayAndTime> dayTime { get; set; }
    }

    public class RegionList : ProcessingInfoBase
    {
        public List<RegionEntity> region { get; set; }
    }

    public class RegionInfo : ProcessingInfoBase
    {
        public RegionEntity regionEntity { get; set; }
    }

    public class GetRegionsReq : ProcessingInfoBase
    {
        public int regionId { get; set; }
    }

    public class RegionResp : ProcessingInfoBase
    {
        public List<RegionInfo> regions { get; set; }
    }

    public class GetPlanSummaryResp : ProcessingInfoBase
    {
        private List<PlanSummary> _plans;

        public List<PlanSummary> plans { get => _plans; set { _plans = value; isplansSet = true; } }
        public bool isplansSet { get; private set; }
    }
}
