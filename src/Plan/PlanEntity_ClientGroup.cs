using System;
using System.Collections.Generic;

namespace GALLANIX.WebServer.Handlers.Plan
{
    class PlanEntity_ClientGroup : PlanEntityImpl
    {
        public override ApiMsg.PlanEntities Id
        {
            get { return ApiMsg.PlanEntities.PlanEntity_ClientGroup; }
        }

        public override string AttributeName
        {
            get { return "Assigned client group"; }
        }

        public override CvEntitiesMsg.EntityType EntityType
        {
            get { return CvEntitiesMsg.EntityType.ClientGroup; }
        }

        /// <summary>
        /// Copying needs no work here; true reports success without touching update.
        /// </summary>
        public override bool CopyDefinition(ApiMsg.UpdatePlanReq update, Object source)
        {
            return true;
        }

        /// <summary>
        /// Template parameters need no work here; always reports success.
        /// </summary>
        public override bool ApplyParameter(ApiMsg.CreatePlanReq create, ApiMsg.PlanTemplateParameter parameter)
        {
            return true;
        }

        public override bool CheckDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan)
        {
            // False reports that this entity needs no definition check.
            return false;
        }

        public override ProcessingInfoBase GetDetails(ApiMsg.PlanInfo plan, int userId, int localeId)
        {
            // Unlike GetDefintion, this has no empty fallback and returns null when plan,
            // autoCreatedEntities or the group is missing.
            return plan?.autoCreatedEntities?.clientGroup;
        }

        /// <summary>
        /// Always true, even when GetDetails would return null.
        /// </summary>
        public override Boolean HasDetails(ApiMsg.PlanInfo plan)
        {
            return true;
        }

        public override bool Create(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            //// Client group is a special case in the plan create API. The create process is actually extracted into
            //// CreateClientEntitiesFromPlanCommand.
            return true;
        }

        public override bool Update(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            //// Client group is a special case in the plan create API. The create process is actually extracted into
            //// CreateClientEntitiesFromPlanCommand.
            return true;
        }

        public override Entity.Operation VerifyDefinition(ApiMsg.UpdatePlanReq update, Entity.OperationFlag options, ApiMsg.PlanInfo plan, ApiMsg.PlanInfo basePlan)
        {
            //// Client group is a special case in the plan create API. The create process is actually extracted into
            //// CreateClientEntitiesFromPlanCommand.
            return Entity.Operation.Ignore;
        }

        public override ProcessingInfoBase GetDefintion(ApiMsg.PlanInfo plan, bool doNotReturnNull = true)
        {
            // Never null by default: a missing plan, autoCreatedEntities or group yields a new
            // empty ClientGroupEntity; null only when doNotReturnNull is false.
            return plan?.autoCreatedEntities?.clientGroup ?? (doNotReturnNull ? new CvEntitiesMsg.ClientGroupEntity() : null);
        }

    }
}
