
/*
 * Supplies PlanComponent_SubclientContent with Id 65553, parent entity 512 and its attribute name;
 * all behaviour is inherited.
 */
namespace GALLANIX.WebServer.Handlers.Plan
{
    class PlanComponent_SubclientContent_Lin : PlanComponent_SubclientContent
    {
        public override ApiMsg.PlanEntities Id { get => (ApiMsg.PlanEntities)65553; }
        public override string AttributeName => "Subclient content 3";
        public override ApiMsg.PlanEntities ParentEntityId { get => (ApiMsg.PlanEntities)512; }
    }
}
