using System;
using System.Net;
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Base of every handler. Handlers are made with new, so the base takes nothing in its
    /// constructor: it reaches the registered services, and through them the current request's
    /// session, by way of the web server.
    /// </summary>
    public class CVWebHandlerBase
    {
        /// <summary>
        /// The web server's services, set when the server starts.
        /// </summary>
        public static IServiceProvider HostServices { get; set; }

        protected T GetService<T>()
        {
            return (T)HostServices.GetService(typeof(T));
        }

        protected ICVManagedLoggerService Logger => GetService<ICVManagedLoggerService>();

        protected IWebSessionInfoService WebSessionInfo => GetService<IWebSessionInfoService>();

        protected CvEntitiesMsg.UserEntity WebSessionUser => WebSessionInfo.User;

        protected CvEntitiesMsg.LocaleEntity WebSessionLocale => WebSessionInfo.Locale;

        protected string PasswordShareToken => WebSessionInfo.PasswordShareToken;

        protected CommServ CommServRef => GetService<CommServ>();

        protected string GetGlobalParam(string name, string processedFromFunctionName = "")
        {
            return CommServRef.GetGlobalParam<string>(name, string.Empty, processedFromFunctionName);
        }

        /// <summary>
        /// Sends a request to the CommServe and gives its response. With useCurrentSessionUserInfo
        /// the request goes as the session's user and locale, else as the calling ones.
        /// </summary>
        protected ProcessingInfoBase ProcessMessage(ProcessingInfoBase req, bool useCurrentSessionUserInfo, int callingUserId, int callingLocaleId, string processedFromFunctionName = "", int processedFromLineNumber = 0)
        {
            return ProcessMessage(req, null, null, useCurrentSessionUserInfo, callingUserId, callingLocaleId, processedFromFunctionName);
        }

        protected T ProcessMessage<T>(ProcessingInfoBase req, bool useCurrentSessionUserInfo = true, int callingUserId = -1, int callingLocaleId = -1, string processedFromFunctionName = "", int processedFromLineNumber = 0) where T : ProcessingInfoBase
        {
            return ProcessMessage(req, typeof(T), null, useCurrentSessionUserInfo, callingUserId, callingLocaleId, processedFromFunctionName) as T;
        }

        protected T ProcessMessage<T>(ProcessingInfoBase req, bool isEventViewer) where T : ProcessingInfoBase
        {
            return ProcessMessage<T>(req, true, -1);
        }

        protected object ProcessMessage(ProcessingInfoBase req, Type responseType, bool useCurrentSessionUserInfo = true, int callingUserId = -1, int callingLocaleId = -1, string processedFromFunctionName = "", int processedFromLineNumber = 0)
        {
            return ProcessMessage(req, responseType, null, useCurrentSessionUserInfo, callingUserId, callingLocaleId, processedFromFunctionName);
        }

        /// <summary>
        /// Sends a request as the given user and locale. The answer is the response type's, or the
        /// error type's when the CommServe refuses; a refusal is logged unless doNotLogError.
        /// </summary>
        protected ProcessingInfoBase ProcessMessage(ProcessingInfoBase req, Type responseType, Type errorType, bool doNotLogError, int callingUserId, int callingLocaleId)
        {
            var response = ProcessMessage(req, responseType, errorType, false, callingUserId, callingLocaleId, req.GetType().Name);
            var (errorCode, errorMessage) = CommServ.GetError(response);
            if (errorCode != 0 && !doNotLogError)
            {
                Logger.Write(Severity.Error, $"{req.GetType().Name} failed: [{errorCode}:{errorMessage}]", nameof(ProcessMessage));
            }
            return response;
        }

        protected ProcessingInfoBase ProcessMessage(ProcessingInfoBase req, Type responseType, Type errorType, bool useCurrentSessionUserInfo, int callingUserId, int callingLocaleId, string processedFromFunctionName)
        {
            if (useCurrentSessionUserInfo && WebSessionUser != null)
            {
                callingUserId = WebSessionUser.userId;
                callingLocaleId = WebSessionLocale.localeId;
            }
            return CommServRef.HandleMessage(req, responseType, errorType, callingUserId, callingLocaleId, processedFromFunctionName).Item2;
        }

        /// <summary>
        /// Answers a failed CommServe call: the response's error code and message are thrown as a
        /// HandlerException that carries the response.
        /// </summary>
        protected void _processResponse((int, ProcessingInfoBase) response, string processedFromFunctionName)
        {
            (int errorCode, string errorMessage) = CommServ.GetError(response.Item2);
            if (response.Item1 == 0 && errorCode == 0)
            {
                return;
            }
            Logger.Write(Severity.Error, $"Request failed with error [{response.Item1}:{errorCode}] [{errorMessage}]", processedFromFunctionName);
            throw new HandlerException(HttpStatusCode.InternalServerError, response.Item2, errorMessage ?? "Request processing failed", processedFromFunctionName);
        }
    }
}
