/*
 * Exercises the plan engine in two ways: in process, through CVEdgePlanV2 and the Factory
 * entities, and end to end, by posting to the CVEdgePlanV2 routes of the started server. Every
 * helper counts CommServ.Instance.Received before acting and keeps only what arrives afterwards.
 * Because that log is shared by all tests, this lets assertions see just the requests one call
 * produced. The tests rely on plans 501, 502, 503 and 550 already being present in the CommServ's
 * data. One test swaps a canned CommServ answer and puts the saved one back in a finally block.
 */
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Handlers.Plan;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The plan engine, driven by CVEdgePlanV2 as its callers drive it, against the plans of the
    /// CommServe stand-in (501 with 502 derived from it, and 503).
    /// </summary>
    public class PlanTests
    {
        /// <summary>
        /// Signs in with the admin token before building the engine, so the engine is created and
        /// used under that session.
        /// </summary>
        private static CVEdgePlanV2 Plans()
        {
            Server.SignIn(Server.AdminToken);
            return new CVEdgePlanV2();
        }

        /// <summary>Runs a job and gives the requests it sent to the CommServe, of type T.</summary>
        private static List<T> Sent<T>(Action job)
        {
            // Received is shared by every test, so the count taken before the job marks where this
            // job's requests begin. For example, with 12 entries before and 3 added by the job,
            // Skip(12) yields just those 3.
            int before = CommServ.Instance.Received.Count;
            job();
            // OfType both filters and casts, so requests of other types sent by the same job are
            // dropped instead of failing. Callers that follow with Single also assert that exactly
            // one request of that type was sent.
            return CommServ.Instance.Received.Skip(before).Select(r => r.request).OfType<T>().ToList();
        }

        /// <summary>
        /// Builds the smallest update a plan can take, holding only the plan id in its summary.
        /// Whatever else a test sets on it is then the only change requested.
        /// </summary>
        private static ApiMsg.UpdatePlanReq Update(int planId) => new ApiMsg.UpdatePlanReq
        {
            summary = new ApiMsg.PlanSummary { plan = new CvEntitiesMsg.PlanEntity { planId = planId } }
        };

        /// <summary>
        /// Runs UpdatePlan with entity names prefixed by the plan name, full property level, -1 for
        /// both integer arguments and false for the last. Each call gets a freshly signed-in engine
        /// from Plans.
        /// </summary>
        private static ApiMsg.UpdatePlanResp Run(ApiMsg.UpdatePlanReq update) =>
            Plans().UpdatePlan(update, Entity.OperationFlag.PrependEntityNamesWithPlanName, AppMsg.ListPropertyLevels.full, -1, -1, false);

        /// <summary>Creates a plan through the started server, and gives the answer and the requests it sent.</summary>
        private static async Task<(JToken answer, List<ProcessingInfoBase> sent)> Create(object create)
        {
            // Uses the same before-count as Sent but keeps requests of every type, so one test can
            // inspect several kinds of request from a single create.
            int before = CommServ.Instance.Received.Count;
            // parameters is cast to object because an anonymous type member cannot be initialized
            // from a bare null literal.
            var answer = await Server.Ok("CVEdgePlanV2/CreatePlan", new { create, userId = -1, localeId = -1, parameters = (object)null });
            return (answer, CommServ.Instance.Received.Skip(before).Select(r => r.request).ToList());
        }

        /// <summary>
        /// Reads the stored plan back with zero for class, type, subtype and property level and an
        /// empty error object. Assertions on it therefore check what was kept, not what CreatePlan
        /// answered.
        /// </summary>
        private static Task<JToken> ReadBack(int planId) =>
            Server.Ok("CVEdgePlanV2/GetPlanObject", new { planId, planClass = 0, planType = 0, planSubtype = 0, propertyLevel = 0, error = new { } });

        /// <summary>
        /// Runs once with index server 7 and once with 0. At 0 the eDiscovery block is left out, so
        /// the same assertions must hold whether or not the create carries an analytics index
        /// server.
        /// </summary>
        [Theory]
        [InlineData(7)]
        [InlineData(0)]
        public async Task CreatePlanCreatesEachEntityAndThePlanReadsBackUnderItsNewId(int indexServer)
        {
            // The request defines users, encryption, a storage rule with a 45-day default copy and
            // an entity rule on region 3. Each of these must come out of the create for the
            // assertions below to pass.
            var create = new ApiMsg.CreatePlanReq
            {
                plan = new ApiMsg.PlanInfo
                {
                    summary = new ApiMsg.PlanSummary { plan = new CvEntitiesMsg.PlanEntity { planName = "files" }, subtype = ApiMsg.PlanSubtype.CVPlanServer },
                    laptop = new ApiMsg.PlanLaptopInfo { users = new ApiMsg.PlanUsers { users = new List<ApiMsg.PlanUser> { new ApiMsg.PlanUser { user = new CvEntitiesMsg.UserEntity { userName = "jdoe" } } } } },
                    options = new ApiMsg.PlanOptions { encryptionInfo = new ApiMsg.EncryptionInfo { encryptData = true, encryptionCipher = "AES" } },
                    definesStorage = new ApiMsg.EntityProperties { definesEntity = true },
                    storageRules = new ApiMsg.PlanRulesInfoResp
                    {
                        rules = new List<ApiMsg.PlanRuleInfo>
                        {
                            new ApiMsg.PlanRuleInfo
                            {
                                // Only a policy name is given, with no id, so a storage policy has
                                // to be created. Its name is expected back joined to the plan name
                                // with a hyphen, as files-disk.
                                storage = new AppMsg.StoragePolicyInfoResp
                                {
                                    storagePolicy = new CvEntitiesMsg.StoragePolicyEntity { storagePolicyName = "disk" },
                                    copy = new List<AppMsg.StoragePolicyCopyInfo> { new AppMsg.StoragePolicyCopyInfo { isDefault = AppMsg.FlagEnum.Yes, retentionRules = new AppMsg.RetentionRules { retainBackupDataForDays = 45 } } }
                                }
                            }
                        }
                    },
                    entityRules = new ApiMsg.PlanEntityRulesInfoResp { rules = new List<ApiMsg.PlanEntityRuleInfo> { new ApiMsg.PlanEntityRuleInfo { regions = new List<CvEntitiesMsg.RegionEntity> { new CvEntitiesMsg.RegionEntity { regionId = 3 } } } } }
                }
            };
            if (indexServer > 0)
            {
                create.plan.eDiscoveryInfo = new ApiMsg.EdiscoveryInfo { analyticsIndexServer = new CvEntitiesMsg.ClientEntity { clientId = indexServer }, definesAnalyticsIndexServer = new ApiMsg.EntityProperties { definesEntity = true } };
            }
            var (created, sent) = await Create(create);

            Assert.Empty(created["errors"]);
            // The new plan id is read from the create answer and is expected to be above 9000.
            int planId = (int)created["plan"]["summary"]["plan"]["planId"];
            Assert.True(planId > 9000);
            // The entity requests must follow the plan: the users are sent once by name, and
            // encryption is set against the new plan id.
            Assert.Equal("jdoe", sent.OfType<ApiMsg.UpdatePlanUsers>().Single().users.Single().user.userName);
            Assert.Equal(planId, sent.OfType<ApiMsg.SetEncryptionInfoReq>().Single().planEntity.planId);
            Assert.Equal("files-disk", sent.OfType<AppMsg.CreateStoragePolicyReq>().Single().storagePolicyName);
            // Exactly one plan update is expected, and it must report StorageRules as its single
            // created entity.
            Assert.Equal(ApiMsg.PlanEntities.StorageRules, sent.OfType<ApiMsg.UpdatePlanReq>().Single().createdEntities.Single().planEntity);
            Assert.True((bool)created["plan"]["options"]["encryptionInfo"]["encryptData"]);

            // The read back checks the storage rule in three ways. It got a new rule id above
            // 1000, it points at the policy id that CreatePlan answered, and it keeps 45 days both
            // on its copy and as the rule's retentionDays.
            var plan = await ReadBack(planId);
            Assert.Equal("files", (string)plan["summary"]["plan"]["planName"]);
            var rule = plan["storageRules"]["rules"].Single();
            Assert.True((int)rule["rule"]["ruleId"] > 1000);
            Assert.Equal((int)created["plan"]["storageRules"]["rules"][0]["storage"]["storagePolicy"]["storagePolicyId"], (int)rule["storage"]["storagePolicy"]["storagePolicyId"]);
            Assert.Equal(45, (int)rule["storage"]["copy"].Single()["retentionRules"]["retainBackupDataForDays"]);
            Assert.Equal(45, (int)rule["retentionDays"]);
            // The entity rule was sent without a type and is expected to read back with type
            // INCLUDE.
            var entityRule = plan["entityRules"]["rules"].Single();
            Assert.True((int)entityRule["rule"]["ruleId"] > 1000);
            Assert.Equal((int)ApiMsg.EntityRuleType.INCLUDE, (int)entityRule["type"]);
        }

        [Fact]
        public async Task CreatePlanOfASubtypeWithoutADefinitionMakesThePlanAlone()
        {
            // BASIC_LOCAL has no plan definition, as ASubtypeWithoutADefinitionGetsTheNullPlan
            // shows. The create must still succeed with no entities, and the plan must read back
            // by its name.
            var (created, _) = await Create(new { plan = new { summary = new { plan = new { planName = "basic" }, subtype = ApiMsg.PlanSubtype.BASIC_LOCAL } } });

            Assert.Empty(created["errors"]);
            var plan = await ReadBack((int)created["plan"]["summary"]["plan"]["planId"]);
            Assert.Equal("basic", (string)plan["summary"]["plan"]["planName"]);
        }

        [Fact]
        public async Task CreatePlanMakesTheEntityRulesThatCanBeMadeAfterOneThatCannot()
        {
            // The first rule is empty and the second names region 3. The read back must hold only
            // the second, so a rule that cannot be made does not stop the ones after it.
            var rules = new object[] { new { }, new { regions = new[] { new { regionId = 3 } } } };
            var (created, _) = await Create(new { plan = new { summary = new { plan = new { planName = "assigned" }, subtype = ApiMsg.PlanSubtype.CVPlanServer }, entityRules = new { rules } } });

            var plan = await ReadBack((int)created["plan"]["summary"]["plan"]["planId"]);
            Assert.Equal(3, (int)plan["entityRules"]["rules"].Single()["regions"].Single()["regionId"]);
        }

        [Fact]
        public async Task CreatePlanSendsItsContentToTheSubclientPolicyTheCommServeMade()
        {
            // Only the content path is given for idatype 2. The subclient policy and its subclient
            // are made on the CommServ side during the create, so their ids are learned from the
            // read back.
            var content = new { backupContent = new[] { new { idatype = 2, subClientPolicy = new { subClientList = new[] { new { content = new[] { new { path = "C:\\Users" } } } } } } } };
            var (created, sent) = await Create(new { plan = new { summary = new { plan = new { planName = "laptops" }, subtype = ApiMsg.PlanSubtype.CVPlanLaptop }, laptop = new { content } } });

            Assert.Empty(created["errors"]);
            var plan = await ReadBack((int)created["plan"]["summary"]["plan"]["planId"]);
            // Picks the only subclient of the idatype 2 entry. The single subclient update sent
            // must be addressed to that subclient's id and carry the path.
            var windows = plan["laptop"]["content"]["backupContent"].Single(e => (int)e["idatype"] == 2)["subClientPolicy"]["subClientList"].Single();
            var update = sent.OfType<AppMsg.UpdateSubClientPropertiesRequest>().Single();
            Assert.Equal((int)windows["subClientEntity"]["subclientId"], update.association.entity.Single().subclientId);
            Assert.Equal("C:\\Users", update.subClientProperties.content.Single().path);
        }

        [Fact]
        public void GetPlanObjectAnswersThePlanWithItsDetails()
        {
            var error = new ApiMsg.GenericResp();
            // error goes by ref and must stay at code 0 when the plan is found. Plan 501 is
            // expected as server-gold, with one storage rule on server-gold-primary and a single
            // 30-day copy.
            var plan = Plans().GetPlanObject(501, ApiMsg.PlanClass.BACKUP_PLAN, ApiMsg.PlanType.ANY, ApiMsg.PlanSubtype.ANY, AppMsg.ListPropertyLevels.full, ref error);

            Assert.Equal(0, error.errorCode);
            Assert.Equal("server-gold", plan.summary.plan.planName);
            var storage = plan.storageRules.rules.Single().storage;
            Assert.Equal("server-gold-primary", storage.storagePolicy.storagePolicyName);
            Assert.Equal(30, storage.copy.Single().retentionRules.retainBackupDataForDays);
        }

        [Fact]
        public void GetPlanObjectOfAMissingPlanAnswersNullAndTheError()
        {
            var error = new ApiMsg.GenericResp();
            // For an id that no plan has, GetPlanObject returns null and reports
            // PLAN_DOES_NOT_EXIST through the ref error instead of throwing. UpdatePlan throws for
            // the same id (see UpdatePlanOfAMissingPlanIsAnsweredNotFound).
            var plan = Plans().GetPlanObject(999, ApiMsg.PlanClass.BACKUP_PLAN, ApiMsg.PlanType.ANY, ApiMsg.PlanSubtype.ANY, AppMsg.ListPropertyLevels.full, ref error);

            Assert.Null(plan);
            Assert.Equal((int)GALLANIX.WebServer.Services.HandlerError.PLAN_DOES_NOT_EXIST, error.errorCode);
        }

        [Fact]
        public void UpdatePlanStripsWhatTheBasePlanEnforcesAndIgnoresWhatIsUnchanged()
        {
            // Plan 502 is derived from 501. The update asks for analytics index server 9 and
            // content configuration policy 41. The saved request must drop the index server, which
            // the base enforces, yet keep policy 41.
            var update = Update(502);
            update.eDiscoveryInfo = new ApiMsg.EdiscoveryInfo { analyticsIndexServer = new CvEntitiesMsg.ClientEntity { clientId = 9 } };
            update.configurationPolicies = new List<ApiMsg.PlanConfigurationPolicy> { new ApiMsg.PlanConfigurationPolicy { planEntity = ApiMsg.PlanEntities.ContentConfig, policy = new CvEntitiesMsg.ConfigurationPolicyEntity { policyId = 41 } } };
            ApiMsg.UpdatePlanResp answer = null;
            // answer is assigned inside the lambda because Sent returns only the requests. Single
            // asserts that exactly one plan update was sent.
            var saved = Sent<ApiMsg.UpdatePlanReq>(() => answer = Run(update)).Single();

            Assert.Empty(answer.errors);
            Assert.Null(saved.eDiscoveryInfo.analyticsIndexServer);
            Assert.Equal(41, saved.configurationPolicies.Single().policy.policyId);
        }

        /// <summary>
        /// Each idatype maps to its own subclient of plan 501: 2 to 7101, 3 to 7102 and 4 to 7103.
        /// Only idatypes 2 and 3 are expected to keep archive rules.
        /// </summary>
        [Theory]
        [InlineData(2, 7101, true)]
        [InlineData(3, 7102, true)]
        [InlineData(4, 7103, false)]
        public void UpdatePlanSendsEachSystemsContentRetentionAndArchiveRulesToItsSubclientPolicy(int idatype, int subclientId, bool hasArchiveRules)
        {
            var update = Update(501);
            // Every case sends the same properties: 5 for the per-day retention, 3 versions kept,
            // and archiving after 90 days without access.
            var properties = new AppMsg.FSSubclientProp { retainPerDayPeriod = 5, keepVersions = 3, diskCleanupRules = new AppMsg.DiskCleanupRules { fileAccessTimeOlderThan = 90 } };
            update.laptop = new ApiMsg.UpdatePlanLaptopInfo
            {
                content = new ApiMsg.UpdatePlanContent
                {
                    backupContent = new List<AppMsg.SubClientPolicy>
                    {
                        new AppMsg.SubClientPolicy
                        {
                            idatype = idatype,
                            subClientPolicy = new AppMsg.BackupSetInfo { subClientList = new List<AppMsg.SubClientInfo> { new AppMsg.SubClientInfo { content = new List<AppMsg.SubClientContents> { new AppMsg.SubClientContents { path = "/data" } }, fsSubClientProp = properties } } }
                        }
                    }
                }
            };
            ApiMsg.UpdatePlanResp answer = null;
            var sent = Sent<AppMsg.UpdateSubClientPropertiesRequest>(() => answer = Run(update)).Single();

            Assert.Empty(answer.errors);
            Assert.Equal(subclientId, sent.association.entity.Single().subclientId);
            Assert.Equal("/data", sent.subClientProperties.content.Single().path);
            // Content goes out as LIST_ADD. isbackupRetentionSet is expected false even though
            // retention values are present.
            Assert.Equal(AppMsg.ListOperationType.LIST_ADD, sent.subClientProperties.fsContentOperationType);
            Assert.Equal(5, sent.subClientProperties.fsSubClientProp.retainPerDayPeriod);
            Assert.Equal(3, sent.subClientProperties.fsSubClientProp.keepVersions);
            Assert.False(sent.subClientProperties.fsSubClientProp.isbackupRetentionSet);
            // For idatype 4 the disk cleanup rules are expected to be dropped, so the request
            // carries none.
            Assert.Equal(hasArchiveRules, sent.subClientProperties.fsSubClientProp.diskCleanupRules != null);
        }

        [Theory]
        [InlineData(AppMsg.ListOperationType.ADD, ApiMsg.PlanEntities.Subclient3Content, 7401, "C:\\Users")]
        [InlineData(AppMsg.ListOperationType.DELETE, ApiMsg.PlanEntities.Subclient4Content, 7402, "/srv/projects")]
        public void AnInheritanceChangeIsReflectedToTheDerivedPlansSubclients(AppMsg.ListOperationType operation, ApiMsg.PlanEntities entity, int subclientId, string path)
        {
            var update = Update(501);
            // Changing what 501 enforces, by adding Subclient3Content or deleting
            // Subclient4Content, must send an update to the matching subclient of the derived
            // plan, 7401 or 7402, with its content path.
            update.inheritance = new ApiMsg.UpdatePlanInheritanceRules { enforcedEntitiesOperationType = operation, enforcedEntities = new List<ApiMsg.PlanEntities> { entity } };
            var sent = Sent<AppMsg.UpdateSubClientPropertiesRequest>(() => Run(update));

            // Other subclient updates may be sent in the same run, so the one for the expected
            // subclient is picked out by its id.
            var derived = sent.Single(r => r.association.entity.Single().subclientId == subclientId);
            Assert.Equal(path, derived.subClientProperties.content.Single().path);
        }

        /// <summary>Updates plan 550 with edge drive settings, and gives the answer and the requests it sent.</summary>
        private static async Task<(JToken answer, List<ProcessingInfoBase> sent)> UpdateEdgeDrive(object edgedriveInfo)
        {
            int before = CommServ.Instance.Received.Count;
            // Each call updates plan 550 and grants permission 150 in the laptop feature
            // categories, so only edgedriveInfo differs between calls.
            var answer = await Server.Ok("CVEdgePlanV2/UpdatePlan", new
            {
                update = new
                {
                    summary = new { plan = new { planId = 550 } },
                    laptop = new { features = new { feature = new { categoryPermission = new { categoriesPermissionList = new[] { new { permissionId = 150 } } } } } },
                    featureInfo = new { edgedriveInfo }
                },
                options = Entity.OperationFlag.PrependEntityNamesWithPlanName,
                propertyLevel = 0
            });
            return (answer, CommServ.Instance.Received.Skip(before).Select(r => r.request).ToList());
        }

        [Fact]
        public async Task AnEdgeDriveUpdateCreatesThePlansPseudoClientForItsLocalUserGroup()
        {
            // The associations are left empty, so the engine has to supply the index server, user
            // group and storage policy itself.
            var (answer, sent) = await UpdateEdgeDrive(new { edgeDriveAssociations = new { } });

            Assert.Empty(answer["errors"]);
            // The drive the plan holds is read with its subclient policy's details.
            Assert.Equal(10737418240, (long)answer["plan"]["featureInfo"]["edgedriveInfo"]["edgeSubclientPolicyProp"]["quotaInBytes"]);
            // The pseudo client must be created with index server 7, user group 71 and storage
            // policy 650. The three are compared as one tuple, so a mismatch shows all of them.
            var association = sent.OfType<AppMsg.CreatePseudoClientRequest>().Single().clientInfo.edgeDrivePseudoClientProperties.edgeDriveAssociations;
            Assert.Equal((7, 71, 650), (association.indexServer.clientId, association.userGroupCapabilities.Single().group.userGroupId, association.storagePolicy.storagePolicyId));
            // The saved plan update must carry the new pseudo client, with an id above 9000 and a
            // name made of the plan name laptop-edge followed by Edge Drive.
            var saved = sent.OfType<ApiMsg.UpdatePlanReq>().Single().featureInfo.edgedriveInfo.edgeDriveAssociations.clientEntity;
            Assert.True(saved.clientId > 9000);
            Assert.Equal("laptop-edge Edge Drive", saved.clientName);

            // Settings without associations are taken as empty ones.
            (answer, sent) = await UpdateEdgeDrive(new { });
            Assert.Empty(answer["errors"]);
            // Even without associations, the same user group 71 is used for the pseudo client.
            Assert.Equal(71, sent.OfType<AppMsg.CreatePseudoClientRequest>().Single().clientInfo.edgeDrivePseudoClientProperties.edgeDriveAssociations.userGroupCapabilities.Single().group.userGroupId);
        }

        [Fact]
        public async Task AnEdgeDriveUpdateWhoseIndexServerCannotBeConfiguredCreatesNoPseudoClient()
        {
            // The configure response is replaced with error code 12 while the callback runs, so
            // the index server step fails.
            await Server.WithRecord("AppMsg.ConfigureEdgeAnalyticsResp", new { error = new { errorCode = 12, errorMessage = "No index server available." } }, async () =>
            {
                var (answer, sent) = await UpdateEdgeDrive(new { edgeDriveAssociations = new { } });

                // The answer carries the engine's own message as its single error, not the
                // CommServ's message, and no pseudo client request is sent after the failure.
                Assert.Equal("Edge drive index server configuration failed.", (string)answer["errors"].Single()["status"]["errorMessage"]);
                Assert.Empty(sent.OfType<AppMsg.CreatePseudoClientRequest>());
            });
        }

        [Fact]
        public void UpdatePlanOfAMissingPlanIsAnsweredNotFound()
        {
            // Unlike GetPlanObject, UpdatePlan does not report a missing plan through the answer's
            // errors: it throws a HandlerException with NotFound.
            var error = Assert.Throws<GALLANIX.WebServer.Services.HandlerException>(() => Run(Update(999)));

            Assert.Equal(System.Net.HttpStatusCode.NotFound, error.StatusCode);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheSnapAddonIsTurnedOnAndOffThroughAPlanUpdate(bool enable)
        {
            // Both directions go through one plan update on 501. Enabling sets enableBackupCopy
            // with the given RPO of 240, while disabling clears the flag and sends an RPO of 0.
            var saved = Sent<ApiMsg.UpdatePlanReq>(() =>
            {
                if (enable) Plans().EnableSnapAddon(501, new ApiMsg.UpdatePlanSnapInfo { backupCopyRPO = 240 });
                else Plans().DisableSnapAddon(501);
            }).Single();

            Assert.Equal(501, saved.summary.plan.planId);
            Assert.Equal(enable, saved.snapInfo.enableBackupCopy);
            Assert.Equal(enable ? 240 : 0, saved.snapInfo.backupCopyRPO);
        }

        /// <summary>
        /// Each listed subtype has CVPlanNULL as its base. CVPlanServer and CVPlanExchangeUser
        /// require no entities.
        /// </summary>
        [Theory]
        [InlineData(ApiMsg.PlanSubtype.CVPlanServer2, new[] { ApiMsg.PlanEntities.Client, ApiMsg.PlanEntities.Storage })]
        [InlineData(ApiMsg.PlanSubtype.CVPlanExchangeJournal, new[] { ApiMsg.PlanEntities.CollectFile, ApiMsg.PlanEntities.FileSystem })]
        [InlineData(ApiMsg.PlanSubtype.CVPlanDataClassification, new[] { ApiMsg.PlanEntities.Content2ContentIndexing })]
        [InlineData(ApiMsg.PlanSubtype.CVPlanServer, new ApiMsg.PlanEntities[0])]
        [InlineData(ApiMsg.PlanSubtype.CVPlanExchangeUser, new ApiMsg.PlanEntities[0])]
        public void ADefinitionRequiresItsOwnAndItsBasesEntitiesAndForbidsNone(ApiMsg.PlanSubtype subtype, ApiMsg.PlanEntities[] required)
        {
            var definition = Factory.PlanDefinition(subtype);

            Assert.Equal(subtype, definition.Id);
            Assert.Equal(ApiMsg.PlanSubtype.CVPlanNULL, definition.BaseId);
            // Both sides are sorted, so the order of the required entities is not part of what is
            // asserted.
            Assert.Equal(required.OrderBy(e => e), definition.RequiredEntities.OrderBy(e => e));
            Assert.Empty(definition.ForbiddenEntities);
            // Every definition checked here may hold StorageRules and forbids nothing.
            Assert.Contains(ApiMsg.PlanEntities.StorageRules, definition.PossibleEntities);
        }

        [Theory]
        [InlineData(ApiMsg.PlanSubtype.Agent)]
        [InlineData(ApiMsg.PlanSubtype.BASIC_LOCAL)]
        public void ASubtypeWithoutADefinitionGetsTheNullPlan(ApiMsg.PlanSubtype subtype)
        {
            var definition = Factory.PlanDefinition(subtype);

            // An undefined subtype gets the CVPlanNULL definition, whose required and forbidden
            // lists are null, not empty.
            Assert.Equal(ApiMsg.PlanSubtype.CVPlanNULL, definition.Id);
            Assert.Null(definition.RequiredEntities);
            Assert.Null(definition.ForbiddenEntities);
        }

        /// <summary>
        /// Client and Storage have no entity and yield null. Subclient3ArcRules and
        /// Subclient5Retention yield components whose parent is their subclient.
        /// </summary>
        [Theory]
        [InlineData(ApiMsg.PlanEntities.Client, null)]
        [InlineData(ApiMsg.PlanEntities.Storage, null)]
        [InlineData(ApiMsg.PlanEntities.Subclient3ArcRules, ApiMsg.PlanEntities.Subclient3)]
        [InlineData(ApiMsg.PlanEntities.Subclient5Retention, ApiMsg.PlanEntities.Subclient5)]
        public void FactoryAnswersAnEntityOnlyWhereOneIsWritten(ApiMsg.PlanEntities id, ApiMsg.PlanEntities? parent)
        {
            var entity = Factory.Entity(id);

            // The as cast gives null both for a missing entity and for a non-component. The next
            // assertion then ties a null parent to a null entity.
            Assert.Equal(parent, (entity as IPlanEntityComponent)?.ParentEntityId);
            Assert.Equal(parent == null, entity == null);
        }

        /// <summary>
        /// In the first row the plan defines server 7 and the request asks for 7, so the result is
        /// Ignore. In the second the plan defines 7 and the request asks for 9, giving Update. In
        /// the third the plan does not define it and the request asks for 9, giving Create.
        /// </summary>
        [Theory]
        [InlineData(7, true, 7, Entity.Operation.Ignore)]
        [InlineData(7, true, 9, Entity.Operation.Update)]
        [InlineData(7, false, 9, Entity.Operation.Create)]
        public void VerifyDefinitionFindsWhatTheRequestAsks(int planServer, bool planDefinesIt, int requestServer, Entity.Operation expected)
        {
            Server.SignIn(Server.AdminToken);
            var plan = new ApiMsg.PlanInfo
            {
                summary = new ApiMsg.PlanSummary { plan = new CvEntitiesMsg.PlanEntity { planId = 77 }, subtype = ApiMsg.PlanSubtype.EDiscovery },
                eDiscoveryInfo = new ApiMsg.EdiscoveryInfo { analyticsIndexServer = new CvEntitiesMsg.ClientEntity { clientId = planServer }, definesAnalyticsIndexServer = new ApiMsg.EntityProperties { definesEntity = planDefinesIt } }
            };
            var update = new ApiMsg.UpdatePlanReq { eDiscoveryInfo = new ApiMsg.EdiscoveryInfo { analyticsIndexServer = new CvEntitiesMsg.ClientEntity { clientId = requestServer } } };

            // The component is called directly, with no flags and null as the last argument.
            var operation = Factory.Entity(ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine).VerifyDefinition(update, Entity.OperationFlag.None, plan, null);

            Assert.Equal(expected, operation);
        }

        [Theory]
        [InlineData(7, 0)]
        [InlineData(9, 1)]
        public void UpdatePlanCollectsTheErrorsOfAnEntityThatRefusesAnUpdate(int requestServer, int errorCount)
        {
            // On plan 503, asking for index server 7 gives no error, while asking for 9 gives one
            // error tagged with the analytics engine entity. In both cases UpdatePlan returns an
            // answer instead of throwing.
            var update = Update(503);
            update.eDiscoveryInfo = new ApiMsg.EdiscoveryInfo { analyticsIndexServer = new CvEntitiesMsg.ClientEntity { clientId = requestServer } };

            var answer = Run(update);

            Assert.Equal(errorCount, answer.errors.Count);
            Assert.All(answer.errors, e => Assert.Equal(ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine, e.planEntity));
        }

        [Fact]
        public void AStorageRuleThatCannotBeMadeHasItsNewStoragePolicyDeleted()
        {
            var update = Update(503);
            update.storageRules = new ApiMsg.PlanRulesInfoResp
            {
                rules = new List<ApiMsg.PlanRuleInfo> { new ApiMsg.PlanRuleInfo { storage = new AppMsg.StoragePolicyInfoResp { storagePolicy = new CvEntitiesMsg.StoragePolicyEntity { storagePolicyName = "disk2" } } } }
            };
            // The CommServe answers with the policy a rule of 503 already uses: the database refuses the new rule.
            var saved = CommServ.Instance.Record<JToken>("AppMsg.CreateStoragePolicyResp");
            // The saved record is put back in finally, so the canned answer of 700 does not reach
            // other tests even if Run throws.
            CommServ.Instance.SetRecord("AppMsg.CreateStoragePolicyResp", new { storagePolicy = new { storagePolicyId = 700 } });
            AppMsg.DeleteStoragePolicyReq deleted;
            try
            {
                deleted = Sent<AppMsg.DeleteStoragePolicyReq>(() => Run(update)).Single();
            }
            finally
            {
                CommServ.Instance.SetRecord("AppMsg.CreateStoragePolicyResp", saved);
            }

            // The policy created for the refused rule must be deleted by its id, 700.
            Assert.Equal(700, deleted.storagePolicy.storagePolicyId);
            // Run changes the update in place: the refused rule's rule field is expected to be
            // null afterwards.
            Assert.Null(update.storageRules.rules.Single().rule);
        }

        [Fact]
        public async Task AStorageRuleThatCannotBeMadeOnThePlansOwnStoragePolicyLeavesThatPolicy()
        {
            // Here 700 is the plan's own storage policy passed in the update, not a newly created
            // one. Unlike the test above, no delete request may be sent.
            int before = CommServ.Instance.Received.Count;
            // 503's rule already uses its storage policy 700: the database refuses the new rule.
            await Server.Ok("CVEdgePlanV2/UpdatePlan", new
            {
                update = new { summary = new { plan = new { planId = 503 } }, storage = new { storagePolicy = new { storagePolicyId = 700 } }, storageRules = new { rules = new[] { new { storage = new { storagePolicy = new { } } } } } },
                options = Entity.OperationFlag.PrependEntityNamesWithPlanName,
                propertyLevel = 0
            });

            Assert.Empty(CommServ.Instance.Received.Skip(before).Select(r => r.request).OfType<AppMsg.DeleteStoragePolicyReq>());
        }

        [Theory]
        [InlineData(ApiMsg.PlanEntities.Subclient3Content)]
        [InlineData(ApiMsg.PlanEntities.Subclient3Retention)]
        [InlineData(ApiMsg.PlanEntities.Subclient3ArcRules)]
        public void AComponentCopiesNothingFromASubclientPolicyWithoutSubclients(ApiMsg.PlanEntities component)
        {
            Server.SignIn(Server.AdminToken);
            // The policy holds a backup set with no subclient list set. Each subclient component
            // must then return false, meaning nothing was copied.
            var policy = new AppMsg.GetSubClientPolicyInfoResponse { subClientPoliciesInfo = new AppMsg.SubClientPoliciesInfo { subClientPolicy = new AppMsg.BackupSetInfo() } };

            Assert.False(Factory.Entity(component).CopyDefinition(Update(501), policy));
        }

        [Fact]
        public void ARetentionDefinedOnContentWithoutASubclientPolicyIsNoDefinition()
        {
            var update = Update(502);
            // Retention is marked as defined for the Windows content of derived plan 502, but the
            // idatype 2 entry has no subclient policy. CheckDefinition must therefore return
            // false.
            update.laptop = new ApiMsg.UpdatePlanLaptopInfo { content = new ApiMsg.UpdatePlanContent { definesSubclientRetentionWin = new ApiMsg.EntityProperties { definesEntity = true }, backupContent = new List<AppMsg.SubClientPolicy> { new AppMsg.SubClientPolicy { idatype = 2 } } } };
            var plan = new ApiMsg.PlanInfo { summary = new ApiMsg.PlanSummary { plan = new CvEntitiesMsg.PlanEntity { planId = 502 }, parent = new CvEntitiesMsg.PlanEntity { planId = 501 } } };

            Assert.False(Factory.Entity(ApiMsg.PlanEntities.Subclient3Retention).CheckDefinition(update, plan));
        }

        [Theory]
        [InlineData(ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine)]
        [InlineData(ApiMsg.PlanEntities.ePlanEntity_Options)]
        [InlineData(ApiMsg.PlanEntities.Users)]
        [InlineData(ApiMsg.PlanEntities.StorageRules)]
        [InlineData(ApiMsg.PlanEntities.EdgeDrive)]
        [InlineData(ApiMsg.PlanEntities.EntityRules)]
        public void AnEntityCopiesNothingFromNoSource(ApiMsg.PlanEntities entity)
        {
            Server.SignIn(Server.AdminToken);

            // Each of these entities must return false, not throw, when the source is null.
            Assert.False(Factory.Entity(entity).CopyDefinition(Update(501), null));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheEdgeDriveDefinitionOfAPlanWithoutOneIsEmpty(bool hasFeatureInfo)
        {
            // Plan 501 is built here either with no featureInfo or with an empty one. In both
            // cases GetDefintion must return an EdgeDriveAssociation; IsType also fails on null.
            var plan = new ApiMsg.PlanInfo { summary = new ApiMsg.PlanSummary { plan = new CvEntitiesMsg.PlanEntity { planId = 501 } } };
            if (hasFeatureInfo)
            {
                plan.featureInfo = new ApiMsg.AdditionalFeatureInfo();
            }

            Assert.IsType<ApiMsg.EdgeDriveAssociation>(Factory.Entity(ApiMsg.PlanEntities.EdgeDrive).GetDefintion(plan));
        }

        [Fact]
        public void ConvertFromACreateRequestCopiesTheComponentsDefinitions()
        {
            Server.SignIn(Server.AdminToken);
            // The create holds only an idatype 2 entry with one subclient, plus a Windows
            // retention marked undefined but OVERRIDE_ENFORCED.
            var create = new ApiMsg.CreatePlanReq
            {
                plan = new ApiMsg.PlanInfo
                {
                    summary = new ApiMsg.PlanSummary { plan = new CvEntitiesMsg.PlanEntity { planName = "p" }, subtype = ApiMsg.PlanSubtype.CVPlanLaptop },
                    laptop = new ApiMsg.PlanLaptopInfo
                    {
                        content = new ApiMsg.PlanContent
                        {
                            backupContent = new List<AppMsg.SubClientPolicy> { new AppMsg.SubClientPolicy { idatype = 2, subClientPolicy = new AppMsg.BackupSetInfo { subClientList = new List<AppMsg.SubClientInfo> { new AppMsg.SubClientInfo() } } } },
                            definesSubclientRetentionWin = new ApiMsg.EntityProperties { definesEntity = false, overrideEntity = ApiMsg.PlanEntityOverride.OVERRIDE_ENFORCED }
                        }
                    }
                }
            };

            // ConvertFrom must mark the Windows content as defined and keep the retention override
            // as given. It must also create the Windows archive-rules properties and leave the
            // Linux content properties unset.
            var update = new ApiMsg.UpdatePlanReq().ConvertFrom(create);

            Assert.True(update.laptop.content.definesSubclientContentWin.definesEntity);
            Assert.Equal(ApiMsg.PlanEntityOverride.OVERRIDE_ENFORCED, update.laptop.content.definesSubclientRetentionWin.overrideEntity);
            Assert.NotNull(update.laptop.content.definesSubclientArcRulesWin);
            Assert.Null(update.laptop.content.definesSubclientContentLin);
        }
    }
}
