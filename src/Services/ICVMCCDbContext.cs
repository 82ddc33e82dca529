/*
 * Declares the multi-commcell procedures of the CommServe database and, in CommservDBContext, the
 * row shapes two of them return. Most calls hand results back through ref or out parameters rather
 * than return values, so callers pass variables and read them afterwards.
 */
using System.Collections.Generic;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// Rows the CommServe database's multi-commcell procedures answer with.
    /// </summary>
    public static class CommservDBContext
    {
        /// <summary>
        /// One row of what MCC_GetCompanyPropertiesForServiceCommcell returns through its out list.
        /// </summary>
        public class MCC_GetCompanyPropertiesForServiceCommcellResult
        {
            public string serviceCommcell { get; set; }
            public string redirectURL { get; set; }
            public string providerXML { get; set; }
            public int id { get; set; }
        }

        /// <summary>
        /// One row of what MCC_SyncCompanyCreateRequestResponseOnGDP returns through its out list.
        /// </summary>
        public class MCC_SyncCompanyCreateRequestResponseOnGDPResult
        {
            public string modifiedInputXML { get; set; }
            public string companyListErrorString { get; set; }
            public int errorButContinue { get; set; }
        }
    }

    /// <summary>
    /// The CommServe database's multi-commcell procedures: the service commcells, their web
    /// endpoints and properties, the router's user space and the companies made on them.
    /// </summary>
    public interface ICVMCCDbContext
    {
        /// <summary>
        /// commcellGuid and webEndpointsXml pass by ref, so the caller reads the endpoint XML from
        /// its own variable after the call.
        /// </summary>
        void GetWebEndpointsForMultiCommcell(ref string commcellGuid, int commcellId, ref string webEndpointsXml);
        /// <summary>
        /// All three values pass by ref, so the caller reads the guid, id and client id from its
        /// own variables afterwards.
        /// </summary>
        void GetCommcellIdentifier(ref string commcellGuid, ref int commcellId, ref int commcellClientId);
        AppMsg.GetLandingPageResponse GetMulticommcellLandingPage(int userId);
        List<AppMsg.KeyValueInfo> GetServiceCommcellProperties(int commcellId, int localeId, int flags);
        AppMsg.GetUserSpaceforRouterCSResp GetUMSpaceForMulticommcell();
        /// <summary>
        /// Both credentials come back only through the out parameters.
        /// </summary>
        void GetUserCredentialsForMulticommcell(out string userName, out string password);
        List<AppMsg.RedirectRule> GetRedirectRulesForMulticommcell();
        AppMsg.GenericEntityResponse UpdateServiceCommcellProperties(string requestXml, int userId);
        void MCC_GetCompanyPropertiesForServiceCommcell(string setSecurityXml, out List<CommservDBContext.MCC_GetCompanyPropertiesForServiceCommcellResult> result);
        void MCC_SyncCompanyCreateRequestResponseOnGDP(string setSecurityXml, string responseXml, int flags, out List<CommservDBContext.MCC_SyncCompanyCreateRequestResponseOnGDPResult> result);
    }
}
