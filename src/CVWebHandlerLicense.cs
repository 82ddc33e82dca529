/*
 * Serves license and billing requests: the license query goes through the base class's
 * ProcessMessage, and invoice data comes straight from the database layer for the current session
 * user.
 */
using System;
using DM2WebDB;

namespace GALLANIX.WebServer.Handlers
{
    public class CVWebHandlerLicense : CVWebHandlerBase
    {

        public TMMsgMsg.GetConsumedLicenseResp GetLicenseList(TMMsgMsg.GetConsumedLicenseReq request, int userId, int localeId)
        {
            string commandString = string.Empty;
            string additionalInfo = string.Empty;
            ProcessingInfoBase response = ProcessMessage(request, true, userId, localeId, "GetLicenseList", 21);
            // The "as" cast returns null if ProcessMessage yields any other response type.
            return response as TMMsgMsg.GetConsumedLicenseResp;
        }

        public WebReportMsg.BillingResp GenerateInvoice(Int32 clientGroupId, Int32 month, Int32 year, Int32 quarter, string culture, int aggregatorId, int detailedReport)
        {
            // The user id comes from the web session, not from the caller's arguments.
            return DM2WebDB.Cloud.contractManagement.getDataForInvoice(WebSessionUser.userId, clientGroupId, month, year, quarter, culture, aggregatorId, detailedReport);
        }

    }
}
