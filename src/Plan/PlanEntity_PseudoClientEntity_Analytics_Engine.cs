/*
 * Supplies the analytics engine Id that drives every branch of the base class's pseudo-client
 * logic, and gives that entity's attribute label.
 */
using System;
using CvEntitiesMsg;
#nullable enable
namespace GALLANIX.WebServer.Handlers.Plan
{
    #region PlanEntity_PseudoClientEntity_Analytics_Engine : PlanEntity_PseudoClientEntity_Base
    internal class PlanEntity_PseudoClientEntity_Analytics_Engine : PlanEntity_PseudoClientEntity_Base
    {
        public override ApiMsg.PlanEntities Id
        {
            get { return ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine; }
        }

        public override string AttributeName => "Analytics Index Server Id";
    };
    #endregion PlanEntity_PseudoClientEntity_Analytics_Engine
}
