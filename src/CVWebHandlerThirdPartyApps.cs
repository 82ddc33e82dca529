using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public class CVWebHandlerThirdPartyApps : CVWebHandlerBase
    {
        /// <summary>
        /// The identity provider commcell and the service commcells the user can reach.
        /// </summary>
        public AppMsg.CometIDPCommcellInfo GetServiceCommcellList(int userId)
        {
            return GetService<ICometDbContext>().GetServiceCommcellList(userId);
        }
    }
}
