using System.Collections.Generic;


namespace GALLANIX.WebServer.Handlers.Plan
{
    //
    // defines a plan for DB in GALLANIX
    //
    internal partial class CVPlanDatabase : CVPlanDefinition
    {
        /// <summary>
        /// Its id keys the Database list of PlanAppTypeMap. A null forbidden list leaves
        /// ForbiddenEntities empty.
        /// </summary>
        public override ApiMsg.PlanSubtype                  Id                      => ApiMsg.PlanSubtype.CVPlanDatabase;
        //
        //  entities forbidden for plan
        //
        protected override IEnumerable<ApiMsg.PlanEntities> ForbiddenEntitiesList   => null;
    }
}
