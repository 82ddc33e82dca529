/*
 * Checks the laptop handlers. These cover the client list with and without a cloud-backup refresh
 * and across several user groups, and device listing. Devices are listed from the device-list
 * procedure, or from the entity cache with filtering, sorting and paging when query arguments are
 * given. The tests also cover device properties limited to what the session user may see,
 * activated laptops by user or group, and the user-group GUIDs a user gets depending on the AD
 * group delegation setting.
 */
using System.Net;
using GALLANIX.WebServer.CommServe;
using Xunit;

namespace Backend.Tests
{
    public class LaptopTests
    {
        /// <summary>
        /// OperatorGuid is both the operator's user GUID and the first entry of the group GUID
        /// list; SalesGuid is the second entry.
        /// </summary>
        private const string OperatorGuid = "2c4d6e8f-1a3b-4c5d-8e9f-0a1b2c3d4e5f";
        private const string SalesGuid = "7d1e3f5a-9b2c-4d6e-8f0a-1b3c5d7e9f21";

        [Fact]
        public async Task GetLapTopClientListRefreshesTheCloudBackupFirstWhenAsked()
        {
            var operatorUser = new { userId = 5, userGUID = OperatorGuid };
            var answer = await Server.Ok("CVWebHandlerLaptop/GetLapTopClientList", new { req = new { user = operatorUser, client = new { clientId = 31 }, filter = new { refreshCloudBackupInfo = false } } });
            // Without a refresh the last cloud backup time is 0; with one, the refreshed time and
            // size appear.
            Assert.Equal(0, (long)answer["clientsFileSystem"][0]["lastCloudBackupTime"]);

            answer = await Server.Ok("CVWebHandlerLaptop/GetLapTopClientList", new { req = new { user = operatorUser, client = new { clientId = 31 }, filter = new { refreshCloudBackupInfo = true } } });
            Assert.Equal((1765600000L, 3500L), ((long)answer["clientsFileSystem"][0]["lastCloudBackupTime"], (long)answer["clientsFileSystem"][0]["cloudBackupSize"]));

            // With two group GUIDs given, laptops of both groups come back, 31 and 32.
            answer = await Server.Ok("CVWebHandlerLaptop/GetLapTopClientList", new { req = new { user = operatorUser }, sUserGroupGuids = OperatorGuid + "," + SalesGuid });
            Assert.Equal(new[] { 31, 32 }, answer["clientsFileSystem"].Select(l => (int)l["client"]["clientId"]));
        }

        [Fact]
        public async Task GetAllDevicesWithoutQueryArgumentsReadsTheDeviceListProcedure()
        {
            // A null args and an empty args object both take the procedure path and give the same
            // list.
            var answer = await Server.Ok("CVWebHandlerLaptop/GetAllDevices", new { request = new { user = new { userId = 5 } }, userId = 1, args = (Dictionary<string, object>)null });
            Assert.Equal(new[] { 31 }, answer["clientsFileSystem"].Select(l => (int)l["client"]["clientId"]));
            answer = await Server.Ok("CVWebHandlerLaptop/GetAllDevices", new { request = new { user = new { userId = 5 } }, userId = 1, args = new { } });
            Assert.Equal(new[] { 31 }, answer["clientsFileSystem"].Select(l => (int)l["client"]["clientId"]));
        }

        /// <summary>
        /// Filters are field:operator:value. The contains operator ignores case (ADMIN finds
        /// three), in takes a comma list with spaces, and :desc reverses a sort. Start 1 with limit
        /// 1 keeps the second of three matches, while filterQueryCount still counts all three.
        /// </summary>
        [Theory]
        [InlineData("client.clientName:contains:ADMIN", "client.clientId", null, null, new[] { 33, 34, 35 }, 3)]
        [InlineData("client.clientName:eq:admin-desk", null, null, null, new[] { 33 }, 1)]
        [InlineData("client.clientId:in:33, 35", "client.clientId:desc", null, null, new[] { 35, 33 }, 2)]
        [InlineData("owners.userName:eq:admin", "client.clientName", "1", "1", new[] { 35 }, 3)]
        [InlineData("activatedByUser.userId:eq:1", null, null, null, new[] { 33 }, 1)]
        public async Task GetAllDevicesWithQueryArgumentsAnswersFromTheEntityCache(string fq, string sort, string start, string limit, int[] clientIds, int count)
        {
            // Only the arguments given are sent, so an absent sort, start or limit reaches the
            // handler as a missing key, not a null.
            var args = new Dictionary<string, object> { ["fq"] = fq };
            if (sort != null) args["sort"] = sort;
            if (start != null) args["start"] = start;
            if (limit != null) args["limit"] = limit;
            var answer = await Server.Ok("CVWebHandlerLaptop/GetAllDevices", new { request = new { user = new { userId = 5 } }, userId = 1, args });
            Assert.Equal(clientIds, answer["clientsFileSystem"].Select(l => (int)l["client"]["clientId"]));
            Assert.Equal(count, (int)answer["filterQueryCount"]);
        }

