/*
 * Tests how a web call is fanned out to service commcells and how their answers are merged.
 * CometInterceptApiList decides which REST path and method pairs are merged, and
 * CometInterceptMergeFactory picks a merge class for each one from the current call. The merges
 * combine the commcells' answers into mergedResultSet, while CometHandlerIDP and CometHandler send
 * a call to every service commcell. Request prepares the HttpContext that handlers and merges read
 * through IHttpContextAccessor, so it must run before a merge is created. Tests that reach other
 * commcells touch ServiceCommcell first, so the listener is up before any call goes out.
 */
using System.Net;
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Handlers.Comet;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    public class CometTests
    {
        /// <summary>The service commcells of the stand-in's data: this server, started on 127.0.0.1:5091.</summary>
        private static readonly WebApplicationFactory<Program> ServiceCommcell = StartServiceCommcell();

        private static WebApplicationFactory<Program> StartServiceCommcell()
        {
            var factory = new WebApplicationFactory<Program>();
            // Kestrel gives a real listening socket, because the fan-out calls go over HTTP rather
            // than through the in-memory test client.
            factory.UseKestrel(options => options.Listen(IPAddress.Loopback, 5091));
            factory.StartServer();
            return factory;
        }

        /// <summary>The current call, as the web server would hand it to a handler.</summary>
        private static HttpContext Request(string method, string path, string query = "", params (string name, string value)[] headers)
        {
            // Creating a client makes sure the shared host is built before its services are read.
            Server.Factory.CreateClient();
            Server.SignIn(Server.AdminToken);
            // This is the same accessor that handlers and merges read, so the changes below are
            // what they will see.
            var context = Server.Services.GetRequiredService<IHttpContextAccessor>().HttpContext;
            context.Request.Method = method;
            context.Request.Path = path;
            // QueryString requires the text to be empty or to start with "?", which is why callers
            // pass "?sort=..." and the default is "".
            context.Request.QueryString = new QueryString(query);
            foreach (var (name, value) in headers)
            {
                // The indexer replaces any header of that name instead of adding a second value.
                context.Request.Headers[name] = value;
            }
            return context;
        }

        private static IWebSessionInfoService WebSession => Server.Services.GetRequiredService<IWebSessionInfoService>();

        /// <summary>
        /// Builds one commcell's reply. isSuccess is true only for status 200, the response is sent
        /// as XML or null, the commcell is named "cc" plus its id, and the default id is 3.
        /// </summary>
        private static AppMsg.CometServiceCCWebOperationInfo Answer(int status, ProcessingInfoBase response, int commcellId = 3) => new AppMsg.CometServiceCCWebOperationInfo
        {
            httpStatusCode = status,
            isSuccess = status == 200,
            response = response?.ToXML(),
            serviceCommcell = new AppMsg.CometCommCellInfo { commcell = new CvEntitiesMsg.CommCellEntity { commCellId = commcellId, commCellName = "cc" + commcellId } }
        };

        [Fact]
        public void InterceptListMatchesMethodAndPathExactly()
        {
            // Matching is exact on both path and method: a lowercase path, a lowercase method, or
            // another method all miss.
            Assert.True(CometInterceptApiList.isRestAPIPresent("/Client", "GET"));
            Assert.False(CometInterceptApiList.isRestAPIPresent("/client", "GET"));
            Assert.False(CometInterceptApiList.isRestAPIPresent("/Client", "get"));
            Assert.False(CometInterceptApiList.isRestAPIPresent("/Client", "POST"));
            // For /VM the details name the list property to merge, the count string, the paging
            // query names and the generic-only flag.
            var vm = CometInterceptApiList.getRestAPIDetails("/VM", "GET")._queryParamName;
            Assert.Equal(("vmStatusInfoList", "totalRecords", "start", "limit", true), (vm.mergeListpropertyName, vm.filterQueryCountString, vm.pageProp.start, vm.pageProp.end, vm.isGenericOnlyApi));
            // A path that is not in the list gives null details, not an empty entry.
            Assert.Null(CometInterceptApiList.getRestAPIDetails("/Jobs", "GET"));
        }

        [Theory]
        [InlineData("GET", "/VM", "CvWebHandlerCometGenericObject")]
        [InlineData("GET", "/clients/count", "CvWebHandlerClientMerge")]
        [InlineData("GET", "/CommServ/Anomaly/Entity/Count", "CvWebHandlerAnomalyCount")]
        [InlineData("GET", "/Client", "CVWebHandlerCometClientList")]
        [InlineData("GET", "/CommServ/Anomaly/Jobs", "CvWebHandlerAnomalousJobs")]
        [InlineData("POST", "/Client", null)]
        public void MergeFactoryPicksTheMergeOfTheCall(string method, string path, string mergeClass)
        {
            // The lookup always uses "GET", so the POST /Client row shows that the factory also
            // reads the context's method and returns null for POST even when details exist.
            Request(method, path);
            var merge = CometInterceptMergeFactory.GetCommetMergeObject("req-1", WebSession, CometInterceptApiList.getRestAPIDetails(path, "GET"));
            Assert.Equal(mergeClass, merge?.GetType().Name);
        }

        [Fact]
        public void SortFollowsAPropertyPathThroughLists()
        {
            var list = new[] { "beta", "Alpha", "gamma" }.Select(n => new AppMsg.GetClientPropertiesResponse
            {
                clientProperties = new List<AppMsg.ClientProperties> { new AppMsg.ClientProperties { client = new CvEntitiesMsg.ClientEntity { clientName = n } } }
            }).ToList();
            // The index in the path steps into the first list element, and false gives descending
            // order, as the expected gamma, beta, Alpha shows.
            CometInterceptUtil.Sort(list, "clientProperties[0].client.clientName", false);
            Assert.Equal(new[] { "gamma", "beta", "Alpha" }, list.Select(r => r.clientProperties[0].client.clientName));
        }

        [Fact]
        public void AnomalyCountsAddTheSetPositiveCountsOfEveryAnswer()
        {
            Request("GET", "/CommServ/Anomaly/Entity/Count");
            var merge = CometInterceptMergeFactory.GetCommetMergeObject("req-2", WebSession, CometInterceptApiList.getRestAPIDetails("/CommServ/Anomaly/Entity/Count", "GET"));
            // This is the local result: 3 servers, with jobs at -1, which is not positive.
            merge.mergedResultSet = new ObjectResult(new AppMsg.GetAnomalousEntityCountResp { CountOfAnomalousServers = 3, CountOfAnomalousJobs = -1 });
            var wrapped = new AppMsg.GetCometAnomalousEntityCountResp
            {
                commcellEntityRespList = new List<AppMsg.GetAnomalousEntityCountResp> { new AppMsg.GetAnomalousEntityCountResp { CountOfAnomalousServers = 5, CountOfAnomalousEvents = 1 }, new AppMsg.GetAnomalousEntityCountResp { CountOfAnomalousServers = 100 } }
            };
            // Commcell 3 answers directly, commcell 4 answers with a wrapped list of two entries,
            // and commcell 5 fails with status 500.
            merge.MergeAndSort(new AppMsg.CometServiceCCWebOperationList
            {
                serviceCommcells = new List<AppMsg.CometServiceCCWebOperationInfo>
                {
                    Answer(200, new AppMsg.GetAnomalousEntityCountResp { CountOfAnomalousServers = 2, CountOfAnomalousJobs = 4 }, 3),
                    Answer(200, wrapped, 4),
                    Answer(500, new AppMsg.GetAnomalousEntityCountResp { CountOfAnomalousServers = 50 }, 5)
                }
            });
            var merged = (AppMsg.GetCometAnomalousEntityCountResp)merge.mergedResultSet.Value;
            var total = merged.totalCountResp;
            // Traced: servers 10 = 3 local + 2 from commcell 3 + 5 from the first wrapped entry,
            // while the failed answer's 50 and the second wrapped entry's 100 are left out. Jobs
            // is 4 because -1 is skipped, and events is 1.
            Assert.Equal((10, 4, 1, 0), (total.CountOfAnomalousServers, total.CountOfAnomalousJobs, total.CountOfAnomalousEvents, total.CountOfAnomalousInfrastructureServers));
            // The local entry has commcell 2 and commcell 3's answer comes next. A third entry has
            // no commcell set and reads as 0, and the failed commcell adds no entry.
            Assert.Equal(new[] { 2, 3, 0 }, merged.commcellEntityRespList.Select(r => r.commcell?.commCellId ?? 0));
        }

        [Fact]
        public void IdpAddsTheServiceCommcellsAnomalyCountsToAFreshResponse()
        {
            Request("GET", "/CommServ/Anomaly/Entity/Count");
            var child = new AppMsg.GetCometAnomalousEntityCountResp { commcellEntityRespList = new List<AppMsg.GetAnomalousEntityCountResp> { new AppMsg.GetAnomalousEntityCountResp { CountOfAnomalousServers = 2 } } };
            var webResult = new AppMsg.CometServiceCCWebOperationList { serviceCommcells = new List<AppMsg.CometServiceCCWebOperationInfo> { Answer(200, child) } };
            // No local response is passed (null), so the IDP builds a fresh response holding the
            // child's single entry, with a total of 2 servers.
            var merged = (AppMsg.GetCometAnomalousEntityCountResp)new CometHandlerIDP().PostResponseProcess<AppMsg.GetCometAnomalousEntityCountResp>(webResult, null);
            Assert.Equal((1, 2), (merged.commcellEntityRespList.Count, merged.totalCountResp.CountOfAnomalousServers));
        }

        [Fact]
        public void IdpAddsTheServiceCommcellsClientCountsToAFreshResponse()
        {
            Request("GET", "/clients/count");
            var child = new ApiMsg.CometClientCounts { cometClientCount = new List<ApiMsg.CometClientCount> { new ApiMsg.CometClientCount { laptopCount = 6 } } };
            var webResult = new AppMsg.CometServiceCCWebOperationList { serviceCommcells = new List<AppMsg.CometServiceCCWebOperationInfo> { Answer(200, child) } };
            // The client-count path does the same: one entry from the child and a total laptop
            // count of 6.
            var merged = (ApiMsg.CometClientCounts)new CometHandlerIDP().PostResponseProcess<ApiMsg.CometClientCounts>(webResult, null);
            Assert.Equal((1, 6), (merged.cometClientCount.Count, merged.totalCount.laptopCount));
        }

        [Fact]
        public void ClientListMergeAppendsSortsAndPages()
        {
            // This query sorts by client name in descending order, skips 1 and keeps 2.
            Request("GET", "/Client", "?sort=client.clientName:desc&start=1&limit=2");
            var merge = CometInterceptMergeFactory.GetCommetMergeObject("req-3", WebSession, CometInterceptApiList.getRestAPIDetails("/Client", "GET"));
            AppMsg.GetClientPropertiesResponse Clients(params string[] names) => new AppMsg.GetClientPropertiesResponse
            {
                clientProperties = names.Select(n => new AppMsg.ClientProperties { client = new CvEntitiesMsg.ClientEntity { clientName = n } }).ToList()
            };
            merge.mergedResultSet = new ObjectResult(Clients("b-local"));
            merge.MergeAndSort(new AppMsg.CometServiceCCWebOperationList
            {
                serviceCommcells = new List<AppMsg.CometServiceCCWebOperationInfo> { Answer(200, Clients("d-east", "a-east")), Answer(200, Clients("c-west"), 4) }
            });
            // Traced: the merged names b-local, d-east, a-east and c-west sort descending to
            // d-east, c-west, b-local, a-east, and start=1 with limit=2 leaves c-west and b-local.
            Assert.Equal(new[] { "c-west", "b-local" }, ((AppMsg.GetClientPropertiesResponse)merge.mergedResultSet.Value).clientProperties.Select(c => c.client.clientName));
        }

        [Fact]
        public void ClientCountMergeAddsTheCounts()
        {
            Request("GET", "/clients/count");
            var merge = CometInterceptMergeFactory.GetCommetMergeObject("req-4", WebSession, CometInterceptApiList.getRestAPIDetails("/clients/count", "GET"));
            merge.mergedResultSet = new ObjectResult(new ApiMsg.CometClientCount { serverCount = 2, vmCount = 1 });
            merge.MergeAndSort(new AppMsg.CometServiceCCWebOperationList
            {
                serviceCommcells = new List<AppMsg.CometServiceCCWebOperationInfo> { Answer(200, new ApiMsg.CometClientCount { serverCount = 5, laptopCount = 3 }) }
            });
            var counts = (ApiMsg.CometClientCount)merge.mergedResultSet.Value;
            // The counts are added field by field: servers 2 + 5 = 7, laptops 0 + 3 = 3, and VMs 1
            // + 0 = 1.
            Assert.Equal((7, 3, 1), (counts.serverCount, counts.laptopCount, counts.vmCount));
        }

        [Fact]
        public void InterceptFanOutCallsEveryServiceCommcell()
        {
            // Reading the field starts the listener before any commcell is called.
            Assert.NotNull(ServiceCommcell);
            Request("POST", "/api/CVWebHandlerLicense/GetLicenseList", "?userId=1&localeId=0");
            var idp = new CometHandlerIDP();
            var operations = idp.CreateWebOperationObject();
            operations.apiInfo.requestPayload = new TMMsgMsg.GetConsumedLicenseReq().ToXML();
            // The service commcells are resolved from apiInfo, so the payload is set first.
            operations.serviceCommcells = idp.GetServiceCommcells(operations.apiInfo);

            // Every service commcell is called in parallel, and each one gives back its own
            // answer.
            var answers = (List<AppMsg.CometServiceCCWebOperationInfo>)idp.InterceptProcessRequestParallel<TMMsgMsg.GetConsumedLicenseResp>(operations, "req-5");
            var byId = answers.ToDictionary(a => a.serviceCommcell.commcell.commCellId);
            // Service commcells 3, 4 and 5 each appear exactly once.
            Assert.Equal(new[] { 3, 4, 5 }, byId.Keys.OrderBy(id => id));
            Assert.Equal(200, byId[3].httpStatusCode);
            // Commcell 4's XML response decodes to a license list whose second entry has 12
            // consumed.
            Assert.Equal(12, ((TMMsgMsg.GetConsumedLicenseResp)XmlManagedMsg.XMLDecoder.ReadXml(byId[4].response)).licenses[1].consumed);
            // Commcell 5 gives no HTTP status at all, which is not the same as a failing status.
            Assert.False(byId[5].ishttpStatusCodeSet);
        }

        [Fact]
        public async Task IdpMergesTheServiceCommcellsJobSummariesAndReportsTheFailedOne()
        {
            Assert.NotNull(ServiceCommcell);
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/CVJob/GetJobsSummaryHandler")
            {
                Content = new StringContent("{\"request\":{}}", System.Text.Encoding.UTF8, "application/json")
            };
            request.Headers.Add("Authtoken", Server.AdminToken);
            // With the IDP header set, the summary handler fans the call out to the service
            // commcells.
            request.Headers.Add(CometConstant.CometIDPInfo, "1");
            var response = await Server.Factory.CreateClient().SendAsync(request);
            var summary = JObject.Parse(await response.Content.ReadAsStringAsync());

            // The local summary plus service-east's and service-west's; service-offline fails.
            Assert.Equal((9, 360), ((int)summary["runningJobs"], (int)summary["completedJobs"]));
            // Failures come back in the CometResponse header as JSON, where commcellInfo holds
            // exactly one entry.
            var failed = JObject.Parse(response.Headers.GetValues(CometConstant.CometResponse).Single())["commcellInfo"].Single();
            Assert.Equal((5, 500), ((int)failed["commcell"]["commCellId"], (int)failed["statusCode"]));
        }

        [Fact]
        public void CommcellsHeaderNarrowsTheServiceCommcells()
        {
            Assert.NotNull(ServiceCommcell);
            // The commcells header limits the fan-out to service-west alone.
            Request("POST", "/api/CVWebHandlerLicense/GetLicenseList", "?userId=1&localeId=0", (CometConstant.CometIDPInfo, "1"), (CometConstant.CometCommcells, "service-west"));
            int sent = CommServ.Instance.Received.Count;
            var response = new TMMsgMsg.GetConsumedLicenseResp();

            // The response object passed in is returned as is, not replaced.
            Assert.Same(response, new CometHandler().ProcessOperationForCometContext(new TMMsgMsg.GetConsumedLicenseReq(), response));
            // Exactly one more request is recorded, which fits a call to a single service
            // commcell.
            Assert.Equal(sent + 1, CommServ.Instance.Received.Count);
        }

        [Fact]
        public void WithoutIdpHeaderNothingIsSentOn()
        {
            var context = Request("POST", "/api/CVWebHandlerLicense/GetLicenseList", "?userId=1&localeId=0");
            int sent = CommServ.Instance.Received.Count;
            new CometHandler().ProcessOperationForCometContext(new TMMsgMsg.GetConsumedLicenseReq(), new TMMsgMsg.GetConsumedLicenseResp());
            // Without the IDP header no request goes on, and no CometResponse header is written.
            Assert.Equal(sent, CommServ.Instance.Received.Count);
            Assert.False(context.Response.Headers.ContainsKey(CometConstant.CometResponse));
        }
    }
}
