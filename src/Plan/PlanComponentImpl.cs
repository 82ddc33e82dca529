using System.Collections.Generic;

namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// Base of the plan components: parts of a parent entity's definition. The parent creates and
    /// updates what its components define, so a component's own create and update only agree.
    /// </summary>
    internal abstract class PlanComponentImpl : PlanEntityImpl, IPlanEntityComponent
    {
        public abstract ApiMsg.PlanEntities ParentEntityId { get; }

        public abstract ProcessingInfoBase ResolveDefinition(CvEntitiesMsg.PlanEntity plan, string value, int userId, int localeId);

        public override EntityRole Role => EntityRole.Component;

        /// <summary>A component is the same kind of entity as its parent.</summary>
        public override CvEntitiesMsg.EntityType EntityType => Factory.Entity(ParentEntityId)?.EntityType ?? CvEntitiesMsg.EntityType.ENTITY_SUBCLIENT;

        /// <summary>Components go after their parent.</summary>
        public override int Priority => (Factory.Entity(ParentEntityId)?.Priority ?? DEFAULT_PRIORITY) + 1;

        /// <summary>Template parameters name entities, never their components.</summary>
        public override bool ApplyParameter(ApiMsg.CreatePlanReq create, ApiMsg.PlanTemplateParameter parameter) => false;

        public override bool HasDetails(ApiMsg.PlanInfo plan) => Factory.Entity(ParentEntityId)?.HasDetails(plan) ?? false;

        public override bool Create(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId) => true;

        public override bool Update(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId) => true;
    }
}
