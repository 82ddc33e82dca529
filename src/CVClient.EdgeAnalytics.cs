using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVClient : CVWebHandlerBase
    {
        /// <summary>
        /// Has the CommServe set up the analytics engine edge drives index on, and gives that index
        /// server's client id and name. False when no index server could be set up.
        /// </summary>
        public bool ConfigureEdgeAnalytics(ref int indexServerId, ref string indexServerName)
        {
            var response = ProcessMessage<AppMsg.ConfigureEdgeAnalyticsResp>(new AppMsg.ConfigureEdgeAnalyticsReq
            {
                indexServer = new CvEntitiesMsg.ClientEntity { clientId = indexServerId, clientName = indexServerName }
            });
            if (response == null || (response.error?.errorCode ?? 0) != 0 || (response.indexServer?.clientId ?? 0) <= 0)
            {
                Logger.Write(Severity.Error, $"edge analytics configuration failed: [{response?.error?.errorCode}:{response?.error?.errorMessage}]", nameof(ConfigureEdgeAnalytics));
                return false;
            }
            indexServerId = response.indexServer.clientId;
            indexServerName = response.indexServer.clientName;
            return true;
        }
    }
}
