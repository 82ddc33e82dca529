/*
 * These tests drive the replication-group web jobs end to end. Each test posts JSON through
 * Server.Call or Server.Ok, then checks the HTTP answer, the requests captured in
 * CommServ.Instance.Received and the state held by the replication database context. The server,
 * the CommServ instance and the database are shared and keep their state between tests. So a test
 * first counts the captured requests, audits, ownership moves or cleanups, and then inspects only
 * what its own call added. Tests that change shared data (a global parameter, a CommServ record, a
 * group's pairs or name) put it back afterwards so later tests still find the seeded groups.
 */
using System.Net;
using EvExternalCppSharp;
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The tests rely on seeded data: group 12 is rg-continuous with pairs 31 and 32 and plan 501,
    /// group 13 is rg-drsaver, and group 11 is used as the periodic group. Because Server.cs
    /// disables test parallelization, the before-and-after counts here are not disturbed by other
    /// tests running at the same time.
    /// </summary>
    public class ReplicationTests
    {
        /// <summary>
        /// Server.Call puts "/api/" in front of this prefix, so a job name such as
        /// CreateReplicationGroup is posted to
        /// /api/CVWebHandlerVMManagement/CreateReplicationGroup.
        /// </summary>
        private const string VM = "CVWebHandlerVMManagement/";

        /// <summary>
        /// The cast to the concrete ReplicationDbContext gives access to members the interface
        /// lacks, such as Group, OwnershipMoves and Cleanups. It throws InvalidCastException if a
        /// different implementation is registered for ICVReplicationDbContext.
        /// </summary>
        private static ReplicationDbContext Db => (ReplicationDbContext)Server.Services.GetRequiredService<ICVReplicationDbContext>();

        /// <summary>
        /// Skips the first `from` captured entries, takes each entry's request and keeps those of
        /// type T. For example, with 40 entries before a call that adds 3, Received&lt;T&gt;(40)
        /// looks only at those 3.
        /// </summary>
        private static List<T> Received<T>(int from) => CommServ.Instance.Received.Skip(from).Select(r => r.request).OfType<T>().ToList();

        /// <summary>A replication group creation request from hypervisor 801 (or the one given).</summary>
        private static JObject Create(string name, string type, int clientId = 801, int userId = 1, bool credentials = false)
        {
            // JObject.FromObject keeps the anonymous property names verbatim, so they must match
            // the JSON the handler reads. The source is hypervisor clientId, instance 1001,
            // subclient 870, with one VM named vm-a. The target section asks for a 60-minute RPO,
            // the default copy "Primary" and one restore target. That target's vCenterInstance
            // reuses the same clientId.
            var info = JObject.FromObject(new
            {
                replicationGroup = new { replicationGroupName = name },
                type,
                sourceInfo = new
                {
                    subClientEntity = new { clientId, instanceId = 1001, subclientId = 870 },
                    commonProperties = new { isSnapbackupEnabled = false },
                    vmContent = new { children = new[] { new { name = "vm-a", displayName = "vm-a" } } }
                },
                replicationInfo = new
                {
                    summary = new { rpoInMinutes = 60 },
                    storage = new { copy = new[] { new { isDefault = "Yes", StoragePolicyCopy = new { copyName = "Primary" } } } },
                    replicationTargets = new
                    {
                        taskInfo = new[]
                        {
                            new
                            {
                                // This subTasks/options/restoreOptions/virtualServerRstOption path
                                // has the same shape that the recovery-options test later reads
                                // back from a pair's stored task info.
                                subTasks = new[]
                                {
                                    new
                                    {
                                        options = new
                                        {
                                            restoreOptions = new
                                            {
                                                replicationType = "PERIODIC",
                                                virtualServerRstOption = new
                                                {
                                                    vCenterInstance = new { clientId, instanceId = 1001 },
                                                    diskLevelVMRestoreOption = new { esxServerName = "127.0.0.71", advancedRestoreOptions = new[] { new { name = "vm-a", guid = "g-a", esxHost = "127.0.0.71", Datastore = "ds1" } } }
                                                },
                                                volumeRstOption = new { destinationVendor = "HYPERV" },
                                                destination = new { destPath = "\\dr" }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            });
            // Credentials are optional. Newtonsoft writes the byte[] password as a Base64 string,
            // and the creation test expects the stored password to decrypt back to the same text.
            if (credentials)
            {
                info["vmGuestCredentials"] = JObject.FromObject(new { userPassword = new { userName = "guest", password = System.Text.Encoding.UTF8.GetBytes("guest-pw") } });
            }
            // The handler expects the group inside req.replicationGroupInfo, with the user and
            // locale at the top level. The default userId of 1 is the user that later shows up as
            // plan owner and audit user.
            return new JObject { ["req"] = new JObject { ["replicationGroupInfo"] = info }, ["LoggedInUserId"] = userId, ["CurrentLocaleId"] = 0 };
        }

        // Create a replication group

        [Fact]
        public async Task CreatePeriodicGroupBuildsThePlanFromTheTemplateAndAHiddenVMGroup()
        {
            // Both counts are taken before the call so the assertions below see only the requests
            // and audit entries this creation added.
            int from = CommServ.Instance.Received.Count;
            int audits = EvGuiAuditCppSharp.Written.Count;
            var answer = await Server.Ok(VM + "CreateReplicationGroup", Create("rg-new-periodic", "PERIODIC", credentials: true));
            int id = (int)answer["replicationGroup"]["replicationGroupId"];

            // The plan name is derived from the group name: "rg-new-periodic" becomes
            // "rg-new-periodic_ReplicationPlan". The RPO of 60 comes from the request summary and
            // the owner 1 from LoggedInUserId.
            var plan = Received<ApiMsg.CreatePlanReq>(from).First().plan.summary;
            Assert.Equal(("rg-new-periodic_ReplicationPlan", 60, 1, CvEntitiesMsg.PlanStatus.REPLICATION_GROUP), (plan.plan.planName, plan.rpoInMinutes, plan.planOwner.userId, plan.planStatusFlag));
            var group = Db.Group(id);
            // Single requires exactly one subclient creation. That subclient carries the group's
            // name, is hidden, and is tied to the plan id stored on the new group.
            var subclient = Received<AppMsg.CreateSubClientRequest>(from).Single().subClientProperties;
            Assert.Equal(("rg-new-periodic", group.planId, true, 821), (subclient.subClientEntity.subclientName, subclient.planEntity.planId, subclient.commonProperties.isSubclientHidden, subclient.subClientEntity.backupsetId));

            Assert.Equal(("rg-new-periodic", TMMsgMsg.ReplicationType.PERIODIC), (group.replicationGroupName, group.type));
            // The stored password is encrypted, so it is compared after GetDecryptedPassword
            // rather than directly.
            Assert.Equal(("guest", "guest-pw"), (group.credential.userName, DM2WebLib.dmConf.GetDecryptedPassword(group.credential.password)));
            // Exactly one audit entry must have been written, with the group name as its only
            // parameter. Its numeric codes are compared as they are.
            var audit = EvGuiAuditCppSharp.Written.Skip(audits).Single();
            Assert.Equal((1409286816, 1, 1426065150, "rg-new-periodic"), (audit.operation, audit.userId, audit.message.MessageId, audit.message.Params.Single()));
        }

        [Fact]
        public async Task APeriodicGroupWithoutCommonPropertiesGetsAHiddenVMGroup()
        {
            // With commonProperties removed from the source, the subclient must still be hidden,
            // so the handler sets that flag itself rather than copying it from the request.
            var request = Create("rg-no-common", "PERIODIC");
            ((JObject)request["req"]["replicationGroupInfo"]["sourceInfo"]).Remove("commonProperties");
            await Server.Ok(VM + "CreateReplicationGroup", request);
            Assert.True(Server.LastRequest<AppMsg.CreateSubClientRequest>().subClientProperties.commonProperties.isSubclientHidden);
        }

        [Fact]
        public async Task APeriodicGroupNamedLikeAnExistingSubclientGetsTheUsersNameInItsSubclient()
        {
            // User 5 with the tenant token creates on hypervisor 802. The name collides with an
            // existing subclient, so the user's name is appended: "vcd-group-1" becomes
            // "vcd-group-1_Tenant Operator".
            await Server.Ok(VM + "CreateReplicationGroup", Create("vcd-group-1", "PERIODIC", 802, 5), Server.TenantToken);
            Assert.Equal("vcd-group-1_Tenant Operator", Server.LastRequest<AppMsg.CreateSubClientRequest>().subClientProperties.subClientEntity.subclientName);
        }

        [Fact]
        public async Task CreateContinuousGroupSendsTheBlockLevelReplication()
        {
            // A continuous group sends SetVMBlockLevelReplicationReq for the request's subclient
            // 870. Its task XML takes the client name from the restore target's host, and the
            // stored replication mask lists vm-a.
            var answer = await Server.Ok(VM + "CreateReplicationGroup", Create("rg-new-continuous", "RT_CONTINUOUS_REPLICATION"));
            // LastRequest reads only the final captured request, so this holds only if the
            // block-level request is the last one the creation sends.
            var set = Server.LastRequest<EVGuiMsg.SetVMBlockLevelReplicationReq>();
            var group = Db.Group((int)answer["replicationGroup"]["replicationGroupId"]);
            Assert.Equal((870, EVGuiMsg.SetReplicationOPType.ADDVMS_PERIODICTOCONTINUOUS, group.planId), (set.subclientId, set.opType, set.subClientProperties.planEntity.planId));
            Assert.Contains("isBlockLevelReplication=\"true\"", set.blockLevelReplicationTaskXML);
            Assert.Contains("clientName=\"127.0.0.71\"", set.blockLevelReplicationTaskXML);

            Assert.Equal(TMMsgMsg.ReplicationType.RT_CONTINUOUS_REPLICATION, group.type);
            Assert.Contains("name=\"vm-a\"", group.replicationMask);
        }

        [Fact]
        public async Task CreateGroupRefusesATakenName()
        {
            // rg-periodic is a seeded name. Creating it again gives BadRequest with errorCode 1,
            // while the rename test gets InternalServerError with the same code.
            var (status, answer) = await Server.Call(VM + "CreateReplicationGroup", Create("rg-periodic", "PERIODIC"));
            Assert.Equal((HttpStatusCode.BadRequest, 1), (status, (int)answer["errorCode"]));
            Assert.Contains("already exists", (string)answer["errorMessage"]);
        }

        [Theory]
        [InlineData(801, HttpStatusCode.Forbidden)]
        [InlineData(802, HttpStatusCode.OK)]
        public async Task CreateGroupByAUserWithoutReplicationRightsNeedsRightsOnTheHypervisor(int hypervisor, HttpStatusCode expected)
        {
            // Tenant user 5 has no replication rights, so the answer depends on the hypervisor:
            // 801 is refused with Forbidden and 802 succeeds.
            int moves = Db.OwnershipMoves.Count;
            int from = CommServ.Instance.Received.Count;
            var (status, answer) = await Server.Call(VM + "CreateReplicationGroup", Create("rg-tenant-" + hypervisor, "RT_CONTINUOUS_REPLICATION", hypervisor, 5), Server.TenantToken);
            Assert.Equal(expected, status);
            if (expected == HttpStatusCode.OK)
            {
                // The plan is made by the administrator and then handed to the user.
                Assert.Equal(1, CommServ.Instance.Received.Skip(from).First(r => r.request is ApiMsg.CreatePlanReq).userId);
                // One ownership move must be recorded by the call: the tuple (1, 5, planId) for
                // the new group's plan.
                Assert.Equal((1, 5, Db.Group((int)answer["replicationGroup"]["replicationGroupId"]).planId), Db.OwnershipMoves.Skip(moves).Single());
            }
        }

        [Fact]
        public async Task CreateGroupWithoutTheTemplateIsRefused()
        {
            // The template global parameter is saved, cleared, and restored in finally. Without
            // the restore, every later creation test would fail.
            var template = CommServ.Instance.GetGlobalParam<string>("Plan 83918853 template record", null);
            CommServ.Instance.SetGlobalParam("Plan 83918853 template record", null);
            try
            {
                var (status, answer) = await Server.Call(VM + "CreateReplicationGroup", Create("rg-no-template", "PERIODIC"));
                // A missing template gives InternalServerError with INVALID_ARGUMENT, not a
                // BadRequest.
                Assert.Equal((HttpStatusCode.InternalServerError, (int)HandlerError.INVALID_ARGUMENT), (status, (int)answer["errorCode"]));
            }
            finally
            {
                CommServ.Instance.SetGlobalParam("Plan 83918853 template record", template);
            }
        }

        [Theory]
        [InlineData("ApiMsg.CreatePlanResp", HttpStatusCode.InternalServerError)]
        [InlineData("EVGuiMsg.SetVMBlockLevelReplicationResp", HttpStatusCode.BadRequest)]
        public async Task AFailedCreationCleansUp(string failing, HttpStatusCode expected)
        {
            // Two failure points are covered. A plan response with planId 0 gives
            // InternalServerError. A block-level response with errorCode 4 gives BadRequest. In
            // both cases Cleanups must rise by exactly one.
            int cleanups = Db.Cleanups;
            object answer = failing == "ApiMsg.CreatePlanResp" ? new { plan = new { summary = new { plan = new { planId = 0 } } } } : new { errorCode = 4, errorMessage = "Pair creation failed." };
            await Server.WithRecord(failing, answer, async () =>
            {
                var (status, _) = await Server.Call(VM + "CreateReplicationGroup", Create("rg-failing", "RT_CONTINUOUS_REPLICATION"));
                Assert.Equal(expected, status);
            });
            Assert.Equal(cleanups + 1, Db.Cleanups);
            // After the cleanup, no group named rg-failing may appear in the administrator's list.
            Assert.Equal(0, (int)(await Server.Ok(VM + "GetReplicationGroupList", new { LoggedInUserId = 1, CurrentLocaleId = 0 }))["replicationGroups"].Count(g => (string)g["replicationGroupName"] == "rg-failing"));
        }

        [Fact]
        public async Task ContinuousGroupCreationPassesThroughWithItsError()
        {
            // The task XML is forwarded unchanged. With an error record set, the handler answers
            // InternalServerError and passes through the record's errorCode 6.
            await Server.Ok(VM + "CreateContinuousReplicationGroup", new { request = new { blockLevelReplicationTaskXML = "<TaskInfo/>" } });
            Assert.Equal("<TaskInfo/>", Server.LastRequest<EVGuiMsg.SetBlockLevelReplicationRequest>().blockLevelReplicationTaskXML);
            await Server.WithRecord("EVGuiMsg.SetBlockLevelReplicationResp", new { errorCode = 6, errorMessage = "No store." }, async () =>
            {
                var (status, answer) = await Server.Call(VM + "CreateContinuousReplicationGroup", new { request = new { } });
                Assert.Equal((HttpStatusCode.InternalServerError, 6), (status, (int)answer["errorCode"]));
            });
        }

        [Fact]
        public async Task ReplicationStoreOperationsPassThroughWithTheirError()
        {
            // Same pass-through rule as above: storeName reaches RPStoreLibraryReq, and errorCode
            // 9 from the response becomes InternalServerError with code 9.
            await Server.Ok(VM + "PerformReplicationStoreOperation", new { req = new { opType = 1, storeName = "store-1" } });
            Assert.Equal("store-1", Server.LastRequest<EVGuiMsg.RPStoreLibraryReq>().storeName);
            await Server.WithRecord("EVGuiMsg.RPStoreLibraryResp", new { errorCode = 9, errorMessage = "Store is full." }, async () =>
            {
                var (status, answer) = await Server.Call(VM + "PerformReplicationStoreOperation", new { req = new { } });
                Assert.Equal((HttpStatusCode.InternalServerError, 9), (status, (int)answer["errorCode"]));
            });
        }

        // Read replication groups

        [Fact]
        public async Task GroupDetailsOfAContinuousGroupCarryItsPlan()
        {
            // The details of group 12 carry plan 501 and the group name rg-continuous.
            var answer = await Server.Ok(VM + "GetReplicationGroupDetails", new { replicationGroupId = 12, LoggedInUserId = 1, CurrentLocaleId = 0 });
            Assert.Equal((501, "rg-continuous"), ((int)answer["replicationInfo"]["summary"]["plan"]["planId"], (string)answer["replicationGroupDetails"]["replicationGroup"]["replicationGroupName"]));
        }

        [Fact]
        public async Task GroupDetailsOfADRSaverGroupComeFromItsTaskAndSubclientPlan()
        {
            // For group 13 the plan is 503 and the task is 72. The task detail request must be the
            // last request sent, with task id 72.
            var answer = await Server.Ok(VM + "GetReplicationGroupDetails", new { replicationGroupId = 13, LoggedInUserId = 1, CurrentLocaleId = 0 });
            Assert.Equal(503, (int)answer["replicationInfo"]["summary"]["plan"]["planId"]);
            Assert.Equal(72, (int)answer["replicationInfo"]["replicationTargets"]["taskInfo"][0]["task"]["taskId"]);
            Assert.Equal(("rg-drsaver", TMMsgMsg.ReplicationType.RT_VIRTUAL_DR_SAVER_REPLICATION), ((string)answer["replicationGroupDetails"]["replicationGroup"]["replicationGroupName"], answer["replicationGroupDetails"]["type"].ToObject<TMMsgMsg.ReplicationType>()));
            Assert.Equal(72, Server.LastRequest<TMMsgMsg.SvcGetTaskDetailReq>().taskReq.taskId);
        }

        [Theory]
        [InlineData("rg-read-periodic", "PERIODIC")]
        [InlineData("rg-read-continuous", "RT_CONTINUOUS_REPLICATION")]
        public async Task AGroupJustCreatedReadsBackWithItsNewPlan(string name, string type)
        {
            // The created group is read back by its returned id. The plan in the details must
            // match the plan id stored on the group and the derived name, for example
            // "rg-read-periodic_ReplicationPlan".
            var created = await Server.Ok(VM + "CreateReplicationGroup", Create(name, type));
            int id = (int)created["replicationGroup"]["replicationGroupId"];
            var answer = await Server.Ok(VM + "GetReplicationGroupDetails", new { replicationGroupId = id, LoggedInUserId = 1, CurrentLocaleId = 0 });
            Assert.Equal((Db.Group(id).planId, name + "_ReplicationPlan"), ((int)answer["replicationInfo"]["summary"]["plan"]["planId"], (string)answer["replicationInfo"]["summary"]["plan"]["planName"]));
        }

        [Theory]
        [InlineData(99)]
        public async Task GroupDetailsOfAnUnknownGroupAreRefused(int id)
        {
            // Group 99 is not seeded, so the lookup fails with InternalServerError and an "Invalid
            // replicationGroupId" message.
            var (status, answer) = await Server.Call(VM + "GetReplicationGroupDetails", new { replicationGroupId = id, LoggedInUserId = 1, CurrentLocaleId = 0 });
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("Invalid replicationGroupId", (string)answer["errorMessage"]);
        }

        [Theory]
        [InlineData(Server.AdminToken, 1, new[] { "rg-periodic", "rg-continuous", "rg-drsaver" })]
        [InlineData(Server.TenantToken, 5, new[] { "rg-continuous" })]
        public async Task GroupListShowsTheGroupsTheUserMaySee(string token, int userId, string[] names)
        {
            var answer = await Server.Ok(VM + "GetReplicationGroupList", new { LoggedInUserId = userId, CurrentLocaleId = 0 }, token);
            // Except makes this a subset check, because the list may also hold groups created by
            // earlier tests.
            Assert.Empty(names.Except(answer["replicationGroups"].Select(g => (string)g["replicationGroupName"])));
            if (userId != 1)
            {
                // For the tenant, the list filtered to names starting with rg-c, rg-p or rg-d must
                // equal exactly ["rg-continuous"]. That filter leaves out names from other tests
                // such as rg-tenant-802 or rg-new-continuous.
                Assert.Equal(names, answer["replicationGroups"].Select(g => (string)g["replicationGroupName"]).Where(n => n.StartsWith("rg-c") || n.StartsWith("rg-p") || n.StartsWith("rg-d")));
            }
        }

        // Recovery options per pair

        [Fact]
        public async Task ReplicationRecoveryOptionsRewriteThePairsTaskInfo()
        {
            // The options carry an empty nics array, one source-to-destination IP mapping and a
            // new computer name.
            var options = new { nics = new object[0], vmIPAddressOptions = new[] { new { sourceIP = "127.0.0.10", destinationIP = "127.0.0.20" } }, destComputerName = "vm-a-new" };
            await Server.Ok(VM + "UpdateReplicationRecoveryOptions", new { overrideReqFromUser = new { updateOverrideOptionsReq = new[] { new { pairId = 31, advancedRestoreOptions = options } } }, userId = 1, localeId = 0 });
            var stored = Db.GetTaskInfoXMLForContinuousReplGrpBLRPair(31).subTasks[0].options.restoreOptions.virtualServerRstOption.diskLevelVMRestoreOption.advancedRestoreOptions[0];
            // nics is read back as null even though an empty array was sent, while the name and
            // destination IP are stored as given.
            Assert.Equal(("vm-a-new", "127.0.0.20", null), (stored.destComputerName, stored.vmIPAddressOptions[0].destinationIP, stored.nics));
        }

        [Theory]
        [InlineData(32)]
        [InlineData(0)]
        public async Task ReplicationRecoveryOptionsAreRefusedForAPairWithoutOptions(int pairId)
        {
            // Pair 32 has no stored options and pair 0 does not exist. Both give
            // InternalServerError with the same failure message.
            var (status, answer) = await Server.Call(VM + "UpdateReplicationRecoveryOptions", new { overrideReqFromUser = new { updateOverrideOptionsReq = new[] { new { pairId, advancedRestoreOptions = new { } } } }, userId = 1, localeId = 0 });
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("UpdateReplicationRecoveryOptions failed", (string)answer["errorMessage"]);
        }

        // Modify a replication group

        private static object Modify(int id, object details) => new { replicationGroupId = id, req = new { replicationGroupDetails = details }, LoggedInUserId = 1, CurrentLocaleId = 0 };

        [Fact]
        public async Task RenameRefusesANameOfAnotherGroup()
        {
            // Renaming group 11 to a name held by group 12 is refused with errorCode 1 and a
            // message naming the taken name.
            var (status, answer) = await Server.Call(VM + "ModifyReplicationGroup", Modify(11, new { replicationGroup = new { replicationGroupName = "rg-continuous" } }));
            Assert.Equal((HttpStatusCode.InternalServerError, 1), (status, (int)answer["errorCode"]));
            Assert.Contains("[rg-continuous] already exists", (string)answer["errorMessage"]);

            // Group 13 is renamed and then renamed back so later tests still find rg-drsaver.
            var renamed = await Server.Ok(VM + "ModifyReplicationGroup", Modify(13, new { replicationGroup = new { replicationGroupName = "rg-drsaver-2" } }));
            Assert.Equal("rg-drsaver-2", Db.Group(13).replicationGroupName);
            await Server.Ok(VM + "ModifyReplicationGroup", Modify(13, new { replicationGroup = new { replicationGroupName = "rg-drsaver" } }));
        }

        [Fact]
        public async Task AddingBlockLevelPairsEditsTheReplicationAndRecordsTheVMs()
        {
            var content = new[] { new { name = "vm-c", guid = "g-c", esxHost = "127.0.0.71", Datastore = "ds2" } };
            // BLOCKLEVEL_ADD for vm-c must edit group 12's replication with EEDIT_MODIFY, plan 501
            // and backupset 821. The VM guid appears in the task XML with a backslash before it
            // ("\g-c"), and the stored mask gains vm-c.
            await Server.Ok(VM + "ModifyReplicationGroup", Modify(12, new { replicationGroup = new { replicationGroupName = "" }, repGroupContentOpType = "BLOCKLEVEL_ADD", replicationGroupContent = content }));
            var edit = Server.LastRequest<EVGuiMsg.SetVMBlockLevelReplicationReq>();
            Assert.Equal((EVGuiMsg.SetReplicationOPType.EEDIT_MODIFY, 501, 821), (edit.opType, edit.subClientProperties.planEntity.planId, edit.subClientProperties.subClientEntity.backupsetId));
            Assert.Contains("sourceItem>\\g-c<", edit.blockLevelReplicationTaskXML);
            Assert.Contains("name=\"vm-c\"", Db.Group(12).replicationMask);
        }

        [Fact]
        public async Task DeletingPairsRecoveryOptionsAndCredentialsAreApplied()
        {
            // The recovery options must go to each of the group's pairs in order: pair 31 with
            // subclient 841 and pair 32 with subclient 842. They are also stored in the group's
            // "BLR recovery options" property.
            var recovery = new { recoveryType = 2, granular = new { rpoMinutes = 15 } };
            int from = CommServ.Instance.Received.Count;
            await Server.Ok(VM + "ModifyReplicationGroup", Modify(12, new
            {
                replicationGroup = new { replicationGroupName = "" },
                blrRecoveryOpts = recovery,
                vmGuestCredentials = new { credentialEntity = new { credentialId = 4 } }
            }));
            Assert.Equal(new[] { (31, 841), (32, 842) }, Received<BlockReplicationMsg.BLRUpdateRecoveryOptionsReq>(from).Select(r => (r.pairId, r.subClientId)));
            Assert.Contains("rpoMinutes=\"15\"", Db.Group(12).props["BLR recovery options"]);
            Assert.Equal(4, Db.Group(12).credential.credentialId);

            // An empty vmGuestCredentials object clears the credential set just before, rather
            // than leaving it unchanged.
            await Server.Ok(VM + "ModifyReplicationGroup", Modify(12, new { replicationGroup = new { replicationGroupName = "" }, vmGuestCredentials = new { } }));
            Assert.Null(Db.Group(12).credential);

            // Site 77 is not a pair of group 12, so BLOCKLEVEL_DEL fails with InternalServerError
            // and errorCode 1.
            var (status, answer) = await Server.Call(VM + "ModifyReplicationGroup", Modify(12, new { replicationGroup = new { replicationGroupName = "" }, repGroupContentOpType = "BLOCKLEVEL_DEL", siteInfo = new[] { new { id = 77 } } }));
            Assert.Equal((HttpStatusCode.InternalServerError, 1), (status, (int)answer["errorCode"]));

            // Pair 32 is kept before it is deleted. The finally block appends it and its
            // association id back so group 12 again has pairs 31 and 32 for other tests.
            var pair = Db.Group(12).pairs.Single(p => p.id == 32);
            try
            {
                await Server.Ok(VM + "ModifyReplicationGroup", Modify(12, new { replicationGroup = new { replicationGroupName = "" }, repGroupContentOpType = "BLOCKLEVEL_DEL", siteInfo = new[] { new { id = 32 } } }));
                Assert.Equal(new[] { 31 }, Db.Group(12).pairs.Select(p => p.id));
            }
            finally
            {
                Db.Group(12).pairs.Add(pair);
                Db.Group(12).assocIds.Add(32);
            }
        }

        // Fail over, fail back, enable and disable

        [Theory]
        [InlineData("TEST_FAILOVER", TMMsgMsg.DROrchestrationType.TEST_FAILOVER)]
        [InlineData("FAILBACK", TMMsgMsg.DROrchestrationType.UNDO_FAILOVER)]
        public async Task PeriodicFailoverCreatesADROrchestrationTask(string opType, TMMsgMsg.DROrchestrationType expected)
        {
            // Group ids are sent as a comma-separated string, and job ids come back as strings.
            // FAILBACK on a periodic group maps to UNDO_FAILOVER, and the task is marked as
            // started from the monitor.
            var answer = await Server.Ok(VM + "FailoverFailbackReplicationGroup", new { replicationGroupIds = "11", opType, recoveryPointTime = 0, LoggedInUserId = 1, CurrentLocaleId = 0 });
            Assert.Equal("104", (string)answer["repGroupJobIds"][0]["jobIds"][0]);
            var option = Server.LastRequest<TMMsgMsg.CreateTaskReq>().taskInfo.subTasks.Single().options.adminOpts.drOrchestrationOption;
            Assert.Equal((expected, true, 11), (option.operationType, option.initiatedfromMonitor, option.replicationInfo.replicationGroupId));
        }

        [Fact]
        public async Task ContinuousFailoverAndFailback()
        {
            // A continuous failover creates a task with block operations. The first operation must
            // have opType 2 for pair 31.
            await Server.Ok(VM + "FailoverFailbackReplicationGroup", new { replicationGroupIds = "12", opType = "FAILOVER", recoveryPointTime = 0, LoggedInUserId = 1, CurrentLocaleId = 0 });
            var operations = Server.LastRequest<TMMsgMsg.CreateTaskReq>().taskInfo.subTasks.Single().options.adminOpts.blockOperation.operations;
            Assert.Equal(new[] { (2, 31) }, operations.Select(o => (o.opType, o.vmBootInfo.blrPairId)).Take(1));

            int from = CommServ.Instance.Received.Count;
            // A continuous failback creates no task and answers with null job ids. Instead it
            // sends BLRVMOpReq requests, which after Distinct must all be opType 3 to proxy 604.
            var answer = await Server.Ok(VM + "FailoverFailbackReplicationGroup", new { replicationGroupIds = "12", opType = "FAILBACK", recoveryPointTime = 0, LoggedInUserId = 1, CurrentLocaleId = 0 });
            Assert.Equal(JTokenType.Null, answer["repGroupJobIds"].Type);
            Assert.Empty(Received<TMMsgMsg.CreateTaskReq>(from));
            Assert.Equal(new[] { (3, 604) }, Received<BlockReplicationMsg.BLRVMOpReq>(from).Select(o => (o.opType, o.dstProxyClientId)).Distinct());
        }

        [Fact]
        public async Task DisableSuspendsTheTasksAndTheMonitors()
        {
            int from = CommServ.Instance.Received.Count;
            // Disabling groups 11 and 12 sends a DISABLE_TASK operation for task 71 (a uint, hence
            // 71u). It also sends one block replication update that marks every site as suspended.
            await Server.Ok(VM + "EnableDisableReplicationGroup", new { replicationGroupIds = "11,12", LoggedInUserId = 1, CurrentLocaleId = 0, toEnable = false });
            var tasks = Received<TMMsgMsg.TaskOperationReq>(from).First();
            Assert.Equal((TMMsgMsg.TaskOpType.DISABLE_TASK, 71u), (tasks.opType, tasks.taskEntities.Single().taskId));
            var monitors = Received<BlockReplicationMsg.SetBlockReplicationInfoReq>(from).Single();
            Assert.All(monitors.siteInfo, p => Assert.Equal(BlockReplicationMsg.BlockReplicationStatus.MONITOR_RUNNING_SUSPENED, p.status));

            // Unlike the pass-through jobs, a failing monitor response here still returns HTTP
            // 200, with errorCode 14 in the body.
            await Server.WithRecord("CVGuiMsg.GenericResp", new { errorCode = 14, errorMessage = "Monitor busy." }, async () =>
            {
                var answer = await Server.Ok(VM + "EnableDisableReplicationGroup", new { replicationGroupIds = "12", LoggedInUserId = 1, CurrentLocaleId = 0, toEnable = true });
                Assert.Equal(14, (int)answer["errorCode"]);
            });
        }
    }
}
