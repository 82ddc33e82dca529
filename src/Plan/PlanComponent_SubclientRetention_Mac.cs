
namespace GALLANIX.WebServer.Handlers.Plan
{
    class PlanComponent_SubclientRetention_Mac : PlanComponent_SubclientRetention
    {
        /// <summary>
        /// Id 65551 selects backup content entry idatype 4 in the base class.
        /// </summary>
        public override ApiMsg.PlanEntities Id { get => (ApiMsg.PlanEntities)65551; }
        public override string AttributeName => "Subclient retentions 4";
        public override ApiMsg.PlanEntities ParentEntityId { get => (ApiMsg.PlanEntities)1024; }
    }
}
