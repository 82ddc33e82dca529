/*
 * Converts between server plan request models and the storage policy, schedule and inheritance
 * messages used beneath them. A requested backup destination becomes either a plan destination
 * object or a storage policy copy definition, with defaults filled in for anything the request
 * leaves out; copies are created through ProcessMessage and added to the response. Override
 * settings map to and from inheritance rules through three fixed groups of plan entities. Backup
 * windows and operation windows are converted as each other's complement within each weekday, in
 * seconds since midnight. RPO patterns become backup subtasks whose week, day and month fields
 * count from one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.Plan
{
    public partial class CVServerPlanV3 : CVWebHandlerBase
    {
        /// <summary>Property level the server plan is read with.</summary>
        private const int SYN_FULL_CMNOPTS_MIN_BKP_INTERVAL_MINS = (int)AppMsg.ListPropertyLevels.full;

        /// <summary>Property level the server plan is updated with.</summary>
        private const int SYN_FULL_OPTS_DAYS_BETWEEN_BKP = (int)AppMsg.ListPropertyLevels.full;

        /// <summary>Hours a day.</summary>
        private const int SYN_FULL_CMN_OPTS_SUBNET = 24;

        /// <summary>
        /// 86400 seconds. Window times are seconds since midnight and are clipped to the range 0 to
        /// this value.
        /// </summary>
        private const int SECONDS_A_DAY = 24 * 60 * 60;

        /// <summary>The plan entities each override setting of a server plan stands for.</summary>
        private static readonly ApiMsg.PlanEntities[] ContentEntities = { ApiMsg.PlanEntities.Subclient3Content, ApiMsg.PlanEntities.Subclient4Content, ApiMsg.PlanEntities.Subclient5Content };
        /// <summary>
        /// The RPO override setting stands for the Schedule entity alone.
        /// </summary>
        private static readonly ApiMsg.PlanEntities[] RpoEntities = { ApiMsg.PlanEntities.Schedule };
        /// <summary>
        /// Both entities are always added or removed together, so enforcing the destination
        /// enforces Storage and StorageRules at once.
        /// </summary>
        private static readonly ApiMsg.PlanEntities[] DestinationEntities = { ApiMsg.PlanEntities.Storage, ApiMsg.PlanEntities.StorageRules };

        /// <summary>
        /// The service is fetched again on every access, not stored.
        /// </summary>
        private IPlanDbContext PlanDBCtx => GetService<IPlanDbContext>();

        /// <summary>
        /// Whether a storage pool, given by id (else by name), deduplicates; null when there is no
        /// such pool.
        /// </summary>
        private bool? IsDeduplicationStorage(CVModelsMsg.IdName storagePool)
        {
            if (storagePool == null)
            {
                return null;
            }
            // With an id above 0 the lookup is by id and the name is ignored; otherwise it is by
            // name, so {id 0, name "P"} looks up "P". A pool that is not found gives null through
            // ?.
            return PlanDBCtx.GetStoragePool(storagePool.id, storagePool.id > 0 ? null : storagePool.name)?.isDeduplicated;
        }

        /// <summary>
        /// Has the CommServe create the copy, and adds it to the destinations created. A refusal is
        /// thrown.
        /// </summary>
        private void CreateStoragePolicyForBackupDestination(AppMsg.CreateStoragePolicyCopyReq createStoragePolicyCopyReq, ref CVModelsMsg.PlanBackupDestinationResp backupDestinationResp)
        {
            var response = ProcessMessage<AppMsg.CreateStoragePolicyCopyResp>(createStoragePolicyCopyReq, true, -1, -1, nameof(CreateStoragePolicyForBackupDestination));
            // A null response or a null error counts as success. In that case the copy is still
            // recorded, with id 0 and the requested name.
            if ((response?.error?.errorCode ?? 0) != 0)
            {
                Logger.Write(Severity.Error, $"Creating copy [{createStoragePolicyCopyReq.copyName}] failed: [{response.error.errorCode}:{response.error.errorMessage}]", nameof(CreateStoragePolicyForBackupDestination));
                throw new HandlerException(HandlerError.UnderlyingService, response.error.errorCode, response.error.errorMessage ?? "Copy creation failed", null, nameof(CreateStoragePolicyForBackupDestination));
            }

            if (backupDestinationResp.planBackupDestination == null)
            {
                backupDestinationResp.planBackupDestination = new List<CVModelsMsg.IdName>();
            }
            backupDestinationResp.planBackupDestination.Add(new CVModelsMsg.IdName
            {
                id = response?.storagePolicyCopy?.copyId ?? 0,
                name = response?.storagePolicyCopy?.copyName ?? createStoragePolicyCopyReq.copyName
            });
        }

        /// <summary>
        /// The plan destination a requested destination describes: only what the request gives is
        /// set.
        /// </summary>
        private CVModelsMsg.PlanBackupDestination GetPlanBackupDestinationObject(CVModelsMsg.CreatePlanBackupDestination destination)
        {
            var backupDestination = new CVModelsMsg.PlanBackupDestination
            {
                planBackupDestination = new CVModelsMsg.IdName { name = destination.backupDestinationName }
            };
            // The pool is copied only when it is flagged and not null; its id and name are then
            // copied separately, each by its own flag.
            if (destination.isstoragePoolSet && destination.storagePool != null)
            {
                backupDestination.storagePool = new CVModelsMsg.StoragePool();
                if (destination.storagePool.isidSet) backupDestination.storagePool.id = destination.storagePool.id;
                if (destination.storagePool.isnameSet) backupDestination.storagePool.name = destination.storagePool.name;
            }
            if (destination.isretentionPeriodDaysSet) backupDestination.retentionPeriodDays = destination.retentionPeriodDays;
            if (destination.issnapRecoveryPointsSet) backupDestination.snapRecoveryPoints = destination.snapRecoveryPoints;
            if (destination.issourceCopySet) backupDestination.sourceCopy = destination.sourceCopy;
            if (destination.isbackupStartTimeSet) backupDestination.backupStartTime = destination.backupStartTime;
            if (destination.isbackupsToCopySet) backupDestination.backupsToCopy = destination.backupsToCopy;
            if (destination.isuseExtendedRetentionRulesSet) backupDestination.useExtendedRetentionRules = destination.useExtendedRetentionRules;
            if (destination.isfirstExtendedRetentionRuleSet) backupDestination.firstExtendedRetentionRule = destination.firstExtendedRetentionRule;
            if (destination.issecondExtendedRetentionRuleSet) backupDestination.secondExtendedRetentionRule = destination.secondExtendedRetentionRule;
            if (destination.isthirdExtendedRetentionRuleSet) backupDestination.thirdExtendedRetentionRule = destination.thirdExtendedRetentionRule;
            if (destination.isisSnapCopySet) backupDestination.isSnapCopy = destination.isSnapCopy;
            if (destination.isisMirrorCopySet) backupDestination.isMirrorCopy = destination.isMirrorCopy;
            if (destination.iscopyTypeNameSet) backupDestination.copyTypeName = destination.copyTypeName;
            if (destination.ismappingsSet) backupDestination.mappings = destination.mappings;
            return backupDestination;
        }

        /// <summary>
        /// The copy of a new storage rule a requested destination describes: 30 days and one
        /// cycle unless days are given, all backups unless a kind of full backup is chosen, and
        /// the pool used through the dedup store or as a global policy.
        /// </summary>
        private AppMsg.StoragePolicyCopyInfo GetStorageCopyPolicyInfoFromCreateBackupDestination(CVModelsMsg.CreatePlanBackupDestination destination, bool isDeduplicationStorage)
        {
            // Beyond the defaults in the summary, DASH full is always enabled and archiver
            // retention is -1. A start time of 0 counts as not given, so the current time is used.
            // For example, 7 days with WEEKLYFULLS gives a SELECTIVE copy that keeps 7 days and 1
            // cycle, using WEEKLY_FULLS.
            var copyInfo = new AppMsg.StoragePolicyCopyInfo
            {
                copyName = destination.backupDestinationName,
                StoragePolicyCopy = new CvEntitiesMsg.StoragePolicyCopyEntity { copyName = destination.backupDestinationName },
                useGlobalPolicy = new CvEntitiesMsg.StoragePolicyEntity(),
                dedupeFlags = new AppMsg.DedupeFlags { enableDASHFull = AppMsg.FlagEnum.YES },
                extendedFlags = new AppMsg.StoragePolicyCopyExtendedFlags(),
                retentionRules = new AppMsg.RetentionRules
                {
                    retentionFlags = new AppMsg.RetentionFlags { enableDataAging = AppMsg.FlagEnum.YES },
                    retainBackupDataForDays = destination.isretentionPeriodDaysSet ? destination.retentionPeriodDays : 30,
                    retainBackupDataForCycles = 1,
                    retainArchiverDataForDays = -1L
                },
                copyType = AppMsg.CopyType.ALLDATA,
                startTime = new CvEntitiesMsg.CVDate { time = destination.isbackupStartTimeSet && destination.backupStartTime != 0 ? destination.backupStartTime : DateTime.Now.ToUnixTime() }
            };

            // The pool is set as the global policy by id, by name, or both, depending on which of
            // them the request flags.
            if (destination.storagePool?.isidSet == true) copyInfo.useGlobalPolicy.storagePolicyId = destination.storagePool.id;
            if (destination.storagePool?.isnameSet == true) copyInfo.useGlobalPolicy.storagePolicyName = destination.storagePool.name;

            // The caller passes the pool's dedup status. IsDeduplicationStorage returns null for a
            // missing pool, so the caller has to choose a value for that case.
            if (isDeduplicationStorage)
            {
                copyInfo.dedupeFlags.enableDeduplication = AppMsg.FlagEnum.YES;
                copyInfo.dedupeFlags.useGlobalDedupStore = AppMsg.FlagEnum.YES;
            }
            else
            {
                copyInfo.extendedFlags.useGlobalStoragePolicy = AppMsg.FlagEnum.YES;
            }

            // When the backups to copy are unset or set to ALLFULLS, the copy type stays ALLDATA.
            // Otherwise the copy is selective, with weeks starting on Sunday, months starting on
            // day 1, and days starting at 12:00 AM.
            if (destination.isbackupsToCopySet && destination.backupsToCopy != CVModelsMsg.PlanFullBackupType.ALLFULLS)
            {
                copyInfo.copyType = AppMsg.CopyType.SELECTIVE;
                copyInfo.selectiveCopyRules = new AppMsg.SelectiveCopyRules
                {
                    weekDayStartsOn = AppMsg.DayOfTheWeek.SUNDAY,
                    monthStartsOn = 1,
                    selectiveRule = MapPlanFullBackupTypeToSelectiveRule(destination.backupsToCopy),
                    dayStartsAt = new AppMsg.DayStartsAt
                    {
                        amOrPm = AppMsg.AmOrPm.AM,
                        dayStartsHoursMinutes = new AppMsg.HoursMinutesSeconds { hours = 12, minutes = 0, seconds = 0 }
                    }
                };
            }

            // Extended rules apply when the flag is missing or true. Only an explicit false skips
            // them, so rules sent without the flag are still used.
            if (!destination.isuseExtendedRetentionRulesSet || destination.useExtendedRetentionRules)
            {
                if (destination.isfirstExtendedRetentionRuleSet) copyInfo.retentionRules.extendedRetentionRuleOne = GetExtendedRetentionRuleFromPlanRetentionRule(destination.firstExtendedRetentionRule);
                if (destination.issecondExtendedRetentionRuleSet) copyInfo.retentionRules.extendedRetentionRuleTwo = GetExtendedRetentionRuleFromPlanRetentionRule(destination.secondExtendedRetentionRule);
                if (destination.isthirdExtendedRetentionRuleSet) copyInfo.retentionRules.extendedRetentionRuleThree = GetExtendedRetentionRuleFromPlanRetentionRule(destination.thirdExtendedRetentionRule);
            }

            if (destination.issourceCopySet && destination.sourceCopy != null)
            {
                copyInfo.sourceCopy = new CvEntitiesMsg.StoragePolicyCopyEntity();
                if (destination.sourceCopy.isidSet) copyInfo.sourceCopy.copyId = destination.sourceCopy.id;
                if (destination.sourceCopy.isnameSet) copyInfo.sourceCopy.copyName = destination.sourceCopy.name;
            }
            // Snap and mirror are set to YES only when flagged and true; a false value leaves the
            // default in place.
            if (destination.isisSnapCopySet && destination.isSnapCopy) copyInfo.isSnapCopy = AppMsg.FlagEnum.YES;
            if (destination.isisMirrorCopySet && destination.isMirrorCopy) copyInfo.isMirrorCopy = AppMsg.FlagEnum.YES;

            return copyInfo;
        }

        /// <summary>An enabled extended retention rule; an infinite one keeps no end in days.</summary>
        private AppMsg.ExtendedRetentionRule GetExtendedRetentionRuleFromPlanRetentionRule(CVModelsMsg.PlanRetentionRule rule)
        {
            // An infinite rule gets endDays -1 whatever its days say, while a finite 90-day rule
            // gets 90. A type outside the mapped ones becomes ALL_FULLS.
            return new AppMsg.ExtendedRetentionRule
            {
                isEnabled = AppMsg.FlagEnum.YES,
                isInfiniteRetention = rule.isInfiniteRetention ? AppMsg.FlagEnum.YES : AppMsg.FlagEnum.NO,
                endDays = rule.isInfiniteRetention ? -1 : rule.retentionPeriodDays,
                rule = MapPlanFullBackupTypeToSelectiveRule(rule.type)
            };
        }

        private CVModelsMsg.PlanRetentionRule GetPlanRetentionRuleFromExtendedRetentionRule(AppMsg.ExtendedRetentionRule rule)
        {
            var planRule = new CVModelsMsg.PlanRetentionRule
            {
                type = MapSelectiveRuleToPlanFullBackupType(rule.rule),
                isInfiniteRetention = rule.isInfiniteRetention == AppMsg.FlagEnum.YES
            };
            // For an infinite rule, retentionPeriodDays keeps its default, so the -1 stored in
            // endDays does not come back into the plan rule.
            if (!planRule.isInfiniteRetention)
            {
                planRule.retentionPeriodDays = rule.endDays;
            }
            return planRule;
        }

        /// <summary>
        /// ALLFULLS and any unlisted value both give ALL_FULLS. The seven listed values map one to
        /// one onto MapSelectiveRuleToPlanFullBackupType.
        /// </summary>
        private AppMsg.SelectiveRule MapPlanFullBackupTypeToSelectiveRule(CVModelsMsg.PlanFullBackupType backupType)
        {
            switch (backupType)
            {
                case CVModelsMsg.PlanFullBackupType.HOURLYFULLS: return AppMsg.SelectiveRule.HOURLY_FULLS;
                case CVModelsMsg.PlanFullBackupType.DAILYFULLS: return AppMsg.SelectiveRule.DAILY_FULLS;
                case CVModelsMsg.PlanFullBackupType.WEEKLYFULLS: return AppMsg.SelectiveRule.WEEKLY_FULLS;
                case CVModelsMsg.PlanFullBackupType.MONTHLYFULLS: return AppMsg.SelectiveRule.MONTHLY_FULLS;
                case CVModelsMsg.PlanFullBackupType.QUARTERLYFULLS: return AppMsg.SelectiveRule.QUARTERLY_FULLS;
                case CVModelsMsg.PlanFullBackupType.HALFYEARLYFULLS: return AppMsg.SelectiveRule.HALF_YEARLY_FULLS;
                case CVModelsMsg.PlanFullBackupType.YEARLYFULLS: return AppMsg.SelectiveRule.YEARLY_FULLS;
                default: return AppMsg.SelectiveRule.ALL_FULLS;
            }
        }

        /// <summary>
        /// The inverse of MapPlanFullBackupTypeToSelectiveRule; any unlisted rule becomes ALLFULLS.
        /// </summary>
        private CVModelsMsg.PlanFullBackupType MapSelectiveRuleToPlanFullBackupType(AppMsg.SelectiveRule selectiveRule)
        {
            switch (selectiveRule)
            {
                case AppMsg.SelectiveRule.HOURLY_FULLS: return CVModelsMsg.PlanFullBackupType.HOURLYFULLS;
                case AppMsg.SelectiveRule.DAILY_FULLS: return CVModelsMsg.PlanFullBackupType.DAILYFULLS;
                case AppMsg.SelectiveRule.WEEKLY_FULLS: return CVModelsMsg.PlanFullBackupType.WEEKLYFULLS;
                case AppMsg.SelectiveRule.MONTHLY_FULLS: return CVModelsMsg.PlanFullBackupType.MONTHLYFULLS;
                case AppMsg.SelectiveRule.QUARTERLY_FULLS: return CVModelsMsg.PlanFullBackupType.QUARTERLYFULLS;
                case AppMsg.SelectiveRule.HALF_YEARLY_FULLS: return CVModelsMsg.PlanFullBackupType.HALFYEARLYFULLS;
                case AppMsg.SelectiveRule.YEARLY_FULLS: return CVModelsMsg.PlanFullBackupType.YEARLYFULLS;
                default: return CVModelsMsg.PlanFullBackupType.ALLFULLS;
            }
        }

        /// <summary>
        /// A part the plan enforces may not be overridden by a derived plan, a private part must
        /// be, and any other may be.
        /// </summary>
        private CVModelsMsg.PlanOverrideSettings GetOverrideSettingsFromInheritanceRules(ApiMsg.InheritanceRules inheritance)
        {
            CVModelsMsg.PlanOverrideType OverrideOf(ApiMsg.PlanEntities[] entities)
            {
                // Enforced is checked before private, so a group listed in both gives NOT_ALLOWED.
                // One listed entity is enough to match a group: enforcing only Subclient4Content
                // makes backupContent NOT_ALLOWED. Null inheritance makes every setting OPTIONAL.
                if (inheritance?.enforcedEntities?.Any(entities.Contains) == true) return CVModelsMsg.PlanOverrideType.NOT_ALLOWED;
                if (inheritance?.privateEntities?.Any(entities.Contains) == true) return CVModelsMsg.PlanOverrideType.MUST;
                return CVModelsMsg.PlanOverrideType.OPTIONAL;
            }

            return new CVModelsMsg.PlanOverrideSettings
            {
                backupContent = OverrideOf(ContentEntities),
                rpo = OverrideOf(RpoEntities),
                backupDestination = OverrideOf(DestinationEntities)
            };
        }

        /// <summary>
        /// The plan's inheritance rules with the override settings the request gives applied;
        /// a list left empty is null. allowPlanOverride, when given, unseals or seals the plan.
        /// </summary>
        private ApiMsg.InheritanceRules GetInheritanceFromUpdateServerPlan(CVModelsMsg.UpdateServerPlan plan, ApiMsg.PlanInfo planInfo)
        {
            // The lists are copied, so the edits below do not change the plan's own inheritance
            // lists.
            var enforced = planInfo.inheritance?.enforcedEntities?.ToList() ?? new List<ApiMsg.PlanEntities>();
            var privateEntities = planInfo.inheritance?.privateEntities?.ToList() ?? new List<ApiMsg.PlanEntities>();

            void Apply(bool isSet, CVModelsMsg.PlanOverrideType overrideType, ApiMsg.PlanEntities[] entities)
            {
                if (!isSet)
                {
                    return;
                }
                // The group is removed from both lists before it is added again, so a new setting
                // replaces the old one, and OPTIONAL leaves the group in neither list. For
                // example, content that was MUST and is now NOT_ALLOWED moves all three content
                // entities from the private list to the enforced list.
                enforced.RemoveAll(entities.Contains);
                privateEntities.RemoveAll(entities.Contains);
                if (overrideType == CVModelsMsg.PlanOverrideType.NOT_ALLOWED) enforced.AddRange(entities);
                if (overrideType == CVModelsMsg.PlanOverrideType.MUST) privateEntities.AddRange(entities);
            }

            var settings = plan.overrideSettings;
            if (settings != null)
            {
                Apply(settings.isbackupContentSet, settings.backupContent, ContentEntities);
                Apply(settings.isrpoSet, settings.rpo, RpoEntities);
                Apply(settings.isbackupDestinationSet, settings.backupDestination, DestinationEntities);
            }

            return new ApiMsg.InheritanceRules
            {
                isSealed = plan.isallowPlanOverrideSet ? !plan.allowPlanOverride : (planInfo.inheritance?.isSealed ?? false),
                enforcedEntities = enforced.Count > 0 ? enforced : null,
                privateEntities = privateEntities.Count > 0 ? privateEntities : null
            };
        }

        /// <summary>
        /// The times backups may run: on each day, what the operation window (the times they may
        /// not) leaves free. Days with the same free times are given together.
        /// </summary>
        private List<ApiMsg.DayAndTime> ConverOperationWindowToBackupWindow(List<ApiMsg.DayAndTime> operationWindow)
        {
            // A null or empty operation window blocks nothing, so every day comes back free from 0
            // to 86400 in a single entry.
            return ComplementOfWindow(operationWindow);
        }

        /// <summary>
        /// The operation window that lets backups run only in the backup window given. An empty
        /// backup window sets no bound, and so gives an empty operation window.
        /// </summary>
        private List<ApiMsg.DayAndTime> ConvertBackupWindowToOperationWindow(List<ApiMsg.DayAndTime> backupWindow)
        {
            // Without this guard, the complement of an empty backup window would block the whole
            // week.
            if (backupWindow == null || backupWindow.Count == 0)
            {
                return new List<ApiMsg.DayAndTime>();
            }
            return ComplementOfWindow(backupWindow);
        }

        /// <summary>The times of each day of the week that the window does not hold.</summary>
        private static List<ApiMsg.DayAndTime> ComplementOfWindow(List<ApiMsg.DayAndTime> window)
        {
            var free = new List<(AppMsg.DayOfTheWeek day, int start, int end)>();
            foreach (AppMsg.DayOfTheWeek day in Enum.GetValues(typeof(AppMsg.DayOfTheWeek)))
            {
                // An entry applies to each day it lists. Its times are clipped to 0 to 86400,
                // entries that become empty or inverted are dropped, and the rest are sorted by
                // start.
                var taken = (window ?? new List<ApiMsg.DayAndTime>())
                    .Where(w => w.dayOfWeek != null && w.dayOfWeek.Contains(day))
                    .Select(w => (start: Math.Max(0, w.startTime), end: Math.Min(SECONDS_A_DAY, w.endTime)))
                    .Where(w => w.end > w.start)
                    .OrderBy(w => w.start);
                int from = 0;
                // from marks where the covered time ends; a gap before the next entry is free, and
                // taking the Max merges overlaps. For example, taken 3600–7200 and 5400–10800
                // leave 0–3600 and 10800–86400 free.
                foreach (var (start, end) in taken)
                {
                    if (start > from) free.Add((day, from, start));
                    from = Math.Max(from, end);
                }
                if (from < SECONDS_A_DAY) free.Add((day, from, SECONDS_A_DAY));
            }

            // Days with exactly the same free range are merged, ordered by start and then by
            // earliest day. For example, Monday and Tuesday both free from 0 to 3600 give one
            // entry listing both days.
            return free.GroupBy(f => (f.start, f.end))
                .OrderBy(g => g.Key.start).ThenBy(g => g.Min(f => f.day))
                .Select(g => new ApiMsg.DayAndTime { dayOfWeek = g.Select(f => f.day).ToList(), startTime = g.Key.start, endTime = g.Key.end })
                .ToList();
        }

        private List<CVModelsMsg.DayAndTime> DayAndTimeList_Api_to_CVModels(List<ApiMsg.DayAndTime> dayAndTimeList)
        {
            // Days are converted by numeric value, so the two DayOfTheWeek enums must use the same
            // numbering. A null list gives null.
            return dayAndTimeList?.Select(dt => new CVModelsMsg.DayAndTime
            {
                dayOfWeek = dt.dayOfWeek?.Select(day => (CVModelsMsg.DayOfTheWeek)(int)day).ToList(),
                startTime = dt.startTime,
                endTime = dt.endTime
            }).ToList();
        }

        /// <summary>
        /// The same numeric mapping in the other direction; a null list or null day list stays
        /// null.
        /// </summary>
        private List<ApiMsg.DayAndTime> DayAndTimeList_CVModels_to_Api(List<CVModelsMsg.DayAndTime> dayAndTimeList)
        {
            return dayAndTimeList?.Select(dt => new ApiMsg.DayAndTime
            {
                dayOfWeek = dt.dayOfWeek?.Select(day => (AppMsg.DayOfTheWeek)(int)day).ToList(),
                startTime = dt.startTime,
                endTime = dt.endTime
            }).ToList();
        }

        /// <summary>
        /// The schedule a server plan's RPO asks for: an incremental subtask, and a full one when
        /// full backups are added.
        /// </summary>
        private TMMsgMsg.TaskInfo GetScheduleTaskInfoFromV3Plan(CVModelsMsg.ServerBackupPlanRPO rpo)
        {
            // When neither frequency is given, the task has no subtasks.
            var taskInfo = new TMMsgMsg.TaskInfo
            {
                task = new CvEntitiesMsg.TaskEntity(),
                subTasks = new List<TMMsgMsg.SubTaskInfo>()
            };
            if (rpo.isincrementalBackupFrequencySet && rpo.incrementalBackupFrequency != null)
            {
                taskInfo.subTasks.Add(GetBackupSubTask(rpo.incrementalBackupFrequency, TMMsgMsg.BackupLevel.INCREMENTAL));
            }
            // A full subtask needs addFullBackup to be both set and true, and a frequency pattern
            // to be present.
            if (rpo.isaddFullBackupSet && rpo.addFullBackup && rpo.fullBackupFrequency != null)
            {
                taskInfo.subTasks.Add(GetBackupSubTask(rpo.fullBackupFrequency, TMMsgMsg.BackupLevel.FULL));
            }
            return taskInfo;
        }

        /// <summary>
        /// A backup subtask running at the pattern given: minutes and hours are an interval in
        /// minutes (freq_type 4096), the yearly pattern by week, day and month is freq_type 128;
        /// weeks, days and months of the schedule count from one.
        /// </summary>
        private static TMMsgMsg.SubTaskInfo GetBackupSubTask(CVModelsMsg.PlanPattern planPattern, TMMsgMsg.BackupLevel backupLevel)
        {
            var pattern = new TMMsgMsg.Pattern();
            // The first flagged field wins, in the order: minutes, hours, daily, weekly, monthly,
            // yearly relative, yearly by day. For example, hourlyFrequency 4 gives an interval of
            // 240 minutes.
            if (planPattern.isminuteFrequencySet)
            {
                pattern.freq_type = TMMsgMsg.FreqType.FREQ_CONTINUOUS;
                pattern.freq_interval = planPattern.minuteFrequency;
            }
            else if (planPattern.ishourlyFrequencySet)
            {
                pattern.freq_type = TMMsgMsg.FreqType.FREQ_CONTINUOUS;
                pattern.freq_interval = planPattern.hourlyFrequency * 60;
            }
            else if (planPattern.isdailyFrequencySet)
            {
                pattern.freq_type = TMMsgMsg.FreqType.FREQ_DAILY;
                pattern.freq_recurrence_factor = planPattern.dailyFrequency;
            }
            else if (planPattern.isweeklyFrequencySet)
            {
                // A null day list leaves every weekday off.
                var days = planPattern.weeklyFrequencyDays ?? new List<CVModelsMsg.DayOfTheWeek>();
                pattern.freq_type = TMMsgMsg.FreqType.FREQ_WEEKLY;
                pattern.freq_recurrence_factor = planPattern.weeklyFrequency;
                pattern.daysToRun = new TMMsgMsg.DaysToRun
                {
                    Sunday = days.Contains(CVModelsMsg.DayOfTheWeek.Sunday),
                    Monday = days.Contains(CVModelsMsg.DayOfTheWeek.Monday),
                    Tuesday = days.Contains(CVModelsMsg.DayOfTheWeek.Tuesday),
                    Wednesday = days.Contains(CVModelsMsg.DayOfTheWeek.Wednesday),
                    Thursday = days.Contains(CVModelsMsg.DayOfTheWeek.Thursday),
                    Friday = days.Contains(CVModelsMsg.DayOfTheWeek.Friday),
                    Saturday = days.Contains(CVModelsMsg.DayOfTheWeek.Saturday)
                };
            }
            else if (planPattern.ismonthlyFrequencyWeekOfMonthSet || planPattern.ismonthlyFrequencyDayOfTheWeekSet)
            {
                // One is added to each enum value, so a week or day valued 0 is sent as 1. No
                // recurrence factor is set for monthly patterns.
                pattern.freq_type = TMMsgMsg.FreqType.FREQ_MONTHLY;
                pattern.daysToRun = new TMMsgMsg.DaysToRun
                {
                    week = (TMMsgMsg.RelativeWeek)((int)planPattern.monthlyFrequencyWeekOfMonth + 1),
                    day = (TMMsgMsg.RelativeDay)((int)planPattern.monthlyFrequencyDayOfTheWeek + 1)
                };
            }
            else if (planPattern.isyearlyFrequencyWeekOfMonthSet || planPattern.isyearlyFrequencyDayOfTheWeekSet)
            {
                // The week goes into the relative interval, the day into the interval and the
                // month into the recurrence factor, each with one added.
                pattern.freq_type = TMMsgMsg.FreqType.FREQ_YEARLY_RELATIVE;
                pattern.freq_relative_interval = (int)planPattern.yearlyFrequencyWeekOfMonth + 1;
                pattern.freq_interval = (int)planPattern.yearlyFrequencyDayOfTheWeek + 1;
                pattern.freq_recurrence_factor = (int)planPattern.yearlyFrequencyMonthOfYear + 1;
            }
            else if (planPattern.isyearlyFrequencyDayOfMonthSet)
            {
                // The day of the month is passed unchanged; only the month has one added.
                pattern.freq_type = TMMsgMsg.FreqType.FREQ_YEARLY;
                pattern.freq_interval = planPattern.yearlyFrequencyDayOfMonth;
                pattern.freq_recurrence_factor = (int)planPattern.yearlyFrequencyMonthOfYear + 1;
            }
            // The start time is applied whatever the pattern type. When no frequency field is
            // flagged, the pattern keeps its default values.
            if (planPattern.isstartTimeSet)
            {
                pattern.active_start_time = planPattern.startTime;
            }

            // Every subtask is a backup operation at the level the caller gives.
            return new TMMsgMsg.SubTaskInfo
            {
                subTask = new TMMsgMsg.SubTask { operationType = TMMsgMsg.TaskOperationType.BACKUP_OPERATION_TYPE },
                pattern = pattern,
                options = new TMMsgMsg.JobOption { backupOpts = new TMMsgMsg.BackupOpts { backupLevel = backupLevel } }
            };
        }
    }

    internal static class DateTimeExtensions
    {
        /// <summary>The time in seconds since 1970 (UTC).</summary>
        public static long ToUnixTime(this DateTime dateTime)
        {
            // DateTimeOffset treats Local and Unspecified values as local time, so DateTime.Now
            // gives the current UTC seconds.
            return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
        }
    }
}
