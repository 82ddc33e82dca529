/*
 * Identifies the archiver plan by its subtype and adds no forbidden entities, so its forbidden set
 * comes only from the null base plan.
 */
using System.Collections.Generic;


namespace GALLANIX.WebServer.Handlers.Plan
{
    internal partial class CVPlanArchiver : CVPlanDefinition
    {
        public override ApiMsg.PlanSubtype                    Id                       => ApiMsg.PlanSubtype.CVPlanArchiver;
        //
        //  entities forbidden for plan
        //
        protected override IEnumerable<ApiMsg.PlanEntities>   ForbiddenEntitiesList    => null;
    }
}
