
/*
 * Binds the archival-rules logic to Id 65556, which the base maps to idatype 3, with parent entity
 * 512.
 */
namespace GALLANIX.WebServer.Handlers.Plan
{
    class PlanComponent_SubclientArcRules_Lin : PlanComponent_SubclientArcRules
    {
        public override ApiMsg.PlanEntities Id { get => (ApiMsg.PlanEntities)65556; }
        public override string AttributeName => "Subclient archival rules 3";
        public override ApiMsg.PlanEntities ParentEntityId { get => (ApiMsg.PlanEntities)512; }
    }
}
