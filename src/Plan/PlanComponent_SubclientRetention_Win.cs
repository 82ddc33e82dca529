
namespace GALLANIX.WebServer.Handlers.Plan
{
    class PlanComponent_SubclientRetention_Win : PlanComponent_SubclientRetention
    {
        /// <summary>
        /// Id 65549 selects backup content entry idatype 2 in the base class.
        /// </summary>
        public override ApiMsg.PlanEntities Id { get => (ApiMsg.PlanEntities)65549; }
        public override string AttributeName => "Subclient retentions 2";
        public override ApiMsg.PlanEntities ParentEntityId { get => (ApiMsg.PlanEntities)256; }
    }
}
