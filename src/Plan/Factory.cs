using System.Collections.Generic;
using System.Linq;

namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// The registry of the plan engine: the plan definitions by subtype, and the entities and
    /// components by entity id. Each is made once and shared, as none keeps state.
    /// </summary>
    internal static class Factory
    {
        /// <summary>
        /// Entity ids the entities name by their own constants.
        /// </summary>
        public static class PlanEntityId
        {
            public const ApiMsg.PlanEntities MOD_ENTID_ENTITYRULES = ApiMsg.PlanEntities.EntityRules;
        }

        private static readonly IPlanDefinition NullPlan = new CVPlanNull();

        private static readonly Dictionary<ApiMsg.PlanSubtype, IPlanDefinition> Definitions = new IPlanDefinition[]
        {
            new CVPlanArchiver(), new CVPlanDLO(), new CVPlanDataClassification(), new CVPlanDatabase(), new CVPlanDynamics365(),
            new CVPlanExchangeJournal(), new CVPlanExchangeUser(), new CVPlanFSIBMiVTL(), new CVPlanFSServer(), new CVPlanLaptop(),
            new CVPlanOffice365(), new CVPlanServer(), new CVPlanSnap(), new CVPlanVSAReplication(), new CVPlanVSAServer(), new EDiscovery()
        }.ToDictionary(d => d.Id);

        private static readonly Dictionary<ApiMsg.PlanEntities, IPlanEntity> Entities = new IPlanEntity[]
        {
            new PlanEntity_Subclient_All(), new PlanEntity_Subclient_Win(), new PlanEntity_Subclient_Lin(), new PlanEntity_Subclient_Mac(),
            new PlanComponent_SubclientContent_Win(), new PlanComponent_SubclientContent_Lin(), new PlanComponent_SubclientContent_Mac(),
            new PlanComponent_SubclientRetention_Win(), new PlanComponent_SubclientRetention_Lin(), new PlanComponent_SubclientRetention_Mac(),
            new PlanComponent_SubclientArcRules_Win(), new PlanComponent_SubclientArcRules_Lin(),
            new PlanEntity_Users(), new PlanEntity_Options(), new PlanEntity_ClientGroup(), new PlanEntity_Storage_Rule(),
            new PlanEntity_EntityAssignment_Rule(), new PlanEntity_PseudoClientEntity_Analytics_Engine(), new PlanEntity_EdgeDrive(),
            new PlanEntity_ExchangeMB_Archiving(), new PlanEntity_ExchangeMB_Retention(), new PlanEntity_ExchangeMB_Cleanup(),
            new PlanEntity_ExchangeMB_Journal(), new PlanEntity_Entity_Extraction_Policy(), new PlanEntity_Content_Indexing_Policy(),
            new PlanEntity_CloudCA_Backup(), new PlanEntity_CloudCA_Cleanup(), new PlanEntity_CloudCA_Retention(),
            new PlanEntity_Office365MB_Archiving(), new PlanEntity_Office365MB_Retention(), new PlanEntity_Office365MB_Cleanup()
        }.ToDictionary(e => e.Id);

        /// <summary>
        /// The definition of a plan subtype; a subtype no definition is written for gets the null
        /// plan, which requires and forbids nothing.
        /// </summary>
        public static IPlanDefinition PlanDefinition(ApiMsg.PlanSubtype subtype)
        {
            return Definitions.TryGetValue(subtype, out var definition) ? definition : NullPlan;
        }

        /// <summary>
        /// The entity or component of that id, or null when there is none.
        /// </summary>
        public static IPlanEntity Entity(ApiMsg.PlanEntities id)
        {
            return Entities.TryGetValue(id, out var entity) ? entity : null;
        }

        /// <summary>
        /// The components of an entity.
        /// </summary>
        public static IEnumerable<IPlanEntityComponent> EntityComponents(ApiMsg.PlanEntities parent)
        {
            return Entities.Values.OfType<IPlanEntityComponent>().Where(c => c.ParentEntityId == parent);
        }

        /// <summary>
        /// Every entity and component, in processing order.
        /// </summary>
        public static IEnumerable<IPlanEntity> AllEntities()
        {
            return Entities.Values.OrderBy(e => e.Priority);
        }
    }
}
