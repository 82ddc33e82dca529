// Stand-in for the product's GUI message library EVGuiMsg (outside code): the UMDS provider
// operation and the datacenter refresh the client handler sends.
using System.Collections.Generic;

namespace EVGuiMsg
{
    public class UMDSProviderOpsReq : ProcessingInfoBase
    {
        public int opType { get; set; }
        public AppMsg.UMDSProvider provider { get; set; }
    }

    public class UMDSProviderOpsResp : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
        public List<AppMsg.UMDSProvider> providers { get; set; }
    }

    public enum CTPReqFlags
    {
        CVCLOUD_REFRESH_TEMPLATE_INFORMATION_REQ_FLAGS_REFRESH_NONE = 0,
        CVCLOUD_REFRESH_TEMPLATE_INFORMATION_REQ_FLAGS_REFRESH_VM = 1,
        CVCLOUD_REFRESH_TEMPLATE_INFORMATION_REQ_FLAGS_REFRESH_OPERATION_WINDOW = 2,
        CVCLOUD_REFRESH_TEMPLATE_INFORMATION_REQ_FLAGS_REFRESH_ALL = 3
    }

    public class RefreshTemplateInformationReq : ProcessingInfoBase
    {
        public int instanceId { get; set; }
        public int flags { get; set; }
    }
}
