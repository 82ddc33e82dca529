// Stand-in for the product's search library com.pelvevel.biz.search (outside code): a user's
// mailbox GUID, which is the GUID of the user in the CommServe stand-in's sessions.
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.CommServe;

namespace com.pelvevel.biz.search
{
    public static class BaseSearchCriteria
    {
        public static string GetMailBoxGuid(int userId)
        {
            return CommServ.Instance.Data<List<SessionRecord>>("sessions")?.FirstOrDefault(s => s.user?.userId == userId)?.user.userGUID;
        }
    }
}
