// Stand-in for the product's application message library AppMsg (outside code): the types the
// multi-commcell (Comet) calls and merges use.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace AppMsg
{
    public class KeyValueInfo : ProcessingInfoBase
    {
        private string keyValue;
        private string valueValue;
        public string key { get => keyValue; set { keyValue = value; iskeySet = true; } }
        public string value { get => valueValue; set { valueValue = value; isvalueSet = true; } }
        public bool iskeySet { get; private set; }
        public bool isvalueSet { get; private set; }
    }

    public class CometApiInfo : ProcessingInfoBase
    {
        public string method { get; set; }
        public string api { get; set; }
        public string queryParam { get; set; }
        public string token { get; set; }
        public string requestPayload { get; set; }
        public List<KeyValueInfo> headers { get; set; }
    }

    public class CometCommCellInfo : ProcessingInfoBase
    {
        public CommCellEntity commcell { get; set; }
        public string webUrl { get; set; }
    }

    public class CometServiceCCWebOperationInfo : ProcessingInfoBase
    {
        private int httpStatusCodeValue;
        public CometCommCellInfo serviceCommcell { get; set; }
        public string response { get; set; }
        public bool isSuccess { get; set; }
        public int httpStatusCode { get => httpStatusCodeValue; set { httpStatusCodeValue = value; ishttpStatusCodeSet = true; } }
        public bool ishttpStatusCodeSet { get; private set; }
    }

    public class CometServiceCCWebOperationList : ProcessingInfoBase
    {
        public CometApiInfo apiInfo { get; set; }
        public List<CometServiceCCWebOperationInfo> serviceCommcells { get; set; }
    }

    public class CometHeaderInfo : ProcessingInfoBase
    {
        public CommCellEntity IDPCommcell { get; set; }
    }

    public class CometIDPCommcellInfo : ProcessingInfoBase
    {
        private CometCommCellInfo idpCommcellValue;
        private List<CometCommCellInfo> serviceCommcellValue;
        public CometCommCellInfo IDPCommcell { get => idpCommcellValue; set { idpCommcellValue = value; isIDPCommcellSet = true; } }
        public List<CometCommCellInfo> serviceCommcell { get => serviceCommcellValue; set { serviceCommcellValue = value; isserviceCommcellSet = true; } }
        public bool isIDPCommcellSet { get; private set; }
        public bool isserviceCommcellSet { get; private set; }
    }

    public class ClientProperties : ProcessingInfoBase
    {
        public ClientEntity client { get; set; }
        public ClientProps clientProps { get; set; }
    }

    public class GetClientPropertiesResponse : ProcessingInfoBase
    {
        public List<ClientProperties> clientProperties { get; set; }
    }

    public class CommservEvent : ProcessingInfoBase
    {
        public int id { get; set; }
        public string description { get; set; }
    }

    public class GetCommservEventsResp : ProcessingInfoBase
    {
        public List<CommservEvent> commservEvents { get; set; }
    }

    public class AlertLiveFeed : ProcessingInfoBase
    {
        public string alertName { get; set; }
    }

    public class LiveFeedListResp : ProcessingInfoBase
    {
        public List<AlertLiveFeed> feedsList { get; set; }
    }

    public class UMDSProvider : ProcessingInfoBase
    {
        public string providerName { get; set; }
    }

    public class GetAnomalousEntityCountResp : ProcessingInfoBase
    {
        private int servers;
        private int infrastructureServers;
        private int jobs;
        private int events;
        public CommCellEntity commcell { get; set; }
        public int CountOfAnomalousServers { get => servers; set { servers = value; isCountOfAnomalousServersSet = true; } }
        public int CountOfAnomalousInfrastructureServers { get => infrastructureServers; set { infrastructureServers = value; isCountOfAnomalousInfrastructureServersSet = true; } }
        public int CountOfAnomalousJobs { get => jobs; set { jobs = value; isCountOfAnomalousJobsSet = true; } }
        public int CountOfAnomalousEvents { get => events; set { events = value; isCountOfAnomalousEventsSet = true; } }
        public bool isCountOfAnomalousServersSet { get; private set; }
        public bool isCountOfAnomalousInfrastructureServersSet { get; private set; }
        public bool isCountOfAnomalousJobsSet { get; private set; }
        public bool isCountOfAnomalousEventsSet { get; private set; }
    }

    public class GetCometAnomalousEntityCountResp : ProcessingInfoBase
    {
        public GetAnomalousEntityCountResp totalCountResp { get; set; }
        public List<GetAnomalousEntityCountResp> commcellEntityRespList { get; set; }
    }

    public class CometCcGenericResp : ProcessingInfoBase
    {
        public CommCellEntity commcell { get; set; }
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public class CometIDPGenericResp : ProcessingInfoBase
    {
        public List<CometCcGenericResp> ccGenericRespList { get; set; }
    }
}
