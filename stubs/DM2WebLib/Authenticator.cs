// Stand-in for the web library's directory sign-in (DM2WebLib.Security.Authenticator, outside
// code; plain stand-in): binds against the directory accounts of commserve.json's "directory" and
// finds the searched user's GUID and group GUIDs there.
using System;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.CommServe;

namespace DM2WebLib.Security
{
    public class DirectoryRecord
    {
        public string hostName { get; set; }
        public string domainName { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        public string userGUID { get; set; }
        public List<string> groupGUIDs { get; set; }
    }

    public class Authenticator
    {
        public string ADServerName { get; set; }
        public string SearchUserName { get; set; }

        /// <summary>The searched user's GUID and its groups' GUIDs, comma-separated.</summary>
        public string ADUserAndGroupGUIDs { get; private set; }

        /// <summary>
        /// Binds to the server ADServerName as the given account of the domain and looks up
        /// SearchUserName; true when both succeed.
        /// </summary>
        public bool AuthenticateAgainstAD(string userName, string password, string domainName, bool secureLDAP, int port, string certificate)
        {
            var entries = (CommServ.Instance.Data<List<DirectoryRecord>>("directory") ?? new List<DirectoryRecord>())
                .Where(d => string.Equals(d.hostName, ADServerName, StringComparison.OrdinalIgnoreCase) && string.Equals(d.domainName, domainName, StringComparison.OrdinalIgnoreCase)).ToList();
            if (!entries.Any(d => string.Equals(d.userName, userName, StringComparison.OrdinalIgnoreCase) && d.password == password))
            {
                return false;
            }
            var found = entries.FirstOrDefault(d => string.Equals(d.userName, SearchUserName, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                return false;
            }
            ADUserAndGroupGUIDs = string.Join(",", new[] { found.userGUID }.Concat(found.groupGUIDs ?? new List<string>()));
            return true;
        }
    }
}
