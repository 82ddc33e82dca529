/*
 * Exposes the current HTTP request and the CommServe session it carries, reading both through
 * IHttpContextAccessor on every access. The Authtoken header is passed to GetSession, and user,
 * locale and share token come from that session or are null when there is none.
 */
using System;
using Microsoft.AspNetCore.Http;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The session over the current HttpContext: the Authtoken header names the signed-in user.
    /// </summary>
    public class WebSessionInfoService : IWebSessionInfoService
    {
        private readonly IHttpContextAccessor accessor;

        public WebSessionInfoService(IHttpContextAccessor accessor)
        {
            this.accessor = accessor;
        }

        /// <summary>
        /// Not cached: each read of User, Locale or PasswordShareToken reads the header and calls
        /// GetSession again.
        /// </summary>
        private CommServe.SessionRecord Session => CommServe.CommServ.Instance.GetSession(GetWebRequestHeaderValue("Authtoken"));

        public CvEntitiesMsg.UserEntity User => Session?.user;
        public CvEntitiesMsg.LocaleEntity Locale => Session?.locale;
        public string PasswordShareToken => Session?.passwordShareToken;
        public string SessionGuid => GetWebRequestHeaderValue("Authtoken");
        public string HttpMethod => accessor.HttpContext?.Request.Method;
        public string RequestUri => accessor.HttpContext?.Request.Path.Value;
        public string QueryString => accessor.HttpContext?.Request.QueryString.Value;

        public string GetWebRequestHeaderValue(string headerName)
        {
            var headers = accessor.HttpContext?.Request.Headers;
            // Null when there is no HttpContext or the header is absent; several values of one
            // header come back comma-joined.
            return headers != null && headers.TryGetValue(headerName, out var value) ? value.ToString() : null;
        }

        public void GetLoggedInUserInfo(ref Guid userGuid, ref int userId, ref string userName)
        {
            // TryParse sets userGuid to Guid.Empty when there is no user or the text is not a
            // GUID, overwriting what the caller passed.
            Guid.TryParse(User?.userGUID, out userGuid);
            userId = User?.userId ?? 0;
            userName = User?.userName;
        }

        public void GetLoggedInUserInfo(out string userGuid, out int userId, out string userName)
        {
            userGuid = User?.userGUID;
            userId = User?.userId ?? 0;
            userName = User?.userName;
        }
    }
}
