/*
 * Builds the version-three view of a server backup plan from the V2 plan object that CVEdgePlanV2
 * loads, and builds a plan summary from a create request. GetServerPlanDetails fills a ServerPlan
 * in order: per-platform content, override settings, incremental and full schedules, backup
 * windows, storage destinations, snapshot and database options, and finally the plan id and name.
 * Each storage policy copy passes through GetPlanBackupDestinationFromStoragePolicyCopyInfo. That
 * method sets copy type and name through two helpers that throw when nothing matches; it catches
 * those exceptions and leaves the fields at their defaults. It also gathers snapshot mappings via
 * GetMapping, which queries storage with the current session user and locale.
 * GetPlanSummaryFromCreateServerPlan works the other way, turning a CreateServerPlan request into
 * an ApiMsg.PlanSummary with an RPO in minutes.
 */
using CVModelsMsg;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GALLANIX.WebServer.Handlers.Plan
{
    public partial class CVServerPlanV3 : CVWebHandlerBase
    {
        /// <summary>
        /// Loads the plan by id as a server backup plan and translates each part into the
        /// ServerPlan shape. The error response filled by the load is not read afterwards. Fields
        /// whose source is absent keep their defaults rather than becoming null, except the few
        /// noted below.
        /// </summary>
        public ServerPlan GetServerPlanDetails(int planId)
        {
            ApiMsg.GenericResp lValueError = new ApiMsg.GenericResp();

            ApiMsg.PlanInfo planInfo = new CVEdgePlanV2().GetPlanObject(planId, ApiMsg.PlanClass.BACKUP_PLAN, ApiMsg.PlanType.SERVER, ApiMsg.PlanSubtype.ANY, (AppMsg.ListPropertyLevels)SYN_FULL_CMNOPTS_MIN_BKP_INTERVAL_MINS, ref lValueError);

            ServerPlan serverPlan = new ServerPlan();
            serverPlan.backupContent = new PlanContent();

            // Each platform takes only the first content entry with its idatype; any further
            // entries with the same idatype are ignored. The entry may be null when the plan has
            // no content for that platform.
            var windowsContent = planInfo.laptop.content.backupContent.Where(cn => cn.idatype == 2).FirstOrDefault();
            var includedExcludedWindowsContent = GetV3ContentsFromV2Contents(windowsContent);
            serverPlan.backupContent.windowsExcludedPaths = includedExcludedWindowsContent.excludedList;
            serverPlan.backupContent.windowsIncludedPaths = includedExcludedWindowsContent.includedList;
            // The system state options are taken from the first subclient of the Windows content
            // entry only. A plan without Windows content keeps their defaults.
            if (windowsContent is object)
            {
                serverPlan.backupContent.useVSSForSystemState = windowsContent.subClientPolicy.subClientList[0].fsSubClientProp.useVSSForSystemState;
                serverPlan.backupContent.backupSystemState = windowsContent.subClientPolicy.subClientList[0].fsSubClientProp.backupSystemState;
                serverPlan.backupContent.backupSystemStateOnlyWithFullBackup = windowsContent.subClientPolicy.subClientList[0].fsSubClientProp.backupSystemStateforFullBkpOnly;
            }

            var macContent = planInfo.laptop.content.backupContent.Where(cn => cn.idatype == 4).FirstOrDefault();
            var includedExcludedMacContent = GetV3ContentsFromV2Contents(macContent);
            serverPlan.backupContent.macIncludedPaths = includedExcludedMacContent.includedList;
            serverPlan.backupContent.macExcludedPaths = includedExcludedMacContent.excludedList;

            var unixContent = planInfo.laptop.content.backupContent.Where(cn => cn.idatype == 3).FirstOrDefault();
            var includedExcludedUnixContent = GetV3ContentsFromV2Contents(unixContent);
            serverPlan.backupContent.unixIncludedPaths = includedExcludedUnixContent.includedList;
            serverPlan.backupContent.unixExcludedPaths = includedExcludedUnixContent.excludedList;

            // Override settings are filled only for an unsealed inheritance. For a sealed plan,
            // allowPlanOverride and overrideSettings keep their defaults.
            if (!planInfo.inheritance.isSealed)
            {
                var overrideSettings = GetOverrideSettingsFromInheritanceRules(planInfo.inheritance);
                serverPlan.allowPlanOverride = true;
                serverPlan.overrideSettings = overrideSettings;
            }

            // incrementalBackupFrequency is always created, so callers get an empty pattern rather
            // than null when no incremental subtask exists.
            serverPlan.rpo = new ServerBackupPlanRPO();
            serverPlan.rpo.incrementalBackupFrequency = new PlanPattern();
            // Takes the pattern of the first subtask whose backup level is incremental. A missing
            // subtask yields null through the null-conditional, and the schedule block below is
            // skipped.
            var incremental = planInfo.schedule.subTasks.Where(st => st.options.backupOpts.backupLevel == TMMsgMsg.BackupLevel.INCREMENTAL_BACKUP).FirstOrDefault()?.pattern;

            if (incremental is object)
            {
                // Each frequency type fills a different subset of PlanPattern fields. A type that
                // matches no branch leaves the pattern empty.
                if (incremental.freq_type == TMMsgMsg.FreqType.FREQ_DAILY)
                {
                    serverPlan.rpo.incrementalBackupFrequency.dailyFrequency = (int)incremental.freq_recurrence_factor;
                }
                else if ((int)incremental.freq_type == 4096)
                {
                    // freq_interval is read as minutes. A whole number of hours is reported as
                    // hourlyFrequency, for example 120 gives 2. Anything else stays in minutes,
                    // for example 90 gives minuteFrequency 90.
                    if ((incremental.freq_interval % 60) == 0)
                    {
                        serverPlan.rpo.incrementalBackupFrequency.hourlyFrequency = (int)incremental.freq_interval / 60;
                    }
                    else
                    {
                        serverPlan.rpo.incrementalBackupFrequency.minuteFrequency = (int)incremental.freq_interval;
                    }
                }
                else if (incremental.freq_type == TMMsgMsg.FreqType.FREQ_WEEKLY)
                {
                    serverPlan.rpo.incrementalBackupFrequency.startTime = incremental.active_start_time;
                    serverPlan.rpo.incrementalBackupFrequency.weeklyFrequency = (int)incremental.freq_recurrence_factor;
                    serverPlan.rpo.incrementalBackupFrequency.weeklyFrequencyDays = new List<DayOfTheWeek>();

                    // With no daysToRun the weekly day list stays empty but non-null. Days are
                    // added in Sunday-to-Saturday order.
                    if (incremental.daysToRun is object)
                    {
                        if (incremental.daysToRun.Sunday) serverPlan.rpo.incrementalBackupFrequency.weeklyFrequencyDays.Add(DayOfTheWeek.Sunday);
                        if (incremental.daysToRun.Monday) serverPlan.rpo.incrementalBackupFrequency.weeklyFrequencyDays.Add(DayOfTheWeek.Monday);
                        if (incremental.daysToRun.Tuesday) serverPlan.rpo.incrementalBackupFrequency.weeklyFrequencyDays.Add(DayOfTheWeek.Tuesday);
                        if (incremental.daysToRun.Wednesday) serverPlan.rpo.incrementalBackupFrequency.weeklyFrequencyDays.Add(DayOfTheWeek.Wednesday);
                        if (incremental.daysToRun.Thursday) serverPlan.rpo.incrementalBackupFrequency.weeklyFrequencyDays.Add(DayOfTheWeek.Thursday);
                        if (incremental.daysToRun.Friday) serverPlan.rpo.incrementalBackupFrequency.weeklyFrequencyDays.Add(DayOfTheWeek.Friday);
                        if (incremental.daysToRun.Saturday) serverPlan.rpo.incrementalBackupFrequency.weeklyFrequencyDays.Add(DayOfTheWeek.Saturday);
                    }
                }
                else if (incremental.freq_type == TMMsgMsg.FreqType.FREQ_YEARLY)
                {
                    serverPlan.rpo.incrementalBackupFrequency.startTime = incremental.active_start_time;
                    serverPlan.rpo.incrementalBackupFrequency.yearlyFrequencyDayOfMonth = (int)incremental.freq_interval;
                    // Source month numbers are one higher than the MonthOfYear values, so a
                    // recurrence factor of 3 becomes enum value 2.
                    serverPlan.rpo.incrementalBackupFrequency.yearlyFrequencyMonthOfYear = (MonthOfYear)(incremental.freq_recurrence_factor - 1);
                }
                else if ((int)incremental.freq_type == 128)
                {
                    serverPlan.rpo.incrementalBackupFrequency.startTime = incremental.active_start_time;
                    // Week, day and month all shift down by one here. For example, a relative
                    // interval of 1 and an interval of 2 become WeekOfMonth value 0 and
                    // DayOfTheWeek value 1.
                    serverPlan.rpo.incrementalBackupFrequency.yearlyFrequencyWeekOfMonth = (WeekOfMonth)(incremental.freq_relative_interval - 1);
                    serverPlan.rpo.incrementalBackupFrequency.yearlyFrequencyDayOfTheWeek = (DayOfTheWeek)(incremental.freq_interval - 1);
                    serverPlan.rpo.incrementalBackupFrequency.yearlyFrequencyMonthOfYear = (MonthOfYear)(incremental.freq_recurrence_factor - 1);
                }
            }

            // addFullBackup records whether any subtask has a full backup level. The full pattern
            // and its startTime are filled only in that case, so fullBackupFrequency stays
            // unassigned when there is none.
            var full = planInfo.schedule.subTasks.Where(st => st.options.backupOpts.backupLevel == TMMsgMsg.BackupLevel.FULL_BACKUP).FirstOrDefault()?.pattern;

            if (full is object)
            {
                serverPlan.rpo.addFullBackup = true;
                serverPlan.rpo.fullBackupFrequency = new PlanPattern();
                serverPlan.rpo.fullBackupFrequency.startTime = full.active_start_time;

                if (full.freq_type == TMMsgMsg.FreqType.FREQ_DAILY)
                {
                    // Daily and weekly full schedules report a frequency of 1 regardless of the
                    // pattern's recurrence factor.
                    serverPlan.rpo.fullBackupFrequency.dailyFrequency = 1;
                    serverPlan.rpo.fullBackupFrequency.startTime = full.active_start_time;
                }
                else if (full.freq_type == TMMsgMsg.FreqType.FREQ_WEEKLY)
                {
                    serverPlan.rpo.fullBackupFrequency.startTime = full.active_start_time;
                    serverPlan.rpo.fullBackupFrequency.weeklyFrequency = 1;
                    serverPlan.rpo.fullBackupFrequency.weeklyFrequencyDays = new List<DayOfTheWeek>();

                    if (full.daysToRun is object)
                    {
                        if (full.daysToRun.Sunday) serverPlan.rpo.fullBackupFrequency.weeklyFrequencyDays.Add(DayOfTheWeek.Sunday);
                        if (full.daysToRun.Monday) serverPlan.rpo.fullBackupFrequency.weeklyFrequencyDays.Add(DayOfTheWeek.Monday);
                        if (full.daysToRun.Tuesday) serverPlan.rpo.fullBackupFrequency.weeklyFrequencyDays.Add(DayOfTheWeek.Tuesday);
                        if (full.daysToRun.Wednesday) serverPlan.rpo.fullBackupFrequency.weeklyFrequencyDays.Add(DayOfTheWeek.Wednesday);
                        if (full.daysToRun.Thursday) serverPlan.rpo.fullBackupFrequency.weeklyFrequencyDays.Add(DayOfTheWeek.Thursday);
                        if (full.daysToRun.Friday) serverPlan.rpo.fullBackupFrequency.weeklyFrequencyDays.Add(DayOfTheWeek.Friday);
                        if (full.daysToRun.Saturday) serverPlan.rpo.fullBackupFrequency.weeklyFrequencyDays.Add(DayOfTheWeek.Saturday);
                    }
                }
                else if ((int)full.freq_type == 4096 || full.freq_type == TMMsgMsg.FreqType.FREQ_MONTHLY)
                {
                    if (full.daysToRun is object)
                    {
                        serverPlan.rpo.fullBackupFrequency.monthlyFrequencyWeekOfMonth = (WeekOfMonth)((int)full.daysToRun.week - 1);
                        serverPlan.rpo.fullBackupFrequency.monthlyFrequencyDayOfTheWeek = (DayOfTheWeek)((int)full.daysToRun.day - 1);
                    }
                }
                else if ((int)full.freq_type == 128)
                {
                    serverPlan.rpo.fullBackupFrequency.yearlyFrequencyWeekOfMonth = (WeekOfMonth)(full.freq_relative_interval - 1);
                    serverPlan.rpo.fullBackupFrequency.yearlyFrequencyDayOfTheWeek = (DayOfTheWeek)(full.freq_interval - 1);
                    serverPlan.rpo.fullBackupFrequency.yearlyFrequencyMonthOfYear = (MonthOfYear)(full.freq_recurrence_factor - 1);
                }
            }
            else serverPlan.rpo.addFullBackup = false;

            // Both windows go through the same two-step conversion: first from operation-window
            // day/time entries to backup-window form, then to the CVModels form.
            serverPlan.rpo.backupWindow = DayAndTimeList_Api_to_CVModels(ConverOperationWindowToBackupWindow(planInfo.operationWindow.dayTime));
            serverPlan.rpo.fullBackupWindow = DayAndTimeList_Api_to_CVModels(ConverOperationWindowToBackupWindow(planInfo.fullOperationWindow.dayTime));

            // Without storage rules, every copy of the plan's single storage becomes a
            // destination. With rules, regionsConfigured is set and the destinations from each
            // rule are appended in rule order.
            if (planInfo.storageRules == null)
            {
                serverPlan.backupDestinations = planInfo.storage.copy.Select(cpy =>
                {

                    PlanBackupDestination backupDestination = GetPlanBackupDestinationFromStoragePolicyCopyInfo(cpy);

                    return backupDestination;

                }).ToList();
            }
            else 
            {
                serverPlan.regionsConfigured = true;
                serverPlan.backupDestinations = new List<PlanBackupDestination>();
                    
                foreach (var rule in planInfo.storageRules.rules)
                {
                    List<PlanBackupDestination> res = rule.storage.copy.Select(cpy =>
                    {

                        PlanBackupDestination backupDestination = GetPlanBackupDestinationFromStoragePolicyCopyInfo(cpy);

                        return backupDestination;

                    }).ToList();

                        
                     // Every destination from a rule is tagged with the rule's first region only;
                     // further regions in the rule are not reflected.
                     res?.ForEach(dest => dest.region = new IdName { id = rule.regions.region[0].regionId, name = rule.regions.region[0].regionName});

                    serverPlan.backupDestinations.AddRange(res);



                }
                    
            }
            
            serverPlan.snapshotOptions = new PlanSnapshotOptions();
            // Snapshot values are copied only when each enclosing "is...Set" flag is true.
            // Otherwise enableBackupCopy and backupCopyRPOMins keep their defaults.
            if (planInfo.issummarySet && planInfo.summary.isaddonsSet && planInfo.summary.addons.issnapSet == true) serverPlan.snapshotOptions.enableBackupCopy = planInfo.summary.addons.snap;
            if (planInfo.issnapInfoSet && planInfo.snapInfo.isbackupCopyRPOSet == true) serverPlan.snapshotOptions.backupCopyRPOMins = planInfo.snapInfo.backupCopyRPO;

            serverPlan.databaseOptions = new ServerPlanDatabaseOptions();
            if (planInfo.database is object)
            {
                serverPlan.databaseOptions.logBackupRPOMins = planInfo.database.rpoInMinutes;
                // Finds the first snapshot-operation subtask in the log schedule and divides its
                // sweepStartTime by 3600, so 7200 gives 2. Any missing link in the chain yields
                // -1. The next line uses the same subtask and falls back to false.
                serverPlan.databaseOptions.commitFrequencyInHours = planInfo.database.scheduleLog?.subTasks?.Where(st => st.subTask.operationType == TMMsgMsg.TaskOperationType.SNAPSHOT_OPERATION_TYPE)?.FirstOrDefault()?.options?.commonOpts?.automaticSchedulePattern?.sweepStartTime / 3600 ?? -1;
                serverPlan.databaseOptions.useDiskCacheForLogBackups = planInfo.database.scheduleLog?.subTasks?.Where(st => st.subTask.operationType == TMMsgMsg.TaskOperationType.SNAPSHOT_OPERATION_TYPE)?.FirstOrDefault()?.options?.commonOpts?.automaticSchedulePattern?.useStorageSpaceFromMA ?? false;
            }
            // The id comes from the argument, not the loaded plan. The name is null when the
            // summary or plan entity is missing.
            serverPlan.plan = new IdName { id = planId, name = planInfo.summary?.plan?.planName };

            return serverPlan;
        }

        /// <summary>
        /// Converts one storage policy copy into a destination. It is used for both plain storage
        /// copies and region rule copies, so both paths produce identical fields.
        /// </summary>
        private PlanBackupDestination GetPlanBackupDestinationFromStoragePolicyCopyInfo(AppMsg.StoragePolicyCopyInfo cpy)
        {
            PlanBackupDestination backupDestination = new PlanBackupDestination();
            backupDestination.planBackupDestination = new IdName { id = cpy.StoragePolicyCopy.copyId, name = cpy.StoragePolicyCopy.copyName };
            // A storage pool is set only when the copy uses a global policy. Any result other than
            // true from IsDeduplicationStorage marks the pool NotDeduplicated.
            if (cpy.useGlobalPolicy is object)
            {
                backupDestination.storagePool = new StoragePool { id = cpy.useGlobalPolicy.storagePolicyId, name = cpy.useGlobalPolicy.storagePolicyName };

                if (IsDeduplicationStorage(new IdName { id = backupDestination.storagePool.id, name = backupDestination.storagePool.name }) == true)
                    backupDestination.storagePool.type = StoragePoolType.Deduplicated;
                else
                    backupDestination.storagePool.type = StoragePoolType.NotDeduplicated;

            }
            // Job-based retention fills snapRecoveryPoints from the job count. In every other
            // case, including missing retention flags, the day count is used instead, so only one
            // of the two fields is set.
            if (cpy.retentionRules.retentionFlags?.jobBasedRetention == AppMsg.FlagEnum.YES_VAL)
                backupDestination.snapRecoveryPoints = cpy.retentionRules.jobs;
            else
                backupDestination.retentionPeriodDays = (int)cpy.retentionRules.retainBackupDataForDays;
            if (cpy.issourceCopySet == true)
            {
                backupDestination.sourceCopy = new IdName{id = cpy.sourceCopy.copyId, name = cpy.sourceCopy.copyName};
            }

            // A start time of -1 is treated as unset and not copied.
            if (cpy.isstartTimeSet == true && cpy.startTime.time != -1)
                backupDestination.backupStartTime = cpy.startTime.time;

            if (cpy.selectiveCopyRules?.isselectiveRuleSet is true)
                backupDestination.backupsToCopy = MapSelectiveRuleToPlanFullBackupType(cpy.selectiveCopyRules.selectiveRule);

            if (cpy.retentionRules.isextendedRetentionRuleOneSet == true)
            {
                backupDestination.firstExtendedRetentionRule = GetPlanRetentionRuleFromExtendedRetentionRule(cpy.retentionRules.extendedRetentionRuleOne);
            }
            if (cpy.retentionRules.isextendedRetentionRuleTwoSet == true)
            {
                backupDestination.secondExtendedRetentionRule = GetPlanRetentionRuleFromExtendedRetentionRule(cpy.retentionRules.extendedRetentionRuleTwo);
            }
            if (cpy.retentionRules.isextendedRetentionRuleThreeSet == true)
            {
                backupDestination.thirdExtendedRetentionRule = GetPlanRetentionRuleFromExtendedRetentionRule(cpy.retentionRules.extendedRetentionRuleThree);
            }

            // useExtendedRetentionRules is raised when any of the three extended rules is present.
            // It is otherwise left at its default.
            if ((cpy.retentionRules.isextendedRetentionRuleOneSet == true || cpy.retentionRules.isextendedRetentionRuleTwoSet == true) || cpy.retentionRules.isextendedRetentionRuleThreeSet == true)
            {
                backupDestination.useExtendedRetentionRules = true;
            }
            // These flags are only ever raised to true here, never written as false.
            if (cpy.isSnapCopy == AppMsg.FlagEnum.YES_VAL) backupDestination.isSnapCopy = true;
            if (cpy.isDefault == AppMsg.FlagEnum.YES_VAL) backupDestination.isDefault = true;
            if (cpy.isMirrorCopy == AppMsg.FlagEnum.YES_VAL) backupDestination.isMirrorCopy = true;
            
            // Both helpers throw when the copy matches none of their cases. Catching here leaves
            // copyType or copyTypeName at its default, so a copy of an unlisted type still yields
            // a destination.
            try
            {
                backupDestination.copyType = GetCopyType(cpy.copyType);
            }
            catch (Exception)
            {

            }

            try
            {
                backupDestination.copyTypeName = GetCopyTypeName(cpy);
            }
            catch (Exception)
            {

            }

            // mappings is assigned only when non-empty, so a copy without mappings leaves the
            // field at its default.
            List<SnapshotCopyMapping> mappings = GetMapping(cpy.StoragePolicyCopy.copyId);
            if (mappings != null && mappings.Count > 0) backupDestination.mappings = mappings;





            return backupDestination;
        }

        /// <summary>
        /// The order of checks matters: the combinations with the default replica flag come first
        /// because the plain array-replica checks would also match them. For example, a mirror copy
        /// with both array-replica and default-replica flags is DefaultMirrorCopy, and without the
        /// default flag it is SnapVaultMirrorCopy. A copy flagged both mirror and snap resolves as
        /// mirror whenever the array-replica flag is set.
        /// </summary>
        private PlanCopyTypeName GetCopyTypeName(AppMsg.StoragePolicyCopyInfo cpy)
        {
            if(cpy.isMirrorCopy == AppMsg.FlagEnum.YES_VAL && cpy.extendedFlags.arrayReplicaCopy == AppMsg.FlagEnum.YES_VAL && cpy.extendedFlags.defaultReplicaCopy == AppMsg.FlagEnum.YES_VAL)
            {
                return PlanCopyTypeName.DefaultMirrorCopy;
            }
            else if (cpy.isSnapCopy == AppMsg.FlagEnum.YES_VAL && cpy.extendedFlags.arrayReplicaCopy == AppMsg.FlagEnum.YES_VAL && cpy.extendedFlags.defaultReplicaCopy == AppMsg.FlagEnum.YES_VAL)
            {
                return PlanCopyTypeName.DefaultSnapRepliCopy;
            }
            else if(cpy.isMirrorCopy == AppMsg.FlagEnum.YES_VAL && cpy.extendedFlags.arrayReplicaCopy == AppMsg.FlagEnum.YES_VAL)
            {
                return PlanCopyTypeName.SnapVaultMirrorCopy;
            }
            else if(cpy.isSnapCopy == AppMsg.FlagEnum.YES_VAL && cpy.extendedFlags.arrayReplicaCopy == AppMsg.FlagEnum.YES_VAL)
            {
                return PlanCopyTypeName.SnapVaultSnapRepliCopy;
            }
            else if(cpy.isSnapCopy == AppMsg.FlagEnum.YES_VAL)
            {
                return PlanCopyTypeName.SnapCopy;
            }
            throw new Exception("No copy type name");
        }

        /// <summary>
        /// Only persistent and snap copy types are mapped; any other value throws, which the caller
        /// swallows.
        /// </summary>
        private PlanCopyType GetCopyType(AppMsg.CopyType cpytype)
        {
            if(cpytype == AppMsg.CopyType.PERSISTENT)
            {
                return PlanCopyType.Normal;
            } 
            else if(cpytype == AppMsg.CopyType.SNAP)
            {
                return PlanCopyType.Snap;
            }
            throw new Exception("No copy type");
        }

        /// <summary>
        /// Collects AWS region mappings first, then VSA array pairs, into one list. It returns an
        /// empty list, never null, when both lookups return null or nothing.
        /// </summary>
        private List<SnapshotCopyMapping> GetMapping(int copyId)
        {
            List<SnapshotCopyMapping> retMapping = new List<SnapshotCopyMapping>();
            // Both lookups run for every copy, each through a new storage handler and the current
            // session's user and locale.
            List<AppMsg.CopyAppRegionMap> awsCopyRegionMapping = new CVWebHandlerStorage().getAWSRegionMapForCopy(this.WebSessionUser.userId, this.WebSessionLocale.localeId, copyId);
            List<AppMsg.MMSMArrayReplicaPair> vsaArrayMapping = new CVWebHandlerStorage().getReplicaPairForCopy(this.WebSessionUser.userId, this.WebSessionLocale.localeId, copyId);

            if (awsCopyRegionMapping != null)
            {
                foreach (var mapping in awsCopyRegionMapping)
                {
                    // AWS mappings carry only region names, with no ids.
                    retMapping.Add(new SnapshotCopyMapping
                    {
                        vendor = SnapshotCopyMappingVendors.Aws,
                        source = new IdName { name = mapping.sourceRegion },
                        target = new IdName { name = mapping.destinationRegion },
                    });
                }
            }

            if (vsaArrayMapping != null)
            {
                foreach (var mapping in vsaArrayMapping)
                {
                    // Array ids are cast to int, so their values must fit in that range.
                    retMapping.Add(new SnapshotCopyMapping
                    {
                        vendor = SnapshotCopyMappingVendors.Vsa,
                        source = new IdName { id = (int)mapping.srcArray.id, name = mapping.srcArray.name },
                        target = new IdName { id = (int)mapping.tgtArray.id, name = mapping.tgtArray.name },
                    });
                }
            }

            return retMapping;

        }

        /// <summary>
        /// Builds the summary sent when a server plan is created. Its RPO is expressed in minutes.
        /// </summary>
        private ApiMsg.PlanSummary GetPlanSummaryFromCreateServerPlan(CreateServerPlan v3Req)
        {
            var planSummary = new ApiMsg.PlanSummary();
            var rpo = 0;
            // An hourly frequency takes precedence over the daily one, for example hourlyFrequency
            // 4 gives 240 minutes. When the request has no RPO or no incremental frequency, the
            // RPO falls back to 1440 minutes.
            if (v3Req.isrpoSet == true && v3Req.rpo.isincrementalBackupFrequencySet == true)
            {
                if (v3Req.rpo.incrementalBackupFrequency.ishourlyFrequencySet == true)
                    rpo = v3Req.rpo.incrementalBackupFrequency.hourlyFrequency * 60;
                else
                    rpo = v3Req.rpo.incrementalBackupFrequency.dailyFrequency * SYN_FULL_CMN_OPTS_SUBNET * 60;
            }
            else
            {
                rpo = 24 * 60;
            }


            planSummary.type = ApiMsg.PlanType.SYNTHETIC_FULL;
            planSummary.subtype = ApiMsg.PlanSubtype.SQL_SERVER;
            planSummary.description = v3Req.planName;
            planSummary.rpoInMinutes = rpo;
            planSummary.plan = new CvEntitiesMsg.PlanEntity { planName = v3Req.planName };
            // Only the parent id and name that the request marks as set are copied, so a parent
            // given by name alone has no id.
            if(v3Req.parentPlan is object)
            {
                planSummary.parent = new CvEntitiesMsg.PlanEntity();
                if (v3Req.parentPlan.isidSet) planSummary.parent.planId = v3Req.parentPlan.id;
                if (v3Req.parentPlan.isnameSet) planSummary.parent.planName = v3Req.parentPlan.name;
            }
            // The owner is always the user of the current web session, not a value from the
            // request.
            planSummary.planOwner = this.WebSessionUser;
            return planSummary;
        }
    }
}
