// Stand-in for the product's REST message library ApiMsg (outside code): the multi-commcell
// (Comet) types.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace ApiMsg
{
    public enum SubscriptionType
    {
        SOFTWARE_UPDATE_FAILED = 1
    }

    public class CometCommcellHeaderInfo : ProcessingInfoBase
    {
        public int statusCode { get; set; }
        public CommCellEntity commcell { get; set; }
    }

    public class CometHeaderResponse : ProcessingInfoBase
    {
        public List<CometCommcellHeaderInfo> commcellInfo { get; set; }
    }

    public class CometClientCount : ProcessingInfoBase
    {
        private int servers;
        private int fileServers;
        private int laptops;
        private int vms;
        public CommCellEntity commcell { get; set; }
        public int serverCount { get => servers; set { servers = value; isserverCountSet = true; } }
        public int fileServerCount { get => fileServers; set { fileServers = value; isfileServerCountSet = true; } }
        public int laptopCount { get => laptops; set { laptops = value; islaptopCountSet = true; } }
        public int vmCount { get => vms; set { vms = value; isvmCountSet = true; } }
        public bool isserverCountSet { get; private set; }
        public bool isfileServerCountSet { get; private set; }
        public bool islaptopCountSet { get; private set; }
        public bool isvmCountSet { get; private set; }
    }

    public class CometClientCounts : ProcessingInfoBase
    {
        public CometClientCount totalCount { get; set; }
        public List<CometClientCount> cometClientCount { get; set; }
    }
}
