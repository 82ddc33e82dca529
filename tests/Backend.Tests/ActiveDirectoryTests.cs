/*
 * Rebuilds a small LDAP directory once, then checks the Active Directory helper against it. A
 * static constructor binds as the directory administrator, deletes the organizational unit and its
 * people deepest first, and adds every entry back. Each test gets a fresh helper from Helper,
 * which signs in to the test server and takes the logger service from its dependency container.
 * The tests then check look-up by mail, reading GUIDs and groups, password checks by binding as
 * the user, failing service binds, and Bind after Dispose.
 */
using System.DirectoryServices.Protocols;
using System.Net;
using GALLANIX.WebServer.Handlers.Authentication;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The Active Directory helper against slapd on 127.0.0.1:10389 (started by .ci/run), which
    /// these tests load with a small directory: the domain localhost, NetBIOS name LOCALHOST.
    /// </summary>
    public class ActiveDirectoryTests
    {
        private const string ServerPath = "localhost";
        private const int Port = 10389;
        /// <summary>
        /// The domain the service account is qualified with. Another domain makes the service bind
        /// fail, as NothingIsFoundWhenTheServiceBindFails checks, though a user's own domain prefix
        /// does not matter.
        /// </summary>
        private const string Domain = "LOCALHOST";
        private const string ServiceUser = "svc-ldap";
        private const string ServicePassword = "svc-pass-1";

        /// <summary>
        /// Stored in the directory as the raw bytes of Guid.ToByteArray. GetUserGuid must read
        /// those bytes back in the same byte order to give this GUID's standard string form.
        /// </summary>
        private static readonly Guid JdoeGuid = Guid.Parse("6f1c2d3e-4a5b-4c6d-8e7f-90a1b2c3d4e5");

        /// <summary>
        /// A static constructor runs once, before the class is first used, so every test shares one
        /// freshly loaded directory; no test writes to it.
        /// </summary>
        static ActiveDirectoryTests()
        {
            LoadDirectory();
        }

        /// <summary>Loads the directory afresh as its administrator.</summary>
        private static void LoadDirectory()
        {
            // Parents come before children. The adds run in this order and the deletes in reverse,
            // so no entry is added before its parent or deleted before its children.
            var entries = new (string dn, DirectoryAttribute[] attributes)[]
            {
                ("dc=localhost", new[] { new DirectoryAttribute("objectClass", "dcObject", "organization"), new DirectoryAttribute("o", "localhost") }),
                ("ou=People,dc=localhost", new[] { new DirectoryAttribute("objectClass", "organizationalUnit") }),
                Person("svc-ldap", "Service", ServicePassword, "svc-ldap@localhost.test", null),
                Person("jdoe", "Doe", "jdoe-pass-1", "john.doe@localhost.test", JdoeGuid.ToByteArray(), "CN=Sales,OU=Groups,DC=localhost", "CN=Admins,OU=Groups,DC=localhost"),
                Person("asmith", "Smith", "asmith-pass-1", "anna.smith@localhost.test", null)
            };
            using var connection = new LdapConnection(new LdapDirectoryIdentifier("127.0.0.1", Port))
            {
                AuthType = AuthType.Basic,
                Credential = new NetworkCredential("cn=admin,dc=localhost", "backend-test-directory")
            };
            connection.SessionOptions.ProtocolVersion = 3;
            connection.Bind();
            // The suffix entry is kept: slapd 2.5 stops when asked to delete it while it is missing.
            foreach (var (dn, _) in entries.Skip(1).Reverse())
            {
                try
                {
                    // A missing entry is not an error, on a first run or after a run that stopped
                    // half way; any other delete failure still ends the load with an exception.
                    connection.SendRequest(new DeleteRequest(dn));
                }
                catch (DirectoryOperationException e) when (e.Response.ResultCode == ResultCode.NoSuchObject)
                {
                }
            }
            foreach (var (dn, attributes) in entries)
            {
                try
                {
                    // An existing entry is tolerated only for the suffix, which is never deleted.
                    // An existing person means its delete failed, and the load throws.
                    connection.SendRequest(new AddRequest(dn, attributes));
                }
                catch (DirectoryOperationException e) when (e.Response.ResultCode == ResultCode.EntryAlreadyExists && dn == entries[0].dn)
                {
                }
            }
        }

        /// <summary>
        /// Builds one person under ou=People, named cn=account. sAMAccountName holds the plain
        /// account name that the password tests bind with, mail is what GetUserFromEmail searches
        /// on, and userPassword is what a user bind checks.
        /// </summary>
        private static (string, DirectoryAttribute[]) Person(string account, string surname, string password, string mail, byte[] guid, params string[] groups)
        {
            var attributes = new List<DirectoryAttribute>
            {
                new DirectoryAttribute("objectClass", "inetOrgPerson", "user"),
                new DirectoryAttribute("cn", account),
                new DirectoryAttribute("sn", surname),
                new DirectoryAttribute("mail", mail),
                new DirectoryAttribute("sAMAccountName", account),
                new DirectoryAttribute("userPassword", password)
            };
            // A person without a GUID gets no objectGUID attribute at all; the asmith entry uses
            // this to show GetUserGuid answering an empty string.
            if (guid != null)
            {
                attributes.Add(new DirectoryAttribute("objectGUID", guid));
            }
            // memberOf holds full group DNs. GetGroupsForLdapEntry must reduce each to its first
            // CN value and join them with commas, e.g. CN=Sales,… and CN=Admins,… give
            // "Sales,Admins".
            if (groups.Length > 0)
            {
                attributes.Add(new DirectoryAttribute("memberOf", groups));
            }
            return ($"cn={account},ou=People,dc=localhost", attributes.ToArray());
        }

        /// <summary>
        /// Signs in as the administrator before the logger service is resolved. Tests dispose the
        /// helper with using, except BindWorksUntilDisposed.
        /// </summary>
        private static ActiveDirectoryHelper Helper()
        {
            Server.SignIn(Server.AdminToken);
            return new ActiveDirectoryHelper(Server.Factory.Services.GetRequiredService<ICVManagedLoggerService>());
        }

        [Fact]
        public void UserIsFoundByEmail()
        {
            using var helper = Helper();
            // The search first binds as the service account and then looks the entry up by mail;
            // comparing the GUID shows the right entry came back.
            var entry = helper.GetUserFromEmail(ServiceUser, ServicePassword, Domain, "john.doe@localhost.test", ServerPath, Port, false);
            Assert.Equal(JdoeGuid.ToString(), helper.GetUserGuid(entry));
        }

        /// <summary>
        /// The last two rows are LDAP filter syntax: a bare wildcard and a value that closes the
        /// mail clause and adds an account clause. The helper must escape them, so neither matches
        /// every entry nor the jdoe entry.
        /// </summary>
        [Theory]
        [InlineData("nobody@localhost.test")]
        [InlineData("*")]
        [InlineData("*)(sAMAccountName=jdoe")]
        public void UnknownEmailFindsNoUser(string email)
        {
            using var helper = Helper();
            Assert.Null(helper.GetUserFromEmail(ServiceUser, ServicePassword, Domain, email, ServerPath, Port, false));
        }

        [Fact]
        public void EntryGivesItsGuidAndGroups()
        {
            using var helper = Helper();
            var jdoe = helper.GetUserFromEmail(ServiceUser, ServicePassword, Domain, "john.doe@localhost.test", ServerPath, Port, false);
            var asmith = helper.GetUserFromEmail(ServiceUser, ServicePassword, Domain, "anna.smith@localhost.test", ServerPath, Port, false);
            Assert.Equal((JdoeGuid.ToString(), "Sales,Admins"), (helper.GetUserGuid(jdoe), helper.GetGroupsForLdapEntry(jdoe)));
            // An entry with neither objectGUID nor memberOf answers empty strings, not null.
            Assert.Equal((string.Empty, string.Empty), (helper.GetUserGuid(asmith), helper.GetGroupsForLdapEntry(asmith)));
        }

        /// <summary>
        /// Only jdoe's own password succeeds. A domain prefix, even a foreign one, still succeeds,
        /// while another user's password, a wrong password and an unknown account each give a null
        /// entry.
        /// </summary>
        [Theory]
        [InlineData("jdoe", "jdoe-pass-1", true)]
        [InlineData("LOCALHOST\\jdoe", "jdoe-pass-1", true)]
        [InlineData("OTHER\\jdoe", "jdoe-pass-1", true)]
        [InlineData("jdoe", "wrong-pass", false)]
        [InlineData("jdoe", "asmith-pass-1", false)]
        [InlineData("nosuchuser", "jdoe-pass-1", false)]
        public void PasswordIsCheckedByBindingAsTheUser(string username, string password, bool valid)
        {
            using var helper = Helper();
            var entry = helper.ValidatePassword(ServiceUser, ServicePassword, Domain, username, password, ServerPath, Port, false);
            // A null entry maps to null, so failure and success rows compare in one assertion.
            Assert.Equal(valid ? JdoeGuid.ToString() : null, entry == null ? null : helper.GetUserGuid(entry));
        }

        /// <summary>
        /// Each row breaks one part of the service bind: the password, the domain, or the port,
        /// which has no server listening. Both searches must then answer null rather than throw.
        /// </summary>
        [Theory]
        [InlineData(ServiceUser, "wrong-pass", Domain, 10389)]
        [InlineData(ServiceUser, ServicePassword, "OTHER", 10389)]
        [InlineData(ServiceUser, ServicePassword, Domain, 10388)]
        public void NothingIsFoundWhenTheServiceBindFails(string serviceUser, string servicePassword, string domain, int port)
        {
            using var helper = Helper();
            Assert.Null(helper.GetUserFromEmail(serviceUser, servicePassword, domain, "john.doe@localhost.test", ServerPath, port, false));
            Assert.Null(helper.ValidatePassword(serviceUser, servicePassword, domain, "jdoe", "jdoe-pass-1", ServerPath, port, false));
        }

        [Fact]
        public void BindWorksUntilDisposed()
        {
            // No using here: the helper is disposed by hand so that Bind can still be called
            // afterwards, where it must answer false instead of throwing.
            var helper = Helper();
            Assert.True(helper.Bind(ServiceUser, ServicePassword, Domain, ServerPath, Port, false));
            helper.Dispose();
            Assert.False(helper.Bind(ServiceUser, ServicePassword, Domain, ServerPath, Port, false));
        }
    }
}
