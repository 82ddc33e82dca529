/*
 * Tests the cloud registration call. The first test posts a registration with the tenant token,
 * then reads the last request recorded by CommServ.Instance to see which fields came from the body
 * and which were looked up for the commcell. The second test checks that an unknown commcell fails
 * before any request is sent on.
 */
using System.Net;
using System.Text;
using GALLANIX.WebServer.CommServe;
using Xunit;

namespace Backend.Tests
{
    public class CloudConnectorTests
    {
        [Fact]
        public async Task SetCloudRegistartionSendsTheCommCellsRegistrationAsTheSessionUser()
        {
            // The body carries userId 1, yet the recorded user is 5, so the handler sends the
            // request as the signed-in tenant session user, not as the body's userId.
            await Server.Ok("CVWebHandlerCloudConnector/SetCloudRegistartion",
                new { commCellId = 2, email = "ops@example.com", password = "s3cret", regiser = true, userId = 1, localeId = 0, activationCode = "ACT-42" }, Server.TenantToken);
            var (request, userId) = CommServ.Instance.Received.Last();
            var registration = Assert.IsType<EVGuiMsg.SetRegistrationInfoReq>(request);
            var info = registration.registrationInformation;
            Assert.Equal((2, 5), (registration.commCell.commCellId, userId));
            // None of these four values is in the body, so the handler must look them up from
            // commcell 2's stored data.
            Assert.Equal(("5f0c2a9e-6b1d-4c7e-9a3f-2e8d1b4c6a70", 1767225600u, 1u, 4u), (info.ccguid, info.ccinstalltime, info.majorbrandid, info.minibrandid));
            // The password goes out as ASCII bytes, and the body's "regiser" flag becomes
            // isRegistered.
            Assert.Equal(("s3cret", "ops@example.com", true, "ACT-42"), (Encoding.ASCII.GetString(info.password), info.emailAddress, info.isRegistered, info.activationCode));
        }

        [Fact]
        public async Task SetCloudRegistartionFailsForAnUnknownCommCell()
        {
            // The count is taken before the call so the last assertion can show that nothing new
            // reached CommServ.
            int received = CommServ.Instance.Received.Count;
            var (status, error) = await Server.Call("CVWebHandlerCloudConnector/SetCloudRegistartion",
                new { commCellId = 9, email = "ops@example.com", password = "s3cret", regiser = true, userId = 1, localeId = 0, activationCode = "ACT-42" });
            // Commcell 9 has no stored record, so the lookup fails and surfaces as HTTP 500 with
            // errorCode 500 in the body.
            Assert.Equal((HttpStatusCode.InternalServerError, 500), (status, (int)error["errorCode"]));
            Assert.Contains("Database query failed", (string)error["errorMessage"]);
            Assert.Equal(received, CommServ.Instance.Received.Count);
        }
    }
}
