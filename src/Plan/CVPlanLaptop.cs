using System.Collections.Generic;
using System.Web;


namespace GALLANIX.WebServer.Handlers.Plan
{
    //
    // defines a plan for laptop in GALLANIX
    //
    internal partial class CVPlanLaptop : CVPlanDefinition
    {
        /// <summary>
        /// A null forbidden list, with a base that adds none, leaves ForbiddenEntities empty for
        /// this plan.
        /// </summary>
        public override ApiMsg.PlanSubtype                  Id                      => ApiMsg.PlanSubtype.CVPlanLaptop;
        //
        //  entities forbidden for plan
        //
        protected override IEnumerable<ApiMsg.PlanEntities> ForbiddenEntitiesList   => null;
    }
}
