using System.Collections.Generic;


namespace GALLANIX.WebServer.Handlers.Plan
{
    //
    // defines a plan for VSA server in GALLANIX
    //
    internal class CVPlanVSAServer : CVPlanDefinition
    {
        /// <summary>
        /// Requires Client and Storage. Shares the single application type, 106, with the VSA
        /// replication plan.
        /// </summary>
        public override ApiMsg.PlanSubtype                  Id                      => ApiMsg.PlanSubtype.CVPlanVSAServer;
        //
        //  entities required for plan
        //
        protected override IEnumerable<ApiMsg.PlanEntities> RequiredEntitiesList    => new ApiMsg.PlanEntities[] { ApiMsg.PlanEntities.Client, ApiMsg.PlanEntities.Storage };
        //
        //  entities forbidden for plan
        //
        protected override IEnumerable<ApiMsg.PlanEntities> ForbiddenEntitiesList   => null;
    }
}
