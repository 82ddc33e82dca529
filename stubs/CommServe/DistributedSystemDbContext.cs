// Stand-in for the CommServe database's distributed-system procedures (host): answers from the
// records of commserve.json (the access nodes per appTypeId).
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    public class DistributedSystemDbContext : IDistributedSystemDbContext
    {
        public AppMsg.GetDistributedSystemClientGroupInfoResp AppGetDistributedSystemClientGroupInfo(int userId, int clientGroupId)
        {
            return new AppMsg.GetDistributedSystemClientGroupInfoResp
            {
                clientGroupInfo = AppGetDistributedSystemClientGroupInfoList(userId).clientGroupInfoList?.FirstOrDefault(info => info.clientGroup?.clientGroupId == clientGroupId)
            };
        }

        public AppMsg.SetDistributedSystemClientGroupInfoResp AppSetDistributedSystemClientGroupInfo(AppMsg.SetDistributedSystemClientGroupInfoReq request)
        {
            return CommServ.Instance.Answer<AppMsg.SetDistributedSystemClientGroupInfoResp>();
        }

        public AppMsg.GetDistributedSystemClientGroupInfoListResp AppGetDistributedSystemClientGroupInfoList(int userId)
        {
            return CommServ.Instance.Answer<AppMsg.GetDistributedSystemClientGroupInfoListResp>();
        }

        public AppMsg.GetDistributedSystemAccessNodesResp AppGetDistributedSystemAccessNodes(int userId, int appTypeId)
        {
            return CommServ.Instance.Answer<AppMsg.GetDistributedSystemAccessNodesResp>(new { userId, appTypeId });
        }
    }
}
