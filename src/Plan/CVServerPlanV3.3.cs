/*
 * Applies a partial update to an existing server plan, acting only on the request sections whose
 * is...Set flags are true. It reads the plan's current state once. That state supplies subtask
 * IDs, windows, inheritance, subclient IDs, the log schedule and storage for the later steps. Some
 * changes are sent immediately as they are reached: schedule task modifications, subclient content
 * updates run in parallel, snap add-on toggles and the log schedule task. Plan-level changes are
 * folded into one UpdatePlanReq that is created on first need and sent once at the end. The two
 * static helpers turn stored subclient content into included and excluded path lists and build the
 * overwrite request for one subclient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Severity = GALLANIX.WebServer.Services.Severity;
using System.Net;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.Plan
{
    public partial class CVServerPlanV3 : CVWebHandlerBase
    {
        /// <summary>
        /// Sections run in a fixed order and errors surface only as exceptions, so a throw in a
        /// later section leaves earlier direct calls applied while the unified request is never
        /// sent.
        /// </summary>
        public CVModelsMsg.GenericResp UpdateServerPlan(CVModelsMsg.UpdateServerPlan plan, int planId)
        {
            /* First do a GetPlan to get the before state of the plan */
            ApiMsg.GenericResp getPlanResp = new ApiMsg.GenericResp();

            // This is the before state that every later section reads; getPlanResp is passed by
            // ref and is not inspected afterwards in this method.
            ApiMsg.PlanInfo planInfo = new CVEdgePlanV2().GetPlanObject(planId, ApiMsg.PlanClass.VIRTUAL, ApiMsg.PlanType.DATA_PROTECTION, ApiMsg.PlanSubtype.LAPTOP, (AppMsg.ListPropertyLevels)SYN_FULL_CMNOPTS_MIN_BKP_INTERVAL_MINS, ref getPlanResp, -1, -1, 0);

            /* Plan level changes are collected into one unified request */
            ApiMsg.UpdatePlanReq updatePlanReq = null;

            // A rename needs both the flag and a non-empty name; an empty or null name is skipped
            // silently rather than rejected.
            if (plan.isnewNameSet && !string.IsNullOrEmpty(plan.newName))
            {
                // Each section creates the request, its summary and its plan entity only when they
                // are missing, so all sections add to the same object whatever their order.
                if (updatePlanReq == null) updatePlanReq = new ApiMsg.UpdatePlanReq();

                if (updatePlanReq.summary == null) updatePlanReq.summary = new ApiMsg.PlanSummary();

                if (updatePlanReq.summary.plan == null) updatePlanReq.summary.plan = new CvEntitiesMsg.PlanEntity();

                updatePlanReq.summary.plan.planName = plan.newName;

                // The planId is stamped by every section that touches the summary, so the final
                // UpdatePlan targets this plan whichever section ran first.
                updatePlanReq.summary.plan.planId = planId;
            }

            if (plan.isrpoSet)
            {
                Logger.Write(Severity.Info, "Updating plan rpo information");

                // The current schedule task ID is reused so that ModifyTask changes the plan's
                // existing task instead of describing a new one.
                uint scheduleTaskId = planInfo.schedule.task.taskId;

                // A fresh TaskInfo is built from the requested RPO; its subtasks are then matched
                // against the current ones by backup level.
                TMMsgMsg.TaskInfo scheduleTask = GetScheduleTaskInfoFromV3Plan(plan.rpo);

                TMMsgMsg.ModifyTaskReq modifyScheduleReq = new TMMsgMsg.ModifyTaskReq { taskInfo = new TMMsgMsg.TaskInfo() };

                scheduleTask.task.taskId = scheduleTaskId;

                // The new incremental subtask takes the existing subtask and pattern IDs so it
                // replaces that subtask in place; with no current incremental subtask it gets -1
                // and 0.
                TMMsgMsg.SubTaskInfo incrementalSubTask = scheduleTask.subTasks.FirstOrDefault(st => st.options.backupOpts.backupLevel == TMMsgMsg.BackupLevel.INCREMENTAL);

                if (incrementalSubTask != null)
                {
                    TMMsgMsg.SubTaskInfo existingIncremental = planInfo.schedule.subTasks.FirstOrDefault(st => st.options.backupOpts.backupLevel == TMMsgMsg.BackupLevel.INCREMENTAL);

                    incrementalSubTask.subTask.subTaskId = existingIncremental?.subTask.subTaskId ?? -1;

                    incrementalSubTask.pattern.patternId = existingIncremental?.pattern.patternId ?? 0;
                }
                else
                {
                    // When the new RPO builds no incremental subtask, the current one, if any, is
                    // copied in so the modify request still carries it.
                    scheduleTask.subTasks.AddRange(planInfo.schedule.subTasks.Where(st => st.options.backupOpts.backupLevel == TMMsgMsg.BackupLevel.INCREMENTAL).Take(1));
                }

                // Synthetic full subtasks are matched the same way as incremental ones, by level,
                // with -1 and 0 when none exists yet.
                TMMsgMsg.SubTaskInfo synthFullSubTask = scheduleTask.subTasks.FirstOrDefault(st => st.options.backupOpts.backupLevel == TMMsgMsg.BackupLevel.SYNTHETIC_FULL);

                if (synthFullSubTask != null)
                {
                    TMMsgMsg.SubTaskInfo existingSynthFull = planInfo.schedule.subTasks.FirstOrDefault(st => st.options.backupOpts.backupLevel == TMMsgMsg.BackupLevel.SYNTHETIC_FULL);

                    synthFullSubTask.subTask.subTaskId = existingSynthFull?.subTask.subTaskId ?? -1;

                    synthFullSubTask.pattern.patternId = existingSynthFull?.pattern.patternId ?? 0;
                }
                else
                {
                    scheduleTask.subTasks.AddRange(planInfo.schedule.subTasks.Where(st => st.options.backupOpts.backupLevel == TMMsgMsg.BackupLevel.SYNTHETIC_FULL).Take(1));
                }

                // The full subtask is reconciled only when addFullBackup is explicitly true;
                // otherwise whatever the RPO conversion produced is sent unchanged.
                if (plan.rpo.isaddFullBackupSet && plan.rpo.addFullBackup)
                {
                    TMMsgMsg.SubTaskInfo fullSubTask = scheduleTask.subTasks.FirstOrDefault(st => st.options.backupOpts.backupLevel == TMMsgMsg.BackupLevel.FULL);

                    if (fullSubTask != null)
                    {
                        TMMsgMsg.SubTaskInfo existingFull = planInfo.schedule.subTasks.FirstOrDefault(st => st.options.backupOpts.backupLevel == TMMsgMsg.BackupLevel.FULL);

                        // Unlike the other levels, IDs are copied only when the current full
                        // subtask has its subTaskId set; otherwise the new subtask keeps its own
                        // IDs.
                        if (existingFull?.subTask.issubTaskIdSet ?? false)
                        {
                            fullSubTask.subTask.subTaskId = existingFull.subTask.subTaskId;

                            fullSubTask.pattern.patternId = existingFull.pattern.patternId;
                        }
                    }
                    else
                    {
                        scheduleTask.subTasks.AddRange(planInfo.schedule.subTasks.Where(st => st.options.backupOpts.backupLevel == TMMsgMsg.BackupLevel.FULL).Take(1));
                    }
                }

                // The empty taskInfo created with the request is replaced here by the reconciled
                // task.
                modifyScheduleReq.taskInfo = scheduleTask;

                // The schedule change is sent at once, outside the unified request, and its
                // response is not examined here.
                new CVWebHandlerTask().ModifyTask(modifyScheduleReq, WebSessionUser.userId, WebSessionLocale.localeId);

                // Window updates are nested inside the RPO section, so window fields sent without
                // isrpoSet are ignored.
                if (plan.rpo.isbackupWindowSet || plan.rpo.isfullBackupWindowSet)
                {
                    Logger.Write(Severity.Info, "Updating Backup window for plan");

                    if (updatePlanReq == null) updatePlanReq = new ApiMsg.UpdatePlanReq();

                    if (plan.rpo.isbackupWindowSet)
                    {
                        // The current window is taken from planInfo and only its dayTime is
                        // replaced, so the window's other fields carry over.
                        updatePlanReq.operationWindow = planInfo.operationWindow;

                        // The request's day and time list is first mapped to API types and then
                        // converted to the operation window form.
                        updatePlanReq.operationWindow.dayTime = ConvertBackupWindowToOperationWindow(DayAndTimeList_CVModels_to_Api(plan.rpo.backupWindow));
                    }

                    if (plan.rpo.isfullBackupWindowSet)
                    {
                        updatePlanReq.fullOperationWindow = planInfo.fullOperationWindow;

                        updatePlanReq.fullOperationWindow.dayTime = ConvertBackupWindowToOperationWindow(DayAndTimeList_CVModels_to_Api(plan.rpo.fullBackupWindow));
                    }

                    if (updatePlanReq.summary == null) updatePlanReq.summary = new ApiMsg.PlanSummary();

                    // The current rpoInMinutes is carried into the summary so the unified update
                    // sends the existing value alongside the windows.
                    updatePlanReq.summary.rpoInMinutes = planInfo.summary.rpoInMinutes;

                    if (updatePlanReq.summary.plan == null) updatePlanReq.summary.plan = new CvEntitiesMsg.PlanEntity();

                    updatePlanReq.summary.plan.planId = planId;

                    Logger.Write(Severity.Info, "Updated Unified UpdatePlanReq with backup window information");
                }
            }

            if (plan.isoverrideSettingsSet)
            {
                Logger.Write(Severity.Info, "Updating plan override settings");

                // A sealed plan accepts override changes only when the request carries
                // allowPlanOverride set to true.
                if (planInfo.inheritance.isSealed && !(plan.isallowPlanOverrideSet && plan.allowPlanOverride))
                {
                    // Example: a sealed plan and a request without allowPlanOverride=true fails
                    // here, after any schedule change above has already been sent.
                    throw new HandlerException(HandlerError.InvalidInput, -1, "Property allowPlanOverride must be true to update override plan settings", (CvEntitiesMsg.GenericEntity)null);
                }

                // Builds the resulting inheritance rules from the request's override settings and
                // the plan's current inheritance.
                ApiMsg.InheritanceRules inheritance = GetInheritanceFromUpdateServerPlan(plan, planInfo);

                if (updatePlanReq == null) updatePlanReq = new ApiMsg.UpdatePlanReq();

                // A null entity list maps to CLEAR and a non-null one to OVERWRITE, so omitting
                // enforced or private entities empties that list on the plan.
                updatePlanReq.inheritance = new ApiMsg.UpdatePlanInheritanceRules
                {
                    isSealed = inheritance.isSealed,

                    privateEntitiesOperationType = inheritance.privateEntities == null ? AppMsg.ListOperationType.CLEAR : AppMsg.ListOperationType.OVERWRITE,

                    enforcedEntitiesOperationType = inheritance.enforcedEntities == null ? AppMsg.ListOperationType.CLEAR : AppMsg.ListOperationType.OVERWRITE,

                    enforcedEntities = inheritance.enforcedEntities,

                    privateEntities = inheritance.privateEntities
                };

                if (updatePlanReq.summary == null) updatePlanReq.summary = new ApiMsg.PlanSummary();

                if (updatePlanReq.summary.plan == null) updatePlanReq.summary.plan = new CvEntitiesMsg.PlanEntity();

                updatePlanReq.summary.plan.planId = planId;

                Logger.Write(Severity.Info, "Plan override settings updated in the unified UpdatePlanReq");
            }

            if (plan.isbackupContentSet)
            {
                Logger.Write(Severity.Info, "Updating backup content for plan");

                // Each platform section adds at most one request, so at most three subclient
                // updates are sent.
                List<AppMsg.UpdateSubClientPropertiesRequest> backupContentReqHolder = new List<AppMsg.UpdateSubClientPropertiesRequest>();

                if (plan.backupContent.iswindowsExcludedPathsSet || plan.backupContent.iswindowsIncludedPathsSet)
                {
                    int idaType = 2;

                    // The content entry is chosen by idatype; when there is no match,
                    // windowsContent is null and the defaults below apply.
                    AppMsg.SubClientPolicy windowsContent = planInfo.laptop.content.backupContent.FirstOrDefault(bc => bc.idatype == idaType);

                    // The ID comes from the first subclient of the entry, and 0 is used when the
                    // plan has no matching content entry.
                    int subclientId = windowsContent?.subClientPolicy.subClientList[0].subClientEntity.subclientId ?? 0;

                    // Both tuples are in (included, excluded) order, which the helper reads as
                    // Item1 and Item2.
                    var paths = (plan.backupContent.windowsIncludedPaths, plan.backupContent.windowsExcludedPaths);

                    var pathsSet = (plan.backupContent.iswindowsIncludedPathsSet, plan.backupContent.iswindowsExcludedPathsSet);

                    var origPaths = GetV3ContentsFromV2Contents(windowsContent);

                    AppMsg.UpdateSubClientPropertiesRequest req = GetUpdateSubClientPropertiesRequestFromPlanSubclientContent(subclientId, paths, origPaths, pathsSet);

                    // The helper's empty file system properties are replaced. The current system
                    // state settings are copied first and the request's values then override them.
                    // For example, if the plan has backupSystemState true and only
                    // useVSSForSystemState is sent, backupSystemState stays true.
                    req.subClientProperties.fsSubClientProp = new AppMsg.FSSubclientProp();

                    AppMsg.FSSubclientProp currentFsProp = windowsContent?.subClientPolicy.subClientList?[0].fsSubClientProp;

                    if (currentFsProp != null)
                    {
                        if (currentFsProp.isbackupSystemStateSet) req.subClientProperties.fsSubClientProp.backupSystemState = currentFsProp.backupSystemState;

                        if (currentFsProp.isbackupSystemStateforFullBkpOnlySet) req.subClientProperties.fsSubClientProp.backupSystemStateforFullBkpOnly = currentFsProp.backupSystemStateforFullBkpOnly;

                        if (currentFsProp.isuseVSSForSystemStateSet) req.subClientProperties.fsSubClientProp.useVSSForSystemState = currentFsProp.useVSSForSystemState;
                    }

                    if (plan.backupContent.isbackupSystemStateSet) req.subClientProperties.fsSubClientProp.backupSystemState = plan.backupContent.backupSystemState;

                    if (plan.backupContent.isbackupSystemStateOnlyWithFullBackupSet) req.subClientProperties.fsSubClientProp.backupSystemStateforFullBkpOnly = plan.backupContent.backupSystemStateOnlyWithFullBackup;

                    if (plan.backupContent.isuseVSSForSystemStateSet) req.subClientProperties.fsSubClientProp.useVSSForSystemState = plan.backupContent.useVSSForSystemState;

                    backupContentReqHolder.Add(req);
                }

                if (plan.backupContent.isunixExcludedPathsSet || plan.backupContent.isunixIncludedPathsSet)
                {
                    int idaType = 3;

                    AppMsg.SubClientPolicy unixContent = planInfo.laptop.content.backupContent.FirstOrDefault(bc => bc.idatype == idaType);

                    int subclientId = unixContent?.subClientPolicy.subClientList[0].subClientEntity.subclientId ?? 0;

                    var paths = (plan.backupContent.unixIncludedPaths, plan.backupContent.unixExcludedPaths);

                    var pathsSet = (plan.backupContent.isunixIncludedPathsSet, plan.backupContent.isunixExcludedPathsSet);

                    var origPaths = GetV3ContentsFromV2Contents(unixContent);

                    // Unix content gets no system state handling and keeps the helper's empty file
                    // system properties.
                    backupContentReqHolder.Add(GetUpdateSubClientPropertiesRequestFromPlanSubclientContent(subclientId, paths, origPaths, pathsSet));
                }

                if (plan.backupContent.ismacExcludedPathsSet || plan.backupContent.ismacIncludedPathsSet)
                {
                    int idaType = 4;

                    AppMsg.SubClientPolicy macContent = planInfo.laptop.content.backupContent.FirstOrDefault(bc => bc.idatype == idaType);

                    int subclientId = macContent?.subClientPolicy.subClientList[0].subClientEntity.subclientId ?? 0;

                    var paths = (plan.backupContent.macIncludedPaths, plan.backupContent.macExcludedPaths);

                    var pathsSet = (plan.backupContent.ismacIncludedPathsSet, plan.backupContent.ismacExcludedPathsSet);

                    var origPaths = GetV3ContentsFromV2Contents(macContent);

                    // Mac content is built the same way as Unix, again without system state
                    // properties.
                    backupContentReqHolder.Add(GetUpdateSubClientPropertiesRequestFromPlanSubclientContent(subclientId, paths, origPaths, pathsSet));
                }

                List<Action> backupContentTasks = new List<Action>();

                foreach(AppMsg.UpdateSubClientPropertiesRequest req in backupContentReqHolder)
                {
                    // Each foreach iteration has its own req variable, so every lambda captures a
                    // different request rather than the last one.
                    backupContentTasks.Add(() => new CVSubclient().SetSubclientProperties(req, WebSessionUser.userId, WebSessionLocale.localeId));
                }

                // All subclient updates run concurrently and Parallel.Invoke blocks until they
                // finish; a failure in any of them surfaces as an AggregateException. An empty
                // list returns immediately.
                Parallel.Invoke(backupContentTasks.ToArray());

                Logger.Write(Severity.Info, "Backup content updated");
            }

            /* Perform Snap plan operations */
            if (plan.issnapshotOptionsSet)
            {
                Logger.Write(Severity.Info, "Updating snapshot options for plan");

                if(plan.snapshotOptions.isenableBackupCopySet)
                {
                    // True enables the snap add-on with an empty snap info; false disables it.
                    // Both calls take effect at once, outside the unified request.
                    if(plan.snapshotOptions.enableBackupCopy == true)
                    {
                        Logger.Write(Severity.Info, "Enabling Snap Backup Copy");

                        ApiMsg.UpdatePlanSnapInfo snapInfo = new ApiMsg.UpdatePlanSnapInfo();
                        new CVEdgePlanV2().EnableSnapAddon(planId, snapInfo);

                        Logger.Write(Severity.Info, "Snap Backup Copy enabled");
                    }
                    else
                    {
                        Logger.Write(Severity.Info, "Disabling Snap Backup Copy");

                        new CVEdgePlanV2().DisableSnapAddon(planId);

                        Logger.Write(Severity.Info, "Snap Backup Copy disabled");
                    }
                }

                if(plan.snapshotOptions.isbackupCopyRPOMinsSet)
                {
                    Logger.Write(Severity.Info, "Modifying backup copy rpo");

                    if (updatePlanReq == null) updatePlanReq = new ApiMsg.UpdatePlanReq();

                    // The backup copy RPO travels in the unified request and replaces any snapInfo
                    // set earlier.
                    updatePlanReq.snapInfo = new ApiMsg.UpdatePlanSnapInfo
                    {
                        backupCopyRPO = plan.snapshotOptions.backupCopyRPOMins
                    };

                    if (updatePlanReq.summary == null) updatePlanReq.summary = new ApiMsg.PlanSummary();

                    if (updatePlanReq.summary.plan == null) updatePlanReq.summary.plan = new CvEntitiesMsg.PlanEntity();

                    updatePlanReq.summary.plan.planId = planId;
                }
            }

            if (plan.isdatabaseOptionsSet)
            {
                if (plan.databaseOptions.islogBackupRPOMinsSet)
                {
                    Logger.Write(Severity.Info, "Updating database rpo");

                    if (updatePlanReq == null) updatePlanReq = new ApiMsg.UpdatePlanReq();

                    // The same minutes value is sent as both the SLA and the RPO for database
                    // logs.
                    updatePlanReq.database = new ApiMsg.UpdatePlanDBInfo
                    {
                        slaInMinutes = plan.databaseOptions.logBackupRPOMins,

                        rpoInMinutes = plan.databaseOptions.logBackupRPOMins
                    };

                    if (updatePlanReq.summary == null) updatePlanReq.summary = new ApiMsg.PlanSummary();

                    // The planId is set only when the entity is created here, because every
                    // earlier section that creates the entity has already stamped it.
                    if (updatePlanReq.summary.plan == null)
                    {
                        updatePlanReq.summary.plan = new CvEntitiesMsg.PlanEntity
                        {
                            planId = planId
                        };
                    }

                    // The addons object is replaced with one that has only database set.
                    updatePlanReq.summary.addons = new ApiMsg.PlanAddons()
                    {
                        database = true
                    };

                    Logger.Write(Severity.Info, "Updated rpo info in the unified UpdatePlanReq");
                }

                if (plan.databaseOptions.isuseDiskCacheForLogBackupsSet)
                {
                    var modifyTask = new TMMsgMsg.ModifyTaskReq();
                    // The plan's current log schedule task is sent back with a change only to the
                    // first subtask's automatic pattern.
                    modifyTask.taskInfo = planInfo.database.scheduleLog;
                    modifyTask.taskInfo.subTasks[0].options.commonOpts.automaticSchedulePattern.useStorageSpaceFromMA = plan.databaseOptions.useDiskCacheForLogBackups;
                    // Hours are converted to seconds: a commit frequency of 4 gives 4*60*60 =
                    // 14400. When no frequency is given the value is 86400.
                    modifyTask.taskInfo.subTasks[0].options.commonOpts.automaticSchedulePattern.sweepStartTime = plan.databaseOptions.iscommitFrequencyInHoursSet ? plan.databaseOptions.commitFrequencyInHours * 60 * 60 : 86400;

                    // This task change is sent immediately; the returned response is kept in a
                    // local and not examined.
                    TMMsgMsg.GenericResp modifyTaskResp = new CVWebHandlerTask().ModifyTask(modifyTask, WebSessionUser.userId, WebSessionLocale.localeId);
                }
            }

            if (plan.isregionToConfigureSet && plan.regionToConfigure != null)
            {
                // A region is applied only when the plan has no storage rules at all; a plan that
                // already has rules skips this section without error.
                if((planInfo.storageRules?.rules?.Count ?? 0) == 0)
                {
                    if (updatePlanReq == null) updatePlanReq = new ApiMsg.UpdatePlanReq();

                    // When no earlier section created a summary, the plan's whole current summary
                    // is sent.
                    if (updatePlanReq.summary == null) updatePlanReq.summary = planInfo.summary;

                    updatePlanReq.storageRules = new ApiMsg.PlanRulesInfoResp()
                    {
                        rules = new List<ApiMsg.PlanRuleInfo>()
                    };

                    ApiMsg.PlanRuleInfo newRule = new ApiMsg.PlanRuleInfo();
                    // The rule list holds exactly one rule at rank 1 with a single region entry.
                    newRule.rank = 1;
                    newRule.regions = new ApiMsg.RegionList()
                    {
                        region = new List<CvEntitiesMsg.RegionEntity>
                        {
                            new CvEntitiesMsg.RegionEntity()
                        }
                    };

                    // A region may be given by ID, by name or by both; with neither, a BadRequest
                    // is thrown after the earlier direct changes have already been sent.
                    if(plan.regionToConfigure.isidSet || plan.regionToConfigure.isnameSet)
                    {
                        if (plan.regionToConfigure.isidSet) newRule.regions.region[0].regionId = plan.regionToConfigure.id;
                        if (plan.regionToConfigure.isnameSet) newRule.regions.region[0].regionName = plan.regionToConfigure.name;
                    }
                    else
                    {
                        throw new HandlerException(HttpStatusCode.BadRequest, new CVModelsMsg.GenericResp()
                        {
                            errorMessage = "Region data not specified",
                            errorCode = -1
                        }, "Region data not specified");
                    }

                    // The rule name is derived from the current plan name, so a plan named Gold
                    // gets Gold_Rule_1.
                    newRule.rule = new CvEntitiesMsg.PlanRuleEntity
                    {
                        ruleName = planInfo.summary.plan.planName + "_Rule_1"
                    };

                    // The new rule reuses the plan's current storage.
                    newRule.storage = planInfo.storage;

                    updatePlanReq.storageRules.rules.Add(newRule);
                }
            }

            if (updatePlanReq != null)
            {
                // The single UpdatePlan call happens only if at least one section created the
                // unified request; a request that sets only direct-call sections never reaches it.
                new CVEdgePlanV2().UpdatePlan(updatePlanReq, Entity.OperationFlag.PrependEntityNamesWithPlanName, (AppMsg.ListPropertyLevels)SYN_FULL_OPTS_DAYS_BETWEEN_BKP, -1, -1, false);

                Logger.Write(Severity.Info, "Updated Plan using the unified UpdatePlanReq");
            }

            // Reaching this point always yields errorCode 0; every failure above leaves through an
            // exception instead.
            CVModelsMsg.GenericResp return_v = new CVModelsMsg.GenericResp
            {
                errorCode = 0,

                errorMessage = "Update Succesful"
            };

            return return_v;
        }

        /// <summary>
        /// Splits the first subclient's entries into included and excluded paths. An entry with
        /// both path and excludePath set counts only as included. A null content entry or subclient
        /// list gives two empty lists.
        /// </summary>
        private static (List<string> includedList, List<string> excludedList) GetV3ContentsFromV2Contents(AppMsg.SubClientPolicy v1content)
        {
            List<string> includedPaths = new List<string>();

            List<string> excludedPaths = new List<string>();

            // Only the first subclient of the entry is read.
            List<AppMsg.SubClientContents> contents = v1content?.subClientPolicy.subClientList?[0]?.content;

            if (contents != null)
            {
                foreach (AppMsg.SubClientContents entry in contents)
                {
                    // An entry with neither path nor excludePath set is dropped from both lists.
                    if (entry.ispathSet)
                    {
                        includedPaths.Add(entry.path);
                    }
                    else if (entry.isexcludePathSet)
                    {
                        excludedPaths.Add(entry.excludePath);
                    }
                }
            }

            return (includedPaths, excludedPaths);
        }

        /// <summary>
        /// Builds the content request for the subclient named "default" with the given ID. Each
        /// element of updateThisPath chooses, per list, between keeping the original paths and
        /// using the new ones.
        /// </summary>
        private static AppMsg.UpdateSubClientPropertiesRequest GetUpdateSubClientPropertiesRequestFromPlanSubclientContent(int subclientId, (List<string>, List<string>) content, (List<string>, List<string>) origContent, (bool, bool) updateThisPath)
        {
            // All three list operations start as OVERWRITE, so the content list built below
            // replaces the stored lists rather than adding to them.
            AppMsg.UpdateSubClientPropertiesRequest req = new AppMsg.UpdateSubClientPropertiesRequest
            {
                subClientProperties = new AppMsg.SubClientInfo
                {
                    fsIncludeFilterOperationType = AppMsg.ListOperationType.OVERWRITE,

                    fsExcludeFilterOperationType = AppMsg.ListOperationType.OVERWRITE,

                    fsContentOperationType = AppMsg.ListOperationType.OVERWRITE,

                    subClientEntity = new CvEntitiesMsg.SubClientEntity
                    {
                        subclientId = subclientId,

                        subclientName = "default"
                    },

                    fsSubClientProp = new AppMsg.FSSubclientProp(),

                    content = new List<AppMsg.SubClientContents>()
                }
            };

            List<AppMsg.SubClientContents> newContent = req.subClientProperties.content;

            /* Included paths: keep the current ones unless new ones were given */
            if (!updateThisPath.Item1)
            {
                // When the included list is not being updated, the current included paths are sent
                // back so the overwrite keeps them.
                foreach (string path in origContent.Item1)
                {
                    newContent.Add(new AppMsg.SubClientContents { path = path });
                }
            }
            else if (content.Item1 != null && content.Item1.Count != 0)
            {
                // When the flag is set but the new list is null or empty, no included entries are
                // added and the overwritten content carries no included paths.
                foreach (string path in content.Item1)
                {
                    newContent.Add(new AppMsg.SubClientContents { path = path });
                }
            }

            /* Excluded paths: an empty new list removes the current ones */
            if (!updateThisPath.Item2)
            {
                foreach (string path in origContent.Item2)
                {
                    newContent.Add(new AppMsg.SubClientContents { excludePath = path });
                }
            }
            else if (content.Item2 != null && content.Item2.Count != 0)
            {
                foreach (string path in content.Item2)
                {
                    newContent.Add(new AppMsg.SubClientContents { excludePath = path });
                }
            }
            else
            {
                // An empty or null new exclude list switches the exclude operation to DELETE and
                // lists the current excluded paths as the entries to remove. For example, current
                // exclusions A and B with an empty request list yield DELETE with A and B.
                req.subClientProperties.fsExcludeFilterOperationType = AppMsg.ListOperationType.DELETE;

                foreach (string path in origContent.Item2)
                {
                    newContent.Add(new AppMsg.SubClientContents { excludePath = path });
                }
            }

            // The request always contains fsSubClientProp, which the Windows caller replaces
            // afterwards.
            return req;
        }
    }
}
