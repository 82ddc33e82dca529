// Stand-in for the web database library's security calls (DM2WebDB.dmSecurity, sign-in service,
// plain stand-in): the Domino users of the app-GUID table, the data file's "ddsUsers".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DM2WebDB.dmInterface;
using GALLANIX.WebServer.CommServe;

namespace DM2WebDB.dmInterface
{
    public interface IdmSecurity
    {
        string ValidateDDSUser(string userName, string domainName, string canonicalName);
    }
}

namespace DM2WebDB
{
    public class DDSUserRecord
    {
        public string userName { get; set; }
        public string canonicalName { get; set; }
        public string nsfFile { get; set; }
        public string userGuid { get; set; }
    }

    public partial class dmSecurity : IdmSecurity
    {
        private static List<DDSUserRecord> Users => CommServ.Instance.Data<List<DDSUserRecord>>("ddsUsers") ?? new List<DDSUserRecord>();

        /// <summary>The stored canonical name and NSF file of a Notes user; false when none is stored.</summary>
        public static bool GetNotesUserCanonicalName(string userName, out string canonicalName, out string nsfFile)
        {
            var user = Users.FirstOrDefault(u => string.Equals(u.userName, userName, StringComparison.OrdinalIgnoreCase));
            canonicalName = user?.canonicalName ?? string.Empty;
            nsfFile = user?.nsfFile ?? string.Empty;
            return user != null;
        }

        /// <summary>
        /// The stored procedure's answer for a canonical name: UserGuidCanonicalNameMap with its
        /// errorObj, and the user's userInfo when the name is stored.
        /// </summary>
        public string ValidateDDSUser(string userName, string domainName, string canonicalName)
        {
            var user = Users.FirstOrDefault(u => string.Equals(u.canonicalName, canonicalName, StringComparison.OrdinalIgnoreCase));
            var answer = new XElement("UserGuidCanonicalNameMap", new XElement("errorObj",
                new XAttribute("errorCode", user == null ? 1 : 0),
                new XAttribute("errorString", user == null ? "No user with canonical name [" + canonicalName + "]" : string.Empty)));
            if (user != null)
            {
                answer.Add(new XElement("userInfo", new XAttribute("userGuid", user.userGuid), new XAttribute("canonicalName", user.canonicalName)));
            }
            return answer.ToString();
        }
    }
}
