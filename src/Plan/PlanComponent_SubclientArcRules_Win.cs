
/*
 * Binds the archival-rules logic to Id 65555, which the base maps to idatype 2, with parent entity
 * 256.
 */
namespace GALLANIX.WebServer.Handlers.Plan
{
    class PlanComponent_SubclientArcRules_Win : PlanComponent_SubclientArcRules
    {
        public override ApiMsg.PlanEntities Id { get => (ApiMsg.PlanEntities)65555; }
        public override string AttributeName => "Subclient archival rules 2";
        public override ApiMsg.PlanEntities ParentEntityId { get => (ApiMsg.PlanEntities)256; }
    }
}
