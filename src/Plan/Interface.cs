using System;
using System.Collections.Generic;
using CvEntitiesMsg;

namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// Interface that all Plan can implement
    /// </summary>
    interface IPlanDefinition
    {
        /// <summary>
        /// Identifier for the Plan type
        /// </summary>
        ApiMsg.PlanSubtype Id { get; }

        /// <summary>
        /// Base Identifier for the Plan type
        /// </summary>
        ApiMsg.PlanSubtype BaseId { get; }

        /// <summary>
        /// List of Entity Id that are required of the Plan type
        /// </summary>
        IEnumerable<ApiMsg.PlanEntities> RequiredEntities { get; }

        /// <summary>
        /// List of Entity Id that are forbidden of the Plan type
        /// </summary>
        IEnumerable<ApiMsg.PlanEntities> ForbiddenEntities { get; }

        /// <summary>
        /// List of Entity Id that are possible of the Plan type
        /// </summary>
        IEnumerable<ApiMsg.PlanEntities> PossibleEntities { get; }
    }

    /// <summary>
    /// Interface to implement the Plan Entity
    /// </summary>
    interface IPlanEntity
    {
        /// <summary>
        /// Identifier for the entity
        /// </summary>
        ApiMsg.PlanEntities Id { get; }

        /// <summary>
        /// Attribute Name to be use by External Client
        /// </summary>
        string AttributeName { get; }

        /// <summary>
        /// Defines the Entity role
        /// </summary>
        EntityRole Role { get; }

        /// <summary>
        /// Equal to the Entity Type
        /// </summary>
        CvEntitiesMsg.EntityType EntityType { get; }

        /// <summary>
        /// Define the processing order for the entity.
        /// </summary>
        int Priority { get; }

        /// <summary>
        /// Copy the Entity definition to another CreateInstanceRequest
        /// </summary>
        /// <param name="dest">Destination to copy the definition.</param>
        /// <param name="src">Entity definition</param>
        /// <returns>true of success</returns>
        bool CopyDefinition(ApiMsg.UpdatePlanReq dest, Object src);

        /// <summary>
        /// Copy the Plan Template Parameter into the Create Request
        /// </summary>
        /// <param name="create">Destination to copy the parameter</param>
        /// <param name="parameter">Plan template parameter</param>
        /// <returns>true of success</returns>
        bool ApplyParameter(ApiMsg.CreatePlanReq create, ApiMsg.PlanTemplateParameter parameter);

        /// <summary>
        /// Check if definition has change
        /// </summary>
        /// <param name="update">Updated definition</param>
        /// <param name="plan">Current definition</param>
        /// <returns>true if change</returns>
        bool CheckDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan);

        /// <summary>
        /// Get the definition from the plan instance.
        /// </summary>
        /// <param name="plan">Plan instance.</param>
        /// <param name="doNotReturnNull">Flag to indicate to return an exception instance if the definition is not in the plan</param>
        /// <returns>instane of definition</returns>
        ProcessingInfoBase GetDefintion(ApiMsg.PlanInfo plan, bool doNotReturnNull = true);

        /// <summary>
        /// Verify the definition bundle that the Entity in the instance is valid.
        /// </summary>
        /// <param name="update">Create/Update definition request</param>
        /// <param name="plan">Instance original definition</param>
        /// <param name="basePlan">Base Plan instance definition</param>
        /// <returns>Definition bundle validation result</returns>
        Entity.Operation VerifyDefinition(ApiMsg.UpdatePlanReq update, Entity.OperationFlag options, ApiMsg.PlanInfo plan, ApiMsg.PlanInfo basePlan);

        /// <summary>
        /// Get the details (overrided values) of the entity.
        /// </summary>
        /// <param name="plan">Plan instance</param>
        /// <param name="userId">logged in user</param>
        /// <param name="localeId">Logged in locale</param>
        /// <returns></returns>
        ProcessingInfoBase GetDetails(ApiMsg.PlanInfo plan, int userId, int localeId);

        /// <summary>
        /// Check if there is details available for the entity.
        /// </summary>
        /// <param name="plan">Plan instance</param>
        /// <returns>True if details exist.</returns>
        bool HasDetails(ApiMsg.PlanInfo plan);

        /// <summary>
        /// Create the entity
        /// </summary>
        /// <param name="update">Create/Update definition request</param>
        /// <param name="plan">Instance original definition</param>
        /// <param name="options">Definition bundle validation result</param>
        /// <param name="errors">List of errors if any</param>
        /// <param name="userId">logged in user</param>
        /// <param name="localeId">Logged in locale</param>
        /// <returns>True if operation is complete</returns>
        bool Create(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId);

        /// <summary>
        /// Update the entity
        /// </summary>
        /// <param name="update">Create/Update definition request</param>
        /// <param name="plan">Instance original definition</param>
        /// <param name="options">Definition bundle validation result</param>
        /// <param name="errors">List of errors if any</param>
        /// <param name="userId">logged in user</param>
        /// <param name="localeId">Logged in locale</param>
        /// <returns>True if operation is complete</returns>
        bool Update(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId);

        /// <summary>
        /// Process anything after the plan is successfully created or updated.
        /// </summary>
        /// <param name="request">Create/Update request</param>
        /// <param name="plan">Instance original definition</param>
        /// <param name="basePlan">Base Plan instance definition</param>
        /// <param name="errors">List of errors if any</param>
        /// <param name="userId">logged in user</param>
        /// <param name="localeId">Logged in locale</param>
        /// <param name="options">Definition bundle validation result</param>
        /// <returns>true of success</returns>
        bool Process(ApiMsg.UpdatePlanReq request, ApiMsg.PlanInfo plan, ApiMsg.PlanInfo basePlan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId);

        /// <summary>
        /// Check if inheritance rule change affect entity overriden components.
        /// </summary>
        /// <param name="planOrig">Original instance detail</param>
        /// <param name="oldRule">Original inheritance rule</param>
        /// <param name="planModified">Updated instance detail</param>
        /// <param name="newRule">Updated inheritance rule</param>
        /// <param name="derivedPlans">List of derived plans</param>
        /// <param name="userId">logged in user</param>
        /// <param name="localeId">Logged in locale</param>
        /// <param name="errors">List of errors if any</param>
        bool ReflectInheritanceRuleChange(
            ApiMsg.PlanInfo planOrig, ApiMsg.PlanEntityOverride oldRule,
            ApiMsg.PlanInfo planModified, ApiMsg.PlanEntityOverride newRule,
            IList<ApiMsg.PlanSummary> derivedPlans,
            List<ApiMsg.PlanComponentError> errors, int userId, int localeId);
    }

    /// <summary>
    /// Interface to implement by a plan entity that is a component of another entity.
    /// </summary>
    interface IPlanEntityComponent : IPlanEntity
    {
        /// <summary>
        /// Entity that is the parent owner of this component
        /// </summary>
        ApiMsg.PlanEntities ParentEntityId { get; }

        /// <summary>
        /// Resolve the definition.
        /// </summary>
        /// <param name="plan">Entity definition.</param>
        /// <param name="value">Value either ID or Name</param>
        /// <returns>Entity definition instance</returns>
        ProcessingInfoBase ResolveDefinition(CvEntitiesMsg.PlanEntity plan, String value, int userId, int localeId);
    }
}
