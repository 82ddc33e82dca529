/*
 * Maps this plan class to the CVPlanServer subtype, the key whose entry in the shared application
 * type map has sixteen values.
 */
using System.Collections.Generic;


namespace GALLANIX.WebServer.Handlers.Plan
{
    internal partial class CVPlanFSServer : CVPlanDefinition
    {
        public override ApiMsg.PlanSubtype                  Id                      => ApiMsg.PlanSubtype.CVPlanServer;
        //
        //  entities forbidden for plan
        //
        protected override IEnumerable<ApiMsg.PlanEntities> ForbiddenEntitiesList   => null;
    }
}
