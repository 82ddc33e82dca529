/*
 * Looks up Active Directory users over LDAP and turns their attributes into plain strings. One
 * LdapConnection is created per instance and reused by every call: Bind connects and authenticates
 * it, then GetUserFromEmail and ValidatePassword search it under a base DN built from the server
 * host name. ValidatePassword then binds the same connection again with the user's own
 * credentials, so the connection ends up bound as whoever bound last. GetUserGuid and
 * GetGroupsForLdapEntry format entries returned by those searches. Dispose disconnects the
 * connection, after which Bind returns false.
 */
namespace GALLANIX.WebServer.Handlers.Authentication
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Text;
    using GALLANIX.WebServer.Services;

    using Novell.Directory.Ldap;

    /// <summary>
    /// ActiveDirectory authentication helper.
    /// </summary>
    public class ActiveDirectoryHelper : IDisposable
    {
        /// <summary>
        /// ldap protocol prefix.
        /// </summary>
        private const string LDAPPROTOCOLPREFIX = "LDAP://";

        /// <summary>
        /// ldap connection object.
        /// </summary>
        private LdapConnection conn;

        /// <summary>
        /// Gets logger.
        /// </summary>
        protected ICVManagedLoggerService Logger { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveDirectoryHelper" /> class.
        /// </summary>
        /// <param name="logger">logger.</param>
        public ActiveDirectoryHelper(ICVManagedLoggerService logger)
        {
            // The connection is created unconnected; nothing talks to the server until Bind calls
            // Connect on it.
            this.conn = new LdapConnection();
            this.Logger = logger;
        }


        /// <summary>
        /// Get Guid for user.
        /// </summary>
        /// <param name="entry">user entry.</param>
        /// <returns>user guid.</returns>
        public string GetUserGuid(LdapEntry entry)
        {
            var attribute = entry.getAttribute("objectGUID");
            if (attribute != null)
            {
                // Each raw attribute value is cast to byte into a new array, because the Guid
                // constructor takes a byte array.
                byte[] bytesFromEntry = new byte[attribute.ByteValue.Length];
                for (int i = 0; i < attribute.ByteValue.Length; i++)
                {
                    bytesFromEntry[i] = (byte)attribute.ByteValue[i];
                }

                // The Guid constructor throws unless the array holds exactly 16 bytes. It reads
                // the first three fields little-endian, which is the layout Active Directory uses
                // for objectGUID, so the text matches the usual GUID form.
                string guidFromEntry = new System.Guid(bytesFromEntry).ToString();

                return guidFromEntry;
            }
            else
            {
                // An entry without objectGUID yields an empty string, not null.
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Get group for user.
        /// </summary>
        /// <param name="entry">user entry.</param>
        /// <returns>group string for user.</returns>
        public String GetGroupsForLdapEntry(LdapEntry entry)
        {
            StringBuilder groupStrBuilder = new StringBuilder();
            var groupAttribute = entry.getAttribute("memberOf"); 
            String groupList;
            if (groupAttribute != null)
            {
                var permissions = groupAttribute.StringValueArray;
                if (permissions != null)
                {                
                    foreach (var item in permissions)
                    {
                        // Splitting on both ',' and '=' makes names and values alternate.
                        // "CN=Admins,OU=Groups,DC=ad" becomes
                        // ["CN","Admins","OU","Groups","DC","ad"], and the element after the first
                        // exact "CN" is the group name.
                        String[] splitedItem = item.Split(new Char[] { ',', '=' });
                        int index = Array.FindIndex(splitedItem, x => x == "CN");
                        String groupName = splitedItem[index+1];
                        groupStrBuilder.Append(groupName);
                        groupStrBuilder.Append(",");
                    }
                }
            }

            // This drops the trailing comma, so two groups give "Admins,Staff", and an entry with
            // no memberOf values gives an empty string.
            groupList = groupStrBuilder.Length > 0 ? groupStrBuilder.ToString(0, groupStrBuilder.Length -1) : string.Empty;
            return groupList;
        }

        public LdapEntry GetUserFromEmail(
            string serviceUsername,
            string servicePassword,
            string domain,
            string email,
            string serverPath,
            int port,
            bool useSSL)
        {            
            // The search runs only if the service account could bind; a failed bind returns null
            // without searching.
            if (this.Bind(serviceUsername, servicePassword, domain, serverPath, port, useSSL))
            {
                // Each dot-separated label of the server host becomes a DC component. For
                // "ad.corp.local" the loop builds "DC=ad,DC=corp,DC=local,", and the Substring
                // below removes the last comma.
                string[] dcs = serverPath.Split('.');
                StringBuilder domainDN = new StringBuilder();
                foreach (var dcItem in dcs)
                {
                    domainDN.Append("DC=");
                    domainDN.Append(dcItem);
                    domainDN.Append(",");
                }

                try
                {
                    String domainName = string.Format(
                        "{0}", 
                        domainDN.ToString().Substring(0, domainDN.Length - 1));                    

                    this.Logger.Write(Severity.Info, "domainDN:[" + domainName + "], email:[" + email + "], serverPath:[" + serverPath + "]");

                    // The address is escaped so that characters such as '*' or '(' in it are
                    // matched literally instead of changing the filter.
                    var searchFilter = $"(mail={EscapeLdapFilterValue(email)})";
                    var potentialEntries = this.conn.Search(
                        domainName,
                        LdapConnection.SCOPE_SUB,
                        searchFilter,
                        null,
                        false);

                    // Only the first match is returned, so several entries sharing one mail value
                    // give whichever the server sends first.
                    while (potentialEntries.hasMore())
                    {
                        LdapEntry entry = potentialEntries.next();
                        return entry;
                    }
                }
                catch (LdapReferralException referralException)
                {
                    // Referral and other exceptions are logged and swallowed, so callers see only
                    // a null result.
                    this.Logger.Write(Severity.Error, referralException);
                }
                catch (Exception exe)
                {
                    this.Logger.Write(Severity.Error, exe);
                }
            }

            return null;
        }
        
        public LdapEntry ValidatePassword(
            string serviceUsername,
            string servicePassword,
            string domain,
            string username,
            string password,
            string serverPath,
            int port,
            bool useSSL)
        {
            // The user is first found with the service account. The user's own password is checked
            // only if that search finds an entry.
            if (this.Bind(serviceUsername, servicePassword, domain, serverPath, port, useSSL))
            {
                string[] dcs = serverPath.Split('.');
                StringBuilder domainDN = new StringBuilder();
                foreach (var dcItem in dcs)
                {
                    domainDN.Append("DC=");
                    domainDN.Append(dcItem);
                    domainDN.Append(",");
                }

                try
                {
                    // Remove the domain name if this has been included the username.                    
                    if (username.Contains("\\"))
                    {
                        username = username.Substring(username.LastIndexOf("\\") + 1);
                    }

                    String domainName = string.Format(
                        "{0}", 
                        domainDN.ToString().Substring(0, domainDN.Length - 1));

                    var searchFilter = $"(sAMAccountName={EscapeLdapFilterValue(username)})";
                    var potentialEntries = this.conn.Search(
                        domainName,
                        LdapConnection.SCOPE_SUB,
                        searchFilter,
                        null,
                        false);

                    while (potentialEntries.hasMore())
                    {
                        LdapEntry entry = potentialEntries.next();

                        // This second Bind connects and authenticates the same shared connection
                        // as the user. It returns the entry read by the service account only if
                        // the user's credentials bind.
                        if (this.Bind(username, password, domain, serverPath, port, useSSL))
                        {
                            return entry;
                        }

                        // User name and password are incorrect.
                        return null;
                    }
                }
                catch (LdapReferralException referralException)
                {
                    this.Logger.Write(Severity.Error, referralException);
                }
                catch (Exception exe)
                {
                    this.Logger.Write(Severity.Error, exe);
                }
            }

            // Null covers a failed service bind, no matching account, a wrong user password and
            // any exception.
            return null;
        }

        /// <summary>
        /// Get user groups.
        /// </summary>
        /// <returns>List of string containing user groups.</returns>
        public List<String> GetUserGroups()
        {
            return null;
        }

        /// <summary>
        /// Get Bound.
        /// </summary>
        /// <param name="username">username.</param>
        /// <param name="password">password.</param>
        /// <param name="domain">domain.</param>
        /// <param name="serverPath">server path.</param>
        /// <param name="port">port number.</param>
        /// <param name="useSSL">whether to use SSL.</param>
        /// <returns>bound.</returns>
        public bool Bind(string username, string password, string domain, string serverPath, int port, bool useSSL)
        {
            try
            {
                // After Dispose has set the connection to null, every bind and therefore every
                // search returns false or null.
                if (this.conn == null)
                {
                    return false;
                }

                // Create LDAP connection (use conn object).
                var connUsername = string.Format("{0}\\{1}", domain, username);

                // SecureSocketLayer is only ever switched on here. Once one call has used SSL,
                // later calls on the same instance keep it set even with useSSL false.
                if (useSSL)
                {
                    this.conn.SecureSocketLayer = true;
                }

                // Passing 0 lets callers choose the standard port from the SSL flag alone. For
                // example, useSSL true with port 0 connects to 636.
                if (port == 0)
                {
                    // A port of 0 means the default LDAP port: 636 with SSL, else 389.
                    port = useSSL ? 636 : 389;
                }

                this.conn.Connect(serverPath, port);
                this.conn.Bind(connUsername, password);

                return this.conn.Bound;
            }
            catch (Exception exe)
            {
                // Wrong credentials and unreachable servers surface as exceptions. They are logged
                // here and reported as false.
                this.Logger.Write(Severity.Error, exe);
            }

            return false;
        }
                
        /// <summary>
        /// Cleanup.
        /// </summary>
        public void Dispose()
        {
            // The connection is disconnected and released only when it is still connected. An
            // instance whose connection never connected keeps its object.
            if (this.conn != null && this.conn.Connected)
            {
                this.conn.Disconnect();
                this.conn = null;
            }
        }

        /// <summary>
        /// Escapes a value for use inside an LDAP search filter.
        /// </summary>
        /// <param name="value">raw value.</param>
        /// <returns>escaped value.</returns>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder();
            // Each character is mapped once, so the backslash of an inserted escape is never
            // escaped again. "a*b(" becomes "a\2ab\28".
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(ch);
                        break;
                }
            }

            return escaped.ToString();
        }
    }
}
