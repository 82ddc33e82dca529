/*
 * Defines the Office 365 plan subtype with no required and no forbidden entities of its own, so
 * the base class returns empty sets for both.
 */
using System.Collections.Generic;


namespace GALLANIX.WebServer.Handlers.Plan
{
    internal class CVPlanOffice365 : CVPlanDefinition
    {
        public override ApiMsg.PlanSubtype                  Id                      => ApiMsg.PlanSubtype.CVPlanOffice365;
        //
        //  entities required for plan
        //
        protected override IEnumerable<ApiMsg.PlanEntities> RequiredEntitiesList    => null;
        //
        //  entities forbidden for plan
        //
        protected override IEnumerable<ApiMsg.PlanEntities> ForbiddenEntitiesList   => null;
    }
}
