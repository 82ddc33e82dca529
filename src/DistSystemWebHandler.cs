/*
 * Each method resolves IDistributedSystemDbContext through GetService and passes its arguments to
 * the matching App method on that service, returning the service's response unchanged. No state is
 * kept between calls, and the handler itself does no validation, logging or error translation;
 * whatever the service returns or throws goes straight to the caller.
 */
#region Using

using GALLANIX.WebServer.Services;

#endregion Using

namespace GALLANIX.WebServer.Handlers
{
    public class DistSystemWebHandler : CVWebHandlerBase
    {
        public AppMsg.GetDistributedSystemClientGroupInfoResp GetDistributedSystemClientGroupInfo(int userId, int clientGroupId)
        {
            // The service is looked up again on every call instead of being held in a field, so
            // each request uses whatever instance GetService hands out at that moment.
            var dsHandler = GetService<IDistributedSystemDbContext>();
            return dsHandler.AppGetDistributedSystemClientGroupInfo(userId, clientGroupId);
        }

        /// <summary>
        /// The request object is passed through as is; the user and locale arguments are not
        /// forwarded to the service here.
        /// </summary>
        public AppMsg.SetDistributedSystemClientGroupInfoResp SetDistributedSystemClientGroupInfo(AppMsg.SetDistributedSystemClientGroupInfoReq request, int nLoggedInUserId, int nLocaleId)
        {
            var dsHandler = GetService<IDistributedSystemDbContext>();
            return dsHandler.AppSetDistributedSystemClientGroupInfo(request);
        }

        public AppMsg.GetDistributedSystemClientGroupInfoListResp GetDistributedSystemClientGroupInfoList(int userId)
        {
            var dsHandler = GetService<IDistributedSystemDbContext>();
            return dsHandler.AppGetDistributedSystemClientGroupInfoList(userId);
        }

        /// <summary>
        /// appTypeId is forwarded untouched alongside the user id, so any filtering by application
        /// type happens inside the service.
        /// </summary>
        public AppMsg.GetDistributedSystemAccessNodesResp GetDistributedSystemAccessNodes(int userId, int appTypeId)
        {
            var dsHandler = GetService<IDistributedSystemDbContext>();

            return dsHandler.AppGetDistributedSystemAccessNodes(userId, appTypeId);
        }
    }
}
