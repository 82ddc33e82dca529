// Stand-in for the product's message library EVGuiMsg (outside code): the types the handlers use.
using System.Collections.Generic;

namespace EVGuiMsg
{
    public class UMDSProviderListResp : ProcessingInfoBase
    {
        public List<AppMsg.UMDSProvider> providers { get; set; }
    }
}
