using System.Collections.Generic;


namespace GALLANIX.WebServer.Handlers.Plan
{
    //
    // defines a plan for VSA replication in GALLANIX
    //
    internal partial class CVPlanVSAReplication : CVPlanDefinition
    {
        /// <summary>
        /// Its id keys the same single application type list, 106, as the VSA server plan.
        /// </summary>
        public override ApiMsg.PlanSubtype                  Id                      => ApiMsg.PlanSubtype.CVPlanVSAReplication;
        //
        //  entities forbidden for plan
        //
        protected override IEnumerable<ApiMsg.PlanEntities> ForbiddenEntitiesList   => null;
    }
}
