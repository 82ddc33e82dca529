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
        /// A service of the web server.
        /// </summary>
        protected T GetService<T>()
        {
            return (T)CVWebHandlerBase.Services.GetService(typeof(T));
        }

        protected ICVManagedLoggerService Logger => GetService<ICVManagedLoggerService>();

        /// <summary>
        /// The CommServe database, as the plan entities use it.
        /// </summary>
        protected IPlanDbContext CommServDB => GetService<IPlanDbContext>();

        /// <summary>
        /// Sends a request to the CommServe and gives its answer, of the response type or else of
        /// the error type. It goes as the session's user with useCurrentSessionUserInfo, else as
        /// the given user and locale.
        /// </summary>
        private ProcessingInfoBase Send(ProcessingInfoBase req, Type responseType, Type errorType, bool useCurrentSessionUserInfo, int userId, int localeId, string processedFromFunctionName)
        {
            var session = GetService<IWebSessionInfoService>();
            if (useCurrentSessionUserInfo && session?.User != null)
            {
                userId = session.User.userId;
                localeId = session.Locale?.localeId ?? localeId;
            }
            return GetService<CommServe.CommServ>().HandleMessage(req, responseType, errorType, userId, localeId, processedFromFunctionName).response;
        }

        protected T ProcessMessage<T>(ProcessingInfoBase req, bool useCurrentSessionUserInfo, int userId, int localeId, string processedFromFunctionName = "") where T : ProcessingInfoBase
        {
            return Send(req, typeof(T), null, useCurrentSessionUserInfo, userId, localeId, processedFromFunctionName) as T;
        }

        protected ProcessingInfoBase ProcessMessage(ProcessingInfoBase req, bool useCurrentSessionUserInfo, int userId, int localeId)
        {
            return Send(req, null, null, useCurrentSessionUserInfo, userId, localeId, req.GetType().Name);
        }

        /// <summary>
        /// Sends a request as the given user and locale. The answer is the response type's, or the
        /// error type's when the CommServe refuses; a refusal is logged unless doNotLogError.
        /// </summary>
        protected ProcessingInfoBase ProcessMessage(ProcessingInfoBase req, Type responseType, Type errorType, bool doNotLogError, int userId, int localeId)
        {
            var response = Send(req, responseType, errorType, false, userId, localeId, req.GetType().Name);
            var (errorCode, errorMessage) = CommServe.CommServ.GetError(response);
            if (errorCode != 0 && !doNotLogError)
            {
                Logger.Write(Severity.Error, $"{req.GetType().Name} failed: [{errorCode}:{errorMessage}]", nameof(ProcessMessage));
            }
            return response;
        }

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
