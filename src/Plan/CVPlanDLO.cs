using System.Collections.Generic;


namespace GALLANIX.WebServer.Handlers.Plan
{
    //
    // defines a plan for DLO in GALLANIX
    //
    internal partial class CVPlanDLO : CVPlanDefinition
    {
        /// <summary>
        /// A null forbidden list, with a base that adds none, leaves ForbiddenEntities empty for
        /// this plan.
        /// </summary>
        public override ApiMsg.PlanSubtype                  Id                      => ApiMsg.PlanSubtype.CVPlanDLO;
        //
        //  entities forbidden for plan
        //
        protected override IEnumerable<ApiMsg.PlanEntities> ForbiddenEntitiesList   => null;
    }
}
