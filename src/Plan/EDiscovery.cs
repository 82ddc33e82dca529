using System.Collections.Generic;


namespace GALLANIX.WebServer.Handlers.Plan
{
    //
    // defines a plan for e-Discovery in GALLANIX
    //
    internal partial class EDiscovery : CVPlanDefinition
    {
        /// <summary>
        /// A null forbidden list, with a base that adds none, leaves ForbiddenEntities empty for
        /// this plan.
        /// </summary>
        public override ApiMsg.PlanSubtype                  Id                      => ApiMsg.PlanSubtype.EDiscovery;
        //
        //  entities forbidden for plan
        //
        protected override IEnumerable<ApiMsg.PlanEntities> ForbiddenEntitiesList   => null;
    }
}
