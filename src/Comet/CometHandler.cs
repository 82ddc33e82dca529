using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.Comet
{
    /// <summary>
    /// Joins a handler's answer to the service commcells' answers when the call came to the
    /// identity provider commcell.
    /// </summary>
    public class CometHandler : CVWebHandlerBase
    {
        /// <summary>
        /// With the CometIDPInfo header, the request goes on to the service commcells and their
        /// answers are merged into response; calls passed on carry no such header.
        /// </summary>
        public CSMessageBase ProcessOperationForCometContext<T>(CSMessageBase request, T response) where T : CSMessageBase, new()
        {
            if (string.IsNullOrEmpty(WebSessionInfo.GetWebRequestHeaderValue(CometConstant.CometIDPInfo)))
            {
                return response;
            }
            return new CometHandlerIDP().ProcessRequestForComet(request, response);
        }
    }
}
