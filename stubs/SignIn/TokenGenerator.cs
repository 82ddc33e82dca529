// Stand-in for the sign-in service's token generator (sign-in service, not rebuilt): the token it
// gives is the user's session token of the CommServe stand-in.
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.CommServe;

namespace GALLANIX.WebServer.Handlers.Base
{
    public class TokenGenerator
    {
        private readonly int userId;

        public TokenGenerator(string userName, int userId, string password, string domain, string sessionGuid)
        {
            this.userId = userId;
        }

        public string GetSamlToken(bool renew)
        {
            return CommServ.Instance.Data<List<SessionRecord>>("sessions").FirstOrDefault(s => s.user.userId == userId)?.token ?? string.Empty;
        }
    }
}
