/*
 * Binds the Subclient3 entity to its content, retention and ArcRules components, which the base
 * class reaches through these getters. Each getter asks the factory again on every access and
 * casts the result, so a factory entry of another type throws when it is read.
 */
using System.Web;


namespace GALLANIX.WebServer.Handlers.Plan
{
    internal class PlanEntity_Subclient_Win : PlanEntity_Subclient_Base
    {
        public override ApiMsg.PlanEntities                         Id                      => ApiMsg.PlanEntities.Subclient3;
        public override string                                      AttributeName           => "Subclient policy 2";
        protected override PlanComponent_SubclientContent           GetComponentContent     => (PlanComponent_SubclientContent)Factory.Entity(ApiMsg.PlanEntities.Subclient3Content);
        protected override PlanComponent_SubclientRetention         GetComponentRetention   => (PlanComponent_SubclientRetention)Factory.Entity(ApiMsg.PlanEntities.Subclient3Retention);
        protected override PlanComponent_SubclientArcRules          GetComponentArcRules    => (PlanComponent_SubclientArcRules)Factory.Entity(ApiMsg.PlanEntities.Subclient3ArcRules);
    }
}
