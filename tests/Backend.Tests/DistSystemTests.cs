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

        [Fact]
        public async Task GetDistributedSystemAccessNodesAnswersTheNodes()
        {
            var answer = await Server.Ok("DistSystemWebHandler/GetDistributedSystemAccessNodes", new { userId = 1, appTypeId = 64 });
            Assert.Equal(3, answer["accessNodes"].Count());
        }
    }
}
