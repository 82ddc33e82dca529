/*
 * Handles the storage-rules part of a plan: it copies a rules definition into an update request,
 * checks and verifies that request, loads rule details from the CommServ database, and creates the
 * rules. The abstract base holds all the logic, and most of its members act only when Id is
 * PlanEntities.StorageRules, which the subclass at the end supplies. The field update.storageRules
 * ties the steps together. CopyDefinition fills it, VerifyDefinition answers Create only when it
 * holds rules (or clears it when the plan type forbids them), and Create writes each rule, plus
 * any new storage policy, to the database. Updates are always refused with a ChangeNotSupported
 * error.
 */
#region Using

using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;
using ApiMsg;
using AppMsg;
using CvEntitiesMsg;

#endregion

namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// With any Id other than StorageRules, most members do nothing and return false, null, an
    /// empty object or Operation.Ignore. The exceptions are ApplyParameter and HasDetails, which do
    /// not check Id.
    /// </summary>
    internal abstract class PlanEntity_Storage_Rule_Base : PlanEntityImpl
    {
        /// <summary>
        /// Short tag placed in the second bracket of every log message this class writes.
        /// </summary>
        private static string _entity_ = "stor rule";

        #region Implementation of PlanEntityImpl

        public override EntityType EntityType => EntityType.StorageRules;

        /// <summary>
        /// Takes the rules only when the update marks definesStorage as defining the entity. A
        /// missing definesStorage or a null result compares unequal to true, so update.storageRules
        /// is set to null. The copy still counts as done in both cases.
        /// </summary>
        private bool _CopyDefinition(UpdatePlanReq update, CreatePlanReq create)
        {
            bool isCopied = false;

            if (Id == PlanEntities.StorageRules)
            {
                update.storageRules = update.definesStorage?.definesEntity == true ? create?.plan?.storageRules : null;
                isCopied = true;
            }

            return isCopied;
        }

        /// <summary>
        /// Copies the rules reference as is, so dest and source then share the same rules object.
        /// </summary>
        private bool _CopyDefinition(UpdatePlanReq dest, UpdatePlanReq source)
        {
            bool isCopied = false;

            if (Id == PlanEntities.StorageRules)
            {
                dest.storageRules = source.storageRules;
                isCopied = true;
            }

            return isCopied;
        }

        /// <summary>
        /// The response object itself becomes the update's rules definition.
        /// </summary>
        private bool _CopyDefinition(UpdatePlanReq dest, PlanRulesInfoResp source)
        {
            bool isCopied = false;

            if (Id == PlanEntities.StorageRules)
            {
                dest.storageRules = source;
                isCopied = true;
            }

            return isCopied;
        }

        /// <summary>
        /// Chooses an overload by the runtime type of src. A null src or any other type matches
        /// none of them, so the result is false and a warning is logged; src?.GetType() keeps the
        /// log call from failing on null.
        /// </summary>
        public override bool CopyDefinition(UpdatePlanReq dest, object src)
        {
            bool isCopied = src is CreatePlanReq ? _CopyDefinition(dest, src as CreatePlanReq) :
                            src is UpdatePlanReq ? _CopyDefinition(dest, src as UpdatePlanReq) :
                            src is PlanRulesInfoResp ? _CopyDefinition(dest, src as PlanRulesInfoResp) : false;

            if (!isCopied)
            {
                // Identifies the plan in the log: "*new*" when there is no summary, otherwise the
                // plan id, or the plan name when the id is 0.
                string planRef = (dest.summary == null || dest.summary.plan == null) ? "*new*" :
                    dest.summary.plan.planId != 0 ?
                    dest.summary.plan.planId.ToString() : dest.summary.plan.planName;

                Logger.Write(Severity.Warning, string.Format(@"[{0}]:[{1}]: unable to set plan's storage rules definition. bad request type {2}.",planRef , _entity_, src?.GetType()),nameof(CopyDefinition), 113);

            }
            return isCopied;
        }

        /// <summary>
        /// Template parameters are never applied to this entity. The call only logs the ignored
        /// value and returns false; create.plan must not be null.
        /// </summary>
        public override bool ApplyParameter(CreatePlanReq create, PlanTemplateParameter parameter)
        {
            string planRef = create.plan.summary == null || create.plan.summary.plan == null ? "noname" :
                             create.plan.summary.plan.planName;

            Logger.Write(Severity.Warning, $"[{planRef}]:[{_entity_}]: parameter specification not supported. {parameter.planEntity} value ignored.",nameof(ApplyParameter), 167);

            return false;
        }

        /// <summary>
        /// Returns true only when the plan's subtype is one of the three listed below and the
        /// update carries at least one rule. The log line runs even when update is null, so plan
        /// and its summary must not be null.
        /// </summary>
        public override bool CheckDefinition(UpdatePlanReq update, PlanInfo plan)
        {
            bool hasRule = false;

            if (update != null)
            {
                PlanRulesInfoResp storageRules = null;

                // The statement after the blank line is the body of this if. For any other
                // subtype, storageRules stays null and hasRule ends false.
                if (Id == PlanEntities.StorageRules &&
                    (plan.summary.subtype == PlanSubtype.BASIC_LOCAL  ||
                    plan.summary.subtype == PlanSubtype.BASIC_EXT_DEDUP ||
                    plan.summary.subtype == PlanSubtype.ADVANCED_PLAN4))

                    storageRules = update.storageRules;

                // A null at any level makes the lifted comparison false, so a null or empty rules
                // list counts as having no rule.
                hasRule = storageRules?.rules?.Count > 0;
            }

            Logger.Write(Severity.Information, $"[{plan.summary.plan.planId}]:[{_entity_}]: plan update request {(hasRule ? @"contains" : @"does not contain")} sufficient storage rules definition for {Id}.", nameof(CheckDefinition), 197);

            return hasRule;
        }

        /// <summary>
        /// Returns null when the plan has no storageRules object. If that object has no rules yet,
        /// it returns the rules freshly read from the database. If rules are already present, it
        /// refreshes each rule's storage policy and copies in place and returns plan.storageRules.
        /// </summary>
        public override ProcessingInfoBase GetDetails(PlanInfo plan, int userId, int localeId)
        {
            PlanRulesInfoResp storageRules = null;

            if (Id == PlanEntities.StorageRules && plan.storageRules != null)
                storageRules = plan.storageRules;

            if (storageRules != null)
            {
                if (!HasDetails(plan))
                {
                    // Double-checked lock on the plan's rules object. Concurrent callers for the
                    // same plan wait here, and the second check keeps a caller from reading the
                    // database again once rules have appeared.
                    lock (plan.storageRules)
                    {
                        if (!HasDetails(plan))
                        {
                            Logger.Write(Severity.Trace, $"[{plan.summary.plan.planId}]:[{_entity_}] : getting details for {Id}  for user {userId}.", nameof(GetDetails), 253);

                            storageRules = CommServDB.GetPlanStorageRules(plan.summary.plan.planId, userId, localeId);

                            // A positive error code is only logged; the fetched object is still
                            // returned.
                            if (storageRules?.error?.errorCode > 0)
                            {
                                Logger.Write(Severity.Warning, $"[{plan.summary.plan.planId}]:[{_entity_}]: an error occurred while getting {Id} details : [{storageRules.error.errorCode}, {storageRules.error.errorMessage}].", nameof(GetDetails), 258);
                            }
                            if ((storageRules?.rules?.Count ?? 0) == 0)
                                Logger.Write(Severity.Warning, $"[{plan.summary.plan.planId}]:[{_entity_}]: no {Id} found.", nameof(GetDetails), 262);
                            else
                                Logger.Write(Severity.Information, $"[{plan.summary.plan.planId}]:[{_entity_}]: {Id} details retrieved successfully.", nameof(GetDetails), 264);
                        }
                    }
                }
                else
                {
                    // This branch runs only when HasDetails was true, so rules is not null here.
                    foreach (var rule in plan.storageRules?.rules)
                    {
                        // Each rule must already have storage.storagePolicy set, because its id is
                        // read before the lookup.
                        var storage = CommServDB.GetStoragePolicyDetails(plan.summary.plan.planId, rule.storage.storagePolicy.storagePolicyId);
                        if (storage != null)
                        {
                            // The rule in the plan is changed in place. A null lookup result
                            // leaves that rule's policy and copies as they were.
                            rule.storage.storagePolicy = storage.storagePolicy;
                            rule.storage.copy = storage.copy;
                            Logger.Write(Severity.Information, $"[{plan.summary.plan.planId}]:[{_entity_}]: {Id} ({rule.storage.storagePolicy.storagePolicyId}) details retrieved successfully.", nameof(GetDetails), 280);
                        }
                    }
                }
            }

            return storageRules;
        }

        public override bool HasDetails(PlanInfo plan)
        {
            // Null-safe at every level: a null plan, rules object or list, or an empty list, gives
            // false.
            return plan?.storageRules?.rules?.Count > 0;
        }

        public override ProcessingInfoBase GetDefintion(PlanInfo plan, bool doNotReturnNull = true)
        {
            // Also returns null for a non-StorageRules Id; with doNotReturnNull left at its
            // default of true, that null becomes an empty PlanRulesInfoResp. plan must not be
            // null.
            var storageRules = Id == PlanEntities.StorageRules ? plan.storageRules : null;
            return storageRules ?? (doNotReturnNull ? new PlanRulesInfoResp() : null);
        }

        /// <summary>
        /// Returns Create or Ignore, never any other operation. When the subtype forbids the
        /// entity, it returns Ignore and clears update.storageRules so later steps skip it. The
        /// warning in the else branch still reads plan.summary, so plan must not be null there.
        /// </summary>
        public override Operation VerifyDefinition(UpdatePlanReq update, OperationFlag options, PlanInfo plan, PlanInfo basePlan)
        {
            Operation verifiedOp = Operation.Ignore;

            if (update != null && (Id == PlanEntities.StorageRules))
            {
                // A subtype in the update takes precedence over the stored plan's subtype.
                var subtype = update.summary != null ? update.summary.subtype : plan.summary.subtype;

                //skip if restricted feature
                if (Factory.PlanDefinition(subtype).ForbiddenEntities != null &&
                    Factory.PlanDefinition(subtype).ForbiddenEntities.Contains(Id))
                {
                    update.storageRules = null;
                    Logger.Write(Severity.Information, $@"[{plan.summary.plan.planId}]:[{_entity_}]: {Id} restricted by plan definition, request modified to skip processing.", nameof(VerifyDefinition), 332);
                }
                else
                {

                    // A missing "definesStorage" property on either side is treated as defining
                    // nothing and overriding nothing.
                    var planEntityDefinesStorPolicy = (plan != null) ? plan.GetEntityProperty(plan.summary, "definesStorage") : null;
                    if (planEntityDefinesStorPolicy == null)
                    {
                        planEntityDefinesStorPolicy = new EntityProperties { definesEntity = false, overrideEntity = PlanEntityOverride.None };
                    }

                    var updateEntityDefinesStorPolicy = update.GetEntityProperty(update.summary, "definesStorage");
                    if (updateEntityDefinesStorPolicy == null)
                    {
                        updateEntityDefinesStorPolicy = new EntityProperties { definesEntity = false, overrideEntity = PlanEntityOverride.None };
                    }

                    // Either side defining storage is enough. For example, plan false and update
                    // true uses update.storageRules; both false gives null and the result stays
                    // Ignore.
                    var storageRules = planEntityDefinesStorPolicy.definesEntity ||
                         updateEntityDefinesStorPolicy.definesEntity ? update.storageRules : null;

                    if (storageRules?.rules?.Count > 0)
                    {
                        verifiedOp = Operation.Create;
                    }
                }

            }
            else
            {
                Logger.Write(Severity.Warning, $@"[{plan.summary.plan.planId}]:[{_entity_}]: invalid argument. 'request' is null or 'entity' is not StorageRules.", nameof(VerifyDefinition), 354);
            }
            return verifiedOp;
        }

        #endregion

        #region Create

        /// <summary>
        /// Processes the rules in list order and mutates each rule in place. It may fill in a
        /// storage policy id, retention days and a rule id. Failures are added to errors by the
        /// helpers and logged here.
        /// </summary>
        private bool Create_implement(UpdatePlanReq update, PlanRulesInfoResp storageRules, PlanInfo plan, OperationFlag options, List<PlanComponentError> errors, int userId, int localeId)
        {
            // Starts true and becomes false only when a rule has no storage policy or its
            // database creation fails. The loop still goes on to the remaining rules after a
            // failure.
            bool storageRuleCreated = true;

            // create plan storage rule(s)
            if (storageRules?.rules?.Count > 0)
            {
                for (int i =0; i< storageRules.rules.Count;i++)
                {
                    var rule = storageRules.rules[i];

                    StoragePolicyHelper storageHelper = new StoragePolicyHelper();
                    // A rule without a rule object, or with ruleId 0, is new and needs a storage
                    // policy before it can be stored.
                    bool isNewStoragePolicy = (rule.rule?.ruleId ?? 0) == 0;

                    if (isNewStoragePolicy)
                    {
                        if (!string.IsNullOrEmpty(rule.storage?.storagePolicy?.storagePolicyName))
                        {
                            // Prepends a hyphen to the policy name, so "Gold" becomes "-Gold".
                            // This also happens when the first rule later reuses the plan's
                            // policy.
                            rule.storage.storagePolicy.storagePolicyName = $"-{rule.storage.storagePolicy.storagePolicyName}";
                        }

                        if (i == 0 && update?.storage?.storagePolicy != null && update.storage.storagePolicy.storagePolicyId != 0)//this is plan storage resource
                        {
                            rule.storage.storagePolicy.storagePolicyId = update.storage.storagePolicy.storagePolicyId;
                            // A reused policy is not counted as new, so a later rule failure will
                            // not delete it.
                            isNewStoragePolicy = false;
                        }
                        else
                        {
                            // The helper's result replaces the flag. True means a policy was
                            // created and may be deleted below; false means creation failed.
                            isNewStoragePolicy = storageHelper.CreateStoragePolicy(plan, rule.storage, options, errors, Id, userId, localeId);
                        }

                        // Called on every new-rule path, including a failed policy creation. The
                        // rule id passed here is still 0, since the rule has not been stored yet.
                        OnEntityCreated(update, plan, Id, EntityType.StoreRule, rule.rule?.ruleId ?? 0, errors);
                    }

                    // create plan storage rule
                    if (rule.storage?.storagePolicy?.storagePolicyId > 0)
                    {
                        // Reached only when the rule has a positive storage policy id; a rule
                        // without one is marked failed without any database call. Retention comes
                        // from the first copy flagged as default, so a default copy keeping data
                        // 30 days sets retentionDays to 30. With no such copy, retentionDays is
                        // left as it was.
                        var copy = rule.storage?.copy?.FirstOrDefault(cp => cp.isDefault == FlagEnum.Yes);
                        if (copy?.retentionRules?.retainBackupDataForDays > 0)
                        {
                            rule.retentionDays = (int) copy.retentionRules.retainBackupDataForDays;
                        }

                        CreateUpdatePlanRuleReq request = new CreateUpdatePlanRuleReq()
                        {
                            ruleInfo = rule,
                            plan = plan.summary.plan
                        };

                        var (ruleId, createError) = CommServDB.CreatePlanStorageRule(plan.summary.plan.planId, request, userId, localeId);

                        // A returned id of 0 means the database did not create the rule, and
                        // createError describes why.
                        if (ruleId == 0)
                        {
                            Logger.Write(Severity.Warning, $@"[{plan.summary.plan.planId}]:[{_entity_}]: rule creation failed. Error: [{createError.errorCode}: {createError.errorMessage}].", nameof(Create_implement), 427);

                            // remove previously created entities.
                            if (isNewStoragePolicy)
                            {
                                Logger.Write(Severity.Warning, $@"[{plan.summary.plan.planId}]:[{_entity_}]: deleting storagePolicy [{rule.storage.storagePolicy.storagePolicyId}].", nameof(Create_implement), 432);

                                // A failed delete is only logged; the rule still counts as failed.
                                if (!storageHelper.DeleteStoragePolicy(plan, rule.storage.storagePolicy.storagePolicyId, errors, false, userId, localeId))
                                    Logger.Write(Severity.Warning, $@"[{plan.summary.plan.planId}]:[{_entity_}]: storagePolicy [{rule.storage.storagePolicy.storagePolicyId}] deletion failed.", nameof(Create_implement), 435);
                            }

                            storageRuleCreated = false;
                        }
                        else
                        {
                            // Creates the rule object if it is missing. The new id is written only
                            // when the rule has none, so an existing id is kept.
                            rule.rule = rule.rule ?? new PlanRuleEntity();
                            if (rule.rule.ruleId == 0)
                                rule.rule.ruleId = ruleId;

                            Logger.Write(Severity.Information, $@"[{plan.summary.plan.planId}]:[{_entity_}]: storage rule id {ruleId} created successfully.", nameof(Create_implement), 448);

                        }
                    }
                    else
                        storageRuleCreated = false;
                }
            }
            else
            {
                // No error is added here, and the method still returns true for an empty rule
                // list.
                Logger.Write(Severity.Warning, $@"[{plan.summary.plan.planId}]:[{_entity_}]: storage rule creation failed : no rule definition found for the plan.", nameof(Create_implement), 505);
            }

            return storageRuleCreated;
        }

        /// <summary>
        /// Create implementation for plan's storage rule
        /// </summary>
        /// <param name="update">Plan attribute(s) update request</param>
        /// <param name="plan">Base plan definition</param>
        /// <param name="options">Overwrite options</param>
        /// <param name="errors">Errors detected while processing the request</param>
        /// <param name="userId">Logged in user</param>
        /// <param name="localeId">User's locale</param>
        /// <returns>true if the plan's storage rule is successfully created; otherwise false.</returns>
        public override bool Create(UpdatePlanReq update, PlanInfo plan, OperationFlag options, List<PlanComponentError> errors, int userId, int localeId)
        {
            // Returns false without writing anything when update is null, Id is not StorageRules,
            // or the update has no rules object. plan must not be null because of the trace log.
            bool storageRuleCreated = false;

            Logger.Write(Severity.Trace, $@"[{plan.summary.plan.planId}]:[{_entity_}]: creating {Id} storage rule for user {userId}.", nameof(Create), 525);

            if (update != null)
            {
                PlanRulesInfoResp storageRules = null;

                if(Id == PlanEntities.StorageRules)
                    storageRules = update.storageRules;

                if (storageRules != null)
                {
                    storageRuleCreated = Create_implement(update, storageRules, plan, options, errors, userId, localeId);
                }
            }
            return storageRuleCreated;
        }

        #endregion

        #region Update

        /// <summary>
        /// Update implementation for plan's storage rule
        /// </summary>
        /// <param name="update">Plan attribute(s) update request</param>
        /// <param name="plan">Base plan definition</param>
        /// <param name="options">Update options</param>
        /// <param name="errors">Errors detected while processing the request</param>
        /// <param name="userId">Logged in user</param>
        /// <param name="localeId">User's locale</param>
        /// <returns>always false; updating the plan's storage rules is not supported.</returns>
        public override bool Update(UpdatePlanReq update, PlanInfo plan, OperationFlag options, List<PlanComponentError> errors, int userId, int localeId)
        {
            bool success = false;

            Logger.Write(Severity.Trace, $@"[{plan.summary.plan.planId}]:[{_entity_}]: updating {Id} not supported.", nameof(Update), 552);

            // Each skipped rule is logged only so the request's rule ids appear in the log.
            if (update?.storageRules?.rules?.Count > 0)
            {
                foreach (var ruleInfo in update?.storageRules?.rules)
                {
                    Logger.Write(Severity.Warning, $@"[{plan.summary.plan.planId}]:[{_entity_}]: updating {Id} ruleId:[{ruleInfo.rule?.ruleId}] skipped.", nameof(Update), 555);
                }
            }
            // Exactly one error is added per call, even when the request holds no rules.
            errors.Add(new PlanComponentError().Set(Id, EntityType.StorageRules, PlanVerificationErrorCode.ChangeNotSupported, "Update not supported"));

            return success;
        }

        #endregion      
    }

    /// <summary>
    /// Manages the storage rules of a plan
    /// </summary>
    internal class PlanEntity_Storage_Rule : PlanEntity_Storage_Rule_Base
    {
        #region PlanEntityImpl derivations
        /// <summary>
        /// Fixes Id to StorageRules, which every Id check in the base class compares against.
        /// </summary>
        public override PlanEntities Id => PlanEntities.StorageRules;
        /// <summary>
        /// Display name of this entity.
        /// </summary>
        public override string AttributeName => "Storage Rules";

        #endregion
    }
}
