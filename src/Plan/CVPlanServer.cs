/*
 * Defines the plan reported as subtype CVPlanServer2, which requires Client and Storage. Its
 * merged required set is exactly those two, because the null base plan adds none.
 */
using System.Collections.Generic;


namespace GALLANIX.WebServer.Handlers.Plan
{
    internal class CVPlanServer : CVPlanDefinition
    {
        public override ApiMsg.PlanSubtype                  Id                      => ApiMsg.PlanSubtype.CVPlanServer2;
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
