using System.Text;
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Handlers;
using Xunit;

namespace Backend.Tests
{
    public class CloudConnectorTests
    {
        [Fact]
        public async Task SetCloudRegistartionSendsTheCommCellsRegistrationAsTheSessionUser()
        {
            await Server.Ok("CVWebHandlerCloudConnector/SetCloudRegistartion",
                new { commCellId = 2, email = "ops@example.com", password = "s3cret", regiser = true, userId = 1, localeId = 0, activationCode = "ACT-42" }, Server.TenantToken);
            var (request, userId) = CommServ.Instance.Received.Last();
            var registration = Assert.IsType<EVGuiMsg.SetRegistrationInfoReq>(request);
            var info = registration.registrationInformation;
            Assert.Equal((2, 5), (registration.commCell.commCellId, userId));
            Assert.Equal(("5f0c2a9e-6b1d-4c7e-9a3f-2e8d1b4c6a70", 1767225600u, 1u, 4u), (info.ccguid, info.ccinstalltime, info.majorbrandid, info.minibrandid));
            Assert.Equal(("s3cret", "ops@example.com", true, "ACT-42"), (Encoding.ASCII.GetString(info.password), info.emailAddress, info.isRegistered, info.activationCode));
        }

        [Fact]
        public void SetCloudRegistartionFailsForAnUnknownCommCell()
        {
            Server.Factory.CreateClient();
            Server.SignIn(Server.AdminToken);
            int received = CommServ.Instance.Received.Count;
            var error = Assert.Throws<Exception>(() => new CVWebHandlerCloudConnector().SetCloudRegistartion(77, "ops@example.com", "s3cret", true, 1, 0, "ACT-42"));
            Assert.Contains("Database query failed", error.Message);
            Assert.Equal(received, CommServ.Instance.Received.Count);
        }
    }
}
