// Stand-in for the web library's Domino authenticator (DM2WebLib.Security.domino, sign-in
// service, plain stand-in): a login answered from the data file's "dominoUsers", the users each
// Domino server (host and port) knows.
using System;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.CommServe;

namespace DM2WebLib.Security.domino
{
    public class DominoUserRecord
    {
        public string host { get; set; }
        public int port { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        public string canonicalName { get; set; }
        public string nsfFileName { get; set; }
    }

    public class DominoAuthenticator
    {
        public string CanonicalName { get; private set; }

        public string NSFFileName { get; private set; }

        /// <summary>
        /// True when the server knows the user with that password; false for a wrong password.
        /// A server that is not there, and a name the server does not take, throw.
        /// </summary>
        public bool DominoLogin(string userName, string password, string hostName, string domainName, int port)
        {
            var users = (CommServ.Instance.Data<List<DominoUserRecord>>("dominoUsers") ?? new List<DominoUserRecord>())
                .Where(u => string.Equals(u.host, hostName, StringComparison.OrdinalIgnoreCase) && u.port == port).ToList();
            if (users.Count == 0)
            {
                throw new InvalidOperationException($"No Domino server answers at [{hostName}:{port}]");
            }
            var user = users.FirstOrDefault(u => string.Equals(u.userName, userName, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                throw new FormatException($"The server answered the name [{userName}] with its login form, Data to be decoded is not a login answer");
            }
            if (user.password != password)
            {
                return false;
            }
            CanonicalName = user.canonicalName;
            NSFFileName = user.nsfFileName;
            return true;
        }
    }
}
