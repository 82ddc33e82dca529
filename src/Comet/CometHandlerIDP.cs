/*
 * Fans one incoming web API call out to a set of service commcells and merges their replies into
 * one response object. The constructor loads the IDP commcell header info from the database and,
 * when the request names a first-load subscription, sets up push-message info.
 * ProcessRequestForComet describes the current request in a CometServiceCCWebOperationList:
 * method, query, forwarded headers, optional SAML token and XML payload. It then fills the list's
 * serviceCommcells from GetServiceCommcells, filtered by the CometCommcells header, and runs
 * ProcessRequestParallel either inline or on a new thread. PostResponseProcess then reports failed
 * commcells in a response header, drops unsuccessful entries, and merges each child's XML reply
 * into the caller's response using a rule chosen by the response type.
 */
#define TRACE_01
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using System.Web;
using System.Net;
using GALLANIX.WebServer.Handlers.Base;
using GALLANIX.WebServer.Services;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using System.Diagnostics;

namespace GALLANIX.WebServer.Handlers.Comet
{
    public class CometHandlerIDP : CometWebHelper
    {
        /// <summary>
        /// Resolved once in the constructor. GetHeaders reads request headers through it and
        /// setResponseHeader writes the failed-commcell header through it. GetHeaders dereferences
        /// the chain directly, so a current HttpContext must exist by the time a web operation
        /// object is built.
        /// </summary>
        IHttpContextAccessor httpContext;

        /// <summary>
        /// Fallback for response types that PostResponseProcess has no branch for. It compares T
        /// against each supported type and forwards to the matching ProcessResponse overload; for
        /// any other T nothing happens, and the caller returns the response unchanged.
        /// </summary>
        void HandlePostResponse<T>(AppMsg.CometServiceCCWebOperationList webResult, T response) where T : CSMessageBase, new()
        {
            // adding this method for future use. When new handler classes are added only this class needs to be changed
            if (typeof(T) == typeof(AppMsg.GetClientPropertiesResponse))
            {
                // The as-cast cannot yield null here: T was just checked to be exactly this type,
                // and PostResponseProcess has already replaced a null response with new T before
                // dispatching.
                ProcessResponse(webResult, response as AppMsg.GetClientPropertiesResponse);
            }
        }

        /// <summary>
        /// Appends every child commcell's clientProperties to the aggregate response, in list
        /// order. Each child's XML is parsed inside its own try, so a reply that fails to parse is
        /// logged and skipped while the other children are still merged. response.clientProperties
        /// is used as is, so it must already be a list.
        /// </summary>
        private void ProcessResponse(AppMsg.CometServiceCCWebOperationList webResult, AppMsg.GetClientPropertiesResponse response)
        {
            webResult.serviceCommcells.ForEach(x =>
            {
                // Captured before the try so the catch block can log the raw text that failed to
                // load.
                string respnoseFromChild = x.response;
                try
                {
                    this.Logger.Write($"processing response of child {x.serviceCommcell.commcell.commCellName} Reponse: {respnoseFromChild}", "ProcessResponse", 43);

                    AppMsg.GetClientPropertiesResponse childResponse = new AppMsg.GetClientPropertiesResponse();
                    childResponse.LoadXML(respnoseFromChild);


                    // Comparing with true turns the null-propagated bool? into false when the
                    // child or its list is null, so an empty or missing list adds nothing.
                    if (childResponse?.clientProperties?.Any() == true)
                    {
                        response.clientProperties.AddRange(childResponse.clientProperties);
                    }
                }
                catch (Exception ex)
                {
                    this.Logger.Write($"Exception while processing child respone: {respnoseFromChild} Exception {ex.Message}", "ProcessResponse", 55);
                }
            });
        }

        /// <summary>
        /// Order matters here. The accessor is resolved first, and then GetIDPInfo runs; it throws
        /// a BadRequest HandlerException when the commcell is missing, so construction fails before
        /// any subscription header is read. firstLoadType only reaches InitializePushMessageInfo.
        /// </summary>
        public CometHandlerIDP(ApiMsg.SubscriptionType firstLoadType = ApiMsg.SubscriptionType.SOFTWARE_UPDATE_FAILED) : base()
        {
            this.httpContext = GetService<IHttpContextAccessor>();
            GetIDPInfo();
            ProcessFirstLoadSubscriptionInfo(firstLoadType);
        }

        /// <summary>
        /// Replaces IDPInfo with a fresh header whose IDPCommcell is built from the AppCommCell row
        /// with the fixed id, using that row's AliasName as the commcell name. FirstOrDefault
        /// yields null when no row matches. That case, and a blank or whitespace-only alias, both
        /// raise a HandlerException with BadRequest and code 1.
        /// </summary>
        public void GetIDPInfo()
        {
            IDPInfo = new AppMsg.CometHeaderInfo();
            IDPInfo.IDPCommcell = this.db.AppCommCell.Where(x => x.Id == 2)//WEB_METADATA_COMMCELL_ID
                .Select(x => new CvEntitiesMsg.CommCellEntity
                {
                    commCellName = x.AliasName,
                    commCellId = x.Id,
                    _type_ = CvEntitiesMsg.EntityType.COMMCELL
                }).FirstOrDefault();

            if (IDPInfo?.IDPCommcell == null || string.IsNullOrWhiteSpace(IDPInfo?.IDPCommcell?.commCellName))
                throw new HandlerException(HttpStatusCode.BadRequest, 1, "Failed to load IDP info from DB.");
        }

