using System.Collections.Generic;


namespace GALLANIX.WebServer.Handlers.Plan
{
    //
    // defines a plan for iSeries virtual tapes in GALLANIX
    //
    internal class CVPlanFSIBMiVTL : CVPlanDefinition
    {
        /// <summary>
        /// Requires Client and Storage. Its map entry holds only 38, which also appears in the File
        /// System and Snap lists.
        /// </summary>
        public override ApiMsg.PlanSubtype                  Id                      => ApiMsg.PlanSubtype.CVPlanFSIBMiVTL;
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
