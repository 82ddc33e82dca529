namespace GALLANIX.WebServer.Handlers.Plan
{
    public partial class CVServerPlanV3 : CVWebHandlerBase
    {
    }
}