        /// <summary>
        /// A field with no operator, and an operator the filter does not know, are both refused
        /// with 400.
        /// </summary>
        [Theory]
        [InlineData("client.clientName")]
        [InlineData("client.clientName:like:admin")]
        public async Task GetAllDevicesRefusesAMalformedFilter(string fq)
        {
            var (status, _) = await Server.Call("CVWebHandlerLaptop/GetAllDevices", new { request = new { }, userId = 1, args = new { fq } });
            Assert.Equal(HttpStatusCode.BadRequest, status);
        }

        /// <summary>
        /// The admin token sees device 33; the tenant token does not, but does see its own device
        /// 31.
        /// </summary>
        [Theory]
        [InlineData(Server.AdminToken, 33, 1)]
        [InlineData(Server.TenantToken, 33, 0)]
        [InlineData(Server.TenantToken, 31, 1)]
        public async Task GetDevicePropertiesReadsTheSessionUsersDevice(string token, int clientId, int count)
        {
            var answer = await Server.Ok("CVWebHandlerLaptop/GetDeviceProperties", new { clientId }, token);
            Assert.Equal(count, answer["clientsFileSystem"].Count());
        }

        [Fact]
        public async Task GetActivatedLaptopsByUserOrUserGroup()
        {
            // User group 9 gives laptop 32; user 5 gives laptop 31.
            var answer = await Server.Ok("CVWebHandlerLaptop/GetActivatedLaptops", new { userid = 1, localeId = 0, req = new { userGroup = new { userGroupId = 9 } } });
            Assert.Equal(new[] { 32 }, answer["laptops"].Select(l => (int)l["client"]["clientId"]));
            answer = await Server.Ok("CVWebHandlerLaptop/GetActivatedLaptops", new { userid = 1, localeId = 0, req = new { user = new { userId = 5 } } });
            Assert.Equal(new[] { 31 }, answer["laptops"].Select(l => (int)l["client"]["clientId"]));
        }

        /// <summary>
        /// Only the tenant operator with delegation on gets a second GUID. With delegation off, or
        /// for the other users, the answer is the user's own GUID alone.
        /// </summary>
        [Theory]
        [InlineData("tenant\\operator", OperatorGuid, 1, OperatorGuid + "," + SalesGuid)]
        [InlineData("tenant\\operator", OperatorGuid, 0, OperatorGuid)]
        [InlineData("tenant\\auditor", "4b6d8f0a-2c4e-4a6b-9d8f-1e3a5c7b9d02", 1, "4b6d8f0a-2c4e-4a6b-9d8f-1e3a5c7b9d02")]
        [InlineData("admin", "8a2f5c1e-3b7d-4e9a-9c21-5d6e7f8a9b0c", 1, "8a2f5c1e-3b7d-4e9a-9c21-5d6e7f8a9b0c")]
        [InlineData("nobody", "0f0f0f0f-0000-4000-8000-000000000000", 1, "0f0f0f0f-0000-4000-8000-000000000000")]
        public async Task GetUserGroupGuidsAsksTheDirectoryOnlyForDelegatedNonCommCellDomains(string userName, string userGUID, int delegation, string guids)
        {
            // The data file turns the delegation on; a case that needs it off sets it off.
            var saved = CommServ.Instance.GetGlobalParam<int?>("EnableADGroupLevelDelegation", null);
            // A delegation of 0 forces the setting off; otherwise the saved value is written back
            // unchanged, and the finally block restores it either way.
            CommServ.Instance.SetGlobalParam("EnableADGroupLevelDelegation", delegation == 0 ? 0 : saved);
            try
            {
                var answer = await Server.Ok("CVWebHandlerLaptop/GetUserGroupGuids", new { user = new { userName, userGUID } });
                Assert.Equal(guids, (string)answer);
            }
            finally
            {
                CommServ.Instance.SetGlobalParam("EnableADGroupLevelDelegation", saved);
            }
        }
    }
}
