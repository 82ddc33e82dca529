/*
 * Binds the Subclient5 entity to its content and retention components from the factory. Unlike the
 * sibling subclient entities, it supplies no ArcRules component and returns null for that getter.
 */
using System.Web;


namespace GALLANIX.WebServer.Handlers.Plan
{
    internal class PlanEntity_Subclient_Mac : PlanEntity_Subclient_Base
    {
        public override ApiMsg.PlanEntities                         Id                      => ApiMsg.PlanEntities.Subclient5;
        public override string                                      AttributeName           => "Subclient policy 4";
        protected override PlanComponent_SubclientContent           GetComponentContent     => (PlanComponent_SubclientContent)Factory.Entity(ApiMsg.PlanEntities.Subclient5Content);
        protected override PlanComponent_SubclientRetention         GetComponentRetention   => (PlanComponent_SubclientRetention)Factory.Entity(ApiMsg.PlanEntities.Subclient5Retention);
        /// <summary>
        /// A null here means this entity hands the base class no ArcRules component.
        /// </summary>
        protected override PlanComponent_SubclientArcRules          GetComponentArcRules    => null;
    }
}
