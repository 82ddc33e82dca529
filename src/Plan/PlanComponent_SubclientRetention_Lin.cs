
namespace GALLANIX.WebServer.Handlers.Plan
{
    class PlanComponent_SubclientRetention_Lin : PlanComponent_SubclientRetention
    {
        /// <summary>
        /// Id 65550 selects backup content entry idatype 3 in the base class.
        /// </summary>
        public override ApiMsg.PlanEntities Id { get => (ApiMsg.PlanEntities)65550; }
        public override string AttributeName => "Subclient retentions 3";
        public override ApiMsg.PlanEntities ParentEntityId { get => (ApiMsg.PlanEntities)512; }
    }
}
