/*
 * Tests the distributed-system client group endpoints: group 8 looked up by id, a set call that
 * reports errorCode 0, the list of groups 7 and 8, and access nodes filtered by app type.
 */
using Xunit;

namespace Backend.Tests
{
    public class DistSystemTests
    {
        [Fact]
        public async Task GetDistributedSystemClientGroupInfoAnswersThatGroup()
        {
            var answer = await Server.Ok("DistSystemWebHandler/GetDistributedSystemClientGroupInfo", new { userId = 1, clientGroupId = 8 });
            Assert.Equal("gpfs-west", (string)answer["clientGroupInfo"]["clientGroup"]["clientGroupName"]);
        }

        [Fact]
        public async Task SetDistributedSystemClientGroupInfoSucceeds()
        {
            // Unlike the other calls, this one takes nLoggedInUserId and nLocaleId as its user and
            // locale fields.
            var answer = await Server.Ok("DistSystemWebHandler/SetDistributedSystemClientGroupInfo",
                new { request = new { clientGroupInfo = new { clientGroup = new { clientGroupId = 7 } } }, nLoggedInUserId = 1, nLocaleId = 0 });
            Assert.Equal(0, (int)answer["errorCode"]);
        }

        [Fact]
        public async Task GetDistributedSystemClientGroupInfoListAnswersEveryGroup()
        {
            var answer = await Server.Ok("DistSystemWebHandler/GetDistributedSystemClientGroupInfoList", new { userId = 1 });
            Assert.Equal(new[] { 7, 8 }, answer["clientGroupInfoList"].Select(g => (int)g["clientGroup"]["clientGroupId"]));
        }

        [Theory]
        [InlineData(64, new[] { 11, 12 })]
        [InlineData(79, new[] { 21 })]
        [InlineData(5, new int[0])]
        public async Task GetDistributedSystemAccessNodesAnswersTheNodesOfTheAppType(int appTypeId, int[] clientIds)
        {
            // App type 64 answers clients 11 and 12, and 79 answers client 21. App type 5 has no
            // nodes, so the list comes back empty rather than as an error.
            var answer = await Server.Ok("DistSystemWebHandler/GetDistributedSystemAccessNodes", new { userId = 1, appTypeId });
            Assert.Equal(clientIds, answer["accessNodes"].Select(n => (int)n["clientId"]));
        }
    }
}
