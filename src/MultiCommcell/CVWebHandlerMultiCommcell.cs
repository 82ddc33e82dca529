/*
 * Finds a reachable web endpoint for a service commcell and caches it, and serves multi-commcell
 * data: the landing page, security associations, commcell properties and user space, plus updates
 * to associations and properties. To find an endpoint, the code reads candidate URL lists from the
 * database and probes them with GET requests in a fixed order. The first one that answers is kept
 * both in the instance field and in a process cache, under the commcell GUID plus
 * "_lastUsedEndpoint". An association update first creates companies on service commcells in
 * parallel over HTTP. The database then rewrites the request XML from those results, and only the
 * rewritten request goes through ProcessMessage. Reads go either through ProcessMessage, with the
 * session user and locale, or through the ICVMCCDbContext service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using ApiMsg;
using AppMsg;
using GALLANIX.WebServer.Handlers.Authentication;
using GALLANIX.WebServer.Handlers.Comet;
using DM2WebLib.DM2Cache;
using EvExternalCppSharp;
using EVGuiMsg;
using LoggerLib;
using Microsoft.Win32;
using GALLANIX.WebServer.Services;
using XmlManagedMsg;
using System.IO;
using static GALLANIX.WebServer.Handlers.Authentication.Utils;

namespace GALLANIX.WebServer.Handlers.MultiCommcell
{
    public class CVWebHandlerMultiCommcell : CVWebHandlerBase
    {
        /// <summary>
        /// Holds the endpoint set by the last successful probe, or the value read from the cache;
        /// GetFirstAvailableWebEndPoint returns it as is, so it can be null when nothing was cached
        /// and no candidate answered.
        /// </summary>
        private string lastUsedWebEndPoint_;
        public string commcellGUID_;

        /// <summary>
        /// When the database returns no endpoint XML (null or empty), no probe runs and
        /// lastUsedWebEndPoint_ is left as it was. The result is true in every case, so whether an
        /// endpoint was found shows only in lastUsedWebEndPoint_ and the cache.
        /// </summary>
        private bool GetWebEndPointForServiceCommcell(string commcellGuid)
        {
            string endPointDetails = null;
            // commcellGuid is passed by ref, so this call may write it back; the probe and the
            // cache key that follow use whatever value it holds afterwards.
            base.GetService<ICVMCCDbContext>().GetWebEndpointsForMultiCommcell(ref commcellGuid, 0, ref endPointDetails);
            WebEndpoints webEndpoints = new WebEndpoints();
            if (!string.IsNullOrEmpty(endPointDetails))
            {
                XMLDecoder.ReadXml(endPointDetails, webEndpoints);
                this.CheckAvailableWebEndPoints(webEndpoints, commcellGuid);
            }

            return true;
        }

        /// <summary>
        /// Fills all three identifiers from the database through the ref parameters; the result is
        /// true in every case.
        /// </summary>
        private bool GetCommcellIdentifier(ref string commcellGuid, ref int commcellId, ref int commcellClientId)
        {
            base.GetService<ICVMCCDbContext>().GetCommcellIdentifier(ref commcellGuid, ref commcellId, ref commcellClientId);
            return true;
        }

        /// <summary>
        /// Without a refresh, the cached endpoint is used and probing happens only on a cache miss;
        /// with refreshCache set, probing always runs. For example, GUID "abc" reads the cache key
        /// "abc_lastUsedEndpoint", and on a miss the database candidates are probed and the first
        /// one to answer is stored under that same key.
        /// </summary>
        public string GetFirstAvailableWebEndPoint(string commcellGuid, int commcellId, int commcellClientId, bool refreshCache = false)
        {
            if (string.IsNullOrEmpty(commcellGuid))
            {
                // Only the GUID is used after this lookup; commcellId and commcellClientId are
                // by-value parameters of this method, so anything written into them stays local.
                GetCommcellIdentifier(ref commcellGuid, ref commcellId, ref commcellClientId);
            }
            // This key must match the one CheckAvailableWebEndPoints writes, or cached endpoints
            // would never be found.
            string cacheKey = commcellGuid + "_lastUsedEndpoint";
            if(!refreshCache)
            this.lastUsedWebEndPoint_ = ((string)CacheImpl.Get(cacheKey));

            // if there is not last used webendpoint, or a refresh is asked for
            if (refreshCache || string.IsNullOrEmpty(lastUsedWebEndPoint_))
                this.GetWebEndPointForServiceCommcell(commcellGuid);

            return lastUsedWebEndPoint_;
        }


        /// <summary>
        /// Probes three lists in a fixed order: proxy URLs, then web server URLs, then web console
        /// URLs, each list in its own order; a null list is skipped. Every candidate gets a GET
        /// request, and status 0 counts as reachable. The first success is stored in the field and
        /// the cache, true is returned, and no further candidates are tried. If nothing answers,
        /// the result is false and neither the field nor the cache is touched.
        /// </summary>
        private bool CheckAvailableWebEndPoints(WebEndpoints webEndpoints, string commcellGuid)
        {
            // end points from sqldb
            List<string> endpointUrls = webEndpoints.webserverProxyUrls;
            List<string> endpointUrls2 = webEndpoints.webserverUrls;
            List<string> endpointUrls3 = webEndpoints.webconsoleUrls;

            // first webendpoint for search
            string outEndpoint = string.Empty;
            string outResultXML = string.Empty;
            string outMessage = string.Empty;
            int status = 0;
            string cacheKey = commcellGuid + "_lastUsedEndpoint";

            // testing the first webendpoint for search in searchsvc role
            if (endpointUrls != null)
            {
                foreach (string item in endpointUrls)
                {
                    string testEndpoint = item + "/SearchSvc/CVWebService.svc";
                    // The GET goes to the same suffixed URL that gets stored, so a cached search
                    // endpoint is one that has answered at least once.
                    status = Authentication.Utils.InvokeRestApi(testEndpoint, String.Empty, out outResultXML, outMessage, "GET");
                    if (status == 0)
                    {
                        outEndpoint = item + "/SearchSvc/CVWebService.svc";
                        this.lastUsedWebEndPoint_ = outEndpoint;
                        CacheImpl.Add(cacheKey, outEndpoint);
                        return true;
                    }
                }
            }

            // webserverUrl - testing the first webendpoint for search in Web role
            if (endpointUrls2 != null)
            {
                foreach (string item in endpointUrls2)
                {
                    string testEndpoint = item + "/SearchSvc/CVWebService.svc";
                    status = Authentication.Utils.InvokeRestApi(testEndpoint, String.Empty, out outResultXML, outMessage, "GET");
                    if (status == 0)
                    {
                        outEndpoint = item + "/SearchSvc/CVWebService.svc";
                        this.lastUsedWebEndPoint_ = outEndpoint;
                        CacheImpl.Add(cacheKey, outEndpoint);
                        return true;
                    }
                }
            }

            // testing the first webendpoint for search in CMS
            if(endpointUrls3 != null)
            {
                foreach(string item in endpointUrls3)
                {
                    // Console candidates are probed and stored with "/api" rather than the search
                    // service path, so a cached endpoint can have either of the two forms.
                    string testEndpoint = item + "/api";
                    status = Authentication.Utils.InvokeRestApi(testEndpoint, string.Empty, out outResultXML, outMessage, "GET");
                    if (status == 0)
                    {
                        outEndpoint = item + "/api";
                        lastUsedWebEndPoint_ = outEndpoint;
                        CacheImpl.Add(cacheKey, outEndpoint);
                        return true;
                    }
                }

            }
            outResultXML = "";
            return false;
        }


        public AppMsg.GetLandingPageResponse GetLandingPageForUser()
        {
            this.Logger.Write(LoggerBase.LogLevel.Verbose, "Entering GetLandingPageForUser", "GetLandingPageForUser", 121);
            var response = new GetLandingPageResponse();

            // The landing page comes from the database, keyed by the id of the user of the current
            // web session.
            return GetService<ICVMCCDbContext>().GetMulticommcellLandingPage(base.WebSessionUser.userId);
        }

        public GetSecurityAssociationThreeWayResponse GetServiceCommcellAssociations(int commcellId = 0)
        {
            this.Logger.Write(LoggerBase.LogLevel.Verbose, "Entering GetServiceCommcellAssociations", "GetServiceCommcellAssociations", 128);

            GetSecurityAssociationThreeWayRequest request = new GetSecurityAssociationThreeWayRequest();
            // A commcellId of 0 or below leaves entityId unset, so the request is not narrowed to
            // one commcell.
            if (commcellId > 0)
                request.entityId = commcellId;
            this.Logger.Write(LoggerBase.LogLevel.Information, String.Format("Request to get Service Commcell Associations: {0}", request) , "GetServiceCommcellAssociations", 134);

            object response = base.ProcessMessage(request, typeof(GetSecurityAssociationThreeWayResponse), true, base.WebSessionUser.userId, base.WebSessionLocale.localeId, "GetServiceCommcellAssociations", 136);

            // A response of any other type is logged with its encoded content and replaced by an
            // empty response; this method never returns null.
            if (response is GetSecurityAssociationThreeWayResponse)
            {
                this.Logger.Write(LoggerBase.LogLevel.Verbose, "Security association received successfully", "GetServiceCommcellAssociations", 140);
                return response as GetSecurityAssociationThreeWayResponse;
            }
            else
            {
                this.Logger.Write(LoggerBase.LogLevel.Critical, "Error while getting security association." + XMLEncoder.encode(response), "GetServiceCommcellAssociations", 145);
                return new GetSecurityAssociationThreeWayResponse();
            }
        }

        public GetServiceCommcellPropertiesResponse GetServiceCommcellProperties(int commcellId)
        {
            this.Logger.Write(LoggerBase.LogLevel.Verbose, "Entering GetServiceCommcellProperties", "GetServiceCommcellProperties", 152);
            GetServiceCommcellPropertiesResponse response = new GetServiceCommcellPropertiesResponse();
            // Ids up to 2 get an empty response back, with no message or database call made.
            if (commcellId <= 2)
            {
                return response;
            }

            GetSecurityAssociationThreeWayResponse associations = this.GetServiceCommcellAssociations(commcellId);
            var property = GetService<ICVMCCDbContext>().GetServiceCommcellProperties(commcellId , base.WebSessionLocale.localeId, 0);
            // associations cannot be null here, because GetServiceCommcellAssociations returns an
            // empty response when it fails.
            response.associations = associations.associations;
            response.properties = property;

            this.Logger.Write(LoggerBase.LogLevel.Verbose, String.Format("Service commcell properties received successfully: {0}", response), "GetServiceCommcellProperties", 162);
            return response;
        }

        /**
         * Get user space for Router MCC commcell and its companies
         * Parameters:
         * getUMCreds : A bool to get the creds for Universal member or not
         */
        public GetUserSpaceforRouterCSResp GetServiceCommcellUserSpace( bool getUMCreds=false)
        {
            this.Logger.Write(LoggerBase.LogLevel.Verbose, "Entering GetServiceCommcellUserSpace", "GetServiceCommcellUserSpace", 169);
            GetUserSpaceforRouterCSResp response = new GetUserSpaceforRouterCSResp();
            GetUserPropertiesRequest request = new GetUserPropertiesRequest();
            // Users are read at router level. If this fails, an empty response is returned before
            // any database call, so no credentials or redirect rules are fetched.
            request.level = ListPropertyLevels.ListPropertyLevelRouter;
            object userResponse = base.ProcessMessage(request, typeof(GetUserPropertiesResponse), true, base.WebSessionUser.userId, base.WebSessionLocale.localeId, "GetServiceCommcellUserSpace", 173);

            if (userResponse is GetUserPropertiesResponse)
            {

                this.Logger.Write(LoggerBase.LogLevel.Verbose, "Users fetched successfully", "GetServiceCommcellUserSpace", 177);
            }
            else
            {
                this.Logger.Write(LoggerBase.LogLevel.Critical, "Error while getting users." + XMLEncoder.encode(userResponse), "GetServiceCommcellUserSpace", 182);
                return response;
            }

            if (getUMCreds)
            {
                CometUtil cometUtil = new CometUtil(true);
                // The response built earlier is replaced by the one the database returns for the
                // universal member space.
                response = GetService<ICVMCCDbContext>().GetUMSpaceForMulticommcell();
                string user, pass;
                GetService<ICVMCCDbContext>().GetUserCredentialsForMulticommcell(out user, out pass);
                // The user name is encrypted with the password as key, so the stored password is
                // needed to read the credentials back.
                response.userCreds = Authentication.Utils.Encrypt_key(user, pass);
                if(response != null && response.isprovidersSet)
                {
                    UMDSProviderListResp providerResponse = new UMDSProviderListResp();
                    providerResponse.providers = response.providers;
                    // Providers are wrapped in a provider list and XML-encoded, then encrypted
                    // with the same password as key; both encrypted fields therefore depend on
                    // that one password.
                    string xmlLoginForDup = XMLEncoder.encode(providerResponse);
                    response.encryptedProviders = Encrypt_key(xmlLoginForDup, pass);
                }
            }

            // Users and redirect rules are filled whether or not credentials were asked for.
            response.users = (userResponse as GetUserPropertiesResponse).users;
            response.redirectRules = GetService<ICVMCCDbContext>().GetRedirectRulesForMulticommcell();
            this.Logger.Write(LoggerBase.LogLevel.Verbose, String.Format("Userspace received successfully: {0}", response), "GetServiceCommcellUserSpace", 209);
            return response;
        }

        /// <summary>
        /// Returns 0 on success, or 1 when the SAML token cannot be made or an exception escapes.
        /// From the security XML, the database lists each company and its service commcell. A
        /// CreateOrganizationRequest is sent by POST to each commcell's redirect URL plus
        /// "/api/Organization", in parallel, and every outcome goes into one shared list. The
        /// encoded list is handed back to the database, which may return rewritten request XML, a
        /// message string and a continue flag through the ref and out parameters. A failed HTTP
        /// call for one entry does not fail the method; it becomes an entry in the list.
        /// </summary>
        private int MCC_createCompanyonServiceCommcell(ref string setSecurityXML, out string responseXml, ref bool errorButcontinue)
        {
            string samlToken = null;
            responseXml = "";
            ApiMsg.ServiceCommcell_CreateOrganizationResponseList responseList = new ApiMsg.ServiceCommcell_CreateOrganizationResponseList()
            {
                responseList = new List<ApiMsg.ServiceCommcell_CreateOrganizationResponse>()
            };

            SAMLTokenManagedCppSharp samlCreator = new SAMLTokenManagedCppSharp();
            string errMsg = string.Empty;
            // A non-zero result means there is no token. The method returns 1 before any database
            // or HTTP call, with responseXml empty and both ref arguments unchanged.
            if (samlCreator.CreateSAMLToken(out samlToken, "admin", string.Empty, 0, out errMsg, false, 0) != 0)
            {
                this.Logger.Write(LoggerBase.LogLevel.Critical, "Error while creating SAML token : [" + errMsg + "]", "MCC_createCompanyonServiceCommcell", 226);
                return 1;
            }
            try
            {
                List<CommservDBContext.MCC_GetCompanyPropertiesForServiceCommcellResult> entryList;
                base.GetService<ICVMCCDbContext>().MCC_GetCompanyPropertiesForServiceCommcell(setSecurityXML, out entryList);

               // Entries run concurrently, so the list fills in order of completion rather than
               // database order. Any exception other than WebException, such as a decoding
               // failure, surfaces as an AggregateException and reaches the outer catch, which
               // returns 1.
               Parallel.ForEach(entryList, entry => 
               {
                   this.Logger.Write(LoggerBase.LogLevel.Verbose, "Create company in commcell " + entry.serviceCommcell + " with redirect url " + entry.redirectURL + " and provider XML " + entry.providerXML, "MCC_createCompanyonServiceCommcell", 236);
                   ApiMsg.CreateOrganizationRequest createOrg = new ApiMsg.CreateOrganizationRequest();
                   createOrg.sendEmail = false;
                   ApiMsg.OrganizationInfo info = new ApiMsg.OrganizationInfo();
                   XmlManagedMsg.XMLDecoder.ReadXml(entry.providerXML, info);
                   // The operator list from the stored XML is cleared and so is not sent with the
                   // create request.
                   info.organizationProperties.operators = null;
                   createOrg.organizationInfo = info;
                   createOrg.isRequestFromIDPCommcell = true;
                   string createOrgPayload = XmlManagedMsg.XMLEncoder.encode(createOrg);

                   AppMsg.CommcellUrlpair urlPair = new AppMsg.CommcellUrlpair();
                   string path = "/api/Organization";
                   string url = entry.redirectURL + path;
                   var request = WebRequest.Create(url) as HttpWebRequest;
                   request.ContentType = "application/xml";
                   // The SAML token made above goes into the Authtoken header of every request.
                   request.Headers.Add("Authtoken", samlToken);
                   request.Method = "POST";
                   try
                   {
                       var reqStream = request.GetRequestStream();
                       var data = System.Text.Encoding.UTF8.GetBytes(createOrgPayload);

                       reqStream.Write(data, 0, data.Length);
                       reqStream.Close();


                       using (var response = request.GetResponse() as HttpWebResponse)
                       {

                           // Only 200 counts as success. HttpWebRequest throws a WebException for
                           // 4xx and 5xx replies, so this else branch receives other non-error
                           // codes such as 201, stored with their code and description.
                           if (response.StatusCode == HttpStatusCode.OK)
                           {
                               string responseStr = string.Empty;
                               using (var reader = new StreamReader(response.GetResponseStream()))
                               {
                                   responseStr = reader.ReadToEnd();
                               }
                               ApiMsg.CreateOrganizationResponse resp = new ApiMsg.CreateOrganizationResponse();

                               XmlManagedMsg.XMLDecoder.ReadXml(responseStr, resp);
                               ApiMsg.ServiceCommcell_CreateOrganizationResponse createOrganizationResponse = new ApiMsg.ServiceCommcell_CreateOrganizationResponse()
                               {
                                   commcellId = entry.id,
                                   commcellName = entry.serviceCommcell,
                                   companyName = createOrg.organizationInfo.organization.shortName.domainName,
                                   response = resp.response
                               };
                               // The lock is needed because List<T> is not safe for concurrent Add
                               // calls from the parallel loop.
                               lock (responseList)
                               {
                                   responseList.responseList.Add(createOrganizationResponse);
                               }
                               this.Logger.Write(LoggerBase.LogLevel.Verbose, "Response returned from remote URL " + url + " : " + responseStr, "MCC_createCompanyonServiceCommcell", 279);
                           }
                           else
                           {
                               ApiMsg.ServiceCommcell_CreateOrganizationResponse createOrganizationResponse = new ApiMsg.ServiceCommcell_CreateOrganizationResponse()
                               {
                                   commcellId = entry.id,
                                   commcellName = entry.serviceCommcell,
                                   companyName = createOrg.organizationInfo.organization.shortName.domainName,
                                   response = new AppMsg.GenericEntityResponse()
                                   {
                                       errorCode = (int)response.StatusCode,
                                       errorString = response.StatusDescription
                                   }
                               };
                               lock (responseList)
                               {
                                   responseList.responseList.Add(createOrganizationResponse);
                               }
                               this.Logger.Write(LoggerBase.LogLevel.Critical, "Response returned from remote URL " + url + " : " + response.StatusDescription, "MCC_createCompanyonServiceCommcell", 295);
                           }
                       }
                   }
                   catch (WebException e)
                   {
                       ApiMsg.ServiceCommcell_CreateOrganizationResponse createOrganizationResponse = new ApiMsg.ServiceCommcell_CreateOrganizationResponse();
                       createOrganizationResponse.commcellId = entry.id;
                       createOrganizationResponse.commcellName = entry.serviceCommcell;
                       createOrganizationResponse.companyName = createOrg.organizationInfo.organization.shortName.domainName;
                       var response = e.Response as HttpWebResponse;
                       int statusCode = 0;
                       // With no HTTP reply, as on a timeout or a failed connection, the error
                       // code is the numeric WebExceptionStatus (a timeout gives 14). Otherwise it
                       // is the HTTP status, so a 404 reply gives 404.
                       if (response == null)
                           statusCode = (int)e.Status;
                       else
                           statusCode = (int)response.StatusCode;
                       createOrganizationResponse.response = new AppMsg.GenericEntityResponse()
                       {
                           errorCode = statusCode,
                           errorString = e.Message
                       };
                       lock (responseList)
                       {
                           responseList.responseList.Add(createOrganizationResponse);
                       }
                       this.Logger.Write(LoggerBase.LogLevel.Critical, "Error occured while executing creating company: " + e.ToString(), "MCC_createCompanyonServiceCommcell", 319);
                   }
               });

               // This encoded list becomes the output unless the database step below replaces it.
               responseXml = XmlManagedMsg.XMLEncoder.encode(responseList);

                // insert/append into the response variable
                List<CommservDBContext.MCC_SyncCompanyCreateRequestResponseOnGDPResult> appErrorResultXML;
                this.GetService<ICVMCCDbContext>().MCC_SyncCompanyCreateRequestResponseOnGDP(setSecurityXML, responseXml, 0, out appErrorResultXML);
                // Only the first result row is used, because the loop breaks after it. If there
                // are no rows, setSecurityXML keeps its input value, responseXml stays the encoded
                // list, and errorButcontinue is unchanged.
                foreach (CommservDBContext.MCC_SyncCompanyCreateRequestResponseOnGDPResult item in appErrorResultXML)
                {
                    this.Logger.Write(LoggerBase.LogLevel.Verbose, string.Format("Modified XML {0} , errorString returned {1} errorCode {2}", item.modifiedInputXML, item.companyListErrorString, item.errorButContinue), "MCC_createCompanyonServiceCommcell", 332);
                    setSecurityXML = item.modifiedInputXML;
                    responseXml = item.companyListErrorString;
                    // Any positive value counts as continue with a warning; 0 or a negative value
                    // does not.
                    errorButcontinue = item.errorButContinue > 0;
                    break;
                }
            }
            catch (Exception e)
            {
                this.Logger.Write(LoggerBase.LogLevel.Critical, "Error occured in " + e.ToString() + " while executing getRedirect url and creating company", "MCC_createCompanyonServiceCommcell", 343);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Companies are created first, because that step lets the database rewrite the request
        /// XML, and the rewritten XML is what gets applied. If company creation fails, the method
        /// returns errorCode 1 and applies nothing. Any exception becomes errorCode 1 with the
        /// exception text as errorString.
        /// </summary>
        public GenericEntityResponse UpdateMultiCommcellSecurity(AppMsg.SetSecurityAssociationsThreeWayAssociationRequest req)
        {
            this.Logger.Write(LoggerBase.LogLevel.Verbose, "Entering UpdateMultiCommcellSecurity", "UpdateMultiCommcellSecurity", 350);
            string xML = string.Empty;
            string outputHostname = string.Empty;
            string outputPortNumber = string.Empty;
            int status = 0;
            GenericEntityResponse ret = new GenericEntityResponse();
            try
            {
                string warningString = "";
                bool erroCodeButContinue = false;
                xML = XMLEncoder.encode(req);

                status = MCC_createCompanyonServiceCommcell(ref xML, out warningString, ref erroCodeButContinue);
                if(status != 0)
                {
                    ret.errorCode = 1;
                    ret.errorString = "Unable to update associations.Error while creating company on ServiceCommcell";
                    return ret;
                }

                AppMsg.SetSecurityAssociationsThreeWayAssociationRequest request = new AppMsg.SetSecurityAssociationsThreeWayAssociationRequest();
                // The rewritten XML is decoded into a new request, so the associations sent are
                // the ones the database step produced, not the caller's original req.
                XMLDecoder.ReadXml(xML, request);
                object response = base.ProcessMessage(request, typeof(GenericResponse), true, base.WebSessionUser.userId, base.WebSessionLocale.localeId, "UpdateMultiCommcellSecurity", 367);
                if (response is GenericResponse)
                {
                    GenericResponse genericResponse = response as GenericResponse;
                    // Only the first entry is used. When the list is empty, ret stays a new
                    // GenericEntityResponse with default values.
                    if (genericResponse.response.Count > 0)
                        ret = genericResponse.response[0];
                    this.Logger.Write(LoggerBase.LogLevel.Verbose, "Security association updated successfully", "UpdateMultiCommcellSecurity", 375);

                    // The warning carries the message string the database returned, and it is
                    // attached only when the association update produced a GenericResponse.
                    if(erroCodeButContinue == true)
                    {
                        ret.warningCode = 1;
                        ret.warningMessage = warningString;
                        
                    }


                }
                else
                {
                    this.Logger.Write(LoggerBase.LogLevel.Critical, "Error while getting security association." + XMLEncoder.encode(response), "UpdateMultiCommcellSecurity", 385);
                    ret.errorCode = 1;
                    ret.errorString = "Invalid response received";
                }
                return ret;
            }
            catch (Exception ex)
            {
                this.Logger.Write(LoggerBase.LogLevel.Critical, "Error while getting updating association." + ex.ToString(), "UpdateMultiCommcellSecurity", 393);
                ret.errorCode = 1;
                ret.errorString = ex.ToString();
                return ret;
            }
        }

        public GenericEntityResponse UpdateServiceCommcellProperties(AppMsg.UpdateServiceCommcellPropertiesReq req, int userId)
        {
            this.Logger.Write(LoggerBase.LogLevel.Verbose, "Entering UpdateServiceCommcellProperties", "UpdateServiceCommcellProperties", 402);
            string reqXml = XMLEncoder.encode(req);
            // The request is stored as XML under the userId the caller passes, not the session
            // user.
            GenericEntityResponse res = GetService<ICVMCCDbContext>().UpdateServiceCommcellProperties(reqXml, userId);

            return res;
        }
    }
}
