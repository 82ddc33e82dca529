/*
 * Tests Util's static and instance helpers: user lookups through the api, password and passkey
 * encryption, paging and sorting headers, time bounds, registry access, hashing, host lookup and
 * path helpers. The constructor signs in as admin, so the helpers that read the current
 * HttpContext find a request and a session. Header writes straight into that request's headers.
 * The paging and sorting tests therefore depend on the constructor having run first, and each
 * later write replaces the value an earlier test left.
 */
using System.Net;
using System.Text;
using GALLANIX.WebServer.Handlers.Common;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests
{
    public class UtilTests
    {
        public UtilTests()
        {
            // Creating a client first makes the test host start, so the sign-in below and Header
            // have services and a context to use.
            Server.Factory.CreateClient();
            Server.SignIn(Server.AdminToken);
        }

        private static void Header(string name, string value)
        {
            // Writes into the current request's headers, which are where Util reads paging and
            // sorting from. A write with the same name replaces the earlier value, so leftovers
            // from one test are overwritten by the next.
            Server.Services.GetRequiredService<IHttpContextAccessor>().HttpContext.Request.Headers[name] = value;
        }

        [Theory]
        [InlineData(1, "admin", "admin@commcell.example")]
        [InlineData(5, "tenant\\operator", "operator@tenant.example")]
        [InlineData(99, null, null)]
        public async Task GetUserEntityLooksUpTheUsersProperties(int userId, string userName, string email)
        {
            // userName comes from GetUserEntity and email from GetUserInfo, both taken from the
            // user's properties. For id 99 both come back null, with a successful call rather than
            // an error.
            Assert.Equal(userName, (string)(await Server.Ok("Util/GetUserEntity", new { userId })).SelectToken("userName"));
            var request = Server.LastRequest<AppMsg.GetUserPropertiesRequest>();
            Assert.Equal(userId, request.user.userId);
            // The level may carry other flags. The test only requires that the user-group
            // association flag is among them.
            Assert.True(request.level.HasFlag(AppMsg.ListPropertyLevels.SUMMARY_USERGROUP_ASSOCIATIONS));
            Assert.Equal(email, (string)(await Server.Ok("Util/GetUserInfo", new { userId })).SelectToken("email"));
        }

        [Fact]
        public void PasswordEncryptedForStorageDecryptsBack()
        {
            // The stored form must not show the plain text. Both overloads must round-trip through
            // GetDecryptedPassword, and the byte overload's output is read as UTF-8 text before it
            // is decrypted.
            Assert.True(Util.EncryptPasswordForDBStorage("Secr3t-pa$$", out string encrypted));
            Assert.DoesNotContain("Secr3t", encrypted);
            Assert.Equal("Secr3t-pa$$", new Util().GetDecryptedPassword(encrypted));

            Assert.True(Util.EncryptPasswordForDBStorage(Encoding.UTF8.GetBytes("bytes-pw"), out byte[] encryptedBytes));
            Assert.Equal("bytes-pw", new Util().GetDecryptedPassword(Encoding.UTF8.GetString(encryptedBytes)));

            // An empty string and a string that is not an encrypted value both give null instead
            // of throwing.
            Assert.Null(new Util().GetDecryptedPassword(""));
            Assert.Null(new Util().GetDecryptedPassword("bm01WEHfJ8W7zMLsYE0viS7ueAru"));
        }

        [Fact]
        public void PasskeyRequestCarriesTheEntityAndTheEncryptedPasskey()
        {
            var request = new AppMsg.ValidateDataSecurityRequest { setPasskeyRequest = new AppMsg.SetPasskeyRequest { currentPasskey = Encoding.UTF8.GetBytes("pass-key") } };
            // With flag 1 the request gets SET_PASSKEY, client entity id 42 and encryption type 5,
            // and the passkey is re-encrypted in place. The request is passed by ref so
            // formulatePasskeyReq can fill it.
            Util.formulatePasskeyReq(ref request, CvEntitiesMsg.EntityType.CLIENT_ENTITY__, 42, 1);
            var passkey = request.setPasskeyRequest;
            Assert.Equal((42, CvEntitiesMsg.EntityType.CLIENT_ENTITY__, AppMsg.PasskeyOpType.SET_PASSKEY, 5), (passkey.entity.clientId, passkey.entity._type_, passkey.passkeyOpType, passkey.currentPasskeyEncryptionType));
            Assert.Equal("pass-key", new Util().GetDecryptedPassword(Encoding.UTF8.GetString(passkey.currentPasskey)));

            request = new AppMsg.ValidateDataSecurityRequest { setPasskeyRequest = new AppMsg.SetPasskeyRequest { currentPasskey = Encoding.UTF8.GetBytes("k") } };
            // With flag 0 and a company entity, id 7 goes into company.providerId, the operation
            // becomes REMOVE_PASSKEY_TEMPORARILY, and entity is left null.
            Util.formulatePasskeyReq(ref request, CvEntitiesMsg.EntityType.COMPANY_ENTITY__, 7, 0);
            Assert.Equal((7, AppMsg.PasskeyOpType.REMOVE_PASSKEY_TEMPORARILY), (request.setPasskeyRequest.company.providerId, request.setPasskeyRequest.passkeyOpType));
            Assert.Null(request.setPasskeyRequest.entity);
        }

        [Theory]
        [InlineData(null, 0, 100)]
        [InlineData("3", 3, 100)]
        [InlineData(" 3 , 50 ", 3, 50)]
        public void PagingInfoComesFromTheHeader(string header, int pageNo, int pageSize)
        {
            // With no header the defaults are page 0 and size 100. A single number sets only the
            // page, and spaces around either number are ignored, so " 3 , 50 " gives (3, 50).
            if (header != null) Header("paginginfo", header);
            Assert.Equal(Tuple.Create(pageNo, pageSize), new Util().GetConvertPagingInfo());
        }

        [Fact]
        public void SortingInfoComesFromTheHeader()
        {
            // A "desc:" prefix gives Item1 false and the names after it. Without a prefix Item1 is
            // true and each item is parsed as T, so "3,1" gives [3, 1].
            Header("sortingInfo", "desc:name,size");
            var sorting = new Util().GetConvertSortingInfo<string>();
            Assert.False(sorting.Item1);
            Assert.Equal(new[] { "name", "size" }, sorting.Item2);
            Header("sortingInfo", "3,1");
            var sorting2 = new Util().GetConvertSortingInfo<int>();
            Assert.True(sorting2.Item1);
            Assert.Equal(new[] { 3, 1 }, sorting2.Item2);
        }

        [Theory]
        [InlineData("paginginfo", "x")]
        [InlineData("paginginfo", "")]
        [InlineData("paginginfo", "1,y")]
        [InlineData("paginginfo", "1,2,3")]
        [InlineData("sortingInfo", "asc:3,x")]
        public void BadPagingOrSortingHeaderIsBadRequest(string name, string value)
        {
            Header(name, value);
            // Non-numbers, an empty value, three paging parts, or a sort item that will not parse
            // as int all raise exactly HandlerException with status 400. Assert.Throws rejects any
            // other exception type.
            var error = Assert.Throws<HandlerException>(() => name == "paginginfo" ? (object)new Util().GetConvertPagingInfo() : new Util().GetConvertSortingInfo<int>());
            Assert.Equal(HttpStatusCode.BadRequest, error.StatusCode);
        }

        [Fact]
        public void TimeHelpersGivePeriodBounds()
        {
            // A Sunday afternoon, with Monday as the first day of the week, goes back six days to
            // that Monday's midnight with the time dropped.
            Assert.Equal(new DateTime(2026, 12, 7), Util.StartOfWeek(new DateTime(2026, 12, 13, 15, 0, 0), DayOfWeek.Monday));
            Assert.Equal(86400, Util.GetUnixTime(new DateTime(1970, 1, 2)));
            // From-times are Unix seconds of local midnight. Yesterday is 86400 earlier, ThisWeek
            // spans exactly 7*86400 seconds, and Today ends 86399 seconds after its start. Names
            // are case-sensitive: "today" and null both give 0.
            long today = Util.getFromTime("Today");
            Assert.Equal(new DateTimeOffset(DateTime.Today).ToUnixTimeSeconds(), today);
            Assert.Equal(today - 86400, Util.getFromTime("Yesterday"));
            Assert.Equal(7 * 86400, Util.getToTime("ThisWeek") - Util.getFromTime("ThisWeek"));
            Assert.Equal(today + 86399, Util.getToTime("Today"));
            Assert.Equal(0, Util.getFromTime("today"));
            Assert.Equal(0, Util.getToTime(null));
            // With a UTC kind, the count starts at the epoch, so one day later is 86400.
            Assert.Equal(86400, Util.DateTimeToUnixTime(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc)));
        }

        [Fact]
        public void RegistryValueWrittenIsReadBack()
        {
            // A fresh key per run stops values from earlier runs from passing the asserts. A uint
            // is read back as its decimal text, and a missing value reads as an empty string
            // rather than null.
            string key = "key-" + Guid.NewGuid();
            Util.WriteRegistry("Instance001", "Session", key, "on");
            Assert.Equal("on", Util.ReadRegistry("Instance001", "Session", key));
            Util.WriteRegistry("Instance001", "Session", key, 42u);
            Assert.Equal("42", Util.ReadRegistry("Instance001", "Session", key));
            Assert.Equal("", Util.ReadRegistry("Instance001", "Session", "missing-" + key));
        }

        [Fact]
        public void Sha256OfBytesAndOfFileAgree()
        {
            const string abc = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";
            // The byte overload and the file-path overload must give the same lowercase hex digest
            // for the same content.
            Assert.Equal(abc, Util.GetSHA256Hash(Encoding.ASCII.GetBytes("abc")));
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");
            Assert.Equal(abc, Util.GetSHA256Hash(file));
            File.Delete(file);
        }

        [Fact]
        public void HostIpListGivesTheIpv4Address()
        {
            // The result is compared with a single address, so any other entry for the host, such
            // as an IPv6 one, must not be included in the string.
            Assert.Equal("127.0.0.1", Util.getHostIPList("localhost"));
        }

        [Fact]
        public void GetNameIdsListsTheEntitiesOfTheType()
        {
            var names = new Util().GetNameIds(CvEntitiesMsg.EntityType.COMPANY_ENTITY__);
            // Single() also checks that exactly one company is listed.
            Assert.Equal("tenant-co", names.entities.Single().name);
        }

        [Fact]
        public void FileNameAndPathHelpers()
        {
            Assert.True(Util.IsValidFilename("report 2026.txt"));
            // A slash makes a name invalid, while spaces and digits are allowed.
            Assert.False(Util.IsValidFilename("a/b.txt"));
            string path = "/share/docs/a.txt";
            // The prefix is removed in place through ref and the call returns true. A prefix that
            // does not match gives false.
            Assert.True(new Util().RemovePrefixForPath("/share", ref path));
            Assert.Equal("/docs/a.txt", path);
            Assert.False(new Util().RemovePrefixForPath("/other", ref path));
            // The output is lowercase with two digits per byte, so 0x0A gives "0a" and not "a".
            Assert.Equal("0aff", Util.ByteArrayToHexString(new byte[] { 0x0A, 0xFF }));
            Assert.Equal((3, "bad"), (Util.GetGenericErrorMessage(3, "bad").errorCode, Util.GetGenericErrorMessage(3, "bad").errorMessage));
        }
    }
}
