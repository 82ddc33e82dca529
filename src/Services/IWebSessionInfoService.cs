using System;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The current web request and the session of the user who made it.
    /// </summary>
    public interface IWebSessionInfoService
    {
        CvEntitiesMsg.UserEntity User { get; }
        CvEntitiesMsg.LocaleEntity Locale { get; }
        string PasswordShareToken { get; }
        string SessionGuid { get; }
        string HttpMethod { get; }
        string RequestUri { get; }
        string QueryString { get; }
        string GetWebRequestHeaderValue(string headerName);
        void GetLoggedInUserInfo(ref Guid userGuid, ref int userId, ref string userName);
        void GetLoggedInUserInfo(out string userGuid, out int userId, out string userName);
    }
}
