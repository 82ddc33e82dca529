/*
 * Defines a plan that requires content indexing and forbids nothing. The base class merges that
 * one required entity with the empty base plan, which gives a required set of one element.
 */
using System.Collections.Generic;


namespace GALLANIX.WebServer.Handlers.Plan
{
    internal class CVPlanDataClassification : CVPlanDefinition
    {
        public override ApiMsg.PlanSubtype                  Id                      => ApiMsg.PlanSubtype.CVPlanDataClassification;
        //
        //  entities required for plan
        //
        protected override IEnumerable<ApiMsg.PlanEntities> RequiredEntitiesList    =>  new ApiMsg.PlanEntities[] { ApiMsg.PlanEntities.Content2ContentIndexing };
        //
        //  entities forbidden for plan
        //
        protected override IEnumerable<ApiMsg.PlanEntities> ForbiddenEntitiesList   => null;
    }
}
