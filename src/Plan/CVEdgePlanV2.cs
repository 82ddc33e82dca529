using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// The plan engine's driver: reads, creates and updates plans, and has each plan entity do
    /// its part, in the entities' processing order.
    /// </summary>
    public class CVEdgePlanV2 : CVWebHandlerBase
    {
        private IPlanDbContext PlanDb => GetService<IPlanDbContext>();

        private void ResolveCaller(ref int userId, ref int localeId)
        {
            if (userId == -1 && WebSessionUser != null)
            {
                userId = WebSessionUser.userId;
            }
            if (localeId == -1 && WebSessionLocale != null)
            {
                localeId = WebSessionLocale.localeId;
            }
        }

        /// <summary>
        /// The plan as the CommServe holds it, each entity's details filled in (unless skipDetails
        /// is given). A plan that does not exist gives null, and the error says so.
        /// </summary>
        public ApiMsg.PlanInfo GetPlanObject(int planId, ApiMsg.PlanClass planClass, ApiMsg.PlanType planType, ApiMsg.PlanSubtype planSubtype, AppMsg.ListPropertyLevels propertyLevel,
            ref ApiMsg.GenericResp error, int userId = -1, int localeId = -1, int skipDetails = 0)
        {
            ResolveCaller(ref userId, ref localeId);
            error = error ?? new ApiMsg.GenericResp();
            var plan = PlanDb.GetPlan(planId, userId, localeId);
            if (plan == null)
            {
                error.errorCode = (int)HandlerError.PLAN_DOES_NOT_EXIST;
                error.errorMessage = $"Plan {planId} does not exist.";
                Logger.Write(Severity.Error, error.errorMessage, nameof(GetPlanObject));
                return null;
            }
            error.errorCode = 0;
            error.errorMessage = null;
            if (skipDetails == 0)
            {
                foreach (var entity in Factory.AllEntities().Where(e => e.Role == EntityRole.Entity))
                {
                    entity.GetDetails(plan, userId, localeId);
                }
            }
            return plan;
        }

        /// <summary>
        /// Updates a plan: each entity verifies what the request asks of it, then creates or
        /// updates its part; the request is saved on the CommServe; each entity finishes its
        /// work; and a change of the enforced entities is reflected to the derived plans.
        /// </summary>
        public ApiMsg.UpdatePlanResp UpdatePlan(ApiMsg.UpdatePlanReq update, Entity.OperationFlag options, AppMsg.ListPropertyLevels propertyLevel, int userId = -1, int localeId = -1, bool skipInheritance = false)
        {
            ResolveCaller(ref userId, ref localeId);
            int planId = update?.summary?.plan?.planId ?? 0;
            var error = new ApiMsg.GenericResp();
            var plan = GetPlanObject(planId, ApiMsg.PlanClass.BACKUP_PLAN, ApiMsg.PlanType.ANY, ApiMsg.PlanSubtype.ANY, propertyLevel, ref error, userId, localeId);
            if (plan == null)
            {
                throw new HandlerException(HandlerError.PLAN_DOES_NOT_EXIST, error.errorCode, error.errorMessage, null, nameof(UpdatePlan));
            }
            var errors = new List<ApiMsg.PlanComponentError>();
            ApplyEntities(update, plan, options, errors, userId, localeId);
            if (!skipInheritance && update.inheritance != null)
            {
                ReflectInheritance(plan, update.inheritance, propertyLevel, errors, userId, localeId);
            }
            return new ApiMsg.UpdatePlanResp { plan = plan, errors = errors };
        }

        /// <summary>
        /// Creates a plan: the template parameters go into the request, the plan is made on the
        /// CommServe, and then its entities are created as an update of the new plan would.
        /// </summary>
        public ApiMsg.CreatePlanResp CreatePlan(ApiMsg.CreatePlanReq create, int userId, int localeId, IList<ApiMsg.PlanTemplateParameter> parameters)
        {
            ResolveCaller(ref userId, ref localeId);
            if (create?.plan?.summary?.plan == null)
            {
                throw new HandlerException(HandlerError.InvalidInput, (int)HandlerError.InvalidInput, "The plan to create has no summary.", null, nameof(CreatePlan));
            }
            var errors = new List<ApiMsg.PlanComponentError>();
            foreach (var parameter in parameters ?? new List<ApiMsg.PlanTemplateParameter>())
            {
                var entity = Factory.Entity(parameter.planEntity);
                if (entity == null || !entity.ApplyParameter(create, parameter))
                {
                    errors.Add(new ApiMsg.PlanComponentError().Set(parameter.planEntity, entity?.EntityType ?? default, (int)HandlerError.InvalidInput, $"Parameter {parameter.value} cannot be applied to {parameter.planEntity}."));
                }
            }
            var update = new ApiMsg.UpdatePlanReq { storage = create.plan.storage, definesStorage = create.plan.definesStorage }.ConvertFrom(create);
            // A create that names no index server leaves the analytics engine out, as an update that names none does.
            if (update.eDiscoveryInfo?.analyticsIndexServer == null)
            {
                update.eDiscoveryInfo = null;
            }

            var created = ProcessMessage<ApiMsg.CreatePlanResp>(new ApiMsg.CreatePlanReq { plan = new ApiMsg.PlanInfo { summary = create.plan.summary, inheritance = create.plan.inheritance } },
                false, userId, localeId, nameof(CreatePlan));
            var (errorCode, errorMessage) = CommServe.CommServ.GetError(created);
            int planId = created?.plan?.summary?.plan?.planId ?? 0;
            if (errorCode != 0 || planId <= 0)
            {
                Logger.Write(Severity.Error, $"[{create.plan.summary.plan.planName}]: plan creation failed: [{errorCode}:{errorMessage}].", nameof(CreatePlan));
                throw new HandlerException(HandlerError.UnderlyingService, errorCode, errorMessage ?? "Plan creation failed.", null, nameof(CreatePlan));
            }
            var plan = create.plan;
            plan.summary.plan.planId = planId;
            // The entities find the subclient policies the CommServe made for the plan in its answer.
            (plan.laptop ??= new ApiMsg.PlanLaptopInfo()).content = created.plan.laptop?.content;
            Logger.Write(Severity.Info, $"[{planId}]: plan {plan.summary.plan.planName} created.", nameof(CreatePlan));

            ApplyEntities(update, plan, Entity.OperationFlag.PrependEntityNamesWithPlanName, errors, userId, localeId);
            return new ApiMsg.CreatePlanResp { plan = plan, errors = errors };
        }

        /// <summary>
        /// Turns the snap add-on of a plan on, with its settings.
        /// </summary>
        public ApiMsg.UpdatePlanResp EnableSnapAddon(int planId, ApiMsg.UpdatePlanSnapInfo snapInfo)
        {
            snapInfo = snapInfo ?? new ApiMsg.UpdatePlanSnapInfo();
            snapInfo.enableBackupCopy = true;
            return UpdatePlan(new ApiMsg.UpdatePlanReq { summary = new ApiMsg.PlanSummary { plan = new CvEntitiesMsg.PlanEntity { planId = planId } }, snapInfo = snapInfo },
                Entity.OperationFlag.None, AppMsg.ListPropertyLevels.full);
        }

        /// <summary>
        /// Turns the snap add-on of a plan off.
        /// </summary>
        public ApiMsg.UpdatePlanResp DisableSnapAddon(int planId)
        {
            return UpdatePlan(new ApiMsg.UpdatePlanReq { summary = new ApiMsg.PlanSummary { plan = new CvEntitiesMsg.PlanEntity { planId = planId } }, snapInfo = new ApiMsg.UpdatePlanSnapInfo { enableBackupCopy = false } },
                Entity.OperationFlag.None, AppMsg.ListPropertyLevels.full);
        }

        /// <summary>
        /// Each entity, in processing order, verifies the request against the plan and its base
        /// plan and creates or updates its part; what fails is in errors. The request, as the
        /// entities left it, is then saved on the CommServe, and each entity finishes its work.
        /// </summary>
        private void ApplyEntities(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            int planId = plan.summary.plan.planId;
            update.summary = update.summary ?? new ApiMsg.PlanSummary();
            string newName = update.summary.plan?.planName;
            update.summary.plan = plan.summary.plan;
            if (!string.IsNullOrEmpty(newName))
            {
                update.summary.plan.planName = newName;
            }
            if (!update.summary.issubtypeSet)
            {
                update.summary.subtype = plan.summary.subtype;
            }
            var baseError = new ApiMsg.GenericResp();
            int basePlanId = plan.summary.parent?.planId ?? 0;
            var basePlan = basePlanId > 0 ? GetPlanObject(basePlanId, ApiMsg.PlanClass.BACKUP_PLAN, ApiMsg.PlanType.ANY, ApiMsg.PlanSubtype.ANY, AppMsg.ListPropertyLevels.full, ref baseError, userId, localeId) : null;

            var entities = Factory.AllEntities().ToList();
            foreach (var entity in entities)
            {
                var operation = entity.VerifyDefinition(update, options, plan, basePlan);
                if (operation == Entity.Operation.Ignore)
                {
                    continue;
                }
                Logger.Write(Severity.Info, $"[{planId}]: {operation} {entity.Id}.", nameof(ApplyEntities));
                bool done = operation == Entity.Operation.Create
                    ? entity.Create(update, plan, options, errors, userId, localeId)
                    : entity.Update(update, plan, options, errors, userId, localeId);
                if (!done)
                {
                    Logger.Write(Severity.Error, $"[{planId}]: {operation} {entity.Id} failed.", nameof(ApplyEntities));
                }
            }

            var saved = ProcessMessage<ApiMsg.UpdatePlanResp>(update, false, userId, localeId, nameof(ApplyEntities));
            var (errorCode, errorMessage) = CommServe.CommServ.GetError(saved);
            if (errorCode != 0)
            {
                Logger.Write(Severity.Error, $"[{planId}]: plan update failed: [{errorCode}:{errorMessage}].", nameof(ApplyEntities));
                errors.Add(new ApiMsg.PlanComponentError().Set(default(ApiMsg.PlanEntities), default(CvEntitiesMsg.EntityType), errorCode, errorMessage));
                return;
            }
            foreach (var entity in entities)
            {
                entity.Process(update, plan, basePlan, options, errors, userId, localeId);
            }
        }

        /// <summary>
        /// The entities whose enforcement the request turns on or off reflect it to the plans
        /// derived from this one.
        /// </summary>
        private void ReflectInheritance(ApiMsg.PlanInfo plan, ApiMsg.UpdatePlanInheritanceRules inheritance, AppMsg.ListPropertyLevels propertyLevel, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            var oldEnforced = plan.inheritance?.enforcedEntities ?? new List<ApiMsg.PlanEntities>();
            var given = inheritance.enforcedEntities ?? new List<ApiMsg.PlanEntities>();
            var newEnforced = inheritance.enforcedEntitiesOperationType switch
            {
                AppMsg.ListOperationType.ADD => oldEnforced.Union(given).ToList(),
                AppMsg.ListOperationType.DELETE => oldEnforced.Except(given).ToList(),
                AppMsg.ListOperationType.CLEAR => new List<ApiMsg.PlanEntities>(),
                _ => given.ToList()
            };
            var changed = oldEnforced.Except(newEnforced).Union(newEnforced.Except(oldEnforced)).ToList();
            if (changed.Count == 0)
            {
                return;
            }
            int planId = plan.summary.plan.planId;
            var derivedPlans = PlanDb.GetDerivedPlans(planId, userId, localeId);
            var error = new ApiMsg.GenericResp();
            var planModified = GetPlanObject(planId, ApiMsg.PlanClass.BACKUP_PLAN, ApiMsg.PlanType.ANY, ApiMsg.PlanSubtype.ANY, propertyLevel, ref error, userId, localeId);
            foreach (var id in changed)
            {
                var entity = Factory.Entity(id);
                if (entity == null)
                {
                    continue;
                }
                var oldRule = oldEnforced.Contains(id) ? ApiMsg.PlanEntityOverride.OVERRIDE_ENFORCED : ApiMsg.PlanEntityOverride.PLAN_ENTITITY_OVERRIDE_NONE;
                var newRule = newEnforced.Contains(id) ? ApiMsg.PlanEntityOverride.OVERRIDE_ENFORCED : ApiMsg.PlanEntityOverride.PLAN_ENTITITY_OVERRIDE_NONE;
                Logger.Write(Severity.Info, $"[{planId}]: {id} inheritance changes from {oldRule} to {newRule}; reflecting it to {derivedPlans.Count} derived plans.", nameof(ReflectInheritance));
                entity.ReflectInheritanceRuleChange(plan, oldRule, planModified, newRule, derivedPlans, errors, userId, localeId);
            }
        }
    }
}
