/*
 * Declares the CommServe database calls that read and write a client group's distributed-system
 * settings, list those settings for a user, and list a user's access nodes for one agent type;
 * only the setter takes a request message.
 */
namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's distributed-system procedures.
    /// </summary>
    public interface IDistributedSystemDbContext
    {
        AppMsg.GetDistributedSystemClientGroupInfoResp AppGetDistributedSystemClientGroupInfo(int userId, int clientGroupId);
        AppMsg.SetDistributedSystemClientGroupInfoResp AppSetDistributedSystemClientGroupInfo(AppMsg.SetDistributedSystemClientGroupInfoReq request);
        AppMsg.GetDistributedSystemClientGroupInfoListResp AppGetDistributedSystemClientGroupInfoList(int userId);
        AppMsg.GetDistributedSystemAccessNodesResp AppGetDistributedSystemAccessNodes(int userId, int appTypeId);
    }
}
