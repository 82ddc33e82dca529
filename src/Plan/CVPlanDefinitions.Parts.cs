/*
 * Gives several plan definition classes null in place of their required or forbidden plan entity
 * lists. Each override here returns null rather than a list. Seven classes set only the required
 * list, CVPlanExchangeJournal sets only the forbidden list, and CVPlanExchangeUser sets both, so
 * whatever reads these lists has to allow for null.
 */
using System.Collections.Generic;

namespace GALLANIX.WebServer.Handlers.Plan
{
    // The parts of the plan definitions that give the lists their other parts leave out: none.

    internal partial class CVPlanArchiver
    {
        protected override IEnumerable<ApiMsg.PlanEntities> RequiredEntitiesList => null;
    }

    internal partial class CVPlanDLO
    {
        protected override IEnumerable<ApiMsg.PlanEntities> RequiredEntitiesList => null;
    }

    internal partial class CVPlanDatabase
    {
        protected override IEnumerable<ApiMsg.PlanEntities> RequiredEntitiesList => null;
    }

    internal partial class CVPlanFSServer
    {
        protected override IEnumerable<ApiMsg.PlanEntities> RequiredEntitiesList => null;
    }

    internal partial class CVPlanLaptop
    {
        protected override IEnumerable<ApiMsg.PlanEntities> RequiredEntitiesList => null;
    }

    internal partial class CVPlanVSAReplication
    {
        protected override IEnumerable<ApiMsg.PlanEntities> RequiredEntitiesList => null;
    }

    internal partial class EDiscovery
    {
        protected override IEnumerable<ApiMsg.PlanEntities> RequiredEntitiesList => null;
    }

    internal partial class CVPlanExchangeJournal
    {
        protected override IEnumerable<ApiMsg.PlanEntities> ForbiddenEntitiesList => null;
    }

    internal partial class CVPlanExchangeUser
    {
        protected override IEnumerable<ApiMsg.PlanEntities> RequiredEntitiesList => null;
        /// <summary>
        /// CVPlanExchangeUser is the only class here that overrides both lists, so neither of them
        /// lists any entity for it.
        /// </summary>
        protected override IEnumerable<ApiMsg.PlanEntities> ForbiddenEntitiesList => null;
    }
}
