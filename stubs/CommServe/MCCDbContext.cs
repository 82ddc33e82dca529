// Stand-in for the CommServe database's multi-commcell procedures (host): read from the data
// file's "multiCommcell" section; service commcell properties are kept in the process once set.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;
using XmlManagedMsg;

namespace GALLANIX.WebServer.CommServe
{
    public class MCCCommcellRecord
    {
        public string guid { get; set; }
        public int id { get; set; }
        public int clientId { get; set; }
        public string name { get; set; }
        public string redirectURL { get; set; }
        public AppMsg.WebEndpoints webEndpoints { get; set; }
    }

    public class MCCCompanyRecord
    {
        public int providerId { get; set; }
        public ApiMsg.OrganizationInfo organizationInfo { get; set; }
    }

    public class MCCLandingPageRecord
    {
        public int userId { get; set; }
        public AppMsg.GetLandingPageResponse landingPage { get; set; }
    }

    public class MCCData
    {
        public List<MCCCommcellRecord> commcells { get; set; } = new List<MCCCommcellRecord>();
        public List<MCCCompanyRecord> companies { get; set; } = new List<MCCCompanyRecord>();
        public List<MCCLandingPageRecord> landingPages { get; set; } = new List<MCCLandingPageRecord>();
        public Dictionary<int, List<AppMsg.KeyValueInfo>> properties { get; set; } = new Dictionary<int, List<AppMsg.KeyValueInfo>>();
        public List<AppMsg.UMDSProvider> providers { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        public List<AppMsg.RedirectRule> redirectRules { get; set; }
    }

    public class MCCDbContext : ICVMCCDbContext
    {
        private readonly ConcurrentDictionary<int, List<AppMsg.KeyValueInfo>> properties = new ConcurrentDictionary<int, List<AppMsg.KeyValueInfo>>();

        private static MCCData Data => CommServ.Instance.Data<MCCData>("multiCommcell") ?? new MCCData();

        public void GetWebEndpointsForMultiCommcell(ref string commcellGuid, int commcellId, ref string webEndpointsXml)
        {
            string guid = commcellGuid;
            var commcell = Data.commcells.FirstOrDefault(c => c.guid == guid);
            if (commcell?.webEndpoints != null)
            {
                webEndpointsXml = XMLEncoder.encode(commcell.webEndpoints);
            }
        }

        /// <summary>Fills the guid, id and client id of the commcell one of them names.</summary>
        public void GetCommcellIdentifier(ref string commcellGuid, ref int commcellId, ref int commcellClientId)
        {
            string guid = commcellGuid;
            int id = commcellId, clientId = commcellClientId;
            var commcell = Data.commcells.FirstOrDefault(c => (!string.IsNullOrEmpty(guid) && c.guid == guid) || (id > 0 && c.id == id) || (clientId > 0 && c.clientId == clientId));
            if (commcell != null)
            {
                commcellGuid = commcell.guid;
                commcellId = commcell.id;
                commcellClientId = commcell.clientId;
            }
        }

        public AppMsg.GetLandingPageResponse GetMulticommcellLandingPage(int userId)
        {
            return Data.landingPages.FirstOrDefault(p => p.userId == userId)?.landingPage ?? new AppMsg.GetLandingPageResponse();
        }

        public List<AppMsg.KeyValueInfo> GetServiceCommcellProperties(int commcellId, int localeId, int flags)
        {
            return new List<AppMsg.KeyValueInfo>(PropertiesOf(commcellId));
        }

        public AppMsg.GetUserSpaceforRouterCSResp GetUMSpaceForMulticommcell()
        {
            var response = new AppMsg.GetUserSpaceforRouterCSResp();
            if (Data.providers != null)
            {
                response.providers = Data.providers;
            }
            return response;
        }

        public void GetUserCredentialsForMulticommcell(out string userName, out string password)
        {
            userName = Data.userName;
            password = Data.password;
        }

        public List<AppMsg.RedirectRule> GetRedirectRulesForMulticommcell()
        {
            return Data.redirectRules ?? new List<AppMsg.RedirectRule>();
        }

