// Stand-in for the native sign-in library's SAML token maker (EvExternalCppSharp, sign-in
// service, plain stand-in): a new token for a user of the CommServe stand-in's sessions.
using System;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.CommServe;

namespace EvExternalCppSharp
{
    public class SAMLTokenManagedCppSharp
    {
        /// <summary>Makes a token for the user; 0 on success, else 1 with the error message.</summary>
        public int CreateSAMLToken(out string token, string userName, string password, int userId, out string errorMessage, bool useHashedPassword, int validityInMinutes)
        {
            token = string.Empty;
            errorMessage = string.Empty;
            if (!CommServ.Instance.Data<List<SessionRecord>>("sessions").Any(s => string.Equals(s.user.userName, userName, StringComparison.OrdinalIgnoreCase)))
            {
                errorMessage = "No such user [" + userName + "]";
                return 1;
            }
            token = "SAML " + Guid.NewGuid().ToString("N");
            return 0;
        }
    }
}
