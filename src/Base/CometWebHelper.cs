using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.Base
{
    /// <summary>
    /// Base of the handlers that send the current call on to the service commcells: each service
    /// commcell is another server of this kind, called at its web URL with the message's XML.
    /// </summary>
    public class CometWebHelper : CVWebHandlerBase
    {
        private static readonly HttpClient httpClient = new HttpClient();

        public AppMsg.CometHeaderInfo IDPInfo { get; set; }

        protected ICometDbContext db => GetService<ICometDbContext>();

        protected IWebSessionInfoService websession => WebSessionInfo;

        protected int LoggedInUserId => WebSessionUser.userId;

        protected string LoggedInUsername => WebSessionUser.userName;

        /// <summary>When set, the calls carry no token of their own.</summary>
        protected bool useQsdkToken { get; set; }

        /// <summary>When set, the service commcells are called in the background and nothing is merged.</summary>
        protected bool ProcessAsync { get; set; }

        protected int PushSubscriptionId { get; private set; }

        protected ApiMsg.SubscriptionType PushSubscriptionType { get; private set; }

        /// <summary>
        /// A first-load subscription: the service commcells' answers go to the subscriber, so the
        /// call itself is processed in the background.
        /// </summary>
        protected void InitializePushMessageInfo(int subscriptionId, ApiMsg.SubscriptionType subscriptionType)
        {
            PushSubscriptionId = subscriptionId;
            PushSubscriptionType = subscriptionType;
            ProcessAsync = true;
        }

        public virtual CSMessageBase ProcessRequestForComet<T>(CSMessageBase request, T response) where T : CSMessageBase, new()
        {
            return response;
        }

        /// <summary>
        /// Calls every service commcell of the list at once; each entry keeps its status and answer.
        /// </summary>
        protected void ProcessRequestParallel<T>(AppMsg.CometServiceCCWebOperationList webOperationList) where T : CSMessageBase, new()
        {
            Parallel.ForEach(webOperationList.serviceCommcells ?? new List<AppMsg.CometServiceCCWebOperationInfo>(), serviceCommcell =>
            {
                try
                {
                    InterceptPerformHttpClientRequest<T>(webOperationList.apiInfo, serviceCommcell);
                }
                catch (Exception ex)
                {
                    Logger.Write(Severity.Error, $"Call to service commcell [{serviceCommcell.serviceCommcell?.webUrl}] failed with error [{ex.Message}]", "ProcessRequestParallel");
                }
            });
        }

        /// <summary>
        /// Sends the API call to one service commcell and keeps its HTTP status and XML answer.
        /// </summary>
        protected void InterceptPerformHttpClientRequest<T>(AppMsg.CometApiInfo apiInfo, AppMsg.CometServiceCCWebOperationInfo serviceCommcell) where T : CSMessageBase, new()
        {
            var request = new HttpRequestMessage(new HttpMethod(apiInfo.method), serviceCommcell.serviceCommcell.webUrl.TrimEnd('/') + apiInfo.api + apiInfo.queryParam);
            foreach (var header in apiInfo.headers ?? new List<AppMsg.KeyValueInfo>())
            {
                request.Headers.TryAddWithoutValidation(header.key, header.value);
            }
            if (!string.IsNullOrEmpty(apiInfo.token))
            {
                request.Headers.Remove("Authtoken");
                request.Headers.Add("Authtoken", apiInfo.token);
            }
            request.Headers.Remove("Accept");
            request.Headers.Add("Accept", "application/xml");
            if (apiInfo.requestPayload != null)
            {
                request.Content = new StringContent(apiInfo.requestPayload, Encoding.UTF8, "application/xml");
            }
            using var response = httpClient.Send(request);
            serviceCommcell.httpStatusCode = (int)response.StatusCode;
            serviceCommcell.response = response.Content.ReadAsStringAsync().Result;
            serviceCommcell.isSuccess = response.IsSuccessStatusCode;
        }
    }
}
