using System.Collections.Generic;
using System.Linq;
using System.Web;


namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// Every copy, apply, check, create and update here returns false, and verification always
    /// answers Ignore, so this entity never changes a plan.
    /// </summary>
    internal class PlanEntity_Subclient_All : PlanEntityImpl
    {
        public override CvEntitiesMsg.EntityType EntityType => CvEntitiesMsg.EntityType.ENTITY_SUBCLIENT;
        public override ApiMsg.PlanEntities Id => ApiMsg.PlanEntities.Subclient;
        public override string              AttributeName => "Subclient policy";

        //
        // bi-directional copying of plan definitions
        //
        public override bool CopyDefinition(ApiMsg.UpdatePlanReq update, object src) => false;
        //
        // apply template parameter set into create plan request
        //
        public override bool ApplyParameter(ApiMsg.CreatePlanReq create, ApiMsg.PlanTemplateParameter parameter) => false;
        //
        // is passed in plan object containing info required to apply defintion for plan
        //
        public override bool CheckDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan) => false;
        //
        //
        // get definition from plan
        //
        public override ProcessingInfoBase GetDefintion(ApiMsg.PlanInfo plan, bool doNotReturnNull = true)
        {
            // Reads the laptop content. A value that is not a ProcessingInfoBase is treated as
            // absent, the same as a missing laptop section.
            var plandef = plan.laptop?.content as ProcessingInfoBase;
            // With doNotReturnNull, a missing definition becomes an empty PlanContent, so callers
            // always get an object back.
            return plandef == null && doNotReturnNull ? new ApiMsg.PlanContent() : plandef;
        }
        //
        // get details from plan
        //
        public override ProcessingInfoBase GetDetails(ApiMsg.PlanInfo plan, int userId, int localeId)
        {
            return null;
        }
        //
        // does plan have details for the entity
        //
        public override bool HasDetails(ApiMsg.PlanInfo plan) 
            => true;

        //
        // create plan attributes
        //
        public override bool Create(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            return false;
        }
        //
        // update plan attributes
        //
        public override bool Update(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            return false;
        }
        public override Entity.Operation VerifyDefinition(ApiMsg.UpdatePlanReq update, Entity.OperationFlag options, ApiMsg.PlanInfo plan, ApiMsg.PlanInfo basePlan)
        {
            var res = Entity.Operation.Ignore;
            return res;
        }
    }
}