        /// <summary>
        /// Reads the CometFirstLoadSubscriptionId request header, and does nothing when it is
        /// missing or blank. The value "15" calls InitializePushMessageInfo(15, firstLoadType),
        /// while "0" or a negative number is ignored. A non-numeric value makes int.Parse throw,
        /// and since the constructor calls this method, that exception leaves construction.
        /// </summary>
        public void ProcessFirstLoadSubscriptionInfo(ApiMsg.SubscriptionType firstLoadType)
        {
            string subscriptionID = this.websession.GetWebRequestHeaderValue("CometFirstLoadSubscriptionId");
            if (!string.IsNullOrWhiteSpace(subscriptionID))
            {
                int subId = int.Parse(subscriptionID);
                if (subId > 0)
                    InitializePushMessageInfo(subId, firstLoadType);
            }
        }

        /// <summary>
        /// Turns the comma-separated CometCommcells header in apiInfo.headers, matched by key
        /// case-insensitively, into a list of ids or a list of names, never both. The first element
        /// decides which: if it parses as an int, every element is parsed as an int, so "3,7" gives
        /// ids [3,7]; otherwise all elements are kept as names, so "cc1,cc2" gives names
        /// ["cc1","cc2"]. A value like "3,abc" throws inside Select, is logged, and leaves both
        /// outputs null, which means no filtering.
        /// </summary>
        private void getInputCommcells(AppMsg.CometApiInfo apiInfo, out List<int> commcellIds, out List<string> commcellNames)
        {
            // Out parameters must be assigned on every path; null for both tells
            // IsValidToExecuteCommcell to accept every commcell.
            commcellIds = null;
            commcellNames = null;
            try
            {
                if (apiInfo != null && apiInfo.headers != null)
                {
                    foreach (AppMsg.KeyValueInfo input in apiInfo.headers)
                    {
                        // Both set flags are checked before key and value are read. The break
                        // below means only the first matching header is used.
                        if (input.iskeySet && input.key.Equals(CometConstant.CometCommcells, StringComparison.OrdinalIgnoreCase) && input.isvalueSet)
                        {
                            string[] commcellsArr = input.value.Split(",");
                            if (commcellsArr != null && commcellsArr.Length > 0)
                            {
                                int id;

                                if (int.TryParse(commcellsArr[0], out id))
                                {
                                    // Elements are not trimmed. "3, 7" still parses because
                                    // int.Parse accepts surrounding whitespace, but in the names
                                    // branch " cc2" keeps its leading space and will not match
                                    // "cc2".
                                    commcellIds = new List<int>(commcellsArr.Length);
                                    commcellIds = commcellsArr.Select(int.Parse).ToList();
                                }
                                else
                                {
                                    commcellNames = new List<string>(commcellsArr.Length);
                                    commcellNames = commcellsArr.ToList();
                                }
                            }

                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any parse failure logs and falls back to the unfiltered state instead of failing
                // the request.
                Logger.Write(Severity.ERROR, "Exception while parsing input header " + CometConstant.CometCommcells + ",Exception : " + ex.Message, "getInputCommcells", 128);
                commcellIds = null;
                commcellNames = null;
            }
        }

        /// <summary>
        /// Filter applied by GetServiceCommcells. A non-empty id list takes priority, and the
        /// commcell passes only if its commCellId is in it. Otherwise a non-empty name list is
        /// matched against commCellName with case-sensitive List.Contains. With neither list the
        /// commcell always passes. Example: ids [3,7] accept commcell 7 and reject commcell 5,
        /// whatever its name.
        /// </summary>
        private bool IsValidToExecuteCommcell(CvEntitiesMsg.CommCellEntity commCell, List<int> inputCommcellIds, List<string> inputCommcellNames)
        {
            if(inputCommcellIds?.Count > 0)
            {
                if(inputCommcellIds.Contains(commCell.commCellId))
                    return true;
                else
                    return false;
            }
            else if (inputCommcellNames?.Count > 0)
            {
                if (inputCommcellNames.Contains(commCell.commCellName))
                    return true;
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Asks CVWebHandlerThirdPartyApps for the logged-in user's service commcell list,
        /// optionally appends the IDP commcell itself, and returns a new entry for each commcell
        /// that passes the CometCommcells filter. Each entry holds only name, id, entity type and
        /// webUrl, so its response and status fields start empty for the fan-out. On any exception
        /// the method logs it, together with the encoded commcell info, and returns whatever
        /// entries were gathered, possibly none.
        /// </summary>
        public List<AppMsg.CometServiceCCWebOperationInfo> GetServiceCommcells(AppMsg.CometApiInfo apiInfo, bool returnIDPasSC = false)
        {
            List<AppMsg.CometServiceCCWebOperationInfo> commcells = new List<AppMsg.CometServiceCCWebOperationInfo>();
            // Created up front so the catch block has an object to encode even if the fetch
            // throws; a successful fetch replaces it.
            AppMsg.CometIDPCommcellInfo cometIDPCommcellInfo = new AppMsg.CometIDPCommcellInfo();
            try
            {
                cometIDPCommcellInfo = new CVWebHandlerThirdPartyApps().GetServiceCommcellList(LoggedInUserId);

                List<int> inputCommcellIds;
                List<string> inputCommcellNames;

                getInputCommcells(apiInfo, out inputCommcellIds, out inputCommcellNames);

                // With returnIDPasSC the IDP commcell is added at the end of the service list, and
                // a list is created first if none was set, so it is fanned out to like any other
                // commcell.
                if (returnIDPasSC && cometIDPCommcellInfo.isIDPCommcellSet)
                {
                    if (!cometIDPCommcellInfo.isserviceCommcellSet)
                    {
                        cometIDPCommcellInfo.serviceCommcell = new List<AppMsg.CometCommCellInfo>();
                    }
                    cometIDPCommcellInfo.serviceCommcell.Add(cometIDPCommcellInfo.IDPCommcell);
                }

                if (cometIDPCommcellInfo?.serviceCommcell != null)
                {
                    foreach (AppMsg.CometCommCellInfo cometCommCell in cometIDPCommcellInfo.serviceCommcell)
                    {
                        // Entries without a commcell entity are skipped silently, because the
                        // filter and the copy below both need its id and name.
                        if (cometCommCell?.commcell != null)
                        {
                            if (IsValidToExecuteCommcell(cometCommCell.commcell, inputCommcellIds, inputCommcellNames))
                            {
                                // A fresh object per commcell, so per-request results written
                                // during the fan-out do not touch the list from
                                // GetServiceCommcellList.
                                commcells.Add(new AppMsg.CometServiceCCWebOperationInfo
                                {
                                    serviceCommcell = new AppMsg.CometCommCellInfo
                                    {
                                        commcell = new CvEntitiesMsg.CommCellEntity
                                        {
                                            commCellName = cometCommCell.commcell.commCellName,
                                            commCellId = cometCommCell.commcell.commCellId,
                                            _type_ = CvEntitiesMsg.EntityType.COMMCELL
                                        },
                                        webUrl = cometCommCell.webUrl
                                    }
                                });
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                this.Logger.Write(Severity.ERROR, $"Exception [{ex.Message}] at [{ex.StackTrace}] ",
                                            "GetServiceCommcells", 214);
                if (cometIDPCommcellInfo != null)
                {
                    this.Logger.Write(Severity.ERROR, $"commcells response: [{XmlManagedMsg.XMLEncoder.encode(cometIDPCommcellInfo)}] ",
                                            "GetServiceCommcells", 217);
                }
            }

            return commcells;
        }

        /// <summary>
        /// Names the request headers that are not forwarded to service commcells; GetHeaders drops
        /// these. Matching is case-sensitive: CVContext and cvcontext are listed separately, and
        /// any other casing, such as "host", is not ignored.
        /// </summary>
        bool IgnoreHeader(string Key)
        {
            switch (Key)
            {
                case "CometIDPInfo":
                case "CometFirstLoadSubscriptionId":
                case "CVContext":
                case "Cookie2":
                case "Connection":
                case "Content-Type":
                case "Accept-Encoding":
                case "Host":
                case "User-Agent":
                case "client-location":
                case "Content-Length":
                case "MS-ASPNETCORE-TOKEN":
                case "X-Original-Proto":
                case "X-Original-For":
                case "cvcontext":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Adds the CometResponse header to the current HTTP response only when respHeader is
        /// non-empty; apiName appears only in the log line. Every step of the context chain is
        /// null-conditional, so without a current HttpContext nothing is added and no error is
        /// raised.
        /// </summary>
        void setResponseHeader(string respHeader, string apiName = "")
        {
            if (!string.IsNullOrEmpty(respHeader)) 
            {
                Logger.Write(Severity.INFO, $"Adding failed service commcell list in respone header for API {apiName}: [{CometConstant.CometResponse}] : [{respHeader}]", "setResponseHeader", 257);
                this.httpContext?.HttpContext?.Response?.Headers?.Add(CometConstant.CometResponse, respHeader);
            }                
        }

        /// <summary>
        /// Copies every request header not named by IgnoreHeader into KeyValueInfo pairs for
        /// forwarding. The StringValues value is converted implicitly to a string, which joins
        /// multiple values with commas. CometCommcells is not in the ignore list, so it survives
        /// here, and getInputCommcells later reads it back from apiInfo.headers to choose the
        /// target commcells.
        /// </summary>
        public List<AppMsg.KeyValueInfo> GetHeaders()
        {
            List<AppMsg.KeyValueInfo> headers = this.httpContext.HttpContext.Request.Headers
                .Where(x => !IgnoreHeader(x.Key))
                .Select(x => new AppMsg.KeyValueInfo
                {
                    key = x.Key,
                    value = x.Value
                }).ToList();
            return headers;
        }

        /// <summary>
        /// Builds the apiInfo that tells each service commcell how to replay the current request.
        /// Only method and queryParam are taken from cometApiInfo when it is given; otherwise they
        /// come from the web session. The headers are the filtered request headers and api is the
        /// request URI. serviceCommcells and requestPayload are left for the caller to fill.
        /// </summary>
        public AppMsg.CometServiceCCWebOperationList CreateWebOperationObject(AppMsg.CometApiInfo cometApiInfo = null)
        {
            string samlToken = string.Empty;
            TokenGenerator tg = new TokenGenerator(LoggedInUsername, LoggedInUserId, "", "", websession.SessionGuid);

            // A SAML token for the logged-in user and session is generated and timed only when
            // useQsdkToken is false; otherwise the forwarded token stays empty.
            if (!useQsdkToken)
            {
                Stopwatch sp = new Stopwatch();
                sp.Start();
                samlToken = tg.GetSamlToken(false);

                sp.Stop();
                this.Logger.Write(Severity.DEBUG, $"Time elapsed [{sp.ElapsedMilliseconds} ms] to create saml token", "CreateWebOperationObject", 289);
            }

            string method = (cometApiInfo == null ? websession.HttpMethod : cometApiInfo.method);
            string queryParam = (cometApiInfo == null ? websession.QueryString : cometApiInfo.queryParam);
            return new AppMsg.CometServiceCCWebOperationList
            {
                apiInfo = new AppMsg.CometApiInfo
                {
                    method = method,
                    queryParam = queryParam,
                    token = samlToken,
                    headers = GetHeaders(),
                    api = websession.RequestUri
                }
            };
        }

        /// <summary>
        /// Gathers every commcell entry whose status is not 200 into a CometHeaderResponse and
        /// sends it as JSON in the CometResponse header. It reads the full list, so it must run
        /// before PostResponseProcess removes the unsuccessful entries. Entries lacking a name or a
        /// positive id are not reported.
        /// </summary>
        public void HandleFailedServiceCommcells(AppMsg.CometServiceCCWebOperationList serviceCommcellResp)
        {
            List<ApiMsg.CometCommcellHeaderInfo> commcellHeaderList = new List<ApiMsg.CometCommcellHeaderInfo>();
            serviceCommcellResp?.serviceCommcells?.ForEach(curCommcell =>
            {
                // An entry whose status was never set counts as 500, so a commcell that was never
                // reached is still reported. A request canceled by timeout during the fan-out
                // carries 408 and is reported as 408.
                int httpStatusCode = (curCommcell?.ishttpStatusCodeSet == true ? curCommcell.httpStatusCode : (int)HttpStatusCode.InternalServerError);
                if (httpStatusCode != (int)HttpStatusCode.OK)
                {
                    string commcellName = curCommcell?.serviceCommcell?.commcell?.commCellName ?? string.Empty;
                    int commcellId = curCommcell?.serviceCommcell?.commcell?.commCellId ?? 0;
                    if (!string.IsNullOrEmpty(commcellName) && commcellId > 0)
                    {
                        ApiMsg.CometCommcellHeaderInfo curCommcellInfo = new ApiMsg.CometCommcellHeaderInfo
                        {
                            statusCode = httpStatusCode,
                            commcell = new CvEntitiesMsg.CommCellEntity
                            {
                                commCellId = commcellId,
                                commCellName = commcellName
                            }
                        };

                        commcellHeaderList.Add(curCommcellInfo);
                    }
                }
            });

            if (commcellHeaderList.Count > 0)
            {
                ApiMsg.CometHeaderResponse headerResp = new ApiMsg.CometHeaderResponse();
                headerResp.commcellInfo = commcellHeaderList;
                // Carriage returns, newlines and tabs are stripped so the JSON fits in a single
                // header value; the API URI is passed only for the log line.
                setResponseHeader(headerResp.ToJson().Replace("\r","").Replace("\n","").Replace("\t",""), serviceCommcellResp?.apiInfo?.api ?? string.Empty);
            }
                
        }

        /// <summary>
        /// Makes HTTP Calls in all commcell those satifies the condition to fetch data from.
        ///    CometServiceCCWebOperationList takes care of which all commcell data to fetch.
        /// </summary>
        public override CSMessageBase ProcessRequestForComet<T>(CSMessageBase request, T response)
        {
            // sw times only the commcell lookup, while mainStop covers the whole call, including
            // fan-out and merge.
            Stopwatch sw = new Stopwatch();
            Stopwatch mainStop = new Stopwatch();
            mainStop.Start();
            AppMsg.CometServiceCCWebOperationList webOperationList = CreateWebOperationObject();

            // The request body is forwarded as XML only when there is a request object; otherwise
            // requestPayload stays unset.
            if (request != null)
                webOperationList.apiInfo.requestPayload = request.ToXML();
            webOperationList.apiInfo.api = websession.RequestUri;

            sw.Start();
            // The headers already in apiInfo carry the CometCommcells filter that
            // GetServiceCommcells applies.
            webOperationList.serviceCommcells = GetServiceCommcells(webOperationList.apiInfo);

            sw.Stop();
            this.Logger.Write(Severity.DEBUG, $"Time elapsed [{sw.ElapsedMilliseconds} ms] to get service commcell list", "ProcessRequestForComet", 361);
            // Overload resolution picks the private method because the first argument is a
            // CometServiceCCWebOperationList. With ProcessAsync set, that call returns before the
            // fan-out finishes.
            CSMessageBase result = ProcessRequestForComet(webOperationList, response);

            mainStop.Stop();
            this.Logger.Write(Severity.INFO, $"Total time elapsed [{mainStop.ElapsedMilliseconds} ms] to process API [{websession.RequestUri}] ", "ProcessRequestForComet", 366);

            return result;
        }

        /// <summary>
        /// With ProcessAsync set, starts a dedicated thread for the fan-out and at once returns an
        /// empty new T, so the caller receives no merged data. The thread is given default(T),
        /// which is null, and PostResponseProcess returns it untouched because ProcessAsync
        /// short-circuits there. Without ProcessAsync the work runs inline and the merged response
        /// is returned.
        /// </summary>
        private CSMessageBase ProcessRequestForComet<T>(AppMsg.CometServiceCCWebOperationList webOperationList, T response) where T : CSMessageBase, new()
        {
            if (ProcessAsync)
            {
                Thread td = new Thread(() => ProcessRequestForCometInternal(webOperationList, default(T)));
                td.Start();
                return new T();
            }
            else
            {
                return ProcessRequestForCometInternal(webOperationList, response);
            }
        }

        /// <summary>
        /// The fan-out must finish before the merge, because PostResponseProcess reads the response
        /// text, success flag and status that each entry gained during ProcessRequestParallel. Each
        /// phase is timed and logged separately.
        /// </summary>
        private CSMessageBase ProcessRequestForCometInternal<T>(AppMsg.CometServiceCCWebOperationList webOperationList, T response) where T : CSMessageBase, new()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            ProcessRequestParallel<T>(webOperationList);
            sw.Stop();
            this.Logger.Write(Severity.DEBUG, $"Time elapsed [{sw.ElapsedMilliseconds} ms] to process comet request for API [{webOperationList.apiInfo.api}]", "ProcessRequestForCometInternal", 404);

            sw.Restart();
            sw.Start();
            var result = PostResponseProcess(webOperationList, response);
            sw.Stop();
            this.Logger.Write(Severity.DEBUG, $"Time elapsed [{sw.ElapsedMilliseconds} ms] to process comet response for API [{webOperationList.apiInfo.api}]", "ProcessRequestForCometInternal", 411);
            return result;
        }
        /// <summary>
        /// Merges child replies into response. It first reports failed commcells through the
        /// response header, then removes every entry whose isSuccess is false; if none remain, the
        /// response comes back unchanged, possibly null. Otherwise a null response becomes new T,
        /// and the branch for T's exact type parses each remaining entry's XML and merges it in
        /// list order. Types without a branch go to HandlePostResponse.
        /// </summary>
        public CSMessageBase PostResponseProcess<T>(AppMsg.CometServiceCCWebOperationList webResult, T response) where T : CSMessageBase, new()
        {
            // In async mode no merge or failure header is produced, and the response is returned
            // as given.
            if (ProcessAsync)
                return response;

            HandleFailedServiceCommcells(webResult);
            webResult?.serviceCommcells?.RemoveAll(x => !x.isSuccess);
            if (webResult == null || webResult?.serviceCommcells?.Any() != true)
                return response;

            if (response == null)
                response = new T();

            // Jobs are concatenated and totalRecordsWithoutPaging is summed, starting from the
            // caller's total, or 0 if unset. Example: 0 plus children reporting 40 and 25 gives
            // 65, while a child that leaves the total unset adds nothing but still contributes its
            // jobs.
            if (typeof(T) == typeof(JobManagerMsg.JobListResponse))
            {
                JobManagerMsg.JobListResponse jobListResponse = response as JobManagerMsg.JobListResponse;
                if (jobListResponse.jobs == null) jobListResponse.jobs = new List<JobManagerMsg.Job>();
                if (!jobListResponse.istotalRecordsWithoutPagingSet) jobListResponse.totalRecordsWithoutPaging = 0;
                webResult.serviceCommcells.ForEach(x =>
                {
                    JobManagerMsg.JobListResponse childJobList = new JobManagerMsg.JobListResponse();
                    // Unlike ProcessResponse, no try surrounds this parse, so any exception from
                    // LoadXML here leaves PostResponseProcess.
                    childJobList.LoadXML(x.response);

                    if (childJobList?.jobs?.Any() == true)
                        jobListResponse.jobs.AddRange(childJobList.jobs);

                    if (childJobList.istotalRecordsWithoutPagingSet)
                        jobListResponse.totalRecordsWithoutPaging += childJobList.totalRecordsWithoutPaging;
                });
            }
            else if (typeof(T) == typeof(AppMsg.GetCommservEventsResp))
            {
                AppMsg.GetCommservEventsResp commservEventsResp = response as AppMsg.GetCommservEventsResp;
                if (commservEventsResp.commservEvents == null) commservEventsResp.commservEvents = new List<AppMsg.CommservEvent>();
                webResult.serviceCommcells.ForEach(x =>
                {
                    AppMsg.GetCommservEventsResp childEvents = new AppMsg.GetCommservEventsResp();
                    childEvents.LoadXML(x.response);

                    if (childEvents?.commservEvents?.Any() == true)
                        commservEventsResp.commservEvents.AddRange(childEvents.commservEvents);
                });
            }
            else if (typeof(T) == typeof(AppMsg.LiveFeedListResp))
            {
                AppMsg.LiveFeedListResp feedListResp = response as AppMsg.LiveFeedListResp;
                if (feedListResp.feedsList == null) feedListResp.feedsList = new List<AppMsg.AlertLiveFeed>();
                webResult.serviceCommcells.ForEach(x =>
                {
                    AppMsg.LiveFeedListResp childFeedList = new AppMsg.LiveFeedListResp();
                    childFeedList.LoadXML(x.response);

                    if (childFeedList?.feedsList?.Any() == true)
                        feedListResp.feedsList.AddRange(childFeedList.feedsList);
                });
            }
            else if (typeof(T) == typeof(JobManagerMsg.JobSummaryResp))
            {
                // Each counter is added field by field onto the values the caller's response
                // already holds. Example: runningJobs 2 in the response plus children with 3 and 4
                // gives 9.
                JobManagerMsg.JobSummaryResp jobSummary = response as JobManagerMsg.JobSummaryResp;
                webResult.serviceCommcells.ForEach(x =>
                {
                    JobManagerMsg.JobSummaryResp childJobSummary = new JobManagerMsg.JobSummaryResp();
                    childJobSummary.LoadXML(x.response);

                    jobSummary.runningJobs += childJobSummary.runningJobs;
                    jobSummary.pendingJobs += childJobSummary.pendingJobs;
                    jobSummary.waitingJobs += childJobSummary.waitingJobs;
                    jobSummary.completedJobs += childJobSummary.completedJobs;
                    jobSummary.suspendedJobs += childJobSummary.suspendedJobs;
                    jobSummary.failedJobs += childJobSummary.failedJobs;
                    jobSummary.killedJobs += childJobSummary.killedJobs;
                    jobSummary.queuedJobs += childJobSummary.queuedJobs;
                    jobSummary.killPendingJobs += childJobSummary.killPendingJobs;
                    jobSummary.suspendPendingJobs += childJobSummary.suspendPendingJobs;
                    jobSummary.interruptPendingJobs += childJobSummary.interruptPendingJobs;
                    jobSummary.anomalousJobs += childJobSummary.anomalousJobs;
                });
            }
            else if (typeof(T) == typeof(EVGuiMsg.UMDSProviderListResp))
            {
                EVGuiMsg.UMDSProviderListResp providerResp = response as EVGuiMsg.UMDSProviderListResp;
                if (providerResp.providers == null) providerResp.providers = new List<AppMsg.UMDSProvider>();
                webResult.serviceCommcells.ForEach(x =>
                {
                    EVGuiMsg.UMDSProviderListResp childProvieders = new EVGuiMsg.UMDSProviderListResp();
                    childProvieders.LoadXML(x.response);

                    if (childProvieders?.providers?.Any() == true)
                        providerResp.providers.AddRange(childProvieders.providers);
                });
            }
            else if (typeof(T) == typeof(AppMsg.GetCometAnomalousEntityCountResp))
            {
                // Totals are seeded from the first entry already in the caller's
                // commcellEntityRespList, counting only fields that are set and positive, and 0
                // otherwise. Each child's first entry is then appended to that list and its set,
                // positive counts are added on. Example: a caller's first entry with 2 servers
                // plus children with 3 and 0 servers gives a server total of 5, and the list grows
                // by two entries.
                AppMsg.GetCometAnomalousEntityCountResp masterResp = response as AppMsg.GetCometAnomalousEntityCountResp;
                int anomalousServersCount = 0;
                int anomalousInfraServersCount = 0;
                int anomalousJobsCount = 0;
                int anomalousEventsCount = 0;

                // creating this totalcount object for masterresp to update its property in a clean way instead of nullchecks at many places at below code
                if (masterResp.totalCountResp == null) masterResp.totalCountResp = new AppMsg.GetAnomalousEntityCountResp();
                if (masterResp != null && masterResp.commcellEntityRespList != null && masterResp.commcellEntityRespList.Count > 0)
                {
                    var anomalousEntityCountResp = masterResp.commcellEntityRespList[0];
                    if (anomalousEntityCountResp.isCountOfAnomalousServersSet == true && anomalousEntityCountResp.CountOfAnomalousServers > 0)
                        anomalousServersCount = anomalousEntityCountResp.CountOfAnomalousServers;

                    if (anomalousEntityCountResp.isCountOfAnomalousInfrastructureServersSet == true && anomalousEntityCountResp.CountOfAnomalousInfrastructureServers > 0)
                        anomalousInfraServersCount = anomalousEntityCountResp.CountOfAnomalousInfrastructureServers;

                    if (anomalousEntityCountResp.isCountOfAnomalousJobsSet == true && anomalousEntityCountResp.CountOfAnomalousJobs > 0)
                        anomalousJobsCount = anomalousEntityCountResp.CountOfAnomalousJobs;

                    if (anomalousEntityCountResp.isCountOfAnomalousEventsSet == true && anomalousEntityCountResp.CountOfAnomalousEvents > 0)
                        anomalousEventsCount = anomalousEntityCountResp.CountOfAnomalousEvents;
                }
                // These assignments overwrite whatever totals the caller's totalCountResp held
                // with the seed values computed above.
                masterResp.totalCountResp.CountOfAnomalousServers = anomalousServersCount;
                masterResp.totalCountResp.CountOfAnomalousInfrastructureServers = anomalousInfraServersCount;
                masterResp.totalCountResp.CountOfAnomalousJobs = anomalousJobsCount;
                masterResp.totalCountResp.CountOfAnomalousEvents = anomalousEventsCount;

                if (masterResp.commcellEntityRespList == null) masterResp.commcellEntityRespList = new List<AppMsg.GetAnomalousEntityCountResp>();
                webResult.serviceCommcells.ForEach(x =>
                {
                    AppMsg.GetCometAnomalousEntityCountResp childResp = new AppMsg.GetCometAnomalousEntityCountResp();
                    childResp.LoadXML(x.response);

                    // Only the first entry of a child's list is taken; any further entries in that
                    // reply are not merged.
                    if (childResp != null && childResp.commcellEntityRespList != null && childResp.commcellEntityRespList.Count > 0)
                    {
                        var anomalousEntityCountResp = childResp.commcellEntityRespList[0];
                        masterResp.commcellEntityRespList.Add(anomalousEntityCountResp);

                        if (anomalousEntityCountResp.isCountOfAnomalousServersSet == true && anomalousEntityCountResp.CountOfAnomalousServers > 0)
                        {
                            masterResp.totalCountResp.CountOfAnomalousServers += anomalousEntityCountResp.CountOfAnomalousServers;
                        }
                        if (anomalousEntityCountResp.isCountOfAnomalousInfrastructureServersSet == true && anomalousEntityCountResp.CountOfAnomalousInfrastructureServers > 0)
                        {
                            masterResp.totalCountResp.CountOfAnomalousInfrastructureServers += anomalousEntityCountResp.CountOfAnomalousInfrastructureServers;
                        }
                        if (anomalousEntityCountResp.isCountOfAnomalousJobsSet == true && anomalousEntityCountResp.CountOfAnomalousJobs > 0)
                        {
                            masterResp.totalCountResp.CountOfAnomalousJobs += anomalousEntityCountResp.CountOfAnomalousJobs;
                        }
                        if (anomalousEntityCountResp.isCountOfAnomalousEventsSet == true && anomalousEntityCountResp.CountOfAnomalousEvents > 0)
                        {
                            masterResp.totalCountResp.CountOfAnomalousEvents += anomalousEntityCountResp.CountOfAnomalousEvents;
                        }
                    }
                });
            }
            else if (typeof(T) == typeof(ApiMsg.CometClientCounts))
            {
                // Client counts follow the same scheme. totalCount is overwritten with a seed
                // taken from the caller's first cometClientCount entry, using set, positive values
                // only and 0 otherwise. Each child's first entry is then appended and its set,
                // positive counts are added. Example: an unset laptop seed plus children with 5
                // and 7 laptops gives totalCount.laptopCount 12.
                ApiMsg.CometClientCounts masterResp = response as ApiMsg.CometClientCounts;
                int serverCount = 0;
                int fileServerCount = 0;
                int laptopCount = 0;
                int vmCount = 0;
                if (masterResp.totalCount == null) masterResp.totalCount = new ApiMsg.CometClientCount();
                if (masterResp != null && masterResp.cometClientCount != null && masterResp.cometClientCount.Count > 0)
                {
                    var cometClientCounts = masterResp.cometClientCount[0];
                    if (cometClientCounts.isserverCountSet == true && cometClientCounts.serverCount > 0)
                        serverCount = cometClientCounts.serverCount;
                    if (cometClientCounts.isfileServerCountSet == true && cometClientCounts.fileServerCount > 0)
                        fileServerCount = cometClientCounts.fileServerCount;
                    if (cometClientCounts.islaptopCountSet == true && cometClientCounts.laptopCount > 0)
                        laptopCount = cometClientCounts.laptopCount;
                    if (cometClientCounts.isvmCountSet == true && cometClientCounts.vmCount > 0)
                        vmCount = cometClientCounts.vmCount;
                }
                masterResp.totalCount.serverCount = serverCount;
                masterResp.totalCount.fileServerCount = fileServerCount;
                masterResp.totalCount.laptopCount = laptopCount;
                masterResp.totalCount.vmCount = vmCount;

                if (masterResp.cometClientCount == null) masterResp.cometClientCount = new List<ApiMsg.CometClientCount>();
                webResult.serviceCommcells.ForEach(x =>
                {
                    ApiMsg.CometClientCounts childResp = new ApiMsg.CometClientCounts();
                    childResp.LoadXML(x.response);

                    if (childResp != null && childResp.cometClientCount != null && childResp.cometClientCount.Count > 0)
                    {
                        var cometClientCounts = childResp.cometClientCount[0];
                        // The child's entry is appended whether or not any of its counts are set.
                        // The flags below only decide what is added to the totals.
                        masterResp.cometClientCount.Add(cometClientCounts);

                        if(cometClientCounts.isserverCountSet == true && cometClientCounts.serverCount > 0)
                        {
                            masterResp.totalCount.serverCount += cometClientCounts.serverCount;
                        }
                        if (cometClientCounts.isfileServerCountSet == true && cometClientCounts.fileServerCount > 0)
                        {
                            masterResp.totalCount.fileServerCount += cometClientCounts.fileServerCount;
                        }
                        if (cometClientCounts.islaptopCountSet == true && cometClientCounts.laptopCount > 0)
                        {
                            masterResp.totalCount.laptopCount += cometClientCounts.laptopCount;
                        }
                        if (cometClientCounts.isvmCountSet == true && cometClientCounts.vmCount > 0)
                        {
                            masterResp.totalCount.vmCount += cometClientCounts.vmCount;
                        }
                    }
                });
            }
            else if(typeof(T) == typeof(AppMsg.CometIDPGenericResp))
            {
                // Each child reply is parsed as a CometCcGenericResp and appended whole, with no
                // summing. ccGenericRespList is not created here, so it must already exist on the
                // response.
                AppMsg.CometIDPGenericResp idpResp = response as AppMsg.CometIDPGenericResp;
                webResult.serviceCommcells.ForEach(x =>
                {
                    AppMsg.CometCcGenericResp childResp = new AppMsg.CometCcGenericResp();
                    childResp.LoadXML(x.response);
                    idpResp.ccGenericRespList.Add(childResp);
                });
            }
            else
            {
                // Any type not matched above is left to HandlePostResponse, which changes the
                // response only for the types it knows.
                HandlePostResponse<T>(webResult, response);
            }
            
            return response;
        }

        /// <summary>
        /// Sends the request described by apiInfo to every service commcell concurrently through
        /// InterceptPerformHttpClientRequest and returns the processed entries as a List boxed in
        /// object. An entry whose request throws is still returned. If the inner exception is a
        /// TaskCanceledException its status becomes 408; otherwise the status stays as it was. The
        /// list follows completion order, not input order.
        /// </summary>
        public object InterceptProcessRequestParallel<T>(AppMsg.CometServiceCCWebOperationList webOperationList, string requestguid) where T : CSMessageBase, new()
        {
            // Shared by all parallel workers, so each Add below happens under a lock on the list
            // itself.
            List<AppMsg.CometServiceCCWebOperationInfo> serviceCommcellsResponsesList = new List<AppMsg.CometServiceCCWebOperationInfo>();
            // With no service commcells the method only logs, and an empty list is returned after
            // the loop runs over nothing.
            if (webOperationList?.serviceCommcells?.Any() != true)
            {
                this.Logger.Write(Severity.DEBUG, $"RequestId: [{requestguid}], No service commcell found, nothing to process.", "InterceptProcessRequestParallel", 677);
            }

            var webOperationInfos = new List<AppMsg.CometServiceCCWebOperationInfo>();
            // Parallel.ForEach iterates this separate list rather than serviceCommcells itself.
            // The entries are the same objects, so status and response written during the requests
            // also show through webOperationList.serviceCommcells.
            webOperationList?.serviceCommcells?.ForEach(x => webOperationInfos.Add(x));

            Parallel.ForEach(webOperationInfos, (serviceCommcell, state) =>
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                try
                {
                    InterceptPerformHttpClientRequest<T>(webOperationList.apiInfo, serviceCommcell);
                }
                catch (Exception ex)
                {
                    // A 408 status lets HandleFailedServiceCommcells report the timeout with a
                    // specific code instead of the 500 used for an unset status.
                    if (ex.InnerException is TaskCanceledException)
                        serviceCommcell.httpStatusCode = (int)HttpStatusCode.RequestTimeout;
                    this.Logger.Write(Severity.ERROR, $"RequestId: [{requestguid}], Processing web request thrown exception for Service CC URL [{serviceCommcell.serviceCommcell.webUrl}] with error [{ex.Message}]", "InterceptProcessRequestParallel", 707);
                }

                lock (serviceCommcellsResponsesList)
                    serviceCommcellsResponsesList.Add(serviceCommcell);

                sw.Stop();
                this.Logger.Write(Severity.DEBUG, $" RequestId: [{requestguid}], Intercept Time taken by  [{serviceCommcell.serviceCommcell.webUrl}] ,API  [{webOperationList.apiInfo.api}]:[{webOperationList.apiInfo.queryParam}] ,[{sw.ElapsedMilliseconds}]", "InterceptProcessRequestParallel", 714);
            });

            return serviceCommcellsResponsesList;
        }

    }
}
