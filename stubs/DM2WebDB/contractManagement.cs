// Stand-in for the product's billing data library DM2WebDB.Cloud (billing service): a plain
// stand-in that answers the invoice data the data file holds for the user and the period.
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.CommServe;

namespace DM2WebDB.Cloud
{
    public class InvoiceRecord
    {
        public int userId { get; set; }
        public int clientGroupId { get; set; }
        public int month { get; set; }
        public int year { get; set; }
        public int quarter { get; set; }
        public WebReportMsg.BillingResp invoice { get; set; }
    }

    public static class contractManagement
    {
        public static WebReportMsg.BillingResp getDataForInvoice(int userId, int clientGroupId, int month, int year, int quarter, string culture, int aggregatorId, int detailedReport)
        {
            return CommServ.Instance.Data<List<InvoiceRecord>>("invoices")
                .FirstOrDefault(r => r.userId == userId && r.clientGroupId == clientGroupId && r.year == year && r.month == month && r.quarter == quarter)?.invoice
                ?? new WebReportMsg.BillingResp { billingItems = new List<WebReportMsg.BillingItem>() };
        }
    }
}
