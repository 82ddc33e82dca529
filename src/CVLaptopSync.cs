
/*
 * Forwards laptop sync requests, with the web session's user and locale ids, either to the handler
 * base's ProcessMessage or to the CommServe reference's app manager call, and hands back the
 * response as an object.
 */
namespace GALLANIX.WebServer.Handlers
{

    /// <summary>
    /// This class will communicate with CSP for Laptop Sync
    /// </summary>
    public class CVLaptopSync : CVWebHandlerBase
    {
        public object ProcessRequestForLaptopSync<T, R>(T request)
            where T : ProcessingInfoBase
            where R : ProcessingInfoBase
        {
            // The cast gives null whenever the response is not an R.
            return ProcessMessage(request, true, WebSessionUser.userId, WebSessionLocale.localeId, "ProcessRequestForLaptopSync")
                as R;
        }
        public object ProcessRequestForLaptopSync<T>(T request)
           where T : ProcessingInfoBase
        {
            return ProcessMessage(request, true, WebSessionUser.userId, WebSessionLocale.localeId, "ProcessRequestForLaptopSync");
        }

        public object ProcessAppMgrRequestForLaptopSync<T, R>(T request)
            where T : ProcessingInfoBase
            where R : ProcessingInfoBase
        {
            // Only the second item of the pair this call returns, the response, is kept.
            return CommServRef.HandleMessageAppManager(request, true,
            WebSessionUser.userId, WebSessionLocale.localeId, "ProcessAppMgrRequestForLaptopSync").Item2
                as R;
        }
    }
}
