/*
 * Declares the Exchange journal plan subtype and its two required entities, CollectFile and
 * FileSystem. The base class adds these to the null base plan's empty required set, so
 * RequiredEntities yields exactly those two.
 */
using System.Collections.Generic;


namespace GALLANIX.WebServer.Handlers.Plan
{
    //
    // defines a plan for exchange journal in GALLANIX
    //
    internal partial class CVPlanExchangeJournal : CVPlanDefinition
    {
        /// <summary>
        /// The same subtype key appears in the shared application type map with a single entry.
        /// </summary>
        public override ApiMsg.PlanSubtype                  Id                      => ApiMsg.PlanSubtype.CVPlanExchangeJournal;
        //
        //  entities required for plan
        //
        protected override IEnumerable<ApiMsg.PlanEntities> RequiredEntitiesList    => new ApiMsg.PlanEntities[] { ApiMsg.PlanEntities.CollectFile
                                                                                                                 , ApiMsg.PlanEntities.FileSystem
                                                                                                                 };
    }
}
