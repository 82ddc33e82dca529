/*
 * Signs in as the tenant user and calls the laptop-sync helpers directly. The message reaches the
 * CommServe paired with user 5, and the typed call returns the recorded license reply. Asking for
 * a reply type the answer does not have gives null, and the one-argument call returns the license
 * reply.
 */
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Handlers;
using Xunit;

namespace Backend.Tests
{
    public class LaptopSyncTests
    {
        [Fact]
        public void LaptopSyncMessageGoesAsTheSessionUser()
        {
            Server.Factory.CreateClient();
            Server.SignIn(Server.TenantToken);
            var request = new TMMsgMsg.GetConsumedLicenseReq();

            var answer = new CVLaptopSync().ProcessRequestForLaptopSync<TMMsgMsg.GetConsumedLicenseReq, TMMsgMsg.GetConsumedLicenseResp>(request);
            Assert.Equal(2, ((TMMsgMsg.GetConsumedLicenseResp)answer).licenses.Count);
            Assert.Equal((request, 5), CommServ.Instance.Received.Last());

            Assert.Null(new CVLaptopSync().ProcessAppMgrRequestForLaptopSync<TMMsgMsg.GetConsumedLicenseReq, TMMsgMsg.GetLocaleListResp>(request));
            Assert.IsType<TMMsgMsg.GetConsumedLicenseResp>(new CVLaptopSync().ProcessRequestForLaptopSync(request));
        }
    }
}
