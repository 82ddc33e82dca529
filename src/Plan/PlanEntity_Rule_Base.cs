/*
 * Manages the entity-assignment rules section of a plan. It copies a rules definition into an
 * update request, decides whether a request carries rules, and writes those rules to the CommServ
 * database. Each operation switches on Id, and only MOD_ENTID_ENTITYRULES does work; any other id
 * falls back to false, null or Ignore. A request usually flows from CopyDefinition, which fills
 * update.entityRules, to VerifyDefinition, which returns Create or Ignore, to Create. Create hands
 * the rules to Create_implement, which creates or deletes each rule through CreateRules/CreateRule
 * and CommServDB, then merges the plan's stored rules into the request. Update only records a
 * not-supported error.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using XmlManagedMsg;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.Plan
{
    internal abstract class PlanEntity_Rule_Base : PlanEntityImpl
    {
        /// <summary>
        /// Tag written into every log line of this class; the trailing spaces are part of the
        /// logged text.
        /// </summary>
        static string _entity_ = "rule   ";

        public override CvEntitiesMsg.EntityType EntityType => CvEntitiesMsg.EntityType.StorageRules;

        #region * Definition

        /// <summary>
        /// Null-safe on create and create.plan, so a missing source copies null and returns false;
        /// success means a non-null rules section now sits on the update.
        /// </summary>
        private bool _CopyDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.CreatePlanReq create)
        {
            bool result = false;

            switch (this.Id)
            {
                case Factory.PlanEntityId.MOD_ENTID_ENTITYRULES:
                    update.entityRules = create?.plan?.entityRules;
                    result = update.entityRules != null;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Copies unconditionally and returns true even when source.entityRules is null, unlike the
        /// other two overloads.
        /// </summary>
        private bool _CopyDefinition(ApiMsg.UpdatePlanReq dest, ApiMsg.UpdatePlanReq source)
        {
            bool result = false;

            switch (this.Id)
            {
                case Factory.PlanEntityId.MOD_ENTID_ENTITYRULES:
                    dest.entityRules = source.entityRules;
                    result = true;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Copies only a response with at least one rule; a null or empty response leaves dest
        /// untouched and returns false.
        /// </summary>
        private bool _CopyDefinition(ApiMsg.UpdatePlanReq dest, ApiMsg.PlanEntityRulesInfoResp source)
        {
            bool result = false;

            switch (this.Id)
            {
                case Factory.PlanEntityId.MOD_ENTID_ENTITYRULES:
                    if (source != null && (source.rules?.Count() > 0))
                    {
                        dest.entityRules = source;
                        result = true;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Dispatches on the runtime type of src; a null src or any other type hits the discard arm
        /// and yields false.
        /// </summary>
        public override bool CopyDefinition(ApiMsg.UpdatePlanReq dest, object src)
        {
            bool result = src switch
            {
                ApiMsg.CreatePlanReq create                 => _CopyDefinition(dest, create),
                ApiMsg.UpdatePlanReq update                 => _CopyDefinition(dest, update),
                ApiMsg.PlanEntityRulesInfoResp entityRules  => _CopyDefinition(dest, entityRules),
                _ => false
            };

            // The same message is logged whether the type was unknown or a matching overload
            // returned false (e.g. an empty rules list).
            if (!result)
            {
                // Log label: planId when non-zero, otherwise planName, or "*new*" when the summary
                // or plan is missing; planId 0 with name "Gold" logs "[Gold]".
                var planId = (dest.summary != null && dest.summary.plan != null)
                                ? dest.summary.plan.planId != 0 ? dest.summary.plan.planId.ToString() : dest.summary.plan.planName
                                : "*new*";
                Logger.Write(Severity.Error, $"[{planId}]:[{_entity_}]: unable to set plan's rules definition. bad request type {src?.GetType()}.");
            }

            return result;
        }

        #endregion

        #region * Template

        /// <summary>
        /// Template parameters never apply to rules, so this always logs and returns false;
        /// create.plan must be non-null.
        /// </summary>
        public override bool ApplyParameter(ApiMsg.CreatePlanReq create, ApiMsg.PlanTemplateParameter parameter)
        {
            string planName = (create.plan.summary != null && create.plan.summary.plan != null) ? create.plan.summary.plan.planName : "noname";
            Logger.Write(Severity.Error, $"[{planName}]:[{_entity_}]: parameter specification not supported. {parameter.planEntity} value ignored.");

            return false;
        }

        #endregion

        #region * CRUD

        /// <summary>
        /// True only for the rules entity on an Agent or Generic plan whose request has at least
        /// one rule. A null update yields false but still logs, so plan.summary.plan must exist.
        /// </summary>
        public override bool CheckDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan)
        {
            bool result = false;

            if (update != null)
            {
                ApiMsg.PlanEntityRulesInfoResp storageRules = null;
                
                if (this.Id == Factory.PlanEntityId.MOD_ENTID_ENTITYRULES && 
                    (plan.summary.subtype == ApiMsg.PlanSubtype.Agent || plan.summary.subtype == ApiMsg.PlanSubtype.Generic))
                {
                    storageRules = update.entityRules;
                }

                // Count() compared with a null-propagated value gives false when entityRules or
                // rules is null.
                result = storageRules?.rules?.Count() > 0;
            }

            Logger.Write(Severity.Verbose, $"[{plan.summary.plan.planId}]:[{_entity_}]: plan update request {(result ? "contains" : "does not contain")} sufficient rules definition for {this.Id}.");

            return result;
        }

        #endregion
        public override ProcessingInfoBase GetDetails(ApiMsg.PlanInfo plan, int userId, int localeId)
        {
            ProcessingInfoBase result = null;

            switch (this.Id)
            {
                case Factory.PlanEntityId.MOD_ENTID_ENTITYRULES:
                    // Returned as stored, so the result may be null.
                    result = plan.entityRules;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Any null along plan, entityRules or rules makes the lifted comparison false.
        /// </summary>
        public override bool HasDetails(ApiMsg.PlanInfo plan)
        {
            var entityRules = (this.Id == Factory.PlanEntityId.MOD_ENTID_ENTITYRULES) ? plan?.entityRules : null;

            return entityRules?.rules?.Count > 0;
        }

        public override ProcessingInfoBase GetDefintion(ApiMsg.PlanInfo plan, bool doNotReturnNull = true)
        {
            var entityRules = (this.Id == Factory.PlanEntityId.MOD_ENTID_ENTITYRULES) ? plan?.entityRules : null;

            // With the default doNotReturnNull, a plan without rules yields an empty response
            // object instead of null.
            return entityRules ?? (doNotReturnNull ? new ApiMsg.PlanEntityRulesInfoResp() : null);
        }

        /// <summary>
        /// Returns Create only when the subtype allows this entity and the request has at least one
        /// rule; every other path returns Ignore. A null update is logged and returns Ignore.
        /// </summary>
        public override Entity.Operation VerifyDefinition(ApiMsg.UpdatePlanReq update, Entity.OperationFlag options, ApiMsg.PlanInfo plan, ApiMsg.PlanInfo basePlan)
        {
            Entity.Operation result = Entity.Operation.Ignore;

            if (update != null)
            {
                switch (this.Id)
                {
                    case Factory.PlanEntityId.MOD_ENTID_ENTITYRULES:
                        {
                            // A subtype in the request summary takes precedence over the stored
                            // plan's subtype.
                            var subtype = update.summary?.subtype ?? plan.summary.subtype;

                            // When the plan definition forbids this entity, the request's
                            // entityRules section is cleared and the result stays Ignore.
                            if ((Factory.PlanDefinition(subtype).ForbiddenEntities != null) && Factory.PlanDefinition(subtype).ForbiddenEntities.Contains(this.Id))
                            {
                                // Clearing the section keeps later steps from acting on rules the
                                // plan definition does not allow.
                                update.entityRules = default(ApiMsg.PlanEntityRulesInfoResp);
                                Logger.Write(Severity.Verbose, $"[{plan.summary.plan.planId}]:[{_entity_}]: {this.Id} restricted by plan definition, request modified to skip processing.");
                            }
                            else
                            {
                                ApiMsg.EntityProperties includedEntities = null;
                                ApiMsg.EntityProperties excludedEntities = null;
                                ApiMsg.PlanEntityRulesInfoResp entityRules = (this.Id == Factory.PlanEntityId.MOD_ENTID_ENTITYRULES) ? update?.entityRules : null;
                                if (entityRules?.rules?.Count() > 0)
                                {
                                    result = Entity.Operation.Create;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                Logger.Write(Severity.Error, $"[{plan.summary.plan.planId}]:[{_entity_}]: invalid argument. 'request' is null or 'entity' is not StorageRules.");
            }

            return result;
        }

        #region Entity assignment Rule

        /// <summary>
        /// Validates that the rule names enough entities, fills default operators and type, and
        /// saves it through CreateRule. On success it overwrites the caller's rule with the
        /// server's copy, so the request then carries the stored rule id.
        /// </summary>
        bool CreateRules(ApiMsg.PlanEntityRuleInfo rule, CvEntitiesMsg.PlanEntity plan, int userId, int localeId)
        {
            bool isSuccess = true;
            ApiMsg.CreateUpdatePlanEntityRuleReq ruleRequest = new ApiMsg.CreateUpdatePlanEntityRuleReq();
            ApiMsg.PlanEntityRuleInfo ruleResponse = new ApiMsg.PlanEntityRuleInfo();
            ruleRequest.ruleInfo = new ApiMsg.PlanEntityRuleInfo();
            ruleRequest.plan = plan;

            // Passes when tags are set, or regions are set, or both serverGroups and agents are
            // set. For example, serverGroups alone with no agents, regions or tags fails and is
            // logged as missing entities.
            if (!((rule.serverGroups == null || rule.agents == null) && rule.regions == null) || rule.tags != null )
            {
                if (rule.serverGroups != null && rule.agents != null)
                {
                    // Server-group and agent operators get OR only when both lists are present and
                    // the caller left them unset.
                    if (!rule.isserverGroupsOperatorSet)
                    {
                        rule.serverGroupsOperator = ApiMsg.PlanEntityRuleOperator.OR;
                    }
                    if (!rule.isagentsOperatorSet)
                    {
                        rule.agentsOperator = ApiMsg.PlanEntityRuleOperator.OR;
                    }
                }
                if (rule.regions != null)
                {
                    // Region and tag operators are forced to OR, even if the caller supplied
                    // another value.
                    rule.regionsOperator = ApiMsg.PlanEntityRuleOperator.OR;
                }
                if (rule.tags != null)
                {
                    rule.tagsOperator = ApiMsg.PlanEntityRuleOperator.OR;
                }
                if (!rule.istypeSet)
                {
                    rule.type = ApiMsg.EntityRuleType.INCLUDE;
                }
            }
            else
            {
                Logger.Write(Severity.Error, $"[{plan.planId}]:[{_entity_}]: rule creation/updation failed. Required entities missing.");
                isSuccess = false;
            }
            if (isSuccess)
            {
                // Replaces the empty placeholder assigned earlier, so the database receives the
                // caller's rule.
                ruleRequest.ruleInfo = rule;
                if (!CreateRule(ruleRequest, plan.planId, userId, localeId, ref ruleResponse))
                {
                    Logger.Write(Severity.Error, $"[{plan.planId}]:[{_entity_}]: rule creation/updation failed.");
                    isSuccess = false;
                }
                else
                {
                    // Writing the response back updates the object inside the request's list,
                    // which Create_implement later uses to match rule ids.
                    rule.rule = ruleResponse.rule;
                    rule.regions = ruleResponse.regions;
                    rule.serverGroups = ruleResponse.serverGroups;
                    rule.agents = ruleResponse.agents;
                    rule.tags = ruleResponse.tags;
                    rule.summary = ruleResponse.summary;
                    rule.ruleOperation = ruleResponse.ruleOperation;
                    Logger.Write(Severity.Debug, $"[{plan.planId}]:[{_entity_}]: rule creation/updation completed.");
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// The database call returns either a GenericResp for an error or a PlanEntityRuleInfo for
        /// success. Any other result, including null, counts as failure. ruleResponse is replaced
        /// only on success.
        /// </summary>
        bool CreateRule(ApiMsg.CreateUpdatePlanEntityRuleReq req, int planId, int userId, int localeId, ref ApiMsg.PlanEntityRuleInfo ruleResponse)
        {
            bool result = false;
            var encodedObj = XMLEncoder.encode(req);
            var response = CommServDB.CreateUpdatePlanEntityRule(planId, req, userId, localeId);
            var errorResponse = response as ApiMsg.GenericResp;
            if (errorResponse != null)
            {
                Logger.Write(Severity.Error, $"[{planId}]:[{_entity_}]: rule creation/updation failed. Error: [{errorResponse.errorCode}: {errorResponse.errorMessage}].");
                result = false;
            }
            else
            {
                var successResponse = response as ApiMsg.PlanEntityRuleInfo;
                if (successResponse != null)
                {
                    ruleResponse = successResponse;
                    // Expects the success response to carry a rule with its id.
                    Logger.Write(Severity.Verbose, $"[{planId}]:[{_entity_}]: entity assignment rule id {ruleResponse.rule.ruleId} created successfully.");
                    result = true;
                }
                else
                {
                    Logger.Write(Severity.Error, $"[{planId}]:[{_entity_}]: rule creation/updation failed. Invalid response from SP.");
                    result = false;
                }
            }
            return result;
        }
        #endregion Entity assignment Rule
        /// <summary>
        /// opType selects the mode. With delList, rules that have a positive ruleId are collected
        /// for deletion. With any other value, each rule is created or updated. A failed rule sets
        /// the result to false, but the loop continues with the next rule. Deletion failures are
        /// only logged and do not change the result.
        /// </summary>
        private bool Create_implement(ApiMsg.UpdatePlanReq update, ApiMsg.PlanEntityRulesInfoResp planRules, ApiMsg.PlanInfo plan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            bool result = true;
            var opType = planRules.opType;
            if (!planRules.isruleOperationSet)
            {
                // An unset ruleOperation defaults to SET before any rule is sent.
                planRules.ruleOperation = ApiMsg.PlanEntityRuleOperation.SET;
            }
            switch (Id)
            {
                case Factory.PlanEntityId.MOD_ENTID_ENTITYRULES:
                    {
                        ApiMsg.PlanEntityRulesInfoResp rulesToDelete = new ApiMsg.PlanEntityRulesInfoResp();
                        if (planRules?.rules?.Count() > 0)
                        {
                            for (int i = 0; i < planRules.rules.Count(); i++)
                            {
                                if (opType != AppMsg.ListOperationType.delList)
                                {
                                    if (!(CreateRules(planRules.rules[i], plan.summary.plan, userId, localeId)))
                                    {
                                        Logger.Write(Severity.Error, $"[{plan.summary.plan.planId}]:[{_entity_}]: rule creation/updation failed. Will skip current processing rule-[{XmlManagedMsg.XMLEncoder.encode(planRules.rules[i])}].");
                                        result = false;
                                    }
                                }
                                else
                                {
                                    if (planRules.rules[i]?.rule?.ruleId > 0 && opType == AppMsg.ListOperationType.delList)
                                    {
                                        if(rulesToDelete.rules == null)
                                        {
                                            rulesToDelete.rules = new List<ApiMsg.PlanEntityRuleInfo>();
                                        }
                                        rulesToDelete.rules.Add(planRules.rules[i]);
                                    }
                                }

                            }
                            // Merging the plan's stored rules leaves the request holding the full
                            // rule set, not just the rules it changed.
                            var allPlanRules = CommServDB.GetPlanEntityRules(plan.summary.plan.planId, userId, localeId);
                            if (allPlanRules != null && allPlanRules.rules?.Count() > 0)
                            {
                                if (planRules.rules == null)
                                {
                                    planRules.rules = allPlanRules.rules;
                                }
                                else
                                {
                                    // Appends only stored rules whose id is absent from the
                                    // request; request ids {5, 6} and stored {5, 6, 7} add rule 7.
                                    planRules.rules.AddRange(allPlanRules?.rules?.Where(p2 => planRules.rules.All(p1 => p1.rule?.ruleId != p2.rule.ruleId)));
                                }
                            }
                        }
                        else
                        {
                            // An empty rules list is logged but still returns true.
                            Logger.Write(Severity.Error, $"[{plan.summary.plan.planId}]:[{_entity_}]: entity assignment rule creation skipped : no entity rule definition found for the plan.");
                        }
                        if (rulesToDelete?.rules?.Count() > 0)
                        {
                            var deleteRuleError = -1;
                            var deleteRuleErrorMessage = "";
                            // The deletion runs after the merge, so rules deleted here are present
                            // in the request list until the next step removes them.
                            deleteRuleError = CommServDB.DeletePlanEntityRules(rulesToDelete, plan.summary.plan.planId, userId, localeId, out deleteRuleErrorMessage);
                            if (deleteRuleError == 0)
                            {
                                // Runs only when the deletion returns 0. It drops every rule whose
                                // id was deleted; after a merge giving {5, 7} and deletion of {5},
                                // the request keeps {7}.
                                planRules?.rules?.RemoveAll(a => rulesToDelete?.rules?.Exists(w => w.rule.ruleId == a.rule?.ruleId) == true);
                                Logger.Write(Severity.Verbose, $"[{plan.summary.plan.planId}]:[{_entity_}]: entity rules marked for deletion is now removed from request. Will now be updated in plan");
                            }
                            else
                            {
                                Logger.Write(Severity.Error, $"[{plan.summary.plan.planId}]:[{_entity_}]: entity assignment rule deletion failed : no entity rule definition removed for the plan due to errorCode-[{deleteRuleError}], errorMessage-[{deleteRuleErrorMessage}].");
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
            return result;
        }
        /// <summary>
        /// Returns false for a null update or a missing rules section; otherwise returns
        /// Create_implement's result. The initial log dereferences plan.summary.plan, so plan must
        /// be complete.
        /// </summary>
        public override bool Create(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            bool result = false;

            Logger.Write(Severity.Information, $"[{plan.summary.plan.planId}]:[{_entity_}]: creating {this.Id} storage rule for user {userId}.");
            if (update != null)
            {
                ApiMsg.PlanEntityRulesInfoResp planRules = null;
                switch (this.Id)
                {
                    case Factory.PlanEntityId.MOD_ENTID_ENTITYRULES:
                       planRules = update.entityRules;
                        break;
                    default:
                        break;
                }
                if (planRules != null)
                {
                    result = Create_implement(update, planRules, plan, options, errors, userId, localeId);
                }
            }

            return result;
        }

        #region * Modify

        /// <summary>
        /// Makes no change for any Id; it logs that the update is not supported and still returns
        /// true.
        /// </summary>
        private bool Update_implement(ApiMsg.PlanRulesInfoResp planRules, ApiMsg.PlanInfo plan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            bool result = true;

            switch (this.Id)
            {
                case Factory.PlanEntityId.MOD_ENTID_ENTITYRULES:
                    Logger.Write(Severity.Error, $"[{plan.summary.plan.planId}]:[{_entity_}]: {this.Id} plan rules policy update skipped as it is not supported.");
                    break;
                default:
                    Logger.Write(Severity.Error, $"[{plan.summary.plan.planId}]:[{_entity_}]: {this.Id} plan rules policy update skipped as it is not supported.");
                    break;
            }

            return result;
        }

        #endregion

        #region * Modify / Delete

        /// <summary>
        /// Always returns false and appends an endUpdationNotSupportedForEntity error, so errors
        /// must be non-null.
        /// </summary>
        public override bool Update(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            bool result = false;

            Logger.Write(Severity.Information, $"[{plan.summary.plan.planId}]:[{_entity_}]: updating {this.Id} not supported.");
            errors.Add(new ApiMsg.PlanComponentError().Set(this.Id, CvEntitiesMsg.EntityType.StorageRules, PlanErrorCode.endUpdationNotSupportedForEntity, "Update not supported"));

            return result;
        }

        #endregion
    }

    #region * Entity assignment Rule
    /// <summary>
    /// Binding Id to MOD_ENTID_ENTITYRULES is what activates the rule branches in every base-class
    /// switch.
    /// </summary>
    internal class PlanEntity_EntityAssignment_Rule : PlanEntity_Rule_Base
    {
        public override ApiMsg.PlanEntities Id => Factory.PlanEntityId.MOD_ENTID_ENTITYRULES; 
        public override string AttributeName => "Entity rules";
    }

    #endregion
}
