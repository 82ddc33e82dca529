/*
 * Exercises the VM management handlers end to end: inventory browsing, VM destinations, guest
 * browsing, hypervisor proxies, replication monitor calls, DR groups, VM groups, cloud director
 * content and metadata, and storage. Each test posts through the Server helpers and then reads the
 * message the handler sent, either with Server.LastRequest or from CommServ.Instance.Received, so
 * it checks both the answer and how the outgoing request was built. Error paths run inside
 * Server.WithRecord with a reply record that carries an error code, or use SetExitCode on the
 * shared CommServ.Instance, which is cleared in a finally block.
 */
using System.Net;
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Handlers.Authentication;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    public class VMManagementTests
    {
        /// <summary>
        /// Route prefix for every job in this class; each test appends the handler method name to
        /// it.
        /// </summary>
        private const string VM = "CVWebHandlerVMManagement/";

        /// <summary>
        /// Returns the requests CommServ.Instance received from index from onward, keeping only
        /// those of type T. Tests take the count before acting so that earlier traffic is ignored.
        /// </summary>
        private static List<T> Received<T>(int from) => CommServ.Instance.Received.Skip(from).Select(r => r.request).OfType<T>().ToList();

        /// <summary>
        /// Builds the browse body with empty credentials and delimiters and locale 0. server and
        /// userId have defaults, so only the rights test changes them.
        /// </summary>
        private static object Browse(int iClientId, string inventoryPath, int iSortOrder = 0, string server = "", int userId = 1) =>
            new { iClientId, server, username = "", password = "", inventoryPath, delimiter_1 = "", delimiter_2 = "", iSortOrder, userId, localeId = 0 };

        // Browse a hypervisor's inventory

        [Theory]
        [InlineData(1, "app-1", "prod", "web-1")]
        [InlineData(-1, "prod", "app-1", "web-2")]
        public async Task BrowseInventorySendsThePathAndSortsTheAnswer(int order, string first, string second, string firstChild)
        {
            // The inventory path is a backslash-separated list of TYPE:name[:guid] items: here
            // datacenter dc1, then host1 with its guid.
            var answer = await Server.Ok(VM + "BrowseVSPseudoClientInventory", Browse(801, "VS_OBJECT_TYPE_DATACENTER:dc1\\VS_OBJECT_TYPE_HOST:host1:guid-h1", order));
            // Sort order 1 lists names ascending (app-1 before prod) and -1 descending. The
            // children of prod are sorted the same way, so web-1 or web-2 comes first.
            Assert.Equal(new[] { first, second }, answer["inventoryInfo"].Select(i => (string)i["name"]));
            Assert.Equal(firstChild, (string)answer["inventoryInfo"].First(i => (string)i["name"] == "prod")["inventoryInfo"][0]["name"]);

            var req = Server.LastRequest<VirtualServerMsg.GetBrowseInventoryReq>();
            // browsePath keeps only the names, each preceded by a backslash. InventoryInfo nests
            // one node per item: dc1 holds host1, which carries its guid and parsed type. The
            // client id 801 and apptypeId 106 go into appId.
            Assert.Equal("\\dc1\\host1", req.browsePath);
            Assert.Equal((801, 106), (req.appId.clientId, req.appId.apptypeId));
            Assert.Equal("\\dc1", req.InventoryInfo.name);
            Assert.Equal(("host1", "guid-h1", VirtualServerMsg.VSObjType.VS_OBJECT_TYPE_HOST), (req.InventoryInfo.inventoryInfo[0].name, req.InventoryInfo.inventoryInfo[0].strGUID, req.InventoryInfo.inventoryInfo[0].type));
            // The body's server was empty, so serverName stays null for this client.
            Assert.Null(req.serverName);
        }

        [Theory]
        [InlineData("BrowseVSPseudoClientInventory")]
        [InlineData("GetVMDestinations")]
        public async Task BrowsesOfAnUnknownPseudoClientAreNotFound(string job)
        {
            // Client 899 is not a known pseudo client, so both the browse and the destinations job
            // answer 404.
            var (status, _) = await Server.Call(VM + job, job == "GetVMDestinations" ? Destinations(899, "VMWARE", "") : Browse(899, ""));
            Assert.Equal(HttpStatusCode.NotFound, status);
        }

        [Theory]
        [InlineData("VS_OBJECT_TYPE_NOTHING:dc1", "Invalid virtual server object type")]
        [InlineData("VS_OBJECT_TYPE_HOST", "Expected 2 or 3 elements, got 1")]
        [InlineData("VS_OBJECT_TYPE_HOST:h:g:x", "Expected 2 or 3 elements, got 4")]
        public async Task BrowseInventoryRefusesBadPaths(string path, string message)
        {
            // After splitting on ':' an item must have 2 or 3 parts. An unknown type name, or a
            // count such as 1 or 4 ("h:g:x" after the type), gives 400 with a message naming the
            // problem.
            var (status, answer) = await Server.Call(VM + "BrowseVSPseudoClientInventory", Browse(801, path));
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Contains(message, (string)answer["errorMessage"]);
        }

        [Theory]
        [InlineData("", 5, HttpStatusCode.Forbidden)]
        [InlineData("127.0.0.91", 5, HttpStatusCode.Forbidden)]
        [InlineData("127.0.0.91", 1, HttpStatusCode.OK)]
        public async Task BrowseInventoryChecksBrowseRightsWithOrWithoutAServer(string server, int userId, HttpStatusCode expected)
        {
            // Tenant user 5 lacks browse rights on client 801 and gets 403, both with an empty
            // server and with one given. Admin user 1 passes. The token is paired with userId so
            // that the session matches the body.
            var (status, _) = await Server.Call(VM + "BrowseVSPseudoClientInventory", Browse(801, "VS_OBJECT_TYPE_DATACENTER:dc1", server: server, userId: userId), userId == 1 ? Server.AdminToken : Server.TenantToken);
            Assert.Equal(expected, status);
        }

        [Theory]
        [InlineData(0, HttpStatusCode.InternalServerError, 30)]
        [InlineData(30, HttpStatusCode.InternalServerError, 500)]
        public async Task BrowseInventoryErrorsOfTheCommServeAreThrown(int exitCode, HttpStatusCode expected, int errorCode)
        {
            // With exit code 0 the reply is read as the GenericResp record, and its errorCode 30
            // comes back in a 500. With exit code 30 the answer's errorCode is 500 instead, so the
            // record's code is not used.
            CommServ.Instance.SetExitCode("VirtualServerMsg.GetBrowseInventoryReq", exitCode);
            try
            {
                await Server.WithRecord("CVGuiMsg.GenericResp", new { errorCode = 30, errorMessage = "Server unreachable." }, async () =>
                {
                    var (status, answer) = await Server.Call(VM + "BrowseVSPseudoClientInventory", Browse(801, "VS_OBJECT_TYPE_DATACENTER:dc9"));
                    Assert.Equal((expected, errorCode), (status, (int)answer["errorCode"]));
                });
            }
            finally
            {
                // Clearing the exit code in finally keeps the shared instance from failing later
                // browses when an assert throws.
                CommServ.Instance.SetExitCode("VirtualServerMsg.GetBrowseInventoryReq", null);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData(0)]
        public async Task BrowseOfAnHVPseudoClientSetsTheDiscoveryFlagAndRestoresIt(int? before)
        {
            // Client 802 is browsed with the EnableHVDiscovery global param set. The handler must
            // put back the earlier value, whether it was absent (null) or 0, which the last assert
            // checks.
            CommServ.Instance.SetGlobalParam("EnableHVDiscovery", before);
            await Server.Ok(VM + "BrowseVSPseudoClientInventory", Browse(802, "VS_OBJECT_TYPE_HOST:hv1"));
            // serverName is filled in even though the body's server was empty.
            Assert.Equal("127.0.0.82", Server.LastRequest<VirtualServerMsg.GetBrowseInventoryReq>().serverName);
            Assert.Equal(before, CommServ.Instance.GetGlobalParam<int?>("EnableHVDiscovery", null));
        }

        // VM destinations

        private static object Destinations(int pseudoClientId, string vendor, string browseHost, string server = "", int proxyClientId = 0, string[] credentials = null, int userId = 1) => new
        {
            pseudoClientId, requestType = "BROWSE_VMS", entityName = "esx-1", browseHost, server, vendor,
            credentials = credentials == null ? null : new { Item1 = credentials[0], Item2 = credentials[1], Item3 = credentials[2] },
            includeVMs = true, filterSet = "", userId, localeId = 0, proxyClientId
        };

        [Theory]
        [InlineData("VMWARE", "127.0.0.63", 0, 603)]
        [InlineData("VMWARE", "127.0.0.99", 0, 604)]
        [InlineData("HYPERV", "127.0.0.63", 0, 604)]
        [InlineData("VMWARE", "127.0.0.63", 606, 606)]
        public async Task VMDestinationsChooseTheProxy(string vendor, string browseHost, int proxy, int chosen)
        {
            // Across these rows, an explicit proxyClientId wins (606). Otherwise a VMWARE browse
            // host that matches proxy 603 picks 603, and an unmatched host or another vendor falls
            // back to 604.
            var answer = await Server.Ok(VM + "GetVMDestinations", Destinations(801, vendor, browseHost, proxyClientId: proxy));
            Assert.Equal(new[] { "esx-1", "esx-2" }, answer["hosts"].Select(h => (string)h));
            var req = Server.LastRequest<EVGuiMsg.GetVirtualMachineDestinationsReq>();
            Assert.Equal(chosen, req.clientId);
            // Instance id 1001 and the null user name are the same in all four rows, because no
            // server or credentials are sent.
            Assert.Equal(1001, req.instanceEntity.instanceId);
            Assert.Null(req.userPassword.userName);
        }

        [Theory]
        [InlineData(804, "kv-backup")]
        [InlineData(801, null)]
        [InlineData(802, null)]
        public async Task VMDestinationsWithoutAServerSendTheBackupAccountOfOtherServerTypes(int pseudoClient, string userName)
        {
            // With no server and vendor NONE, only pseudo client 804 sends a backup account name.
            // Clients 801 and 802 send none, and the password stays null in every row.
            await Server.Ok(VM + "GetVMDestinations", Destinations(pseudoClient, "NONE", ""));
            var req = Server.LastRequest<EVGuiMsg.GetVirtualMachineDestinationsReq>();
            Assert.Equal((userName, null), (req.userPassword.userName, req.userPassword.password));
        }

        [Fact]
        public async Task VMDestinationsWithAServerSendTheCallersCredentials()
        {
            await Server.Ok(VM + "GetVMDestinations", Destinations(802, "HYPERV", "", server: "127.0.0.92", credentials: new[] { "op", "pw", "LAB" }));
            var req = Server.LastRequest<EVGuiMsg.GetVirtualMachineDestinationsReq>();
            Assert.Equal(("127.0.0.92", "LAB\\op", "pw", 5), (req.esxServerName, req.userPassword.userName, System.Text.Encoding.ASCII.GetString(req.userPassword.password), req.userPassword.passwordEncryptionType));
        }

        [Fact]
        public async Task VMDestinationsNeedBrowseRightsWithoutAServer()
        {
            // Without a server the caller needs browse rights on the pseudo client; tenant user 5
            // has none for 801, so the answer is 403.
            var (status, _) = await Server.Call(VM + "GetVMDestinations", Destinations(801, "VMWARE", "", userId: 5), Server.TenantToken);
            Assert.Equal(HttpStatusCode.Forbidden, status);
        }

        // VM guest content

        private static object GuestBrowse(bool foldersOnly) => new
        {
            iPseudoClientId = 802, vmGuid = "vm-guid-1", vm_login = "guest", vm_password = "guest-pw", server = "", srv_login = "", srv_password = "", path = "\\", bFoldersOnly = foldersOnly
        };

        [Fact]
        public async Task GuestBrowseTriesEachProxyInTurnAndKeepsFolders()
        {
            // Taking the count before the call lets Received return only this call's browse
            // requests.
            int from = CommServ.Instance.Received.Count;
            // The first proxy (the lowest client id, its host name from the database) answers that it cannot browse.
            var answer = await Server.Ok(VM + "BrowseVMGuestContent", GuestBrowse(true));
            // With bFoldersOnly true, the answer lists only the folders Windows and Users, in that
            // order.
            Assert.Equal(new[] { "Windows", "Users" }, answer["browseItems"].Select(i => (string)i["name"]));

            var tried = Received<AppMsg.VirtualMachineBrowseReq>(from);
            // Exactly two attempts were made: the first proxy declined and the second, client 605,
            // answered. It carries a serverName and an instance name filled in by the handler.
            Assert.Equal(2, tried.Count);
            Assert.Equal((605, "127.0.0.82", "Hyper-V"), (tried[1].proxyClientEntity.clientId, tried[1].serverName, tried[1].instanceEntity.instanceName));
            // The guest password sent to the proxy is not the plain ASCII text from the body.
            Assert.NotEqual("guest-pw", System.Text.Encoding.ASCII.GetString(tried[1].guestUserPassword.password));
        }

        // Hypervisor proxies

        [Fact]
        public async Task HypervisorProxiesAreTheInstancesMembers()
        {
            var answer = await Server.Ok(VM + "GetHypervisorProxies", new { hypervisorId = 801 });
            // The proxies are the member servers of hypervisor 801's instance, returned in the
            // order 604, 603. The instance properties request is addressed to client 801.
            Assert.Equal(new[] { 604, 603 }, answer["entity"].Select(e => (int)e["clientId"]));
            Assert.Equal(801, Server.LastRequest<AppMsg.GetInstancePropertiesRequest>().association.entity[0].clientId);

            var (status, refused) = await Server.Call(VM + "GetHypervisorProxies", new { hypervisorId = 899 });
            // Unknown hypervisor 899 answers 500 with errorCode 2.
            Assert.Equal((HttpStatusCode.InternalServerError, 2), (status, (int)refused["errorCode"]));
        }

        [Fact]
        public async Task UpdateHypervisorProxiesSendsTheMembersAndThrowsTheirError()
        {
            await Server.Ok(VM + "UpdateHypervisorProxies", new { hypervisorId = 801, updateProxyInfoReq = new { entity = new[] { new { clientId = 603 } } } });
            var req = Server.LastRequest<AppMsg.UpdateInstancePropertiesRequest>();
            // The hypervisor id addresses the association, and each client in the body becomes a
            // member server of the instance.
            Assert.Equal((801, 603), (req.association.entity[0].clientId, req.instanceProperties.virtualServerInstance.associatedClients.memberServers[0].client.clientId));

            // When the update reply holds an entry with errorCode 7, the job answers 500 with that
            // code.
            await Server.WithRecord("AppMsg.UpdateInstancePropertiesResponse", new { response = new[] { new { errorCode = 7, errorString = "Proxy is retired." } } }, async () =>
            {
                var (status, answer) = await Server.Call(VM + "UpdateHypervisorProxies", new { hypervisorId = 801, updateProxyInfoReq = new { entity = new[] { new { clientId = 603 } } } });
                Assert.Equal((HttpStatusCode.InternalServerError, 7), (status, (int)answer["errorCode"]));
            });
        }

        // Continuous replication monitor

        [Fact]
        public async Task BootInfoIsReadAndReplaced()
        {
            // getLatest true returns only the newest boot info of pair 31. The update for pair 33
            // replaces its list, so reading it back with getLatest false shows vm-c alone.
            var latest = await Server.Ok(VM + "GetContinuousReplicationMonitorBootInfo", new { replicationPairId = 31, bootType = 0, getLatest = true });
            Assert.Equal(new long[] { 1700003600 }, latest["bootInfo"].Select(b => (long)b["recoveryPointTime"]));

            await Server.Ok(VM + "UpdateContinuousReplicationMonitorBootInfo", new { req = new { pairId = 33, bootInfo = new[] { new { vmName = "vm-c", recoveryPointTime = 1700009000 } } } });
            var all = await Server.Ok(VM + "GetContinuousReplicationMonitorBootInfo", new { replicationPairId = 33, bootType = 0, getLatest = false });
            Assert.Equal("vm-c", (string)all["bootInfo"].Single()["vmName"]);

            // Pair id 0 is refused with errorCode 2 and status 500.
            var (status, answer) = await Server.Call(VM + "UpdateContinuousReplicationMonitorBootInfo", new { req = new { pairId = 0 } });
            Assert.Equal((HttpStatusCode.InternalServerError, 2), (status, (int)answer["errorCode"]));
        }

        [Fact]
        public async Task MonitorRecoveryOptionsPassThroughWithTheirError()
        {
            await Server.Ok(VM + "UpdateContinuousReplicationMonitorRecoveryOptions", new { req = new { pairId = 31, subClientId = 841 } });
            // subClientId 841 is passed through unchanged. When the reply carries errorCode 13,
            // the job answers 500 with 13.
            Assert.Equal(841, Server.LastRequest<BlockReplicationMsg.BLRUpdateRecoveryOptionsReq>().subClientId);
            await Server.WithRecord("BlockReplicationMsg.BLRUpdateRecoveryOptionsResp", new { errorCode = 13, errorMsg = "Pair is failed over." }, async () =>
            {
                var (status, answer) = await Server.Call(VM + "UpdateContinuousReplicationMonitorRecoveryOptions", new { req = new { pairId = 31 } });
                Assert.Equal((HttpStatusCode.InternalServerError, 13), (status, (int)answer["errorCode"]));
            });
        }

        [Fact]
        public async Task VmScaleInfoPassesThroughWithItsError()
        {
            var scale = await Server.Ok(VM + "GetContinuousReplicationMonitorVmScaleInfo", new { subclientId = 841, vmUuid = "vm-guid-1", destProxyClientId = 604 });
            // cpuCount and memoryMB come from the scale reply. vmUuid and destProxyClientId are
            // sent as vmUUId and dstProxyClientId, and an unknown VM answers errorCode 12.
            Assert.Equal((4, 8192), ((int)scale["cpuCount"], (int)scale["memoryMB"]));
            Assert.Equal(("vm-guid-1", 604), (Server.LastRequest<BlockReplicationMsg.GetVMScaleReq>().vmUUId, Server.LastRequest<BlockReplicationMsg.GetVMScaleReq>().dstProxyClientId));

            var (status, answer) = await Server.Call(VM + "GetContinuousReplicationMonitorVmScaleInfo", new { subclientId = 841, vmUuid = "vm-guid-9", destProxyClientId = 604 });
            Assert.Equal((HttpStatusCode.InternalServerError, 12), (status, (int)answer["errorCode"]));
        }

        // DR groups

        [Fact]
        public async Task DRGroupsAreTheVersion3VirtualAppsOfTheOperation()
        {
            // The list request is filtered to version 3 and the given operation, and deep is
            // passed through. Names come back in the order dr-sales, dr-finance.
            var answer = await Server.Ok(VM + "GetDRGroups", new { deep = true, vAppOpType = "VAPP_OPERATION_REPLICATION" });
            Assert.Equal(new[] { "dr-sales", "dr-finance" }, answer["vApp"].Select(g => (string)g["vAppEntity"]["vAppName"]));
            var list = Server.LastRequest<ApiMsg.GetVirtualAppReq>();
            Assert.Equal((IdaMsg.VappVersionType.VappVersion3, IdaMsg.VAppOperation.VAPP_OPERATION_REPLICATION, true), (list.filters.version, list.filters.operationType, list.deep));
        }

        [Fact]
        public async Task DRGroupDetailsAskForTheGroupDeep()
        {
            await Server.Ok(VM + "GetDRGroupDetails", new { drGroupId = 61 });
            var req = Server.LastRequest<ApiMsg.GetVirtualAppReq>();
            // Details ask for group 61 deep and with VAPP_VERSION_3, although the body sends no
            // deep flag.
            Assert.Equal((61, true, IdaMsg.VappVersionType.VAPP_VERSION_3), (req.vappId, req.deep, req.filters.version));
        }

        [Fact]
        public async Task CreateDRGroupForcesTheActionAndVersion()
        {
            // The body's action Delete is overridden: the request goes out with Create and version
            // 2, and the answer holds a new id above 9000.
            var answer = await Server.Ok(VM + "CreateDRGroup", new { req = new { action = "Delete" } });
            Assert.True((int)answer["vAppEntity"]["vAppId"] > 9000);
            var created = Server.LastRequest<ApiMsg.VirtualAppReq>();
            Assert.Equal((ApiMsg.VirtualAppAction.Create, IdaMsg.VappVersionType.VappVersion2), (created.action, created.vApp.version));
        }

        [Fact]
        public async Task UpdateDRGroupAddressesTheGroupOfTheRoute()
        {
            // The route's drGroupId 61 replaces the body's vAppId 99, and the action is set to
            // Modify.
            await Server.Ok(VM + "UpdateDRGroup", new { drGroupId = 61, req = new { vApp = new { vAppEntity = new { vAppId = 99 } } } });
            var updated = Server.LastRequest<ApiMsg.VirtualAppReq>();
            Assert.Equal((ApiMsg.VirtualAppAction.Modify, 61), (updated.action, updated.vApp.vAppEntity.vAppId));
        }

        [Theory]
        [InlineData(3, 601, 0, 1)]
        [InlineData(28, 0, 901, 2)]
        public async Task DRGroupClientListNamesAClientOrAGroup(int entityType, int clientId, int clientGroupId, int clients)
        {
            // entityId is a client id for entityType 3 and a client group id for 28; the other
            // field stays 0. Client 601 yields one client and group 901 yields two.
            var answer = await Server.Ok(VM + "GetDRGroupClientList", new { vAppSource = 1, entityType, entityId = clientId + clientGroupId });
            Assert.Equal(clients, answer["clients"].Count());
            var entity = Server.LastRequest<IdaMsg.ClientListForVAppReq>().entity[0];
            Assert.Equal((clientId, clientGroupId), (entity.clientId, entity.clientGroupId));
        }

        [Fact]
        public async Task DRGroupJobStatsAskForTheGroupsJob()
        {
            var answer = await Server.Ok(VM + "GetDRGroupJobStats", new { jobId = 5, drGroupId = 61, replicationId = 2, clientId = 601 });
            // jobId, drGroupId, replicationId and clientId each land in their own field of the job
            // details request.
            Assert.Equal((4, 1), ((int)answer["totalJobs"], (int)answer["failedJobs"]));
            var req = Server.LastRequest<ApiMsg.VirtualAppJobDetailsReq>();
            Assert.Equal((5, 61, 2, 601), (req.jobId, req.entity.vAppId, req.replicationId, req.client.clientId));
        }

        [Theory]
        [InlineData("GetDRGroups", 2)]
        [InlineData("GetDRGroupDetails", 2)]
        [InlineData("GetDRGroupClientList", 2)]
        [InlineData("GetDRGroupJobStats", 2)]
        [InlineData("CreateDRGroup", 3)]
        [InlineData("UpdateDRGroup", 2)]
        [InlineData("DeleteDRGroup", 2)]
        public async Task DRGroupErrorsAreThrownWithTheirCode(string job, int code)
        {
            // One body carries every parameter any of the seven jobs reads, with group id 99 and
            // vApp name dr-sales. CreateDRGroup answers code 3 and the other six answer code 2,
            // all with status 500.
            var body = new { deep = false, vAppOpType = 0, drGroupId = 99, vAppSource = 1, entityType = 28, entityId = 601, jobId = 5, replicationId = 2, clientId = 601, req = new { vApp = new { vAppEntity = new { vAppName = "dr-sales" } } }, LoggedInUserId = 1, CurrentLocaleId = 0 };
            var (status, answer) = await Server.Call(VM + job, body);
            Assert.Equal((HttpStatusCode.InternalServerError, code), (status, (int)answer["errorCode"]));
        }

        [Fact]
        public async Task DeleteDRGroupDeletesTheSchedulesOfBothTaskTypes()
        {
            // Deleting group 61 sends a single DELETE task operation holding tasks 81 and 82, the
            // schedules of the two task types.
            await Server.Ok(VM + "DeleteDRGroup", new { drGroupId = 61, LoggedInUserId = 1, CurrentLocaleId = 0 });
            var delete = Server.LastRequest<TMMsgMsg.TaskOperationReq>();
            Assert.Equal(TMMsgMsg.TaskOpType.DELETE, delete.opType);
            Assert.Equal(new uint[] { 81, 82 }, delete.taskEntities.Select(t => t.taskId));

            // When the task operation reply carries code 3, the job answers errorCode -1 rather
            // than passing 3 on.
            await Server.WithRecord("TMMsgMsg.GenericResp", new { errorCode = 3 }, async () =>
            {
                var (status, answer) = await Server.Call(VM + "DeleteDRGroup", new { drGroupId = 61, LoggedInUserId = 1, CurrentLocaleId = 0 });
                Assert.Equal((HttpStatusCode.InternalServerError, -1), (status, (int)answer["errorCode"]));
            });
        }

        [Fact]
        public async Task AutoFailoverThrowsTheCommServesError()
        {
            // vApp 61 fails over successfully, while vApp 63 yields errorCode 17 with status 500.
            await Server.Ok(VM + "PerformAutoFailover", new { req = new { entity = new { vAppId = 61 } } });
            var (status, answer) = await Server.Call(VM + "PerformAutoFailover", new { req = new { entity = new { vAppId = 63 } } });
            Assert.Equal((HttpStatusCode.InternalServerError, 17), (status, (int)answer["errorCode"]));
        }

        // VM groups

        private static object VmGroup(string name, string client, string plan, bool content = true) => new
        {
            vmGroupInfoReq = new
            {
                vmGroupInfo = new
                {
                    vmGroupEntity = new { subclientName = name },
                    clientEntity = new { clientName = client, clientId = 801 },
                    planEntity = new { planName = plan, planId = 501 },
                    content = content ? new[] { new { name = "vm-guid-1", displayName = "vm-a", type = 5 } } : null
                }
            }
        };

        [Fact]
        public async Task CreateVmGroupCreatesTheSubclient()
        {
            // The subclient is created with LIST_REPLACE content. Name, client id 801, plan id 501
            // and the first VM guid are copied from the body, and the new subclient id is above
            // 9000.
            var answer = await Server.Ok(VM + "CreateVmGroup", VmGroup("vmg-1", "vc-lab", "server-gold"));
            Assert.True((int)answer["vmGroupInfo"][0]["vmGroupEntity"]["subclientId"] > 9000);
            var req = Server.LastRequest<AppMsg.CreateSubClientRequest>().subClientProperties;
            Assert.Equal(("vmg-1", 801, 501, AppMsg.ListOperationType.LIST_REPLACE, "vm-guid-1"), (req.subClientEntity.subclientName, req.subClientEntity.clientId, req.planEntity.planId, req.vmContentOperationType, req.vmContent.children[0].name));
        }

        [Theory]
        [InlineData("", "vc-lab", "p", true, HttpStatusCode.BadRequest, "VmGroup name")]
        [InlineData("g", "", "p", true, HttpStatusCode.BadRequest, "Client name")]
        [InlineData("g", "vc-lab", "", true, HttpStatusCode.BadRequest, "Plan name")]
        [InlineData("g", "vc-lab", "p", false, HttpStatusCode.BadRequest, "Content")]
        [InlineData("g", "cd-lab", "p", true, HttpStatusCode.InternalServerError, "Only one collection")]
        [InlineData("g", "vc-lab", "p", true, HttpStatusCode.InternalServerError, "VmGroupId is not present")]
        public async Task CreateVmGroupRefuses(string name, string client, string plan, bool content, HttpStatusCode expected, string message)
        {
            // The body is a JObject so the client id can be edited; setting 803 for cd-lab is the
            // row that expects "Only one collection".
            var body = JObject.FromObject(VmGroup(name, client, plan, content));
            if (client == "cd-lab")
            {
                body["vmGroupInfoReq"]["vmGroupInfo"]["clientEntity"]["clientId"] = 803;
            }
            // The create reply has errorCode 0 but no entity, so a body that passes validation
            // fails with "VmGroupId is not present". An empty name, client or plan, or missing
            // content, fails earlier with 400.
            await Server.WithRecord("AppMsg.CreateSubClientResponse", new { response = new { errorCode = 0 } }, async () =>
            {
                var (status, answer) = await Server.Call(VM + "CreateVmGroup", body);
                Assert.Equal(expected, status);
                Assert.Contains(message, (string)answer["errorMessage"]);
            });
        }

        [Fact]
        public async Task UpdateVmGroupAddressesTheGroupOfTheRoute()
        {
            // Route id 811 overrides the body's subclientId 1 in both the association and the
            // properties, and the content goes out as LIST_MODIFY.
            await Server.Ok(VM + "UpdateVmGroup", new { iVmGroupId = 811, vmGroupInfoReq = new { vmGroupInfo = new { vmGroupEntity = new { subclientId = 1 }, content = new[] { new { name = "vm-guid-2" } } } } });
            var req = Server.LastRequest<AppMsg.UpdateSubClientPropertiesRequest>();
            Assert.Equal((811, 811, AppMsg.ListOperationType.LIST_MODIFY), (req.association.entity[0].subclientId, req.subClientProperties.subClientEntity.subclientId, req.subClientProperties.vmContentOperationType));
        }

        [Fact]
        public async Task VMSubclientIdIsTheGroupHoldingTheVM()
        {
            // vm-guid-1 belongs to group 811; an unknown guid answers 500.
            var answer = await Server.Ok(VM + "GetVMSubclientId", new { vmGuid = "vm-guid-1" });
            Assert.Equal(811, (int)answer["subclientId"]);
            var (status, _) = await Server.Call(VM + "GetVMSubclientId", new { vmGuid = "vm-unknown" });
            Assert.Equal(HttpStatusCode.InternalServerError, status);
        }

        // Cloud director content and metadata

        private static JObject VcdRequest(string opType, int? vmGroupId, int? planId, params (string guid, string name, int? type)[] content)
        {
            // A null type leaves contentType out of the JSON instead of writing null. The vmGroup
            // and plan nodes are added only when given, so each row can drop a field entirely.
            var detail = new JObject { ["VCDContent"] = JArray.FromObject(content.Select(c => c.type == null ? (object)new { contentGUID = c.guid, contentDisplayName = c.name } : new { contentGUID = c.guid, contentDisplayName = c.name, contentType = c.type })) };
            if (vmGroupId != null) detail["vmGroup"] = JObject.FromObject(new { subclientId = vmGroupId });
            if (planId != null) detail["plan"] = JObject.FromObject(new { planId });
            var request = new JObject { ["contentsAssoc"] = new JArray(detail), ["virtulizationClient"] = JObject.FromObject(new { clientId = 803, clientName = "cd-lab" }) };
            // With a null opType the property is absent from the request.
            if (opType != null) request["opType"] = opType;
            return new JObject { ["request"] = request };
        }

        [Theory]
        [InlineData(null, 811, 503, 1)]
        [InlineData("VCDContentModify", null, 503, 3)]
        [InlineData("VCDContentAdd", null, null, 4)]
        [InlineData("VCDContentRemove", 811, null, 5)]
        [InlineData("VCDContentRemove", 811, null, 6)]
        [InlineData("VCDContentAdd", null, 503, 7)]
        public async Task DirectorContentIsRefusedWithItsCode(string opType, int? vmGroupId, int? planId, int code)
        {
            // Inputs per code: no opType gives 1, VCDContentModify 3, add without a plan 4, remove
            // with the same item twice 5, remove with an empty name next to an item without type
            // 6, and add with the client replaced by id 1 gives 7.
            var body = code == 5 ? VcdRequest(opType, vmGroupId, planId, ("g1", "n1", 7), ("g1", "n1", 7))
                : code == 6 ? VcdRequest(opType, vmGroupId, planId, ("g1", "", 7), ("g2", "n2", null))
                : VcdRequest(opType, vmGroupId, planId, ("g1", "n1", 7));
            if (code == 7)
            {
                body["request"]["virtulizationClient"] = JObject.FromObject(new { clientId = 1 });
            }
            var (status, answer) = await Server.Call(VM + "VCloudDirectorContentManage", body);
            Assert.Equal((HttpStatusCode.BadRequest, code), (status, (int)answer["errorCode"]));
        }

        [Fact]
        public async Task DirectorContentWithoutAssociationsIsRefusedWithCode2()
        {
            // An empty contentsAssoc array is refused with code 2 before any content is looked at.
            var (status, answer) = await Server.Call(VM + "VCloudDirectorContentManage", new { request = new { opType = "VCDContentAdd", contentsAssoc = new object[0] } });
            Assert.Equal((HttpStatusCode.BadRequest, 2), (status, (int)answer["errorCode"]));
        }

        [Fact]
        public async Task DirectorContentAddCreatesAVMGroup()
        {
            // Add with a plan and no vmGroup creates a subclient whose name starts with the
            // System_Created prefix, under client 803 and plan 503 and holding the single content
            // guid. The new id is reported in content[0].vmGroup.
            var answer = await Server.Ok(VM + "VCloudDirectorContentManage", VcdRequest("VCDContentAdd", null, 503, ("vapp-guid-5", "vApp Five", 9)));
            Assert.True((int)answer["content"][0]["vmGroup"]["subclientId"] > 9000);
            var req = Server.LastRequest<AppMsg.CreateSubClientRequest>().subClientProperties;
            Assert.StartsWith("System_Created_vmGroup_for_vCD_backup_", req.subClientEntity.subclientName);
            Assert.Equal((803, 503, "vapp-guid-5"), (req.subClientEntity.clientId, req.planEntity.planId, req.vmContent.children.Single().name));

            // A create reply with subclientId 0 counts as a failure and gives 500 with code 8.
            await Server.WithRecord("AppMsg.CreateSubClientResponse", new { response = new { errorCode = 0, entity = new { subclientId = 0 } } }, async () =>
            {
                var (status, failed) = await Server.Call(VM + "VCloudDirectorContentManage", VcdRequest("VCDContentAdd", null, 503, ("vapp-guid-5", "vApp Five", 9)));
                Assert.Equal((HttpStatusCode.InternalServerError, 8), (status, (int)failed["errorCode"]));
            });
        }

        [Fact]
        public async Task DirectorContentRemoveOfAllContentDisablesTheGroup()
        {
            // Removing both items of group 811 turns backup off, so enableBackup is sent as false
            // and backupActivity false is reported.
            var answer = await Server.Ok(VM + "VCloudDirectorContentManage", VcdRequest("VCDContentRemove", 811, null, ("org-guid-1", "Org One", 7), ("vdc-guid-1", "VDC One", 8)));
            Assert.False((bool)answer["content"][0]["backupActivity"]);
            var req = Server.LastRequest<AppMsg.UpdateSubClientPropertiesRequest>();
            Assert.Equal((811, false), (req.association.entity[0].subclientId, req.subClientProperties.commonProperties.enableBackup));

            // Removing only the org item instead adds its guid to vmFilter, after the existing
            // vapp-guid-9 entry.
            await Server.Ok(VM + "VCloudDirectorContentManage", VcdRequest("VCDContentRemove", 811, null, ("org-guid-1", "Org One", 7)));
            var filter = Server.LastRequest<AppMsg.UpdateSubClientPropertiesRequest>().subClientProperties.vmFilter;
            Assert.Equal(new[] { "vapp-guid-9", "org-guid-1" }, filter.children.Select(c => c.name));

            // An update reply with errorCode 3 is reported as code 10.
            await Server.WithRecord("AppMsg.UpdateSubClientPropertiesResponse", new { response = new[] { new { errorCode = 3 } } }, async () =>
            {
                var (status, failed) = await Server.Call(VM + "VCloudDirectorContentManage", VcdRequest("VCDContentRemove", 811, null, ("org-guid-1", "Org One", 7)));
                Assert.Equal((HttpStatusCode.InternalServerError, 10), (status, (int)failed["errorCode"]));
            });
        }

        [Fact]
        public async Task DirectorMetadataSignsInAsTheSystemUserOfTheHypervisor()
        {
            // VCloudExternalAuthentication.Metadata records the value under the object's metadata
            // URL and the key name, which shows the call went to hypervisor 803 for that vApp.
            await Server.Ok(VM + "VCloudDirectorMetadata", new { request = new { hypervisorInfo = new { clientId = 803 }, keyName = "owner", keyValue = "team-a", objGUID = "vapp-guid-5", objType = "VS_OBJECT_TYPE_VAPP" } });
            Assert.Equal("team-a", VCloudExternalAuthentication.Metadata[("https://127.0.0.83/api/vApp/vapp-guid-5/metadata", "owner")]);
        }

        [Theory]
        [InlineData(null, "owner", "VS_OBJECT_TYPE_VAPP", HttpStatusCode.BadRequest, 1)]
        [InlineData(803, "", "VS_OBJECT_TYPE_VAPP", HttpStatusCode.BadRequest, 2)]
        [InlineData(801, "owner", "VS_OBJECT_TYPE_VAPP", HttpStatusCode.InternalServerError, 3)]
        [InlineData(803, "owner", "VS_OBJECT_TYPE_HOST", HttpStatusCode.BadRequest, 5)]
        public async Task DirectorMetadataIsRefusedWithItsCode(int? clientId, string keyName, string objType, HttpStatusCode expected, int code)
        {
            // Per row: no client id gives 1, an empty key name 2, client 801 gives 3 with status
            // 500, and a host object type 5.
            object hypervisorInfo = clientId == null ? new { } : new { clientId };
            var (status, answer) = await Server.Call(VM + "VCloudDirectorMetadata", new { request = new { hypervisorInfo, keyName, keyValue = "v", objGUID = "g", objType } });
            Assert.Equal((expected, code), (status, (int)answer["errorCode"]));
        }

        // Storage provisioning and datastores

        [Fact]
        public async Task StorageVendorsAreListed()
        {
            var vendors = await Server.Ok(VM + "GetVendors", new { });
            // Vendor names are read from the reply's lunList in its order.
            Assert.Equal(new[] { "array-vendor-a", "array-vendor-b" }, vendors["lunList"].Select(v => (string)v["vendorName"]));
        }

        [Fact]
        public async Task StorageVolumesAreListed()
        {
            var volumes = await Server.Ok(VM + "GetVolumes", new { });
            Assert.Equal("vol01", (string)volumes["volumes"][0]["volumeName"]);
        }

        [Theory]
        [InlineData("CreateHedvigDatastore")]
        [InlineData("EditHedvigDatastore")]
        [InlineData("DeleteHedvigDatastore")]
        public async Task DatastoreChangesThrowTheirError(string job)
        {
            // The same body serves create, edit and delete. The datastore name reaches the
            // provisioning option that is sent, and a GenericResp with code 21 turns each job into
            // 500 with 21.
            var body = new { request = new { operationType = 1, datastore = new { datastoreName = "ds-1" } } };
            await Server.Ok(VM + job, body);
            Assert.Equal("ds-1", Server.LastRequest<TMMsgMsg.VMProvisioningOption>().datastore.datastoreName);
            await Server.WithRecord("TMMsgMsg.GenericResp", new { errorCode = 21, errorMessage = "Datastore in use." }, async () =>
            {
                var (status, answer) = await Server.Call(VM + job, body);
                Assert.Equal((HttpStatusCode.InternalServerError, 21), (status, (int)answer["errorCode"]));
            });
        }

        [Fact]
        public async Task DatastoresAreAskedForAsTheSessionUser()
        {
            // Called with the tenant token, so the processing info carries session user 5, along
            // with client 801, the target host and distributed storage 3.
            var answer = await Server.Ok(VM + "GetHedvigDatastores", new { iPropertyLevel = 0, clientId = 801, VMHost = "127.0.0.71", distributeStorageId = 3 }, Server.TenantToken);
            Assert.Equal(new[] { "hedvig-ds-1", "hedvig-ds-2" }, answer["datastores"].Select(d => (string)d["datastoreName"]));
            var req = Server.LastRequest<IdaMsg.GetHedvigDataStoreReq>();
            Assert.Equal((5, 801, "127.0.0.71", 3), (req.processinginstructioninfo.user.userId, req.HedvigRequest.hypervisorDetails.clientId, req.HedvigRequest.targetHost, req.HedvigRequest.distributedStorage.distributedStorageId));
        }
    }
}
