
/*
 * Supplies PlanComponent_SubclientContent with Id 65552, parent entity 256 and its attribute name;
 * all behaviour is inherited.
 */
namespace GALLANIX.WebServer.Handlers.Plan
{
    class PlanComponent_SubclientContent_Win : PlanComponent_SubclientContent
    {
        public override ApiMsg.PlanEntities Id { get => (ApiMsg.PlanEntities)65552; }
        public override string AttributeName => "Subclient content 2";
        public override ApiMsg.PlanEntities ParentEntityId { get => (ApiMsg.PlanEntities)256; }
    }
}
