// Stand-in for the LDAP client library Novell.Directory.Ldap (outside code, 2.x forms): the
// members the Active Directory helper calls, handed on to System.DirectoryServices.Protocols.
// A domain controller takes a down-level logon name (DOMAIN\name) as a bind name; the directory
// these jobs are run against here (OpenLDAP) takes only DNs, so such a name is resolved to the DN
// of the entry whose sAMAccountName is name, under the naming context whose first dc is DOMAIN.
using System;
using System.Linq;
using System.Net;
using System.Text;
using Protocols = System.DirectoryServices.Protocols;

namespace Novell.Directory.Ldap
{
    /// <summary>A failed call: the LDAP result code and the server's message.</summary>
    public class LdapException : Exception
    {
        public LdapException(string message, int resultCode, string serverMessage)
            : base($"{message} ({resultCode}) {serverMessage}".TrimEnd())
        {
        }
    }

    public class LdapReferralException : LdapException
    {
        public LdapReferralException(string message, int resultCode, string serverMessage)
            : base(message, resultCode, serverMessage)
        {
        }
    }

    public class LdapAttribute
    {
        private readonly Protocols.DirectoryAttribute attribute;

        internal LdapAttribute(Protocols.DirectoryAttribute attribute)
        {
            this.attribute = attribute;
        }

        /// <summary>The first value, as the library gives it: signed bytes.</summary>
        public sbyte[] ByteValue => ((byte[])attribute.GetValues(typeof(byte[]))[0]).Select(b => (sbyte)b).ToArray();

        public string[] StringValueArray => (string[])attribute.GetValues(typeof(string));
    }

    public class LdapEntry
    {
        private readonly Protocols.SearchResultEntry entry;

        internal LdapEntry(Protocols.SearchResultEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>The attribute of that name, or null when the entry has none.</summary>
        public LdapAttribute getAttribute(string attrName)
        {
            return entry.Attributes.Contains(attrName) ? new LdapAttribute(entry.Attributes[attrName]) : null;
        }
    }

    public class LdapSearchResults
    {
        private readonly Protocols.SearchResultEntryCollection entries;
        private int index;

        internal LdapSearchResults(Protocols.SearchResultEntryCollection entries)
        {
            this.entries = entries;
        }

        public bool hasMore()
        {
            return index < entries.Count;
        }

        public LdapEntry next()
        {
            return new LdapEntry(entries[index++]);
        }
    }

    public class LdapConnection
    {
        public const int SCOPE_SUB = 2;

        private Protocols.LdapConnection connection;
        private string host;
        private int port;

        public bool SecureSocketLayer { get; set; }

        public bool Connected => connection != null;

        /// <summary>True once a bind with a name (not an anonymous one) has succeeded.</summary>
        public bool Bound { get; private set; }

        public void Connect(string host, int port)
        {
            Disconnect();
            this.host = host;
            this.port = port;
            connection = Open();
        }

        /// <summary>A simple bind; a refused bind throws LdapException.</summary>
        public void Bind(string dn, string passwd)
        {
            if (connection == null)
            {
                throw new LdapException("Not connected", 91, null);
            }
            Bound = false;
            string name = string.IsNullOrEmpty(dn) || dn.Contains('=') || !dn.Contains('\\') ? dn : ResolveDownLevelName(dn);
            Run(() => connection.Bind(new NetworkCredential(name ?? string.Empty, passwd ?? string.Empty)));
            Bound = !string.IsNullOrEmpty(dn);
        }

        public LdapSearchResults Search(string @base, int scope, string filter, string[] attrs, bool typesOnly)
        {
            if (connection == null)
            {
                throw new LdapException("Not connected", 91, null);
            }
            var request = new Protocols.SearchRequest(@base, filter, (Protocols.SearchScope)scope, attrs) { TypesOnly = typesOnly };
            return new LdapSearchResults(Run(() => (Protocols.SearchResponse)connection.SendRequest(request)).Entries);
        }

        public void Disconnect()
        {
            connection?.Dispose();
            connection = null;
            Bound = false;
        }

        private Protocols.LdapConnection Open()
        {
            var opened = new Protocols.LdapConnection(new Protocols.LdapDirectoryIdentifier(host, port)) { AuthType = Protocols.AuthType.Basic };
            opened.SessionOptions.ProtocolVersion = 3;
            opened.SessionOptions.SecureSocketLayer = SecureSocketLayer;
            return opened;
        }

        /// <summary>
        /// The DN of the entry a down-level logon name names, looked up anonymously; an unknown
        /// name is refused as the domain controller refuses it.
        /// </summary>
        private string ResolveDownLevelName(string logonName)
        {
            string domain = logonName.Substring(0, logonName.IndexOf('\\'));
            string account = logonName.Substring(logonName.IndexOf('\\') + 1);
            using (var lookup = Open())
            {
                lookup.AuthType = Protocols.AuthType.Anonymous;
                var rootDse = Run(() => (Protocols.SearchResponse)lookup.SendRequest(new Protocols.SearchRequest(string.Empty, "(objectClass=*)", Protocols.SearchScope.Base, "namingContexts")));
                var contexts = rootDse.Entries.Count == 0 || !rootDse.Entries[0].Attributes.Contains("namingContexts") ? new string[0]
                    : (string[])rootDse.Entries[0].Attributes["namingContexts"].GetValues(typeof(string));
                foreach (string context in contexts.Where(c => c.Split(',')[0].Trim().Equals("dc=" + domain, StringComparison.OrdinalIgnoreCase)))
                {
                    var found = Run(() => (Protocols.SearchResponse)lookup.SendRequest(new Protocols.SearchRequest(context, "(sAMAccountName=" + Escape(account) + ")", Protocols.SearchScope.Subtree, "1.1")));
                    if (found.Entries.Count == 1)
                    {
                        return found.Entries[0].DistinguishedName;
                    }
                }
            }
            throw new LdapException("Invalid Credentials", 49, null);
        }

        private static string Escape(string value)
        {
            var escaped = new StringBuilder();
            foreach (char ch in value)
            {
                escaped.Append("\\*()\0".IndexOf(ch) >= 0 ? "\\" + ((int)ch).ToString("x2") : ch.ToString());
            }
            return escaped.ToString();
        }

        /// <summary>Runs a call of the protocol library, its failures thrown as this library's.</summary>
        private static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (Protocols.DirectoryOperationException e) when (e.Response?.ResultCode == Protocols.ResultCode.Referral)
            {
                throw new LdapReferralException(e.Message, (int)e.Response.ResultCode, e.Response.ErrorMessage);
            }
            catch (Protocols.DirectoryOperationException e)
            {
                throw new LdapException(e.Message, (int)(e.Response?.ResultCode ?? 0), e.Response?.ErrorMessage);
            }
            catch (Protocols.LdapException e)
            {
                throw new LdapException(e.Message, e.ErrorCode, e.ServerErrorMessage);
            }
        }

        private static void Run(Action call)
        {
            Run(() =>
            {
                call();
                return 0;
            });
        }
    }
}
