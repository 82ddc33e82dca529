namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's procedures for agent (iDA) entities.
    /// </summary>
    public interface ICVIDAEntityDbContext
    {
        (int, string) AppWebEditPendingFileSet(ApiMsg.EdgeWebEditFileInfo fileInfo);
        (ApiMsg.EdgeWebEditFileInfo, int, string) AppWebEditPendingFileGet(int userId);
        AppMsg.GetAgentsListRes GetAgentsList(AppMsg.GetAgentsListReq req);
        CVGuiMsg.SLA_Entity RptGetSLAByVSAWrapper(int userId, int appId, int clientId);
        CVGuiMsg.SLA_Entity RptGetSLAByDBAgentWrapper(int userId, int appId);
        AppMsg.LapTopClientLstResp GetFLAClientList(AppMsg.LapTopClientListReq req);
        AppMsg.AppGetADClientsResp AppGetADClients(int userId, int appTypeId);
        AppMsg.GetAzureADMemberServersResponse AppGetAzureADMemberServers(int userId);
    }
}
