/*
 * Exercises the server-plan endpoints by calling one CVServerPlanV3 method per step through
 * Server.Call, then checking both the JSON answer and the requests that reached CommServ.Instance
 * during that call. Run takes a count of CommServ.Instance.Received before the call and keeps only
 * the entries appended after it, so each assertion sees just its own call's traffic. Plan state
 * lives in CommServ.Instance and carries over between calls. The region tests rely on this: they
 * add copies and then read the plan back to find them. Read tests check details, schedule patterns
 * and windows; the add and update tests check which CommServe requests are built, and which are
 * withheld when input is refused.
 */
using System.Net;
using GALLANIX.WebServer.CommServe;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Server plans through POST /api/CVServerPlanV3/..., against the CommServe stand-in's plans
    /// 520 (on its own storage policy 620), 530, 531 and 532 (with a storage rule for region 11),
    /// 540 (plain), 541 (Unix content only)
    /// and 521-526 (one schedule each).
    /// </summary>
    public class ServerPlanTests
    {
        /// <summary>Calls a job and gives its status, answer and the requests it sent to the CommServe.</summary>
        private static async Task<(HttpStatusCode status, JToken answer, List<ProcessingInfoBase> sent)> Run(string method, object body)
        {
            // The count taken here marks where this call's requests begin in the shared Received
            // list. For example, if 12 entries are already there and the call sends 2, Skip(12)
            // below returns exactly those 2.
            int before = CommServ.Instance.Received.Count;
            // The method name is appended to the controller prefix, so "GetServerPlanDetails" is
            // posted to "CVServerPlanV3/GetServerPlanDetails".
            var (status, answer) = await Server.Call("CVServerPlanV3/" + method, body);
            // Only the request half of each received entry is kept, in arrival order. ToList
            // copies the slice now, so requests sent by later calls in the same test cannot leak
            // into this list.
            return (status, answer, CommServ.Instance.Received.Skip(before).Select(r => r.request).ToList());
        }

        /// <summary>
        /// This is the helper for calls that are expected to succeed. Tests that check refusals use
        /// Run directly, so they can assert the status themselves.
        /// </summary>
        private static async Task<(JToken answer, List<ProcessingInfoBase> sent)> RunOk(string method, object body)
        {
            var (status, answer, sent) = await Run(method, body);
            // The failure message carries the method, the status and the whole answer, so a
            // failing call shows the server's own error text.
            Assert.True(status == HttpStatusCode.OK, $"{method}: {status} {answer}");
            return (answer, sent);
        }

        /// <summary>
        /// Reads a window's dayOfWeek array as plain numbers, so tests can compare it against int
        /// arrays.
        /// </summary>
        private static int[] Days(JToken window) => window["dayOfWeek"].Select(d => (int)d).ToArray();

        [Fact]
        public async Task GetServerPlanDetailsAnswersContentScheduleWindowsDestinationsAndOptions()
        {
            // Plan 520 holds every section, so this single read covers content, overrides,
            // schedules, windows, both copies and the snapshot and database options.
            var (plan, _) = await RunOk("GetServerPlanDetails", new { planId = 520 });

            Assert.Equal("server-silver", (string)plan["plan"]["name"]);
            var content = plan["backupContent"];
            // Backup content is answered per operating system, with separate included and excluded
            // path lists for Windows, Unix and Mac.
            Assert.Equal(new[] { "C:\\Data" }, content["windowsIncludedPaths"].ToObject<string[]>());
            Assert.Equal(new[] { "C:\\Data\\Temp" }, content["windowsExcludedPaths"].ToObject<string[]>());
            Assert.Equal(new[] { "/srv/cache" }, content["unixExcludedPaths"].ToObject<string[]>());
            Assert.Equal(new[] { "/Users" }, content["macIncludedPaths"].ToObject<string[]>());
            Assert.True((bool)content["backupSystemState"]);
            Assert.False((bool)content["backupSystemStateOnlyWithFullBackup"]);

            Assert.True((bool)plan["allowPlanOverride"]);
            // Each override setting is answered as the numeric value of
            // CVModelsMsg.PlanOverrideType, not as its name. Plan 520 uses all three levels across
            // its three settings.
            Assert.Equal((int)CVModelsMsg.PlanOverrideType.OPTIONAL, (int)plan["overrideSettings"]["backupContent"]);
            Assert.Equal((int)CVModelsMsg.PlanOverrideType.MUST, (int)plan["overrideSettings"]["rpo"]);
            Assert.Equal((int)CVModelsMsg.PlanOverrideType.NOT_ALLOWED, (int)plan["overrideSettings"]["backupDestination"]);

            var rpo = plan["rpo"];
            // The incremental schedule runs every 4 hours.
            // UpdateServerPlanTurnsTheBackupWindowIntoTheOperationWindow relies on this when it
            // expects an RPO of 240 minutes.
            Assert.Equal(4, (int)rpo["incrementalBackupFrequency"]["hourlyFrequency"]);
            Assert.True((bool)rpo["addFullBackup"]);
            Assert.Equal(1, (int)rpo["fullBackupFrequency"]["weeklyFrequency"]);
            // Start times are seconds after midnight: 75600 is 21 × 3600, so the weekly full runs
            // at 21:00 on Saturday.
            Assert.Equal(75600, (int)rpo["fullBackupFrequency"]["startTime"]);
            Assert.Equal(new[] { (int)CVModelsMsg.DayOfTheWeek.Saturday }, rpo["fullBackupFrequency"]["weeklyFrequencyDays"].ToObject<int[]>());

            // Backups may run outside the operation window (weekdays 8:00-18:00).
            var window = rpo["backupWindow"].ToArray();
            // The three windows are the complement of the operation window. They cover the whole
            // weekend (0 to 86400), weekdays before 8:00 (0 to 28800, that is 8 × 3600), and
            // weekdays from 18:00 to midnight (64800 to 86400). The third window's days are not
            // checked here.
            Assert.Equal(3, window.Length);
            // Days 0 and 6 are the weekend days, and 1 to 5 are the weekdays, matching the
            // 8:00-18:00 weekday window above.
            Assert.Equal(new[] { 0, 6 }, Days(window[0]));
            Assert.Equal((0, 86400), ((int)window[0]["startTime"], (int)window[0]["endTime"]));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Days(window[1]));
            Assert.Equal((0, 28800), ((int)window[1]["startTime"], (int)window[1]["endTime"]));
            Assert.Equal((64800, 86400), ((int)window[2]["startTime"], (int)window[2]["endTime"]));
            // The full-backup window is a single entry covering all seven days.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, Days(rpo["fullBackupWindow"].Single()));

            // Copies are answered in order: the primary copy 6201 on a deduplicated pool first,
            // then the snap copy on a non-deduplicated pool.
            var destinations = plan["backupDestinations"].ToArray();
            Assert.Equal(2, destinations.Length);
            Assert.Equal(6201, (int)destinations[0]["planBackupDestination"]["id"]);
            Assert.Equal((int)CVModelsMsg.StoragePoolType.Deduplicated, (int)destinations[0]["storagePool"]["type"]);
            Assert.Equal(30, (int)destinations[0]["retentionPeriodDays"]);
            Assert.True((bool)destinations[0]["useExtendedRetentionRules"]);
            // Extended retention keeps monthly fulls for 365 days, on top of the 30-day basic
            // retention.
            Assert.Equal((int)CVModelsMsg.PlanFullBackupType.MONTHLYFULLS, (int)destinations[0]["firstExtendedRetentionRule"]["type"]);
            Assert.Equal(365, (int)destinations[0]["firstExtendedRetentionRule"]["retentionPeriodDays"]);
            Assert.True((bool)destinations[0]["isDefault"]);
            // The primary copy answers mappings as an explicit JSON null, while the snap copy
            // below carries its vendor mapping.
            Assert.Equal(JTokenType.Null, destinations[0]["mappings"].Type);
            Assert.Equal((int)CVModelsMsg.StoragePoolType.NotDeduplicated, (int)destinations[1]["storagePool"]["type"]);
            Assert.Equal(5, (int)destinations[1]["snapRecoveryPoints"]);
            Assert.Equal((int)CVModelsMsg.PlanCopyType.Snap, (int)destinations[1]["copyType"]);
            // A snap copy is answered with both copyType and copyTypeName. The default snap
            // replica copy checked here is why
            // AddBackupDestinationsSetsTheSnapCopyFlagsOfEachCopyType expects no new default
            // replica.
            Assert.Equal((int)CVModelsMsg.PlanCopyTypeName.DefaultSnapRepliCopy, (int)destinations[1]["copyTypeName"]);
            var mapping = destinations[1]["mappings"].Single();
            Assert.Equal((int)CVModelsMsg.SnapshotCopyMappingVendors.Aws, (int)mapping["vendor"]);
            // The mapping pairs a source region with a target region by name, for the Aws vendor.
            Assert.Equal(("us-east-1", "us-west-2"), ((string)mapping["source"]["name"], (string)mapping["target"]["name"]));

            // Backup copy from snapshots runs every 120 minutes.
            // UpdateServerPlanSendsOnlyTheSectionsSet later changes this to 60.
            Assert.True((bool)plan["snapshotOptions"]["enableBackupCopy"]);
            Assert.Equal(120, (int)plan["snapshotOptions"]["backupCopyRPOMins"]);
            Assert.Equal(30, (int)plan["databaseOptions"]["logBackupRPOMins"]);
            Assert.Equal(6, (int)plan["databaseOptions"]["commitFrequencyInHours"]);
            Assert.True((bool)plan["databaseOptions"]["useDiskCacheForLogBackups"]);
        }

        [Fact]
        public async Task GetServerPlanDetailsOfAPlanWithStorageRulesTagsEachCopyWithItsRulesRegion()
        {
            // Plan 530 has a storage rule for region 11, so each copy is answered with the region
            // of the rule that holds it.
            var (plan, _) = await RunOk("GetServerPlanDetails", new { planId = 530 });

            Assert.True((bool)plan["regionsConfigured"]);
            var destination = plan["backupDestinations"].Single();
            // Copy 6311 sits on the rule's storage policy 631, which
            // AddBackupDestinationsAddsTheCopyToTheStoragePolicyOfTheRegionsRule targets.
            Assert.Equal(6311, (int)destination["planBackupDestination"]["id"]);
            Assert.Equal((11, "us-east"), ((int)destination["region"]["id"], (string)destination["region"]["name"]));
            Assert.Equal(60, (int)destination["retentionPeriodDays"]);
            // Plan 530 forbids overrides.
            // UpdateServerPlanRefusesOverrideSettingsOfASealedPlanWithoutAllowPlanOverride depends
            // on this.
            Assert.False((bool)plan["allowPlanOverride"]);
        }

        [Fact]
        public async Task GetServerPlanDetailsOfAPlanWithoutContentOrScheduleAnswersThemEmpty()
        {
            // Plan 540 has neither content nor schedule, and the answer still carries the sections
            // with empty values rather than dropping them.
            var (plan, _) = await RunOk("GetServerPlanDetails", new { planId = 540 });

            Assert.Equal("server-east", (string)plan["plan"]["name"]);
            // Assert.Empty works on a JToken because it enumerates the array's children, so this
            // requires an empty JSON array and not a missing key.
            Assert.Empty(plan["backupContent"]["windowsIncludedPaths"]);
            // With no full schedule, addFullBackup is answered false.
            Assert.False((bool)plan["rpo"]["addFullBackup"]);
        }

        [Fact]
        public async Task GetServerPlanDetailsOfAPlanWithUnixContentOnlyAnswersItWithoutSystemState()
        {
            // Plan 541 has only Unix content.
            // UpdateServerPlanContentOfSystemsThePlanHasNoContentForSendsTheirPaths reuses it for
            // the systems it lacks.
            var (plan, _) = await RunOk("GetServerPlanDetails", new { planId = 541 });

            Assert.Equal(new[] { "/srv" }, plan["backupContent"]["unixIncludedPaths"].ToObject<string[]>());
            Assert.Empty(plan["backupContent"]["windowsIncludedPaths"]);
            // System state is answered false when the plan has no Windows content to attach it to.
            Assert.False((bool)plan["backupContent"]["backupSystemState"]);
        }

        /// <summary>
        /// Each row gives a plan, the frequency object to read, a field of it and its expected
        /// value. Plans 521 to 526 each hold one schedule pattern: daily, minute, yearly by day,
        /// yearly by week, weekly, or a full start time. For example, 523's incremental startTime
        /// of 3600 is 1:00, and 522 runs every 90 minutes.
        /// </summary>
        [Theory]
        [InlineData(521, "incrementalBackupFrequency", "dailyFrequency", 2)]
        [InlineData(521, "fullBackupFrequency", "monthlyFrequencyWeekOfMonth", (int)CVModelsMsg.WeekOfMonth.Second)]
        [InlineData(521, "fullBackupFrequency", "monthlyFrequencyDayOfTheWeek", (int)CVModelsMsg.DayOfTheWeek.Monday)]
        [InlineData(522, "incrementalBackupFrequency", "minuteFrequency", 90)]
        [InlineData(523, "incrementalBackupFrequency", "yearlyFrequencyDayOfMonth", 15)]
        [InlineData(523, "incrementalBackupFrequency", "yearlyFrequencyMonthOfYear", (int)CVModelsMsg.MonthOfYear.March)]
        [InlineData(523, "incrementalBackupFrequency", "startTime", 3600)]
        [InlineData(523, "fullBackupFrequency", "yearlyFrequencyWeekOfMonth", (int)CVModelsMsg.WeekOfMonth.Last)]
        [InlineData(523, "fullBackupFrequency", "yearlyFrequencyDayOfTheWeek", (int)CVModelsMsg.DayOfTheWeek.Saturday)]
        [InlineData(523, "fullBackupFrequency", "yearlyFrequencyMonthOfYear", (int)CVModelsMsg.MonthOfYear.December)]
        [InlineData(524, "incrementalBackupFrequency", "yearlyFrequencyWeekOfMonth", (int)CVModelsMsg.WeekOfMonth.First)]
        [InlineData(524, "incrementalBackupFrequency", "yearlyFrequencyDayOfTheWeek", (int)CVModelsMsg.DayOfTheWeek.Sunday)]
        [InlineData(524, "incrementalBackupFrequency", "yearlyFrequencyMonthOfYear", (int)CVModelsMsg.MonthOfYear.January)]
        [InlineData(524, "fullBackupFrequency", "dailyFrequency", 1)]
        [InlineData(525, "incrementalBackupFrequency", "weeklyFrequency", 3)]
        [InlineData(526, "fullBackupFrequency", "startTime", 7200)]
        public async Task GetServerPlanDetailsReadsEachKindOfSchedulePattern(int planId, string frequency, string field, int expected)
        {
            // The anonymous object takes its property name from the parameter, so the body sent is
            // { planId: n }.
            var (plan, _) = await RunOk("GetServerPlanDetails", new { planId });

            // Enum-valued fields such as months and weekdays are compared as their numeric values,
            // so the rows cast the CVModelsMsg enums to int.
            Assert.Equal(expected, (int)plan["rpo"][frequency][field]);
        }

        /// <summary>
        /// Plan 522 has no weekly days to check, so its row passes null. Plan 525's incremental
        /// schedule runs weekly on days 1 and 4.
        /// </summary>
        [Theory]
        [InlineData(522, null)]
        [InlineData(525, new[] { 1, 4 })]
        public async Task GetServerPlanDetailsWithoutAFullScheduleAddsNoFullBackup(int planId, int[] weeklyDays)
        {
            var (plan, _) = await RunOk("GetServerPlanDetails", new { planId });

            Assert.False((bool)plan["rpo"]["addFullBackup"]);
            // The key must be present and set to null. A missing key would make the indexer return
            // null, and reading .Type would throw instead of failing the assertion.
            Assert.Equal(JTokenType.Null, plan["rpo"]["fullBackupFrequency"].Type);
            // Weekly days are only compared for a row that supplies them.
            if (weeklyDays != null)
            {
                Assert.Equal(weeklyDays, plan["rpo"]["incrementalBackupFrequency"]["weeklyFrequencyDays"].ToObject<int[]>());
            }
        }

        [Fact]
        public async Task AddBackupDestinationsCreatesTheCopyOnThePlansStoragePolicy()
        {
            // The pool is given by name only, and backupsToCopy is MONTHLYFULLS, so the copy
            // should be selective and bound to pool disk-pool-b by name.
            var (answer, sent) = await RunOk("AddBackupDestinations", new
            {
                planId = 520,
                destinations = new { destinations = new[] { new { backupDestinationName = "Secondary", storagePool = new { name = "disk-pool-b" }, retentionPeriodDays = 90, backupsToCopy = "MONTHLYFULLS" } } }
            });

            var created = answer["planBackupDestination"].Single();
            // The answer lists the created copy with its new id 6210 and the requested name.
            Assert.Equal((6210, "Secondary"), ((int)created["id"], (string)created["name"]));
            // Exactly one copy-creation request must be sent for one destination on a plan without
            // region rules.
            var copy = sent.OfType<AppMsg.CreateStoragePolicyCopyReq>().Single();
            Assert.Equal("Secondary", copy.copyName);
            var info = copy.storagePolicyCopyInfo;
            // Plan 520 has its own storage policy 620, and the copy is added to it.
            Assert.Equal(620, info.StoragePolicyCopy.storagePolicyId);
            Assert.Equal(AppMsg.CopyType.SELECTIVE, info.copyType);
            // MONTHLYFULLS turns into a SELECTIVE copy whose selective rule is MONTHLY_FULLS.
            Assert.Equal(AppMsg.SelectiveRule.MONTHLY_FULLS, info.selectiveCopyRules.selectiveRule);
            Assert.Equal(90, info.retentionRules.retainBackupDataForDays);
            // Retention is set in days (90) while the cycle count is fixed at 1.
            Assert.Equal(1, info.retentionRules.retainBackupDataForCycles);
            // The pool is referenced as a global storage policy by the given name. Deduplication
            // stays off, unlike the copy on dedup pool 801 in the new-region test.
            Assert.Equal(AppMsg.FlagEnum.YES, info.extendedFlags.useGlobalStoragePolicy);
            Assert.NotEqual(AppMsg.FlagEnum.YES, info.dedupeFlags.enableDeduplication);
            Assert.Equal("disk-pool-b", info.useGlobalPolicy.storagePolicyName);
        }

        /// <summary>
        /// Each row holds the plan, the region or null, one destination, and the expected status
        /// and errorMessage. Pool 801 (also named dedup-pool-a) is already used by plan 520, and
        /// pool 803 by plan 530's region 11 rule. Pool 899 is unknown. Source copy 6202 is not
        /// offered for a snap copy, and a mapping without a target is invalid. Plan 530 needs a
        /// region, and plan 999 does not exist. Every refusal except the missing region is answered
        /// NotFound.
        /// </summary>
        public static IEnumerable<object[]> RefusedDestinations => new List<object[]>
        {
            // A dedup pool the plan's copies already use, by id and by name.
            new object[] { 520, null, new { backupDestinationName = "Again", storagePool = new { id = 801 } }, HttpStatusCode.NotFound, "Provided StoragePool already in use for this Plan" },
            new object[] { 520, null, new { backupDestinationName = "Again", storagePool = new { name = "dedup-pool-a" } }, HttpStatusCode.NotFound, "Provided StoragePool already in use for this Plan" },
            new object[] { 530, new { id = 11 }, new { backupDestinationName = "Again", storagePool = new { id = 803 } }, HttpStatusCode.NotFound, "Provided StoragePool already in use for this Plan" },
            new object[] { 520, null, new { backupDestinationName = "Nowhere", storagePool = new { id = 899 } }, HttpStatusCode.NotFound, "Invalid storage supplied" },
            new object[] { 530, new { id = 12 }, new { backupDestinationName = "Nowhere", storagePool = new { id = 899 } }, HttpStatusCode.NotFound, "Invalid storage supplied" },
            // A snap copy may only take its data from a copy the CommServe offers for it.
            new object[] { 520, null, new { backupDestinationName = "Replica", storagePool = new { id = 802 }, isSnapCopy = true, sourceCopy = new { id = 6202 } }, HttpStatusCode.NotFound, "Provided source for snap copy cannot be used for this Plan" },
            new object[] { 520, null, new { backupDestinationName = "Replica", storagePool = new { id = 802 }, isSnapCopy = true, mappings = new[] { new { vendor = "ARRAY", source = new { name = "us-east-1" } } } }, HttpStatusCode.NotFound, "Invalid mapping supplied" },
            new object[] { 530, null, new { backupDestinationName = "Anywhere", storagePool = new { id = 802 } }, HttpStatusCode.BadRequest, "Region details are not specified for a plan which has storage regions configured" },
            new object[] { 999, null, new { backupDestinationName = "Lost", storagePool = new { id = 802 } }, HttpStatusCode.NotFound, "Plan does not exist" },
        };

        [Theory]
        [MemberData(nameof(RefusedDestinations))]
        public async Task AddBackupDestinationsRefusesWhatCannotBeAdded(int planId, object region, object destination, HttpStatusCode status, string message)
        {
            // The region sits next to the destinations list, as the endpoint expects, and is null
            // for rows that give none.
            var (answeredStatus, answer, sent) = await Run("AddBackupDestinations", new { planId, destinations = new { destinations = new[] { destination }, region } });

            Assert.Equal(status, answeredStatus);
            Assert.Equal(message, (string)answer["errorMessage"]);
            // A refusal must stop before any CommServe change: no copy is created and the plan is
            // not updated.
            Assert.Empty(sent.OfType<AppMsg.CreateStoragePolicyCopyReq>());
            Assert.Empty(sent.OfType<ApiMsg.UpdatePlanReq>());
        }

        [Fact]
        public async Task AddBackupDestinationsAnswersTheCommServesRefusalOfTheCopy()
        {
            // Pool 802 is otherwise accepted. The name "Refused" makes CommServ.Instance reject
            // the copy, and its message is passed through with status 500.
            var (status, answer, _) = await Run("AddBackupDestinations", new { planId = 520, destinations = new { destinations = new[] { new { backupDestinationName = "Refused", storagePool = new { id = 802 } } } } });

            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal("Copy name already in use", (string)answer["errorMessage"]);
        }

        /// <summary>
        /// Each row gives the copyTypeName sent (or none), and whether the copy should be a mirror
        /// and use offline array replication. MIRRORCOPY and SECONDARYSNAPS set the mirror flag.
        /// Only an omitted name sets offline replication.
        /// </summary>
        [Theory]
        [InlineData("MIRRORCOPY", true, false)]
        [InlineData("PRIMARYSNAPS", false, false)]
        [InlineData("SECONDARYSNAPS", true, false)]
        [InlineData("OTHERS", false, false)]
        [InlineData(null, false, true)]
        public async Task AddBackupDestinationsSetsTheSnapCopyFlagsOfEachCopyType(string copyTypeName, bool mirror, bool offline)
        {
            // A JObject is used so that copyTypeName can be left out entirely instead of being
            // sent as null.
            var destination = new JObject { ["backupDestinationName"] = "Replica", ["storagePool"] = new JObject { ["id"] = 802 }, ["isSnapCopy"] = true, ["sourceCopy"] = new JObject { ["id"] = 6201 } };
            if (copyTypeName != null)
            {
                destination["copyTypeName"] = copyTypeName;
            }
            var (_, sent) = await RunOk("AddBackupDestinations", new { planId = 520, destinations = new { destinations = new[] { destination } } });

            var info = sent.OfType<AppMsg.CreateStoragePolicyCopyReq>().Single().storagePolicyCopyInfo;
            Assert.Equal(AppMsg.FlagEnum.YES, info.isSnapCopy);
            Assert.Equal(mirror, info.isMirrorCopy == AppMsg.FlagEnum.YES);
            Assert.Equal(AppMsg.FlagEnum.YES, info.extendedFlags.arrayReplicaCopy);
            Assert.Equal(offline, info.extendedFlags.useOfflineArrayReplication == AppMsg.FlagEnum.YES);
            // The plan already has a default snap replica copy: the new one is not made another.
            Assert.NotEqual(AppMsg.FlagEnum.YES, info.extendedFlags.defaultReplicaCopy);
            // The source copy is taken by id, so copy 6201, which the CommServe offers as a snap
            // source, feeds the new copy.
            Assert.Equal(6201, info.sourceCopy.copyId);
            // The copy is created with a start time of -1.
            Assert.Equal(-1, info.startTime.time);
        }

        [Fact]
        public async Task AddBackupDestinationsTakesASnapCopysSourceCopyByItsName()
        {
            // Only the source copy's name is given here, so the request must carry the name with
            // no copy id set.
            var (_, sent) = await RunOk("AddBackupDestinations", new { planId = 520, destinations = new { destinations = new[] { new { backupDestinationName = "Replica", storagePool = new { id = 802 }, isSnapCopy = true, sourceCopy = new { name = "Primary" } } } } });

            var source = sent.OfType<AppMsg.CreateStoragePolicyCopyReq>().Single().storagePolicyCopyInfo.sourceCopy;
            Assert.Equal(("Primary", false), (source.copyName, source.iscopyIdSet));
        }

        /// <summary>
        /// Each row gives the mirror flag, the recovery points (or none), and the expected days,
        /// cycles, job-based flag and job count. A plain snap copy with no recovery points keeps 30
        /// days. Seven recovery points switch to job-based retention with 0 days, 1 cycle and jobs
        /// = 7. A mirror copy is job-based with zero days, cycles and jobs.
        /// </summary>
        [Theory]
        [InlineData(false, null, 30, 0, AppMsg.FlagEnum.NO)]
        [InlineData(false, 7, 0, 1, AppMsg.FlagEnum.YES)]
        [InlineData(true, null, 0, 0, AppMsg.FlagEnum.YES)]
        public async Task AddBackupDestinationsKeepsSnapCopiesByDaysRecoveryPointsOrJobs(bool isMirrorCopy, int? recoveryPoints, int days, int cycles, AppMsg.FlagEnum jobBased)
        {
            // A JObject again lets snapRecoveryPoints be absent rather than null.
            var destination = new JObject { ["backupDestinationName"] = "Replica", ["storagePool"] = new JObject { ["id"] = 802 }, ["isSnapCopy"] = true, ["isMirrorCopy"] = isMirrorCopy };
            if (recoveryPoints != null)
            {
                destination["snapRecoveryPoints"] = recoveryPoints;
            }
            var (_, sent) = await RunOk("AddBackupDestinations", new { planId = 520, destinations = new { destinations = new[] { destination } } });

            var retention = sent.OfType<AppMsg.CreateStoragePolicyCopyReq>().Single().storagePolicyCopyInfo.retentionRules;
            Assert.Equal(days, retention.retainBackupDataForDays);
            Assert.Equal(cycles, retention.retainBackupDataForCycles);
            Assert.Equal(jobBased, retention.retentionFlags.jobBasedRetention);
            // The job count equals the recovery points, or 0 when none are given.
            Assert.Equal(recoveryPoints ?? 0, retention.jobs);
        }

        [Fact]
        public async Task AddBackupDestinationsMapsArrayRegionsAndReplicaPairs()
        {
            // The two vendors take different paths. ARRAY maps region names into regionMap, while
            // MMSM maps array ids into replPairList, where the ids are unsigned, hence 4u and 5u.
            var mappings = new object[]
            {
                new { vendor = "ARRAY", source = new { name = "us-east-1" }, target = new { name = "eu-west-1" } },
                new { vendor = "MMSM", source = new { id = 4, name = "array-4" }, target = new { id = 5, name = "array-5" } }
            };
            var (_, sent) = await RunOk("AddBackupDestinations", new { planId = 520, destinations = new { destinations = new[] { new { backupDestinationName = "Replica", storagePool = new { id = 802 }, isSnapCopy = true, mappings } } } });

            var info = sent.OfType<AppMsg.CreateStoragePolicyCopyReq>().Single().storagePolicyCopyInfo;
            Assert.Equal(("us-east-1", "eu-west-1"), (info.regionMap.Single().sourceRegion, info.regionMap.Single().destinationRegion));
            Assert.Equal((4u, 5u), (info.replPairList.Single().srcArray.id, info.replPairList.Single().tgtArray.id));
        }

        [Fact]
        public async Task AddBackupDestinationsAddsTheCopyToTheStoragePolicyOfTheRegionsRule()
        {
            // Region 11 already has a rule on plan 530, so the copy is created on that rule's
            // storage policy 631 rather than on a plan policy.
            var (_, sent) = await RunOk("AddBackupDestinations", new { planId = 530, destinations = new { region = new { id = 11 }, destinations = new[] { new { backupDestinationName = "Secondary", storagePool = new { id = 802 } } } } });

            var info = sent.OfType<AppMsg.CreateStoragePolicyCopyReq>().Single().storagePolicyCopyInfo;
            Assert.Equal(631, info.StoragePolicyCopy.storagePolicyId);
            // Without backupsToCopy the copy takes all data, and without a retention value it
            // keeps the 30-day default.
            Assert.Equal(AppMsg.CopyType.ALLDATA, info.copyType);
            Assert.Equal(30, info.retentionRules.retainBackupDataForDays);
        }

        [Fact]
        public async Task AddBackupDestinationsForANewRegionMakesANamedRuleWhoseFirstCopyIsTheDefault()
        {
            // Plan 531 has no rule for region 12, so the copies are added by a new storage rule in
            // one plan update rather than by separate copy-creation requests.
            var (answer, sent) = await RunOk("AddBackupDestinations", new
            {
                planId = 531,
                destinations = new
                {
                    region = new { id = 12 },
                    destinations = new[]
                    {
                        new { backupDestinationName = "Tape", storagePool = new { id = 802 }, backupsToCopy = "WEEKLYFULLS" },
                        new { backupDestinationName = "Cloud", storagePool = new { id = 801 }, backupsToCopy = "MONTHLYFULLS" }
                    }
                }
            });

            // The answer keeps the order in which the destinations were given.
            Assert.Equal(new[] { "Tape", "Cloud" }, answer["planBackupDestination"].Select(d => (string)d["name"]).ToArray());
            Assert.Empty(sent.OfType<AppMsg.CreateStoragePolicyCopyReq>());
            var rule = sent.OfType<ApiMsg.UpdatePlanReq>().Single().storageRules.rules.Single();
            // The rule is named after the plan with its rank appended. Plan 531 already has the
            // region 11 rule, so the new one is rank 2.
            Assert.Equal("server-zones_Rule_2", rule.rule.ruleName);
            Assert.Equal(2, rule.rank);
            Assert.Equal(12, rule.regions.region.Single().regionId);
            // The plan engine puts the plan's name before the storage policy's.
            Assert.Equal("server-zones-Europe West", rule.storage.storagePolicy.storagePolicyName);
            // The first copy becomes the default and takes all data, even though it asked for
            // WEEKLYFULLS. It is bound to its pool as a global storage policy.
            Assert.Equal(AppMsg.FlagEnum.YES, rule.storage.copy[0].isDefault);
            Assert.Equal(AppMsg.CopyType.ALLDATA, rule.storage.copy[0].copyType);
            Assert.Equal(AppMsg.FlagEnum.YES, rule.storage.copy[0].extendedFlags.useGlobalStoragePolicy);
            // Later copies are not default. They keep their selective rule, and on dedup pool 801
            // deduplication is enabled.
            Assert.NotEqual(AppMsg.FlagEnum.YES, rule.storage.copy[1].isDefault);
            Assert.Equal(AppMsg.CopyType.SELECTIVE, rule.storage.copy[1].copyType);
            Assert.Equal(AppMsg.FlagEnum.YES, rule.storage.copy[1].dedupeFlags.enableDeduplication);

            // Reading the plan back proves the new rule was stored in CommServ.Instance and that
            // its copies appear under region 12 in order.
            var (plan, _) = await RunOk("GetServerPlanDetails", new { planId = 531 });
            Assert.Equal(new[] { "Tape", "Cloud" }, plan["backupDestinations"].Where(d => (int)d["region"]["id"] == 12).Select(d => (string)d["planBackupDestination"]["name"]).ToArray());
        }

        [Fact]
        public async Task AddBackupDestinationsForANewRegionGivenByNameKeepsTheRegionsNameOnTheRule()
        {
            // The region is given by name only, and the new rule must carry that name.
            var (_, sent) = await RunOk("AddBackupDestinations", new { planId = 532, destinations = new { region = new { name = "eu-west" }, destinations = new[] { new { backupDestinationName = "Tape", storagePool = new { id = 802 } } } } });

            Assert.Equal("eu-west", sent.OfType<ApiMsg.UpdatePlanReq>().Single().storageRules.rules.Single().regions.region.Single().regionName);
            // The read-back finds the copy by its region name, eu-west.
            var (plan, _) = await RunOk("GetServerPlanDetails", new { planId = 532 });
            Assert.Equal("Tape", (string)plan["backupDestinations"].Single(d => (string)d["region"]["name"] == "eu-west")["planBackupDestination"]["name"]);
        }

        [Fact]
        public async Task UpdateServerPlanRenamesAndModifiesTheScheduleInPlace()
        {
            // The rename and the new schedule are sent together. The schedule is expected as a
            // modification of plan 520's existing task, not a new one.
            var (answer, sent) = await RunOk("UpdateServerPlan", new
            {
                planId = 520,
                plan = new
                {
                    newName = "server-platinum",
                    rpo = new
                    {
                        incrementalBackupFrequency = new { hourlyFrequency = 6 },
                        addFullBackup = true,
                        fullBackupFrequency = new { weeklyFrequency = 1, weeklyFrequencyDays = new[] { "Sunday" }, startTime = 3600 }
                    }
                }
            });

            // Success is answered as errorCode 0 with the server's exact message text.
            Assert.Equal((0, "Update Succesful"), ((int)answer["errorCode"], (string)answer["errorMessage"]));
            var task = sent.OfType<TMMsgMsg.ModifyTaskReq>().Single().taskInfo;
            // Task 3100 is plan 520's schedule task, and its ids are reused so it is changed in
            // place.
            Assert.Equal(3100u, task.task.taskId);
            var incremental = task.subTasks.Single(st => st.options.backupOpts.backupLevel == TMMsgMsg.BackupLevel.INCREMENTAL);
            // The incremental subtask and pattern keep their ids 3101 and 41.
            Assert.Equal((3101, 41), (incremental.subTask.subTaskId, incremental.pattern.patternId));
            // An hourly frequency of 6 becomes a continuous pattern with an interval of 360
            // minutes, that is 6 × 60.
            Assert.Equal((TMMsgMsg.FreqType.FREQ_CONTINUOUS, 360), (incremental.pattern.freq_type, incremental.pattern.freq_interval));
            var full = task.subTasks.Single(st => st.options.backupOpts.backupLevel == TMMsgMsg.BackupLevel.FULL);
            Assert.Equal((3102, 42), (full.subTask.subTaskId, full.pattern.patternId));
            Assert.Equal(TMMsgMsg.FreqType.FREQ_WEEKLY, full.pattern.freq_type);
            // Sunday replaces the Saturday that plan 520's weekly full used before.
            Assert.True(full.pattern.daysToRun.Sunday);
            Assert.False(full.pattern.daysToRun.Saturday);
            // The full backup start time of 3600 is 1:00.
            Assert.Equal(3600, full.pattern.active_start_time);
            // The synthetic full subtask 3103 is carried along unchanged in the same request.
            Assert.Equal(3103, task.subTasks.Single(st => st.options.backupOpts.backupLevel == TMMsgMsg.BackupLevel.SYNTHETIC_FULL).subTask.subTaskId);
            var update = sent.OfType<ApiMsg.UpdatePlanReq>().Single();
            Assert.Equal(520, update.summary.plan.planId);
            // The rename goes through a plan update addressed to plan 520.
            Assert.Equal("server-platinum", update.summary.plan.planName);
        }

        [Fact]
        public async Task UpdateServerPlanWithNothingSetChangesNothing()
        {
            // An empty plan object leaves all three kinds of update request unsent, and the call
            // still answers errorCode 0.
            var (answer, sent) = await RunOk("UpdateServerPlan", new { planId = 520, plan = new { } });

            Assert.Equal(0, (int)answer["errorCode"]);
            Assert.Empty(sent.OfType<TMMsgMsg.ModifyTaskReq>());
            Assert.Empty(sent.OfType<AppMsg.UpdateSubClientPropertiesRequest>());
            Assert.Empty(sent.OfType<ApiMsg.UpdatePlanReq>());
        }

        [Fact]
        public async Task UpdateServerPlanSendsOnlyTheSectionsSet()
        {
            // Only snapshotOptions is set, so only the snapshot section of the plan update is
            // filled.
            var (_, sent) = await RunOk("UpdateServerPlan", new { planId = 520, plan = new { snapshotOptions = new { backupCopyRPOMins = 60 } } });

            Assert.Empty(sent.OfType<TMMsgMsg.ModifyTaskReq>());
            Assert.Empty(sent.OfType<AppMsg.UpdateSubClientPropertiesRequest>());
            var update = sent.OfType<ApiMsg.UpdatePlanReq>().Single();
            Assert.Equal(60, update.snapInfo.backupCopyRPO);
            // Sections that were not given stay null in the request, so they are not overwritten.
            Assert.Null(update.operationWindow);
            Assert.Null(update.inheritance);
            Assert.Null(update.database);
            Assert.Null(update.storageRules);
        }

        [Fact]
        public async Task UpdateServerPlanTurnsTheBackupWindowIntoTheOperationWindow()
        {
            // The window given is weekdays 20:00 to midnight (72000 to 86400 seconds).
            var (_, sent) = await RunOk("UpdateServerPlan", new
            {
                planId = 520,
                plan = new { rpo = new { backupWindow = new[] { new { dayOfWeek = new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday" }, startTime = 72000, endTime = 86400 } } } }
            });

            var update = sent.OfType<ApiMsg.UpdatePlanReq>().Single();
            // The summary's RPO comes from plan 520's existing 4-hour incremental schedule: 4 × 60
            // = 240 minutes.
            Assert.Equal(240, update.summary.rpoInMinutes);
            // No fullBackupWindow was given, so the full operation window is not sent.
            Assert.Null(update.fullOperationWindow);
            // The operation window is the complement of the backup window. The weekend is blocked
            // all day, and weekdays are blocked from 0 to 72000, that is until 20:00.
            var window = update.operationWindow.dayTime;
            Assert.Equal(2, window.Count);
            Assert.Equal(new[] { AppMsg.DayOfTheWeek.SUNDAY, AppMsg.DayOfTheWeek.SATURDAY }, window[0].dayOfWeek);
            Assert.Equal((0, 86400), (window[0].startTime, window[0].endTime));
            Assert.Equal(5, window[1].dayOfWeek.Count);
            Assert.Equal((0, 72000), (window[1].startTime, window[1].endTime));
        }

        /// <summary>
        /// Each row gives the backupSystemState sent (or none) and the value expected. Omitted
        /// keeps plan 520's current true, and false is applied.
        /// </summary>
        [Theory]
        [InlineData(null, true)]
        [InlineData(false, false)]
        public async Task UpdateServerPlanContentKeepsTheCurrentSystemStateUnlessGiven(bool? backupSystemState, bool expected)
        {
            // Only Windows included paths are given, so only the Windows subclient should be
            // updated.
            var content = new JObject { ["windowsIncludedPaths"] = new JArray("D:\\Projects") };
            if (backupSystemState != null)
            {
                content["backupSystemState"] = backupSystemState;
            }
            var (_, sent) = await RunOk("UpdateServerPlan", new { planId = 520, plan = new { backupContent = content } });

            var request = sent.OfType<AppMsg.UpdateSubClientPropertiesRequest>().Single().subClientProperties;
            // Subclient 7201 receives the Windows content, while Unix content goes to 7202 in
            // UpdateServerPlanContentWithNoExcludedPathsDeletesTheCurrentOnes.
            Assert.Equal(7201, request.subClientEntity.subclientId);
            Assert.Equal(new[] { "D:\\Projects" }, request.content.Where(c => c.ispathSet).Select(c => c.path));
            // The excluded path was not given, so the current C:\Data\Temp is resent alongside the
            // new include.
            Assert.Equal(new[] { "C:\\Data\\Temp" }, request.content.Where(c => c.isexcludePathSet).Select(c => c.excludePath));
            Assert.Equal(expected, request.fsSubClientProp.backupSystemState);
            // VSS for system state stays on, and the full-backup-only flag is left unset.
            Assert.True(request.fsSubClientProp.useVSSForSystemState);
            Assert.False(request.fsSubClientProp.isbackupSystemStateforFullBkpOnlySet);
        }

        [Fact]
        public async Task UpdateServerPlanContentOfSystemsThePlanHasNoContentForSendsTheirPaths()
        {
            // Plan 541 has no Windows or Mac content, so each system's paths are sent in a request
            // of their own.
            var (_, sent) = await RunOk("UpdateServerPlan", new { planId = 541, plan = new { backupContent = new { windowsIncludedPaths = new[] { "D:\\Data" }, macIncludedPaths = new[] { "/Users" } } } });

            var requests = sent.OfType<AppMsg.UpdateSubClientPropertiesRequest>().Select(r => r.subClientProperties).ToList();
            // Sorting makes the check independent of the order in which the two requests were
            // sent.
            Assert.Equal(new[] { "/Users", "D:\\Data" }, requests.Select(r => r.content.Single().path).OrderBy(p => p));
            // The new Windows content does not turn system state on.
            Assert.False(requests.Single(r => r.content.Single().path == "D:\\Data").fsSubClientProp.backupSystemState);
        }

        [Fact]
        public async Task UpdateServerPlanContentWithNoExcludedPathsDeletesTheCurrentOnes()
        {
            // An empty unixExcludedPaths array is different from omitting it, because it asks to
            // remove the current exclusions.
            var (_, sent) = await RunOk("UpdateServerPlan", new { planId = 520, plan = new { backupContent = new { unixExcludedPaths = new string[0] } } });

            var request = sent.OfType<AppMsg.UpdateSubClientPropertiesRequest>().Single().subClientProperties;
            Assert.Equal(7202, request.subClientEntity.subclientId);
            // Removal is sent as a DELETE operation that lists the exclusions being dropped,
            // /srv/cache, together with the kept include /srv.
            Assert.Equal(AppMsg.ListOperationType.DELETE, request.fsExcludeFilterOperationType);
            Assert.Equal(new[] { "/srv" }, request.content.Where(c => c.ispathSet).Select(c => c.path));
            Assert.Equal(new[] { "/srv/cache" }, request.content.Where(c => c.isexcludePathSet).Select(c => c.excludePath));
        }

        [Fact]
        public async Task UpdateServerPlanDatabaseOptionsSetTheRpoAndTheLogSchedule()
        {
            // The database options change both the plan's database section and its log backup
            // task.
            var (_, sent) = await RunOk("UpdateServerPlan", new { planId = 520, plan = new { databaseOptions = new { logBackupRPOMins = 15, useDiskCacheForLogBackups = false, commitFrequencyInHours = 4 } } });

            var update = sent.OfType<ApiMsg.UpdatePlanReq>().Single();
            // The SLA is set equal to the log backup RPO: 15 and 15.
            Assert.Equal((15, 15), (update.database.rpoInMinutes, update.database.slaInMinutes));
            // The database addon flag is set along with the options.
            Assert.True(update.summary.addons.database);
            var task = sent.OfType<TMMsgMsg.ModifyTaskReq>().Single().taskInfo;
            // Task 3200 is plan 520's log backup task, separate from its 3100 backup schedule.
            Assert.Equal(3200u, task.task.taskId);
            var pattern = task.subTasks[0].options.commonOpts.automaticSchedulePattern;
            // The commit frequency is converted to seconds: 4 hours × 3600 = 14400.
            Assert.Equal(14400, pattern.sweepStartTime);
            // useDiskCacheForLogBackups false becomes useStorageSpaceFromMA false.
            Assert.False(pattern.useStorageSpaceFromMA);
        }

        [Fact]
        public async Task UpdateServerPlanOverrideSettingsRewriteTheInheritanceRules()
        {
            // Only backupContent and rpo are sent. Plan 520 already has backupDestination set to
            // NOT_ALLOWED.
            var (_, sent) = await RunOk("UpdateServerPlan", new { planId = 520, plan = new { overrideSettings = new { backupContent = "NOT_ALLOWED", rpo = "OPTIONAL" } } });

            var inheritance = sent.OfType<ApiMsg.UpdatePlanReq>().Single().inheritance;
            // The plan stays open to override.
            Assert.False(inheritance.isSealed);
            Assert.Equal(AppMsg.ListOperationType.OVERWRITE, inheritance.enforcedEntitiesOperationType);
            // The enforced list is overwritten as a whole. Storage and StorageRules stay in it
            // although the request changed only content and rpo. Content now NOT_ALLOWED adds the
            // three subclient content entities, and rpo OPTIONAL adds none.
            Assert.Equal(new[] { ApiMsg.PlanEntities.Storage, ApiMsg.PlanEntities.StorageRules, ApiMsg.PlanEntities.Subclient3Content, ApiMsg.PlanEntities.Subclient4Content, ApiMsg.PlanEntities.Subclient5Content }, inheritance.enforcedEntities);
            // Private entities are cleared, with no list sent.
            Assert.Equal(AppMsg.ListOperationType.CLEAR, inheritance.privateEntitiesOperationType);
            Assert.Null(inheritance.privateEntities);
        }

        [Theory]
        [InlineData(null)]
        [InlineData(false)]
        public async Task UpdateServerPlanRefusesOverrideSettingsOfASealedPlanWithoutAllowPlanOverride(bool? allowPlanOverride)
        {
            // Plan 530 forbids overrides, so changing overrideSettings needs allowPlanOverride set
            // true in the same request. Omitting it or sending false is refused the same way.
            var plan = new JObject { ["overrideSettings"] = new JObject { ["rpo"] = "MUST" } };
            if (allowPlanOverride != null)
            {
                plan["allowPlanOverride"] = allowPlanOverride;
            }
            var (status, answer, sent) = await Run("UpdateServerPlan", new { planId = 530, plan });

            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("Property allowPlanOverride must be true to update override plan settings", (string)answer["errorMessage"]);
            // The refusal is answered with status 400 before any plan update is sent.
            Assert.Empty(sent.OfType<ApiMsg.UpdatePlanReq>());
        }

        [Theory]
        [InlineData(540, true)]
        [InlineData(530, false)]
        public async Task UpdateServerPlanConfiguresARegionRuleOnlyOnAPlanWithoutRules(int planId, bool configured)
        {
            // Plan 540 has no storage rules and gets a first rule for region 11. Plan 530 already
            // has rules, so nothing is sent, and the call is still expected to succeed.
            var (_, sent) = await RunOk("UpdateServerPlan", new { planId, plan = new { regionToConfigure = new { id = 11 } } });

            var update = sent.OfType<ApiMsg.UpdatePlanReq>().SingleOrDefault();
            Assert.Equal(configured, update != null);
            if (configured)
            {
                var rule = update.storageRules.rules.Single();
                // The rule is named after plan 540 with rank 1, and it points at storage policy
                // 640.
                Assert.Equal("server-east_Rule_1", rule.rule.ruleName);
                Assert.Equal(11, rule.regions.region.Single().regionId);
                Assert.Equal(640, rule.storage.storagePolicy.storagePolicyId);
            }
        }
    }
}
