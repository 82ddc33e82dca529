using System.Collections.Generic;


namespace GALLANIX.WebServer.Handlers.Plan
{
    //
    // defines a plan for snap server in GALLANIX
    //
    internal class CVPlanSnap : CVPlanDefinition
    {
        /// <summary>
        /// Requires Client and Storage. Its map list includes both the File System and Database
        /// lists.
        /// </summary>
        public override ApiMsg.PlanSubtype                  Id                      => ApiMsg.PlanSubtype.CVPlanSnap;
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