        /// <summary>Sets the request's properties of its service commcell, each by its key.</summary>
        public AppMsg.GenericEntityResponse UpdateServiceCommcellProperties(string requestXml, int userId)
        {
            var request = (AppMsg.UpdateServiceCommcellPropertiesReq)XMLDecoder.ReadXml(requestXml, new AppMsg.UpdateServiceCommcellPropertiesReq());
            int commcellId = request.commcell?.commCellId ?? 0;
            if (!Data.commcells.Any(c => c.id == commcellId))
            {
                return new AppMsg.GenericEntityResponse { errorCode = 1, errorString = "No service commcell [" + commcellId + "]" };
            }
            var current = PropertiesOf(commcellId);
            lock (current)
            {
                foreach (var property in request.properties ?? new List<AppMsg.KeyValueInfo>())
                {
                    current.RemoveAll(p => p.key == property.key);
                    current.Add(property);
                }
            }
            return new AppMsg.GenericEntityResponse();
        }

        /// <summary>
        /// One row for each company and service commcell the associations join: the commcell, its
        /// redirect URL, and the company's details as XML (none when the company is not held).
        /// </summary>
        public void MCC_GetCompanyPropertiesForServiceCommcell(string setSecurityXml, out List<CommservDBContext.MCC_GetCompanyPropertiesForServiceCommcellResult> result)
        {
            var data = Data;
            result = new List<CommservDBContext.MCC_GetCompanyPropertiesForServiceCommcellResult>();
            foreach (var association in Associations(setSecurityXml).Where(a => a.company != null && a.commcell != null))
            {
                var commcell = data.commcells.FirstOrDefault(c => c.id == association.commcell.commCellId);
                var company = data.companies.FirstOrDefault(c => c.providerId == association.company.providerId);
                if (commcell != null && !result.Any(r => r.id == commcell.id && r.providerXML == Encode(company)))
                {
                    result.Add(new CommservDBContext.MCC_GetCompanyPropertiesForServiceCommcellResult
                    {
                        id = commcell.id,
                        serviceCommcell = commcell.name,
                        redirectURL = commcell.redirectURL,
                        providerXML = Encode(company)
                    });
                }
            }
        }

        /// <summary>
        /// Takes the companies' creation answers: the associations of a company that could not be
        /// made on a commcell are dropped from the request, and the failures are listed.
        /// </summary>
        public void MCC_SyncCompanyCreateRequestResponseOnGDP(string setSecurityXml, string responseXml, int flags, out List<CommservDBContext.MCC_SyncCompanyCreateRequestResponseOnGDPResult> result)
        {
            var data = Data;
            var answers = (ApiMsg.ServiceCommcell_CreateOrganizationResponseList)XMLDecoder.ReadXml(responseXml, new ApiMsg.ServiceCommcell_CreateOrganizationResponseList());
            var failed = (answers.responseList ?? new List<ApiMsg.ServiceCommcell_CreateOrganizationResponse>()).Where(a => a.response == null || a.response.errorCode != 0).ToList();
            var request = (AppMsg.SetSecurityAssociationsThreeWayAssociationRequest)XMLDecoder.ReadXml(setSecurityXml, new AppMsg.SetSecurityAssociationsThreeWayAssociationRequest());
            request.associations?.RemoveAll(a => a.company != null && a.commcell != null && failed.Any(f => f.commcellId == a.commcell.commCellId
                && f.companyName == data.companies.FirstOrDefault(c => c.providerId == a.company.providerId)?.organizationInfo?.organization?.shortName?.domainName));
            result = new List<CommservDBContext.MCC_SyncCompanyCreateRequestResponseOnGDPResult>
            {
                new CommservDBContext.MCC_SyncCompanyCreateRequestResponseOnGDPResult
                {
                    modifiedInputXML = XMLEncoder.encode(request),
                    companyListErrorString = string.Join("; ", failed.Select(f => $"Company [{f.companyName}] could not be created on [{f.commcellName}]: {f.response?.errorString}")),
                    errorButContinue = failed.Count > 0 ? 1 : 0
                }
            };
        }

        private List<AppMsg.KeyValueInfo> PropertiesOf(int commcellId)
        {
            return properties.GetOrAdd(commcellId, id => Data.properties.TryGetValue(id, out var stored) ? stored : new List<AppMsg.KeyValueInfo>());
        }

        private static List<AppMsg.SecurityAssociationThreeWay> Associations(string setSecurityXml)
        {
            var request = (AppMsg.SetSecurityAssociationsThreeWayAssociationRequest)XMLDecoder.ReadXml(setSecurityXml, new AppMsg.SetSecurityAssociationsThreeWayAssociationRequest());
            return request.associations ?? new List<AppMsg.SecurityAssociationThreeWay>();
        }

        private static string Encode(MCCCompanyRecord company)
        {
            return company == null ? null : XMLEncoder.encode(company.organizationInfo);
        }
    }
}
