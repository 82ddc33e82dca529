
namespace GALLANIX.WebServer.Handlers.Plan
{
    //
    // defines a plan for exchange mailbox backup in GALLANIX
    //
    internal partial class CVPlanExchangeUser : CVPlanDefinition
    {
        /// <summary>
        /// Its id keys the same application type list as the Exchange journal plan.
        /// </summary>
        public override ApiMsg.PlanSubtype                  Id                      => ApiMsg.PlanSubtype.CVPlanExchangeUser;
    }
}
