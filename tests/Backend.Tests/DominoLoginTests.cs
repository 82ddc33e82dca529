/*
 * Calls DDSLogin and HandleDominoLogin directly, signed in as administrator, and inspects the
 * CheckCredentialResp they fill by reference. A successful DDSLogin returns the canonical name and
 * GUID and caches a UserInfo under that name. Each failure is a coded error whose log message
 * carries the method's tag. HandleDominoLogin copies names and ccn on success, and on failure
 * leaves only a login-failure error in the list.
 */
using DM2ContentIndexingMsg;
using DM2WebLib;
using GALLANIX.WebServer.Handlers.Authentication;
using pelvevel.utils;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Domino (DDS) login and the credential check, against the Domino server of the sign-in
    /// stand-in's data (127.0.0.1:1352) and the CommServe stand-in's stored Notes users.
    /// </summary>
    public class DominoLoginTests
    {
        /// <summary>
        /// The capability DDSLogin accepts; passing DDS + 1 yields only the not-supported code.
        /// </summary>
        private const int DDS = (int)SAML.supportedAppType.DDS;

        /// <summary>
        /// Every login targets the loopback host with the domain controller flag on, and only the
        /// port varies: 1353 produces error 8502 instead of a login.
        /// </summary>
        private static UserDomainItem Item(int port = 1352) => new UserDomainItem { HostName = "127.0.0.1", Port = port, isDomainControllerEnabled = true };

        /// <summary>
        /// ccn 4 is the value a successful credential check copies into the response.
        /// </summary>
        private static CheckCredentialReq Request(string username, string password) => new CheckCredentialReq { username = username, password = password, domain = "acme", commserver = "cs1", ccn = 4 };

        /// <summary>
        /// Starts from an empty error list, so the result holds only the errors this call adds.
        /// </summary>
        private static CheckCredentialResp DDSLogin(string username, string password, int capability = DDS, int port = 1352)
        {
            Server.SignIn(Server.AdminToken);
            var resp = new CheckCredentialResp { errList = new List<Error>() };
            new DominoLogin().DDSLogin(capability, Request(username, password), ref resp, Item(port));
            return resp;
        }

        /// <summary>
        /// Reads the shared cache dictionary under a lock. The key is a fixed prefix plus the
        /// canonical name, and a missing entry or one that is not a UserInfo gives null.
        /// </summary>
        private static UserInfo Cached(string canonicalName)
        {
            lock (CVWebLibStandard.CVWebCache.CacheImpl.Entries)
            {
                return CVWebLibStandard.CVWebCache.CacheImpl.Entries.GetValueOrDefault("TEMP_USERINFO_FOR_USERNAME_" + canonicalName) as UserInfo;
            }
        }

        [Fact]
        public void DDSLoginValidatesTheUserAndCachesItsDetails()
        {
            // A good login adds no error, and the cached entry must carry the mail file as alias,
            // the same GUID and the domain's service user.
            var resp = DDSLogin("asmith", "notes-pass-1");
            Assert.Empty(resp.errList);
            Assert.Equal(("CN=Anna Smith/O=Acme", "7d4b2c10-5e6f-4a8b-9c0d-1e2f3a4b5c6d"), (resp.userName, resp.userGUID));
            var cached = Cached("CN=Anna Smith/O=Acme");
            Assert.Equal(("mail/asmith.nsf", "7d4b2c10-5e6f-4a8b-9c0d-1e2f3a4b5c6d", "notes-admin"), (cached.aliasName, cached.userGuid, cached.domain.serviceUserName));
        }

        [Fact]
        public void StoredCanonicalNameIsUsedWhenDominoGivesNone()
        {
            // No canonical name comes back from the server here, so the stored user's canonical
            // name is used both in the response and as the cache key.
            var resp = DDSLogin("bjones", "notes-pass-2");
            Assert.Empty(resp.errList);
            Assert.Equal(("CN=Bob Jones/O=Acme", "0b1c2d3e-4f50-4617-8293-a4b5c6d7e8f9"), (resp.userName, resp.userGUID));
            Assert.Equal("mail/bjones.nsf", Cached("CN=Bob Jones/O=Acme").aliasName);
        }

        /// <summary>
        /// Rows give username, password, capability, port and the exact ordered codes. A
        /// backslash-qualified name reports an AD failure, and one row yields two codes: canonical
        /// name validation failure, then the generic DDS login error.
        /// </summary>
        public static IEnumerable<object[]> FailedLogins => new[]
        {
            new object[] { "asmith", "notes-pass-1", DDS + 1, 1352, new[] { (int)ErrorCode.DDS_LOGIN_NOT_SUPPORTED } },
            new object[] { "asmith", "wrong-pass", DDS, 1352, new[] { (int)ErrorCode.AUTH_LOGIN_FAILURE } },
            new object[] { "nosuchuser", "notes-pass-1", DDS, 1352, new[] { (int)ErrorCodeEntity.ErrorCodes.AUTH_DOMINO_AUTHENTICATION_FAILURE } },
            new object[] { "ACME\\asmith", "notes-pass-1", DDS, 1352, new[] { (int)ErrorCodeEntity.ErrorCodes.AUTH_AD_AUTHENTICATION_FAILURE } },
            new object[] { "asmith", "notes-pass-1", DDS, 1353, new[] { 8502 } },
            new object[] { "cwhite", "notes-pass-3", DDS, 1352, new[] { (int)Error.errorCodes.FAILED_TO_VALIDATE_CANONICALNAME, (int)ErrorCode.DDS_LOGIN_ERROR } },
            new object[] { "dlee", "notes-pass-4", DDS, 1352, new[] { (int)ErrorCode.DDS_LOGIN_ERROR } }
        };

        [Theory]
        [MemberData(nameof(FailedLogins))]
        public void FailedDDSLoginsAreReportedWithTheirCodes(string username, string password, int capability, int port, int[] codes)
        {
            var resp = DDSLogin(username, password, capability, port);
            // Codes are compared in order, and every log message must start with the
            // _Login:DDSLogin: tag.
            Assert.Equal(codes, resp.errList.Select(e => e.errorCode));
            Assert.All(resp.errList, e => Assert.StartsWith("_Login:DDSLogin:", e.errLogMessage));
        }

        [Fact]
        public void WrongCredentialsAreToldAsSuch()
        {
            // An unknown user yields exactly one error whose message ends with the
            // incorrect-credentials text.
            var resp = DDSLogin("nosuchuser", "notes-pass-1");
            Assert.EndsWith("Username/Password are incorrect", resp.errList.Single().errLogMessage);
        }

        [Theory]
        [InlineData("asmith", "notes-pass-1", true, "CN=Anna Smith/O=Acme", "mail/asmith.nsf")]
        [InlineData("dlee", "notes-pass-4", true, "CN=Dan Lee/O=Acme", "dlee")]
        [InlineData("asmith", "wrong-pass", false, null, null)]
        public void CredentialCheckGivesTheDominoNames(string username, string password, bool valid, string userName, string aliasName)
        {
            Server.SignIn(Server.AdminToken);
            // The list is seeded with code 99 to show what the call does with existing errors:
            // success keeps it, failure leaves only AUTH_LOGIN_FAILURE.
            var resp = new CheckCredentialResp { errList = new List<Error> { new Error { errorCode = 99 } } };
            bool result = new DominoLogin().HandleDominoLogin(Request(username, password), Item(), ref resp);
            // On success ccn 4 and both names are set; the alias is the mail file when one exists,
            // otherwise the short name as with dlee. On failure names stay null and ccn 0.
            Assert.Equal((valid, userName, aliasName, valid ? 4 : 0), (result, resp.userName, resp.aliasName, resp.ccn));
            Assert.Equal(valid ? new[] { 99 } : new[] { (int)ErrorCode.AUTH_LOGIN_FAILURE }, resp.errList.Select(e => e.errorCode));
        }
    }
}
