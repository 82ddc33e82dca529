/*
 * Drives the client web handler through the test server, checking its answers and the CommServe
 * requests it sent. Received reads those requests from the shared log, starting at a count taken
 * before the call. Tests cover retiring clients and the entity cache, creating virtualization
 * pseudo clients with vendor credential checks over proxies, filtered client lists, health and
 * database look-ups, snap array plans and software install jobs. Changed exit codes are reset in
 * finally blocks, temporary records go through Server.WithRecord, and one test reaches the private
 * PopulateValidateVSCredentialsReq by reflection.
 */
using System.Net;
using System.Reflection;
using System.Text;
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    public class ClientTests
    {
        /// <summary>
        /// Two member servers used as the proxies of any VsClient request without its own
        /// associatedClients. Validation tries them in this order, so 603 is always the first proxy
        /// asked in these tests.
        /// </summary>
        private static readonly object Proxies = new { memberServers = new[] { new { client = new { clientId = 603, clientName = "vsa-proxy-a" } }, new { client = new { clientId = 604, clientName = "vsa-proxy-b" } } } };

        /// <summary>A pseudo client request of a virtualization vendor with the instance's fields.</summary>
        private static JObject VsClient(string clientName, string vendor, object instance, string clientType = "VIRTUAL_SERVER_CLIENT")
        {
            var info = JObject.FromObject(instance);
            info["vsInstanceType"] = vendor;
            // ??= keeps an instance's own associatedClients, even an empty list, and adds the
            // shared proxies only when the instance names none; the Forbidden test depends on an
            // empty list surviving.
            info["associatedClients"] ??= JObject.FromObject(Proxies);
            return JObject.FromObject(new
            {
                entity = new { clientName },
                clientInfo = new { clientType, virtualServerClientProperties = new { virtualServerInstanceInfo = info } }
            });
        }

        /// <summary>
        /// The log only grows, so skipping the count taken before a call leaves the requests that
        /// call caused, filtered to type T.
        /// </summary>
        private static List<T> Received<T>(int from) => CommServ.Instance.Received.Skip(from).Select(r => r.request).OfType<T>().ToList();

        // Retire

        [Fact]
        public async Task RetireClientTakesTheClientOutOfTheEntityCache()
        {
            // The fq filter reads field:operator:value; contains on the client name picks the
            // file-system clients 601 and 602.
            var args = new { fq = "clientProperties.client.clientName:contains:fs" };
            var request = new { filterOptions = new { } };
            var answer = await Server.Ok("CVClient/GetAllServerClientList", new { request, userId = 1, localeId = 0, args });
            Assert.Equal(new[] { 601, 602 }, answer["clientProperties"].Select(c => (int)c["client"]["clientId"]));

            // The full list is kept for restoring, and a deep copy without client 601 is served
            // during the retire, so the CommServe no longer holds that client.
            var all = CommServ.Instance.Record<JObject>("AppMsg.GetClientPropertiesResponse");
            var left = (JObject)all.DeepClone();
            ((JArray)left["clientProperties"]).First(c => (int)c["client"]["clientId"] == 601).Remove();
            await Server.WithRecord("AppMsg.GetClientPropertiesResponse", left, async () =>
            {
                // After RetireClient the list answers only 602, so the retire must have dropped
                // 601 from the entity cache, which then reread the trimmed record.
                await Server.Ok("CVClient/RetireClient", new { userId = 1, localeId = 0, inClientId = 601 });
                Assert.Equal(601, Server.LastRequest<AppMsg.RetireClientRequest>().client.clientId);
                answer = await Server.Ok("CVClient/GetAllServerClientList", new { request, userId = 1, localeId = 0, args });
                Assert.Equal(new[] { 602 }, answer["clientProperties"].Select(c => (int)c["client"]["clientId"]));
            });
            // The full record is put back, and an ADD operation for user 1 is given to the entity
            // cache processor, so later tests can see client 601 again.
            CommServ.Instance.SetRecord("AppMsg.GetClientPropertiesResponse", all);
            GALLANIX.Util.CommcellEntityCache.CacheReqProcessor.Instance.ProcessEntityOperation(1, CommonMsg.OperationType.ADD_OPERATION, new List<CvEntitiesMsg.GenericEntity> { new CvEntitiesMsg.GenericEntity() });
        }

        [Fact]
        public async Task RetireClientsSendsTheBatch()
        {
            // Both clients go out in one RetireClientRequest, in the order given.
            await Server.Ok("CVClient/RetireClients", new { request = new { clients = new[] { new { clientId = 605 }, new { clientId = 606 } } }, userId = 1, localeId = 0 });
            Assert.Equal(new[] { 605, 606 }, Server.LastRequest<AppMsg.RetireClientRequest>().clients.Select(c => c.clientId));
        }

        /// <summary>
        /// Under the default exit code, the handler answers the entity's code 7 with its own
        /// message. With exit code 0 it answers the entity's errorString instead, and a null
        /// RetireClients request answers code 1.
        /// </summary>
        [Fact]
        public async Task RetireFailuresAnswerTheServersErrorOrCodeOne()
        {
            await Server.WithRecord("AppMsg.RetireClientResponse", new { response = new { errorCode = 7, errorString = "Client has running jobs" } }, async () =>
            {
                var (status, answer) = await Server.Call("CVClient/RetireClient", new { userId = 1, localeId = 0, inClientId = 602 });
                Assert.Equal((HttpStatusCode.InternalServerError, 7, "Error retiring client"), (status, (int)answer["errorCode"], (string)answer["errorMessage"]));
                CommServ.Instance.SetExitCode("AppMsg.RetireClientRequest", 0);
                try
                {
                    (status, answer) = await Server.Call("CVClient/RetireClient", new { userId = 1, localeId = 0, inClientId = 602 });
                    Assert.Equal((HttpStatusCode.InternalServerError, 7, "Client has running jobs"), (status, (int)answer["errorCode"], (string)answer["errorMessage"]));
                }
                finally
                {
                    CommServ.Instance.SetExitCode("AppMsg.RetireClientRequest", null);
                }
            });
            var (nullStatus, nullAnswer) = await Server.Call("CVClient/RetireClients", new { request = (object)null, userId = 1, localeId = 0 });
            Assert.Equal((HttpStatusCode.InternalServerError, 1), (nullStatus, (int)nullAnswer["errorCode"]));
        }

        // Create a pseudo or virtual client

        [Fact]
        public async Task CreateClientValidatesStoredCredentialsThenCreatesAndIndexesTheClient()
        {
            // Lists as user 950 first, so that user's list is cached. After creation the same list
            // costs exactly one GetClientPropertiesRequest, which shows creation made the cached
            // list be read again.
            var list = new { request = new { filterOptions = new { } }, userId = 950, localeId = 0, args = new { start = "0" } };
            await Server.Ok("CVClient/GetAllServerClientList", list);
            int from = CommServ.Instance.Received.Count;
            // Stored credential 81 supplies the user name and password. Validation uses the
            // vCenter host and the first proxy, 603, and the create request carries the same user
            // name in virtualCenter.
            var requestObj = VsClient("vc-new", "VCENTER", new { vmwareVendor = new { vcenterHostName = "vc.local" }, virtualServerCredentialinfo = new { credentialId = 81 } });
            var answer = await Server.Ok("CVClient/CreateClient", new { requestObj });
            int clientId = (int)answer["response"]["entity"]["clientId"];
            Assert.Equal((true, "vc-new"), (clientId > 9000, (string)answer["response"]["entity"]["clientName"]));
            var validation = Received<AppMsg.ValidateVSCredentialsReq>(from).Single();
            Assert.Equal(("vc.local", "vc-admin", "vc-pass", 603), (validation.serverName, validation.userPassword.userName, Encoding.ASCII.GetString(validation.userPassword.password), validation.proxyClientEntity.clientId));
            Assert.Equal("vc-admin", Received<AppMsg.CreatePseudoClientRequest>(from).Single().clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.vmwareVendor.virtualCenter.userName);
            // Indexing the new client for search is not awaited by the answer. The test polls up
            // to 50 times at 100 ms, about five seconds, for its entry.
            for (int i = 0; i < 50 && !CommServeRESTApiDBContext.SearchEntities.Contains((1, 3, clientId)); i++)
            {
                await Task.Delay(100);
            }
            Assert.Contains((1, 3, clientId), CommServeRESTApiDBContext.SearchEntities);

            from = CommServ.Instance.Received.Count;
            await Server.Ok("CVClient/GetAllServerClientList", list);
            Assert.Single(Received<AppMsg.GetClientPropertiesRequest>(from));
        }

        /// <summary>
        /// Only the server name differs between the two creates. With the first, proxy 603 fails in
        /// a way that lets the handler try 604, which validates, so one client is created. With the
        /// second, 603's failure ends the create with code 5: 604 is never asked and nothing is
        /// created.
        /// </summary>
        [Fact]
        public async Task ValidationMovesToTheNextProxyOnlyOnCode105()
        {
            JObject HyperV(string serverName) => VsClient("hv-new", "MSVS", new { hyperV = new { serverName, credentials = new { userName = "hv-admin", password = "aHYtcGFzcw==" } } });

            int from = CommServ.Instance.Received.Count;
            await Server.Ok("CVClient/CreateClient", new { requestObj = HyperV("127.0.0.82") });
            var tried = Received<AppMsg.ValidateVSCredentialsReq>(from);
            Assert.Equal((2, 604), (tried.Count, tried.Last().proxyClientEntity.clientId));
            Assert.Single(Received<AppMsg.CreatePseudoClientRequest>(from));

            from = CommServ.Instance.Received.Count;
            var (status, answer) = await Server.Call("CVClient/CreateClient", new { requestObj = HyperV("127.0.0.81") });
            Assert.Equal((HttpStatusCode.InternalServerError, 5), (status, (int)answer["errorCode"]));
            Assert.Equal(new[] { 603 }, Received<AppMsg.ValidateVSCredentialsReq>(from).Select(r => r.proxyClientEntity.clientId));
            Assert.Empty(Received<AppMsg.CreatePseudoClientRequest>(from));
        }

        /// <summary>
        /// Amazon keeps its admin settings in amazonInstanceInfo, Azure Stack in adminInstanceInfo.
        /// Either way the handler reads the admin instance's properties and validates against that
        /// instance's server name; the Azure Stack row shows it replacing the instance's own. The
        /// proxy is 603 although the request names only member server 606.
        /// </summary>
        [Theory]
        [InlineData("VS_AMAZON", 651, "aws.local")]
        [InlineData("VS_AZURE_STACK_PROXY", 652, "azurestack.local")]
        public async Task AdminInstancesTakeTheirProxiesFromTheInstance(string vendor, int adminInstanceId, string serverName)
        {
            var admin = new { enableAdminAccount = true, adminInstanceId };
            var requestObj = VsClient("admin-new", vendor, new
            {
                vmwareVendor = new { vcenterHostName = "aws.local" },
                amazonInstanceInfo = vendor == "VS_AMAZON" ? new { enableAdminAccount = true, adminInstanceId, accessKey = "AKIA1", secretkey = "c2VjcmV0" } : null,
                adminInstanceInfo = vendor == "VS_AMAZON" ? null : admin,
                azureResourceManager = new { subscriptionId = "s1", serverName = "stack.local", credentials = new { userName = "stack-admin" } },
                associatedClients = new { memberServers = new[] { new { client = new { clientId = 606, clientName = "plain" } } } }
            });
            int from = CommServ.Instance.Received.Count;
            await Server.Ok("CVClient/CreateClient", new { requestObj });
            Assert.Equal(adminInstanceId, Received<AppMsg.GetInstancePropertiesRequest>(from).Single().association.entity[0].instanceId);
            var validation = Received<AppMsg.ValidateVSCredentialsReq>(from).Single();
            Assert.Equal((serverName, 603), (validation.serverName, validation.proxyClientEntity.clientId));
            // Once the proxies come from the admin instance, associatedClients is cleared from the
            // create request.
            Assert.Null(Received<AppMsg.CreatePseudoClientRequest>(from).Single().clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.associatedClients);
        }

        [Fact]
        public async Task SqlCloudClientsAreValidatedWithTheCloudAccount()
        {
            // A SQL_REPLICATION client with application 81 is checked with
            // ValidateSQLCloudCredentialsReq instead. The access key is the user name and the
            // base64-decoded secret key is the password, and no VS validation is sent.
            var requestObj = VsClient("rds-new", "Amazon", new { vmwareVendor = new { vcenterHostName = "rds.local" }, amazonInstanceInfo = new { accessKey = "AKIA2", secretkey = "c2VjcmV0" } }, "SQL_REPLICATION");
            requestObj["clientInfo"]["virtualServerClientProperties"]["appTypes"] = JArray.FromObject(new[] { new { applicationId = 81 } });
            int from = CommServ.Instance.Received.Count;
            await Server.Ok("CVClient/CreateClient", new { requestObj });
            var validation = Received<AppMsg.ValidateSQLCloudCredentialsReq>(from).Single();
            Assert.Equal(("rds.local", "AKIA2", "secret", 603), (validation.serverName, validation.userPassword.userName, Encoding.ASCII.GetString(validation.userPassword.password), validation.proxyClientEntity.clientId));
            Assert.Empty(Received<AppMsg.ValidateVSCredentialsReq>(from));
        }

        [Fact]
        public async Task ImpersonationCreatesTheClientWithTheImpersonationAccount()
        {
            var requestObj = VsClient("hv-imp", "VS_HyperV", new { hyperV = new { serverName = "hv.local" } });
            // Custom attribute 3001 with value TRUE makes the Hyper-V create use the impersonation
            // account. Its password must reach the request bytes with &, < and the quote
            // unchanged.
            requestObj["clientInfo"]["customAttributes"] = JArray.FromObject(new[] { new { clientCustomAttributeType = 3001, attributeValue = "TRUE" } });
            int from = CommServ.Instance.Received.Count;
            await Server.Ok("CVClient/CreateClient", new { requestObj });
            var credentials = Received<AppMsg.CreatePseudoClientRequest>(from).Single().clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.hyperV.credentials;
            Assert.Equal(("svc-impersonate", "imp&<\"pass"), (credentials.userName, Encoding.UTF8.GetString(credentials.password)));

            requestObj = VsClient("k8s-imp", "K8S", new { k8s = new { endpointurl = "k8s.local" } });
            // The same attribute on a K8S client, with value true, does not create the client; the
            // answer carries code 1.
            requestObj["clientInfo"]["customAttributes"] = JArray.FromObject(new[] { new { clientCustomAttributeType = 3001, attributeValue = "true" } });
            var answer = await Server.Ok("CVClient/CreateClient", new { requestObj });
            Assert.Equal(1, (int)answer["errorCode"]);
        }

        [Fact]
        public async Task CreationFailuresAreConflictsOrBadRequests()
        {
            // A Hyper-V client named hv-lab already exists, so the handler answers 409 with code 3
            // before creating. A create answer with entity error 3 becomes 400 with -1, and a
            // GenericResp in place of a create response gives the handler's own message.
            var requestObj = VsClient("hv-lab", "MSVS", new { hyperV = new { serverName = "hv.local", credentials = new { userName = "hv-admin" } } });
            var (status, answer) = await Server.Call("CVClient/CreateClient", new { requestObj });
            Assert.Equal((HttpStatusCode.Conflict, 3, "Client [hv-lab] already exists."), (status, (int)answer["errorCode"], (string)answer["errorMessage"]));
            await Server.WithRecord("AppMsg.CreatePseudoClientResponse", new { response = new { errorCode = 3, errorString = "Client name is not valid" } }, async () =>
            {
                (status, answer) = await Server.Call("CVClient/CreateClient", new { requestObj });
                Assert.Equal((HttpStatusCode.BadRequest, -1), (status, (int)answer["errorCode"]));
            });
            await Server.WithRecord("AppMsg.CreatePseudoClientResponse", new[] { new { answerType = "AppMsg.GenericResp", exitCode = 0, answer = new { errorCode = 0 } } }, async () =>
            {
                (status, answer) = await Server.Call("CVClient/CreateClient", new { requestObj });
                Assert.Equal("Error creating Pseudo Client", (string)answer["errorMessage"]);
            });
        }

        /// <summary>
        /// Each row gives the server name and user name the handler must build for one vendor.
        /// Azure Resource Manager joins subscription and tenant with a backslash, Azure Stack puts
        /// them in a query after the host, OpenStack prefixes the user with its domain, and Google,
        /// Oracle and Kubernetes join several ids with |. Stored credentials 82 and 83 supply user
        /// and password, 83 with an empty one.
        /// </summary>
        [Theory]
        [InlineData("GOOGLECLOUD", "{ googleCloud: { serverName: 'gcp', serviceAccountId: 'acct1', credentials: { userName: 'svc' } } }", "gcp", "svc|acct1", null, null)]
        [InlineData("OracleCloudInfrastructure", "{ oracleCloudInfrastructure: { tenancyOCId: 't1', userOCId: 'u1', regionName: 'r1', fingerPrint: 'fp', privateKeyFileName: 'key.pem' } }", "t1", "u1|fp|key.pem|r1", null, null)]
        [InlineData("K8S", "{ k8s: { endpointurl: 'k8s.local', secretType: 't', secretName: 'n', secretKey: 'k' } }", "k8s.local", "t|n|k", "none", null)]
        [InlineData("AzureResourceManager", "{ azureResourceManager: { subscriptionId: 's1', tenantId: 't1', credentials: { userName: 'app1' } } }", "s1\\t1", "app1", null, null)]
        [InlineData("AzureStack", "{ azureResourceManager: { subscriptionId: 's1', tenantId: 't1', serverName: 'host', credentials: { userName: 'app1' } } }", "host?SubscriptionId=s1&TenantId=t1", "app1", null, null)]
        [InlineData("Openstack", "{ vmwareVendor: { vcenterHostName: 'os.local' }, openStack: { credentials: { userName: 'ops', domainName: 'dom' } } }", "os.local", "dom\\ops", null, "dom")]
        [InlineData("AlibabaCloud", "{ vmwareVendor: { vcenterHostName: 'ali.local' }, alibabaCloud: { accessKey: 'LTAI1' } }", "ali.local", "LTAI1", null, null)]
        [InlineData("Amazon", "{ vmwareVendor: { vcenterHostName: 'aws.local' }, virtualServerCredentialinfo: { credentialId: 82 } }", "aws.local", "arn:role/backup", "role-secret", null)]
        [InlineData("VCENTER", "{ vmwareVendor: { vcenterHostName: 'vc.local' }, virtualServerCredentialinfo: { credentialId: 83 } }", "vc.local", "no-pass", "", null)]
        [InlineData("MSVS", "{ hyperV: { serverName: 'hv.local' }, virtualServerCredentialinfo: { credentialId: 83 } }", "hv.local", "no-pass", "", null)]
        [InlineData("Amazon", "{ vmwareVendor: { vcenterHostName: 'aws.local' }, virtualServerCredentialinfo: { credentialId: 83 } }", "aws.local", "no-pass", "", null)]
        public async Task VendorValidationRequestsCarryTheVendorsServerAndUserName(string vendor, string instance, string serverName, string userName, string password, string domainName)
        {
            // The credentials are checked as they are sent: only these validate.
            var sent = new CommonMsg.UserPassword { userName = userName, password = password == null ? null : Encoding.ASCII.GetBytes(password), domainName = domainName };
            // Answers are given in order. The first fits only a request carrying exactly this
            // server name and user password, and the empty match takes every other request with
            // code 9.
            var answers = JArray.FromObject(new object[]
            {
                new { match = new { serverName, userPassword = JObject.FromObject(sent) }, answer = new { errorCode = 0 } },
                new { match = new { }, answer = new { errorCode = 9, errorMessage = "not these credentials" } }
            });
            int from = CommServ.Instance.Received.Count;
            var requestObj = VsClient("vendor-new", vendor, JObject.Parse(instance));
            await Server.WithRecord("AppMsg.GenericResp", answers, async () => await Server.Ok("CVClient/CreateClient", new { requestObj }));
            Assert.Single(Received<AppMsg.ValidateVSCredentialsReq>(from));
        }

        /// <summary>
        /// Each row breaks one rule of the private request builder and expects that rule's code. No
        /// vmwareVendor gives 1003 and an empty virtualCenter 1006. A missing or unknown stored
        /// credential gives 1004, as do partial Oracle, Alibaba and OpenShift details. An empty
        /// hyperV gives 1010, Google without a service account 1011, vendor NONE 1009, and no
        /// instance info 1002.
        /// </summary>
        [Theory]
        [InlineData("VCENTER", "{ }", 1003)]
        [InlineData("VCENTER", "{ vmwareVendor: { vcenterHostName: 'vc' } }", 1004)]
        [InlineData("VCENTER", "{ vmwareVendor: { vcenterHostName: 'vc' }, virtualServerCredentialinfo: { credentialId: 99 } }", 1004)]
        [InlineData("VCENTER", "{ vmwareVendor: { vcenterHostName: 'vc', virtualCenter: { } } }", 1006)]
        [InlineData("MSVS", "{ hyperV: { } }", 1010)]
        [InlineData("GOOGLECLOUD", "{ googleCloud: { credentials: { userName: 'svc' } } }", 1011)]
        [InlineData("GOOGLECLOUD", "{ googleCloud: { serviceAccountId: 'a' } }", 1004)]
        [InlineData("OracleCloudInfrastructure", "{ oracleCloudInfrastructure: { tenancyOCId: 't1' } }", 1006)]
        [InlineData("OracleCloudInfrastructure", "{ oracleCloudInfrastructure: { tenancyOCId: 't1', userOCId: 'u1', regionName: 'r1' } }", 1004)]
        [InlineData("AlibabaCloud", "{ vmwareVendor: { vcenterHostName: 'ali' }, alibabaCloud: { } }", 1006)]
        [InlineData("AlibabaCloud", "{ vmwareVendor: { vcenterHostName: 'ali' } }", 1004)]
        [InlineData("RedHatOpenShift", "{ redHatOpenShift: { credentials: { userName: 'u' } } }", 1004)]
        [InlineData("NONE", "{ }", 1009)]
        [InlineData(null, "{ }", 1002)]
        public void VendorRequestRulesGiveTheirErrorCodes(string vendor, string instance, int errorCode)
        {
            Server.SignIn(Server.AdminToken);
            // A null vendor row still needs a vendor to build the JSON, so NONE is used; the
            // instance info is then removed, so the builder sees none.
            var createReq = VsClient("vendor-bad", vendor ?? "NONE", JObject.Parse(instance)).ToObject<AppMsg.CreatePseudoClientRequest>();
            if (vendor == null)
            {
                createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo = null;
            }
            // The method is private, so it is reached by reflection. Its int result is the rule's
            // error code, compared as is.
            var populate = typeof(CVClient).GetMethod("PopulateValidateVSCredentialsReq", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(errorCode, (int)populate.Invoke(new CVClient(), new object[] { new AppMsg.ValidateVSCredentialsReq(), createReq }));
        }

        [Fact]
        public async Task ARequestThatCannotBeBuiltIsABadRequestAndNoProxyIsForbidden()
        {
            // An empty VCENTER instance cannot become a validation request and answers 400. An
            // instance whose own member server list is empty leaves no proxy to validate with and
            // answers 403.
            var (status, _) = await Server.Call("CVClient/CreateClient", new { requestObj = VsClient("bad", "VCENTER", new { }) });
            Assert.Equal(HttpStatusCode.BadRequest, status);
            var noProxies = VsClient("lonely", "MSVS", new { hyperV = new { serverName = "hv.local", credentials = new { userName = "hv-admin" } }, associatedClients = new { memberServers = new object[0] } });
            (status, _) = await Server.Call("CVClient/CreateClient", new { requestObj = noProxies });
            Assert.Equal(HttpStatusCode.Forbidden, status);
        }

        // Client lists

        [Fact]
        public async Task GetClientGroupsAnswersFromTheEntityCacheOrNull()
        {
            // With an fq filter the groups come from the entity cache. Without args the handler
            // answers JSON null, not an empty list.
            var answer = await Server.Ok("CVClient/GetClientGroups", new { req = new { }, userId = 1, args = new { fq = "clientGroupName:contains:serv" } });
            Assert.Equal(new[] { 661 }, answer["groups"].Select(g => (int)g["clientGroupId"]));
            answer = await Server.Ok("CVClient/GetClientGroups", new { req = new { }, userId = 1, args = new { } });
            Assert.Equal(JTokenType.Null, answer.Type);
        }

        [Theory]
        [InlineData("{ ChildrenEntity: [ { applicationId: 33 }, { applicationId: 29 } ] }", new[] { 601, 602 })]
        [InlineData("{ infrastructureMachineFilter: 'true_filter' }", new[] { 602, 603 })]
        [InlineData("{ infrastructureMachineFilter: 'false_filter' }", new[] { 601 })]
        [InlineData("{ installTypeFilter: 'spLaptop' }", new[] { 601 })]
        [InlineData("{ ChildrenEntity: [ { appGroupId: 35 } ], infrastructureMachineFilter: 'true_filter', installTypeFilter: 'vsi' }", new[] { 602, 603 })]
        public async Task GetAllServerClientListAddsTheRequestsAttributeFilters(string filterOptions, int[] clientIds)
        {
            // The filters narrow the server list by child application or app group, infrastructure
            // machine and install type. Sorting by client id keeps the ids ascending so the arrays
            // compare in order. The combined row gives the same 602 and 603 as the infrastructure
            // filter alone.
            var answer = await Server.Ok("CVClient/GetAllServerClientList", new { request = new { filterOptions = JObject.Parse(filterOptions) }, userId = 1, localeId = 0, args = new { sort = "clientProperties.client.clientId" } });
            Assert.Equal(clientIds, answer["clientProperties"].Select(c => (int)c["client"]["clientId"]));
        }

        [Theory]
        [InlineData("{ getArchiverClients: true }", true, 0)]
        [InlineData("{ epicClientFilter: 'epicClients' }", false, 1)]
        public async Task GetAllServerClientListReadsTheListOfItsKind(string filterOptions, bool archive, int epic)
        {
            int from = CommServ.Instance.Received.Count;
            // The archiver and epic filters each load their own list from the CommServe. Each row
            // uses its own user id, 900 or 901, and exactly one GetClientPropertiesRequest must
            // carry the row's flags.
            await Server.Ok("CVClient/GetAllServerClientList", new { request = new { filterOptions = JObject.Parse(filterOptions) }, userId = 900 + epic, localeId = 0, args = new { start = "0" } });
            var load = Received<AppMsg.GetClientPropertiesRequest>(from).Single();
            Assert.Equal((archive, epic), (load.filterOptions.getArchiverClients, (int)load.filterOptions.epicClientFilter));
        }

        [Fact]
        public async Task GetClientPropertiesRequestObjParsesTheIdLists()
        {
            // The id lists are comma-separated strings. Spaces are trimmed, non-numbers and
            // negatives are dropped, and each id becomes its own child entity, app groups first.
            // So "3, 7,x,-2" and "33" give (3,0), (7,0) and (0,33).
            var answer = await Server.Ok("CVClient/GetClientPropertiesRequestObj", new { association = new { entity = new[] { new { clientId = 601 } } }, lstPropertyLevel = "SUMMARY", appGroupIds = "3, 7,x,-2", applicationdIds = "33" });
            Assert.Equal(new[] { (3, 0), (7, 0), (0, 33) }, answer["filterOptions"]["ChildrenEntity"].Select(c => ((int)c["appGroupId"], (int)c["applicationId"])));
            Assert.Equal(601, (int)answer["association"]["entity"][0]["clientId"]);
        }

        // Client health

        [Theory]
        [InlineData(Server.AdminToken, 1, 601, HttpStatusCode.OK, 1)]
        [InlineData(Server.AdminToken, 1, 602, HttpStatusCode.OK, 0)]
        [InlineData(Server.TenantToken, 5, 601, HttpStatusCode.OK, 1)]
        [InlineData(Server.TenantToken, 5, 602, HttpStatusCode.Forbidden, 403)]
        public async Task CriticalUpdatesNeedClientView(string token, int userId, int clientId, HttpStatusCode expected, int errorCode)
        {
            // Tenant user 5 may view client 601 but not 602, which answers 403 with error code
            // 403. The admin sees both clients, with code 1 for 601 and 0 for 602.
            var (status, answer) = await Server.Call("CVClient/GetCriticalUpdatesListIfRequired", new { clientId, userId, localId = 0 }, token);
            Assert.Equal((expected, errorCode), (status, (int)answer["errorCode"]));
        }

        [Fact]
        public async Task MongoDBServersThatDoNotAnswerAreMappedToTheHandlersCodes()
        {
            // A null client list checks every MongoDB server. Clients 621 and 622 do not answer
            // and both get code 587207203, which is also kept in MongoDBContext.Statuses; 623
            // answers 1.
            var answer = await Server.Ok("CVClient/GetMongoDBConnectionStatus", new { _userId = 1, mongoClients = (object)null });
            var codes = answer["response"].ToDictionary(r => (int)r["entity"]["clientId"], r => (int)r["errorCode"]);
            Assert.Equal(new Dictionary<int, int> { [621] = 587207203, [622] = 587207203, [623] = 1 }, codes);
            Assert.Equal(587207203, MongoDBContext.Statuses[621]);

            // Naming 623 twice checks it once, giving a single response entry.
            answer = await Server.Ok("CVClient/GetMongoDBConnectionStatus", new { _userId = 1, mongoClients = new[] { new { clientId = 623 }, new { clientId = 623 } } });
            Assert.Equal(new[] { 623 }, answer["response"].Select(r => (int)r["entity"]["clientId"]));
        }

        // Database look-ups

        [Fact]
        public async Task DatabaseLookUpsArePassedThrough()
        {
            // Each look-up passes its arguments to a database query and answers its rows. Restore
            // destinations of client 699 fail with 500, the host name comes from instance 652, and
            // InsertClientProperties is checked by the row it wrote.
            var fla = await Server.Ok("CVClient/GetFLAClientList", new { req = new { user = new { userId = 1 }, filter = new { getMailBoxClients = true } } });
            Assert.Equal(new[] { 601 }, fla["clientsFileSystem"].Select(c => (int)c["client"]["clientId"]));
            var ad = await Server.Ok("CVClient/GetADClients", new { apptypeId = 41, userId = 1 });
            Assert.Equal(new[] { 605 }, ad["clients"].Select(c => (int)c["clientId"]));
            var members = await Server.Ok("CVClient/GetAzureADMemberServers", new { userId = 1 });
            Assert.Equal(new[] { "ad-agent" }, members["memberServers"].Select(c => (string)c["clientName"]));
            var destinations = await Server.Ok("CVClient/GetDestinationsToRestore", new { clientId = 603, appId = 106, flag = 0, instanceName = "", instanceId = 0 });
            Assert.Equal(new[] { 604 }, destinations["clients"].Select(c => (int)c["clientId"]));
            var (status, _) = await Server.Call("CVClient/GetDestinationsToRestore", new { clientId = 699, appId = 106, flag = 0, instanceName = "", instanceId = 0 });
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal("azurestack.local", (string)await Server.Ok("CVClient/GetHostName", new { instanceId = 652 }));
            await Server.Ok("CVClient/InsertClientProperties", new { clientId = 602, isPIT = 0, createdTime = 0, attrName = "Client App Type", attrType = 2, newAttrval = "3" });
            Assert.Contains((602, "Client App Type", "3"), LaptopClientDbContext.ClientPropertiesWritten);
        }

        [Fact]
        public async Task ClientGroupQuotaIsAnErrorWhenQuotaIsOff()
        {
            // Group 661 has quota consumption on and answers its consumed quota of 2048. Group 662
            // has it off and answers 500 with code 101 and that message.
            var answer = await Server.Ok("CVClient/GetClientGroupQuota", new { clientGroupId = 661, userId = 1, localeId = 0 });
            Assert.Equal(2048, (long)answer["ConsumedQuota"]);
            var (status, error) = await Server.Call("CVClient/GetClientGroupQuota", new { clientGroupId = 662, userId = 1, localeId = 0 });
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal((101, "Quota consumption not enabled for the clientGroup."), ((int)error["errorCode"], (string)error["errorMessage"]));
        }

        // Messages passed through

        [Fact]
        public async Task MessagesArePassedThrough()
        {
            // The UMDS provider operation and the RDS backup browse each forward the body as their
            // request and answer the reply; LastRequest shows the provider name was passed
            // through.
            var umds = await Server.Ok("CVClient/HandleUMDSProvider", new { req = new { opType = 1, provider = new { providerName = "umds-1" } }, userId = 1, localeId = 0 });
            Assert.Equal("umds-1", (string)umds["providers"][0]["providerName"]);
            Assert.Equal("umds-1", Server.LastRequest<EVGuiMsg.UMDSProviderOpsReq>().provider.providerName);
            var snaps = await Server.Ok("CVClient/BrowseRDSBackups", new { req = new { client = new { clientId = 603 } }, userId = 1, localeId = 0 });
            Assert.Equal("rds-snap-1", (string)snaps["snapshots"][0]["snapName"]);
        }

        [Fact]
        public async Task ClientEncryptionSettingsNeedARequest()
        {
            // A null request is refused with 400. A nonzero exit code on the encryption request
            // becomes 500, and the shared exit code is reset in finally.
            var (status, _) = await Server.Call("CVClient/SetClientEncryptionSettings", new { request = (object)null });
            Assert.Equal(HttpStatusCode.BadRequest, status);
            var answer = await Server.Ok("CVClient/SetClientEncryptionSettings", new { request = new { } });
            Assert.Equal(0, (int)answer["errorCode"]);
            Assert.IsType<ApiMsg.SetEncryptionInfoReq>(Server.LastRequest<ProcessingInfoBase>());
            CommServ.Instance.SetExitCode("ApiMsg.SetEncryptionInfoReq", 2);
            try
            {
                (status, _) = await Server.Call("CVClient/SetClientEncryptionSettings", new { request = new { } });
                Assert.Equal(HttpStatusCode.InternalServerError, status);
            }
            finally
            {
                CommServ.Instance.SetExitCode("ApiMsg.SetEncryptionInfoReq", null);
            }
        }

        // Schedules, datacenter refresh, AD discovery, credentials

        [Theory]
        [InlineData("DisableSchedulesForClient", TMMsgMsg.TaskOpType.CV_TaskOp_Disable)]
        [InlineData("EnableSchedulesForClient", TMMsgMsg.TaskOpType.CV_TaskOp_Enable)]
        public async Task SchedulesOfAClientAreDisabledOrEnabled(string method, TMMsgMsg.TaskOpType opType)
        {
            // Disabling and enabling each send one task operation, with the matching op type, for
            // the client's association.
            await Server.Ok("CVClient/" + method, new { ClientId = 602 });
            var request = Server.LastRequest<TMMsgMsg.TaskOperationReq>();
            Assert.Equal((opType, 602), (request.opType, request.operationEntities[0].associations[0].clientId));
        }

        /// <summary>
        /// Each option is inverted into its own flag bit: 1 is set when discoverVMs is false, 2
        /// when refreshVMs is false. So both false give 3, both true 0, refresh only 1, discover
        /// only 2. Server 603 is found to have instance 651.
        /// </summary>
        [Theory]
        [InlineData(false, false, 3)]
        [InlineData(true, true, 0)]
        [InlineData(true, false, 1)]
        [InlineData(false, true, 2)]
        public async Task DatacenterRefreshMapsItsFlagsAndFindsTheInstance(bool refreshVMs, bool discoverVMs, int flags)
        {
            await Server.Ok("CVClient/PerformDatacenterRefresh", new { serverId = 603, refreshVMs, discoverVMs, instanceId = 0 });
            var request = Server.LastRequest<EVGuiMsg.RefreshTemplateInformationReq>();
            Assert.Equal((651, flags), (request.instanceId, request.flags));
        }

        [Fact]
        public async Task DatacenterRefreshOfAnUnknownServerAnswersMinusOne()
        {
            // Client 606 has no instance to refresh. The handler answers -1 in the body, with
            // status 200.
            var answer = await Server.Ok("CVClient/PerformDatacenterRefresh", new { serverId = 606, refreshVMs = false, discoverVMs = false, instanceId = 0 });
            Assert.Equal(-1, (int)answer["errorCode"]);
        }

        [Fact]
        public async Task DiscoverSubClientContentsGivesTheClientsEntriesUnderThePath()
        {
            // The path is read under client 605, and each entry found is answered by name, here
            // only IT.
            var answer = await Server.Ok("CVClient/DiscoverSubClientContents", new { clientId = 605, path = "OU=IT" });
            Assert.Equal(new[] { "IT" }, answer["contents"].Select(c => (string)c["name"]));
        }

        [Fact]
        public async Task SetUserCredentialsForClientStoresTheNewPasswordEncrypted()
        {
            // Passwords travel base64-encoded. A wrong current password answers code 2 and a right
            // one answers 0. The last call changes the password back, so the test can run again
            // against the same store.
            string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            var answer = await Server.Ok("CVClient/SetUserCredentialsForClient", new { ClientId = 601, userName = "svc-fs", userCurrentPassword = Base64("wrong"), userNewPassword = Base64("x") });
            Assert.Equal(2, (int)answer["errorCode"]);
            answer = await Server.Ok("CVClient/SetUserCredentialsForClient", new { ClientId = 601, userName = "svc-fs2", userCurrentPassword = Base64("old-pass"), userNewPassword = Base64("new-pass") });
            Assert.Equal(0, (int)answer["errorCode"]);
            answer = await Server.Ok("CVClient/SetUserCredentialsForClient", new { ClientId = 601, userName = "svc-fs2", userCurrentPassword = Base64("new-pass"), userNewPassword = Base64("old-pass") });
            Assert.Equal(0, (int)answer["errorCode"]);
        }

        // Snap arrays

        [Fact]
        public async Task SnapArrayAssociationSetsThePlanOfTheClientsSubclients()
        {
            // Associating client 603 with array 901 records the array for that client and sets
            // plan 44 on its subclient 701. LOPT_REMOVE drops the array and sends removePlan with
            // plan 0, and a request without clients is still accepted.
            await Server.Ok("CVClient/UpdateSnapArrayAssociation", new { userId = 1, locale = 0, request = new { clients = new[] { new { clientId = 603 } }, arrayId = 901, planId = 44, includeAllAppTypes = true } });
            Assert.Equal(901, IntelliSnapDbContext.ArrayOfClient[603]);
            var update = Server.LastRequest<AppMsg.UpdateSubclientsPlanAssociationReq>();
            Assert.Equal((44, false, 701), (update.planId, update.removePlan, update.subclients.Single().subclientId));

            await Server.Ok("CVClient/UpdateSnapArrayAssociation", new { userId = 1, locale = 0, request = new { clients = new[] { new { clientId = 603 } }, opType = "LOPT_REMOVE" } });
            Assert.False(IntelliSnapDbContext.ArrayOfClient.ContainsKey(603));
            update = Server.LastRequest<AppMsg.UpdateSubclientsPlanAssociationReq>();
            Assert.Equal((0, true), (update.planId, update.removePlan));

            await Server.Ok("CVClient/UpdateSnapArrayAssociation", new { userId = 1, locale = 0, request = new { arrayId = 901, planId = 44, includeAllAppTypes = true } });
        }

        [Theory]
        [InlineData("{ clients: [ { clientId: 603 } ], arrayId: 999 }", "Array [999] not found.")]
        [InlineData("{ arrayId: 0 }", null)]
        public async Task SnapArrayAssociationFailuresAreStoredProcedureErrors(string request, string message)
        {
            // An unknown array, or no clients with array 0, fails in the stored procedure step and
            // answers 500 with -1; only the unknown-array row is checked for its message.
            var (status, answer) = await Server.Call("CVClient/UpdateSnapArrayAssociation", new { userId = 1, locale = 0, request = JObject.Parse(request) });
            Assert.Equal((HttpStatusCode.InternalServerError, -1), (status, (int)answer["errorCode"]));
            if (message != null)
            {
                Assert.Equal(message, (string)answer["errorMessage"]);
            }
        }

        // Software install

        [Fact]
        public async Task AddSoftwareToClientStartsTheInstallJob()
        {
            // Pushed is a shared log, so counting first isolates this call's message.
            int pushed = GALLANIX.MQ.Client.PushMessageCommunicator.Pushed.Count;
            var answer = await Server.Ok("CVClient/AddSoftwareToClient", new { request = new { clients = new[] { new { clientId = 606 } }, packages = new[] { new { packageId = 702 }, new { packageId = 1101 }, new { packageId = 2001 } }, sshPortNumber = 2222 }, userId = 1, localeId = 0 });
            // Client 606 lacks the file system agent, so an install task is created: the answer
            // pairs 202 with job 104 and task 56. Each package goes out as a component of its OS
            // type, the SSH port as a string, and the job id is written as a client property. One
            // entity change event for the client is pushed to the entity change topic.
            Assert.Equal((202, 104L, 56), ((int)answer["Item1"], (long)answer["Item2"]["jobId"], (int)answer["Item2"]["taskId"]));
            var task = Server.LastRequest<TMMsgMsg.CreateTaskReq>().taskInfo;
            var install = task.subTasks[0].options.adminOpts.clientInstallOption;
            Assert.Equal((606, "2222"), (task.associations[0].clientId, install.sshPortNumber));
            Assert.Equal(new[] { ("Windows", 702), ("Unix", 1101), ("Any", 2001) }, install.installerOption.clientComposition[0].components.componentInfo.Select(c => (c.osType, c.ComponentId)));
            Assert.Contains((606, "Install Job Id", "104"), LaptopClientDbContext.ClientPropertiesWritten);
            var message = GALLANIX.MQ.Client.PushMessageCommunicator.Pushed.Skip(pushed).Single();
            Assert.Equal(("tcp://127.0.0.1:61616", "VirtualTopic.EntityChange"), (message.address, message.topic));
            Assert.Equal(606, ((ApiMsg.EntityChangeTrackingEvent)XmlManagedMsg.XMLDecoder.ReadXml(message.message)).entityId);
        }

        [Fact]
        public async Task AddSoftwareToClientsThatHaveTheFileSystemAgentStartsNoJob()
        {
            int from = CommServ.Instance.Received.Count;
            // Clients 601 and 602 already have the file system agent, so no install task is
            // created and the answer is 201.
            var answer = await Server.Ok("CVClient/AddSoftwareToClient", new { request = new { clients = new[] { new { clientId = 601 }, new { clientId = 602 } }, packages = new[] { new { packageId = 702 } } }, userId = 1, localeId = 0 });
            Assert.Equal(201, (int)answer["Item1"]);
            Assert.Empty(Received<TMMsgMsg.CreateTaskReq>(from));
        }

        [Fact]
        public async Task AddSoftwareToANewNasClientCreatesItWithTheTurboNasDefaults()
        {
            int from = CommServ.Instance.Received.Count;
            var clientInfo = new
            {
                clientType = "eCVPseudoAWS",
                idaInfo = new { turboNasProperties = new { osType = 2 } },
                subclientInfo = new { fsSubClientProp = new { backupConfiguration = new { backupDataAccessNodes = new[] { new { clientId = 603, clientName = "vsa-proxy-a" } } } } }
            };
            // Client id 0 with a name means a new client. It is first created as a pseudo NAS
            // client with the TurboNAS defaults: its first data access node (603) as primary
            // client, HTTP port 5080 and the web console address.
            var answer = await Server.Ok("CVClient/AddSoftwareToClient", new { request = new { clients = new[] { new { clientId = 0, clientName = "nas-new" } }, clientInfo, packages = new[] { new { packageId = 702 } } }, userId = 1, localeId = 0 });
            Assert.Equal(201, (int)answer["Item1"]);
            var nas = Received<AppMsg.CreatePseudoClientRequest>(from).Single().clientInfo.idaInfo.turboNasProperties;
            Assert.Equal((603, 5080, "http://127.0.0.1/webconsole/"), (nas.primaryClient.clientId, nas.nas_http_port, nas.http_cifs_addr));
        }

        [Fact]
        public async Task AddSoftwareToClientFailuresAnswer500()
        {
            await Server.WithRecord("TMMsgMsg.CreateTaskResp", new { taskId = 57, jobIds = new string[0] }, async () =>
            {
                // A create-task answer without job ids answers 500 with code 10. A new NAS client
                // with no data access node answers 200 with 500 and -1 inside the result. A new
                // client without NAS info answers 500 with code 3, and a request without clients
                // 400.
                var (status, answer) = await Server.Call("CVClient/AddSoftwareToClient", new { request = new { clients = new[] { new { clientId = 606 } }, packages = new[] { new { packageId = 2001 } } }, userId = 1, localeId = 0 });
                Assert.Equal((HttpStatusCode.InternalServerError, 10), (status, (int)answer["errorCode"]));
            });
            var clientInfo = new { clientType = "eCVPseudoAzure", idaInfo = new { turboNasProperties = new { osType = 1 } }, subclientInfo = new { fsSubClientProp = new { backupConfiguration = new { backupDataAccessNodes = new object[0] } } } };
            var failed = await Server.Ok("CVClient/AddSoftwareToClient", new { request = new { clients = new[] { new { clientId = 0, clientName = "nas-bad" } }, clientInfo, packages = new[] { new { packageId = 2001 } } }, userId = 1, localeId = 0 });
            Assert.Equal((500, -1), ((int)failed["Item1"], (int)failed["Item2"]["response"]["errorCode"]));
            var (taken, refused) = await Server.Call("CVClient/AddSoftwareToClient", new { request = new { clients = new[] { new { clientId = 0, clientName = "plain" } }, clientInfo = new { }, packages = new[] { new { packageId = 2001 } } }, userId = 1, localeId = 0 });
            Assert.Equal((HttpStatusCode.InternalServerError, 3), (taken, (int)refused["errorCode"]));
            var (noClients, _) = await Server.Call("CVClient/AddSoftwareToClient", new { request = new { packages = new[] { new { packageId = 702 } } }, userId = 1, localeId = 0 });
            Assert.Equal(HttpStatusCode.BadRequest, noClients);
        }

        // Machine browse, VS logs, default subclient

        [Fact]
        public async Task MachineBrowseAttachesTheClientsOfTheCassandraNodes()
        {
            // Each Cassandra node's client is looked up and attached, and a node matching no
            // client gets null. The request carries the route's client 602, not the body's client
            // 1, and a nonzero exit code becomes 500.
            var answer = await Server.Ok("CVClient/GetMachineBrowseDetailsForClient", new { clientId = 602, request = new { clientEntity = new { clientId = 1 } } });
            var nodes = answer["browseItems"][0]["cassandraItem"]["nodes"];
            Assert.Equal(("fs-win", "fs-linux", JTokenType.Null), ((string)nodes[0]["clientNode"]["clientName"], (string)nodes[1]["clientNode"]["clientName"], nodes[2]["clientNode"].Type));
            Assert.Equal(602, Server.LastRequest<AppMsg.MachineBrowseReq>().clientEntity.clientId);
            CommServ.Instance.SetExitCode("AppMsg.MachineBrowseReq", 4);
            try
            {
                var (status, _) = await Server.Call("CVClient/GetMachineBrowseDetailsForClient", new { clientId = 602, request = new { } });
                Assert.Equal(HttpStatusCode.InternalServerError, status);
            }
            finally
            {
                CommServ.Instance.SetExitCode("AppMsg.MachineBrowseReq", null);
            }
        }

        [Fact]
        public void VSLogRequestsGoThroughTheQsdkCommands()
        {
            Server.SignIn(Server.AdminToken);
            // Called directly on a new handler after signing in. A server list request answers the
            // client groups, Servers then Laptops.
            var answer = new CVClient().ProcessLogsRequest(new AppMsg.GetServerListReq());
            Assert.Equal(new[] { "Servers", "Laptops" }, ((AppMsg.GetServerListResp)answer).groups.Select(g => g.clientGroupName));
        }

        [Fact]
        public void DefaultSubclientOfAVirtualizationClient()
        {
            Server.SignIn(Server.AdminToken);
            // Client 603's default subclient is 701; client 606 has none and gives 0.
            Assert.Equal((701, 0), (new CVClient().getDefaultSubclient(603), new CVClient().getDefaultSubclient(606)));
        }
    }
}
