// Stand-in for the web application's sign-in page (global _Login, outside code): a user's sign-in
// details and domain, from commserve.json's "userInfos".
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.CommServe;

public static class _Login
{
    /// <summary>The user named by name or GUID; throws when there is none.</summary>
    public static DM2ContentIndexingMsg.UserInfo GetUserInfoObject(string userName, string userGUID)
    {
        var users = CommServ.Instance.Data<List<DM2ContentIndexingMsg.UserInfo>>("userInfos") ?? new List<DM2ContentIndexingMsg.UserInfo>();
        return users.FirstOrDefault(u => (!string.IsNullOrEmpty(userName) && u.userName == userName) || (!string.IsNullOrEmpty(userGUID) && u.userGuid == userGUID))
            ?? throw new KeyNotFoundException("No user [" + userName + "] [" + userGUID + "]");
    }
}
