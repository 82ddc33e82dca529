/*
 * Associates a plan with one configuration policy per entity id, kept as an entry of a
 * configurationPolicies list and keyed by planEntity. CopyDefinition and ApplyParameter replace
 * that entry on a request. VerifyDefinition compares the requested policy id with the plan's to
 * pick Create, Update or Ignore. Create and Update both go through Assign, which only checks that
 * the request carries a policy id above zero and logs it; no CommServe message is sent from this
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// A configuration policy a plan is associated with (archiving, retention, cleanup, journal,
    /// content indexing, ...), one entity per policy kind. The plan holds the policy by id in its
    /// configurationPolicies list; the association is saved with the plan.
    /// </summary>
    internal abstract class PlanEntity_ConfigurationPolicy_Base : PlanEntityImpl
    {
        private const string _entity_ = "config policy";

        public override CvEntitiesMsg.EntityType EntityType => CvEntitiesMsg.EntityType.TYPE_CONFIG_POLICY_SCHEDULE;

        /// <summary>
        /// Returns the first entry for this entity's Id, or null when the list is null or holds
        /// none.
        /// </summary>
        private ApiMsg.PlanConfigurationPolicy Find(List<ApiMsg.PlanConfigurationPolicy> policies) => policies?.FirstOrDefault(p => p.planEntity == Id);

        private void Set(ApiMsg.UpdatePlanReq dest, ApiMsg.PlanConfigurationPolicy policy)
        {
            dest.configurationPolicies = dest.configurationPolicies ?? new List<ApiMsg.PlanConfigurationPolicy>();
            // Removing every entry with this Id before adding keeps at most one entry per entity;
            // passing null just clears this entity's entries.
            dest.configurationPolicies.RemoveAll(p => p.planEntity == Id);
            if (policy != null)
            {
                dest.configurationPolicies.Add(policy);
            }
        }

        public override bool CopyDefinition(ApiMsg.UpdatePlanReq dest, object src)
        {
            // A create or update request gives its stored entry as is, and a bare
            // ConfigurationPolicyEntity is wrapped in a new entry under this Id. Any other source
            // gives null, which still clears this entity's entry on dest.
            var policy = src is ApiMsg.CreatePlanReq create ? Find(create.plan?.configurationPolicies)
                       : src is ApiMsg.UpdatePlanReq update ? Find(update.configurationPolicies)
                       : src is CvEntitiesMsg.ConfigurationPolicyEntity entity ? new ApiMsg.PlanConfigurationPolicy { planEntity = Id, policy = entity }
                       : null;
            Set(dest, policy);
            // Dest is changed either way, but the result is true only when a policy was found.
            return policy != null;
        }

        /// <summary>The parameter's value is the policy's id.</summary>
        public override bool ApplyParameter(ApiMsg.CreatePlanReq create, ApiMsg.PlanTemplateParameter parameter)
        {
            // Rejects parameters meant for another entity and values that are not integers. A
            // value such as "0" still parses and is stored; only CheckDefinition later requires an
            // id above zero.
            if (parameter.planEntity != Id || !Int32.TryParse(parameter.value, out int policyId))
            {
                Logger.Write(Severity.Error, $"[{create.plan?.summary?.plan?.planName ?? PLAN_NAME_NONAME}]:[{_entity_}]: invalid parameter for {Id} : {parameter.value}.", nameof(ApplyParameter));
                return false;
            }
            create.plan.configurationPolicies = create.plan.configurationPolicies ?? new List<ApiMsg.PlanConfigurationPolicy>();
            // As in Set, any earlier entry for this Id is dropped so that the parameter's policy
            // replaces it.
            create.plan.configurationPolicies.RemoveAll(p => p.planEntity == Id);
            create.plan.configurationPolicies.Add(new ApiMsg.PlanConfigurationPolicy { planEntity = Id, policy = new CvEntitiesMsg.ConfigurationPolicyEntity { policyId = policyId } });
            return true;
        }

        /// <summary>
        /// The lifted comparison is false when the entry, its policy or its id is missing, so only
        /// an id above zero counts as defined.
        /// </summary>
        public override bool CheckDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan) => Find(update?.configurationPolicies)?.policy?.policyId > 0;

        public override ProcessingInfoBase GetDefintion(ApiMsg.PlanInfo plan, bool doNotReturnNull = true)
        {
            // With doNotReturnNull set, a plan without this policy yields an empty
            // ConfigurationPolicyEntity instead of null.
            return Find(plan?.configurationPolicies)?.policy ?? (doNotReturnNull ? new CvEntitiesMsg.ConfigurationPolicyEntity() : null);
        }

        public override ProcessingInfoBase GetDetails(ApiMsg.PlanInfo plan, int userId, int localeId) => Find(plan?.configurationPolicies)?.policy;

        public override bool HasDetails(ApiMsg.PlanInfo plan) => true;

        /// <summary>
        /// A policy the plan definition forbids is taken out of the request. Otherwise a policy the
        /// plan has none of is a Create, another policy an Update, the same policy nothing.
        /// </summary>
        public override Operation VerifyDefinition(ApiMsg.UpdatePlanReq update, OperationFlag options, ApiMsg.PlanInfo plan, ApiMsg.PlanInfo basePlan)
        {
            var requested = Find(update?.configurationPolicies);
            if (requested == null)
            {
                return Operation.Ignore;
            }
            // The request's subtype wins over the plan's, so a request that changes the subtype is
            // checked against the new definition.
            var subtype = update.summary?.subtype ?? plan.summary.subtype;
            if (Factory.PlanDefinition(subtype).ForbiddenEntities?.Contains(Id) == true)
            {
                // The entry is cleared from the request, not just answered with Ignore, so the
                // steps that follow never see the forbidden policy.
                Set(update, null);
                Logger.Write(Severity.Info, $"[{plan.summary.plan.planId}]:[{_entity_}]: {Id} restricted by plan definition, request modified to skip processing.", nameof(VerifyDefinition));
                return Operation.Ignore;
            }
            // Uses 0 when the plan has no policy. For example, plan 0 with request 7 gives Create;
            // plan 7 with request 7 gives Ignore; plan 7 with request 9 gives Update. A request
            // entry without a policy compares 7 with null and gives Update.
            int current = Find(plan?.configurationPolicies)?.policy?.policyId ?? 0;
            return current == 0 ? Operation.Create : current == requested.policy?.policyId ? Operation.Ignore : Operation.Update;
        }

        public override bool Create(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            return Assign(update, plan, errors);
        }

        public override bool Update(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            return Assign(update, plan, errors);
        }

        private bool Assign(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, List<ApiMsg.PlanComponentError> errors)
        {
            // Only checks and logs; the entry already on the request is the assignment.
            if (CheckDefinition(update, plan))
            {
                Logger.Write(Severity.Info, $"[{plan.summary.plan.planId}]:[{_entity_}]: {Id} policy {Find(update.configurationPolicies).policy.policyId} will be assigned to the plan.", nameof(Assign));
                return true;
            }
            // The error is given INVALID_ENTITY_ID as its code.
            errors.Add(new ApiMsg.PlanComponentError().Set(Id, EntityType, INVALID_ENTITY_ID, $"{AttributeName} id is missing."));
            return false;
        }
    }
}
