namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's edge plan procedures.
    /// </summary>
    public interface ICVEdgePlanDbContext
    {
        string GetClientJobResultDir(int commCellId, int clientId);
        int AppGetSubclientPlan(int subclientId);
    }
}
