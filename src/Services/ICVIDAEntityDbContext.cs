namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's agent (iDataAgent) procedures.
    /// </summary>
    public interface ICVIDAEntityDbContext
    {
        AppMsg.GetAgentsListRes GetAgentsList(AppMsg.GetAgentsListReq req);
        CVGuiMsg.SLA_Entity RptGetSLAByVSAWrapper(int userId, int appId, int clientId);
        CVGuiMsg.SLA_Entity RptGetSLAByDBAgentWrapper(int userId, int appId);
    }
}
