/*
 * Checks the request pipeline in front of the handlers: the Authtoken check, how a handler's
 * exception becomes a status code with an error body, unknown methods, and XML bodies and answers.
 * Most tests go through Server.Call, which posts to an api route and returns the status with the
 * decoded answer.
 */
using System.Net;
using System.Text;
using Xunit;

namespace Backend.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData(null)]
        [InlineData("not-a-session")]
        public async Task RequestWithoutKnownAuthtokenIsRefused(string token)
        {
            // Both cases send a well-formed body, so the 401 can only come from the token check
            // and not from bad parameters.
            var (status, _) = await Server.Call("CVWebHandlerCommon/GetLocaleList", new { userId = 1, localeId = 0 }, token);
            Assert.Equal(HttpStatusCode.Unauthorized, status);
        }

        [Fact]
        public async Task HandlerExceptionBecomesItsStatusWithCodeAndMessage()
        {
            // A storage id of 0 makes the handler throw. The answer keeps the exception's code 1
            // and its message word for word, with status 500.
            var (status, answer) = await Server.Call("DistributedStorage/DeleteDistributedStorage", new { distributedStorageId = 0 });
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal(1, (int)answer["errorCode"]);
            Assert.Equal("Invalid distribute storage id", (string)answer["errorMessage"]);
        }

        [Fact]
        public async Task UnknownMethodIsNotFound()
        {
            var (status, _) = await Server.Call("CVWebHandlerCommon/NoSuchMethod", new { });
            Assert.Equal(HttpStatusCode.NotFound, status);
        }

        [Fact]
        public async Task XmlBodyIsTheMessageParameterAndXmlIsAnswered()
        {
            // This test builds its own request so that it can set an XML content type and an
            // Accept header.
            var client = Server.Factory.CreateClient();
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/CVWebHandlerLicense/GetLicenseList?userId=1&localeId=0")
            {
                Content = new StringContent("<GetConsumedLicenseReq/>", Encoding.UTF8, "application/xml")
            };
            request.Headers.Add("Authtoken", Server.AdminToken);
            request.Headers.Add("Accept", "application/xml");
            var response = await client.SendAsync(request);
            string xml = await response.Content.ReadAsStringAsync();
            // The XML body is read as the message type named by its root element and passed to the
            // handler as its message parameter. userId and localeId still come from the query
            // string.
            Assert.IsType<TMMsgMsg.GetConsumedLicenseReq>(Server.LastRequest<ProcessingInfoBase>());
            var answer = (TMMsgMsg.GetConsumedLicenseResp)XmlManagedMsg.XMLDecoder.ReadXml(xml);
            Assert.Equal(new[] { "Server File System", "Virtual Machines" }, answer.licenses.Select(l => l.licenseName));
            Assert.Equal(12, answer.licenses[1].consumed);
        }
    }
}
