using System;
using System.Collections.Generic;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// Base of the plan entities: what every entity shares, and the CommServe and its database as
    /// the entities reach them.
    /// </summary>
    internal abstract class PlanEntityImpl : Entity, IPlanEntity
    {
        public const int INVALID_ENTITY_ID = -1;
        public const string PLAN_ERROR_GENERIC = "Plan operation failed.";
        public const string PLAN_NAME_NONAME = "noname";

        /// <summary>The default processing order; entities with a lower value go first.</summary>
        public const int DEFAULT_PRIORITY = 100;

        public abstract ApiMsg.PlanEntities Id { get; }
        public abstract string AttributeName { get; }
        public virtual EntityRole Role => EntityRole.Entity;
        public abstract CvEntitiesMsg.EntityType EntityType { get; }
        public virtual int Priority => DEFAULT_PRIORITY;

        public abstract bool CopyDefinition(ApiMsg.UpdatePlanReq dest, Object src);
        public abstract bool ApplyParameter(ApiMsg.CreatePlanReq create, ApiMsg.PlanTemplateParameter parameter);
        public abstract bool CheckDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan);
        public abstract ProcessingInfoBase GetDefintion(ApiMsg.PlanInfo plan, bool doNotReturnNull = true);
        public abstract Operation VerifyDefinition(ApiMsg.UpdatePlanReq update, OperationFlag options, ApiMsg.PlanInfo plan, ApiMsg.PlanInfo basePlan);
        public abstract ProcessingInfoBase GetDetails(ApiMsg.PlanInfo plan, int userId, int localeId);
        public abstract bool HasDetails(ApiMsg.PlanInfo plan);
        public abstract bool Create(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId);
        public abstract bool Update(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId);

        /// <summary>
        /// Nothing is left to do once the plan is saved, unless an entity says otherwise.
        /// </summary>
        public virtual bool Process(ApiMsg.UpdatePlanReq request, ApiMsg.PlanInfo plan, ApiMsg.PlanInfo basePlan, OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            return true;
        }

        /// <summary>
        /// An entity's own value lives on the plan only, so derived plans have nothing to take on.
        /// Components that are pushed to the plans' subclients override this.
        /// </summary>
        public virtual bool ReflectInheritanceRuleChange(ApiMsg.PlanInfo planOrig, ApiMsg.PlanEntityOverride oldRule, ApiMsg.PlanInfo planModified, ApiMsg.PlanEntityOverride newRule,
            IList<ApiMsg.PlanSummary> derivedPlans, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            return true;
        }

        /// <summary>
        /// The CommServe database, as the plan entities use it.
        /// </summary>
        protected IPlanDbContext CommServDB => GetService<IPlanDbContext>();

        /// <summary>
        /// Records an entity the plan has made for itself on the update request, so that the
        /// CommServe keeps it with the plan when the request is saved.
        /// </summary>
        protected void OnEntityCreated(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, ApiMsg.PlanEntities planEntity, CvEntitiesMsg.EntityType entityType, int entityId, List<ApiMsg.PlanComponentError> errors)
        {
            Logger.Write(Severity.Info, $"[{plan?.summary?.plan?.planId}]: {planEntity} created {entityType} {entityId} for the plan.", nameof(OnEntityCreated));
            update.createdEntities = update.createdEntities ?? new List<ApiMsg.PlanCreatedEntity>();
            update.createdEntities.Add(new ApiMsg.PlanCreatedEntity { planEntity = planEntity, entityType = entityType, entityId = entityId });
        }
    }
}
