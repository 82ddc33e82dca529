/*
 * Drives each DistributedStorage route through the shared test server, then checks the JSON answer
 * and the message the route last handed to CommServ. The route id picks the mode. Zero means all
 * storages for get and sync. For update, the route id is written into the body, and any missing
 * nested objects are created for it. Invalid ids fail with code 1 without sending anything, and a
 * differing non-zero body id fails with code 2. A recorded CommServ error is passed through, and a
 * recorded response without an error becomes code -1 with a route-specific message.
 */
using System.Net;
using Xunit;

namespace Backend.Tests
{
    public class DistributedStorageTests
    {
        [Fact]
        public async Task RegisterDistributedStorageAnswersTheStorage()
        {
            // Only a name is sent, and the answer must hold that same name under
            // distributedStorage.
            var answer = await Server.Ok("DistributedStorage/RegisterDistributedStorage", new { request = new { distributedStorage = new { distributedStorageName = "pool-9" } } });
            Assert.Equal("pool-9", (string)answer["distributedStorage"]["distributedStorageName"]);
        }

        [Fact]
        public async Task GetDistributedStoragesListsAllForZeroAndAsksForOneOtherwise()
        {
            // Id 0 asks for every storage, so the answer's first entry comes from the recorded
            // response and not from anything named in the request.
            var answer = await Server.Ok("DistributedStorage/GetDistributedStorages", new { distributedStorageId = 0 });
            Assert.Equal("hyperscale-pool-3", (string)answer["distributedStorages"][0]["distributedStorageName"]);
            // LastRequest reads back the message the route built, so the flags derived from id 0
            // can be checked: list-all set, and the GetAlloweduserAndUsergroups permission type.
            var all = Server.LastRequest<AppMsg.GetDistributedStorageRequest>();
            Assert.True(all.listAllDistributedStorages);
            Assert.Equal(AppMsg.GetDistributedStoragePermissionType.GetAlloweduserAndUsergroups, all.getPermissionType);

            // A positive id clears list-all and moves the id into the nested storage entity
            // instead.
            await Server.Ok("DistributedStorage/GetDistributedStorages", new { distributedStorageId = 3 });
            var one = Server.LastRequest<AppMsg.GetDistributedStorageRequest>();
            Assert.False(one.listAllDistributedStorages);
            Assert.Equal(3, one.distributedStorage.distributedStorageId);
        }

        [Fact]
        public async Task UpdateDistributedStorageSendsTheRouteId()
        {
            // The body says 0 and the route says 5, and the sent message must carry 5, so a zero
            // body id is overwritten rather than treated as a conflicting id.
            await Server.Ok("DistributedStorage/UpdateDistributedStorage", new { distributedStorageId = 5, request = new { distributedStorageInfo = new { distributedStorage = new { distributedStorageId = 0 } } } });
            Assert.Equal(5, Server.LastRequest<AppMsg.UpdateDistributedStorageRequest>().distributedStorageInfo.distributedStorage.distributedStorageId);

            // The inner storage object is absent here, yet the sent message holds id 6, so the
            // route creates it before writing the id.
            await Server.Ok("DistributedStorage/UpdateDistributedStorage", new { distributedStorageId = 6, request = new { distributedStorageInfo = new { } } });
            Assert.Equal(6, Server.LastRequest<AppMsg.UpdateDistributedStorageRequest>().distributedStorageInfo.distributedStorage.distributedStorageId);

            // An empty request and a null request must also end up with the whole nested chain
            // present and holding the route id.
            foreach (var (id, request) in new[] { (8, new { }), (9, null) })
            {
                await Server.Ok("DistributedStorage/UpdateDistributedStorage", new { distributedStorageId = id, request });
                Assert.Equal(id, Server.LastRequest<AppMsg.UpdateDistributedStorageRequest>().distributedStorageInfo.distributedStorage.distributedStorageId);
            }
        }

        [Fact]
        public async Task DeleteDistributedStorageSendsTheStorage()
        {
            await Server.Ok("DistributedStorage/DeleteDistributedStorage", new { distributedStorageId = 3 });
            Assert.Equal(3, Server.LastRequest<AppMsg.DeleteDistributedStorageRequest>().distributedStorage.distributedStorageId);
        }

