// Stand-in for the product's report message library WebReportMsg (outside code): the invoice
// data type.
using System.Collections.Generic;

namespace WebReportMsg
{
    public class BillingItem : ProcessingInfoBase
    {
        public string description { get; set; }
        public double quantity { get; set; }
        public double amount { get; set; }
    }

    public class BillingResp : ProcessingInfoBase
    {
        public List<BillingItem> billingItems { get; set; }
    }
}
