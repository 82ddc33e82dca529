
/*
 * Supplies PlanComponent_SubclientContent with Id 65554, parent entity 1024 and its attribute
 * name; all behaviour is inherited.
 */
namespace GALLANIX.WebServer.Handlers.Plan
{
    class PlanComponent_SubclientContent_Mac : PlanComponent_SubclientContent
    {
        public override ApiMsg.PlanEntities Id { get => (ApiMsg.PlanEntities)65554; }
        public override string AttributeName => "Subclient content 4";
        public override ApiMsg.PlanEntities ParentEntityId { get => (ApiMsg.PlanEntities)1024; }
    }
}