        [Fact]
        public async Task SyncDistributedStorageSyncsAllForZeroAndOneOtherwise()
        {
            await Server.Ok("DistributedStorage/SyncDistributedStorage", new { distributedStorageId = 0 });
            var all = Server.LastRequest<AppMsg.SyncDistributedStorageRequest>();
            Assert.True(all.syncAllDistributedStorages);
            Assert.Empty(all.distributedStorage);

            await Server.Ok("DistributedStorage/SyncDistributedStorage", new { distributedStorageId = 3 });
            Assert.Equal(3, Server.LastRequest<AppMsg.SyncDistributedStorageRequest>().distributedStorage.Single().distributedStorageId);
        }

        /// <summary>
        /// Get and sync read 0 as "all", so only -1 is invalid for them, while update and delete
        /// already reject 0.
        /// </summary>
        [Theory]
        [InlineData("GetDistributedStorages", -1)]
        [InlineData("UpdateDistributedStorage", 0)]
        [InlineData("DeleteDistributedStorage", 0)]
        [InlineData("SyncDistributedStorage", -1)]
        public async Task InvalidIdIsErrorCodeOne(string method, int id)
        {
            // Comparing the CommServ message count before and after proves the bad id is refused
            // before any request is sent.
            int sent = CommServeCount();
            var (status, answer) = await Server.Call("DistributedStorage/" + method, new { distributedStorageId = id, request = new { distributedStorageInfo = new { } } });
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal(1, (int)answer["errorCode"]);
            Assert.Equal(sent, CommServeCount());
        }

        [Fact]
        public async Task DifferentBodyIdIsErrorCodeTwo()
        {
            // The body names 7 while the route says 5; unlike the zero case above, a non-zero
            // differing body id is rejected with code 2.
            var (status, answer) = await Server.Call("DistributedStorage/UpdateDistributedStorage",
                new { distributedStorageId = 5, request = new { distributedStorageInfo = new { distributedStorage = new { distributedStorageId = 7 } } } });
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal(2, (int)answer["errorCode"]);
        }

        [Fact]
        public async Task CommServeErrorIsPassedOn()
        {
            var commServe = GALLANIX.WebServer.CommServe.CommServ.Instance;
            // The sync response record lives on the CommServ singleton, so it is saved here and
            // restored in finally; otherwise later sync tests would see the offline error.
            var saved = commServe.Record<AppMsg.SyncDistributedStorageResponse>("AppMsg.SyncDistributedStorageResponse");
            commServe.SetRecord("AppMsg.SyncDistributedStorageResponse", new AppMsg.SyncDistributedStorageResponse { error = new AppMsg.Error { errorCode = 9, errorMessage = "Storage offline" } });
            try
            {
                var (status, answer) = await Server.Call("DistributedStorage/SyncDistributedStorage", new { distributedStorageId = 3 });
                Assert.Equal(HttpStatusCode.InternalServerError, status);
                // The CommServ code 9 and its text must reach the HTTP 500 body unchanged.
                Assert.Equal((9, "Storage offline"), ((int)answer["errorCode"], (string)answer["errorMessage"]));
            }
            finally
            {
                commServe.SetRecord("AppMsg.SyncDistributedStorageResponse", saved);
            }
        }

        [Theory]
        [InlineData("RegisterDistributedStorage", "Register", false, "Failed to register distributed storages")]
        [InlineData("GetDistributedStorages", "Get", true, "Failed to get distributed storages")]
        [InlineData("UpdateDistributedStorage", "Update", false, "Failed to update distributed storage")]
        [InlineData("DeleteDistributedStorage", "Delete", true, "Failed to delete distributed storage")]
        [InlineData("SyncDistributedStorage", "Sync", false, "Failed to sync distributed storages")]
        public async Task AnAnswerWithoutAnErrorIsAFailure(string method, string type, bool refused, string message)
        {
            // Refused cases record a list holding one generic reply with code 5, and the others
            // record an empty object, so no typed error is set. Either way the route must report
            // -1 with its own text, e.g. Delete gives "Failed to delete distributed storage".
            object record = refused ? new[] { new { answerType = "AppMsg.GenericResp", answer = new { errorCode = 5 } } } : new { };
            await Server.WithRecord($"AppMsg.{type}DistributedStorageResponse", record, async () =>
            {
                var (status, answer) = await Server.Call("DistributedStorage/" + method, new { distributedStorageId = 3, request = new { distributedStorageInfo = new { } } });
                Assert.Equal((HttpStatusCode.InternalServerError, -1, message), (status, (int)answer["errorCode"], (string)answer["errorMessage"]));
            });
        }

        /// <summary>
        /// Counts the messages the CommServ singleton has received; tests compare it around a call
        /// to show whether anything was sent.
        /// </summary>
        private static int CommServeCount() => GALLANIX.WebServer.CommServe.CommServ.Instance.Received.Count;
    }
}
