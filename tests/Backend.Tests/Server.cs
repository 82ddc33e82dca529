using System.Net;
using System.Text;
using GALLANIX.WebServer.CommServe;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// The started web server, shared by every test, and calls of its jobs as a user makes them.
    /// </summary>
    public static class Server
    {
        public const string AdminToken = "QSDK-admin-7f3c2a";
        public const string TenantToken = "QSDK-tenant-b41e90";

        public static readonly WebApplicationFactory<Program> Factory = new WebApplicationFactory<Program>();
        private static readonly HttpClient Client = Factory.CreateClient();

        /// <summary>The services the handlers get (those of the server started last).</summary>
        public static IServiceProvider Services => Client != null ? GALLANIX.WebServer.Handlers.CVWebHandlerBase.HostServices : null;

        public static async Task<(HttpStatusCode status, JToken answer)> Call(string path, object body, string token = AdminToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/" + path)
            {
                Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json")
            };
            if (token != null)
            {
                request.Headers.Add("Authtoken", token);
            }
            var response = await Client.SendAsync(request);
            return (response.StatusCode, JToken.Parse(await response.Content.ReadAsStringAsync()));
        }

        public static async Task<JToken> Ok(string path, object body, string token = AdminToken)
        {
            var (status, answer) = await Call(path, body, token);
            Assert.True(status == HttpStatusCode.OK, $"{path}: {status} {answer}");
            return answer;
        }

        /// <summary>Runs the calls with the CommServe's record of that type set, then puts the data's record back.</summary>
        public static async Task WithRecord(string type, object record, Func<Task> calls)
        {
            var saved = CommServ.Instance.Record<JToken>(type);
            CommServ.Instance.SetRecord(type, record);
            try
            {
                await calls();
            }
            finally
            {
                CommServ.Instance.SetRecord(type, saved);
            }
        }

        /// <summary>The last request that reached the CommServe stand-in.</summary>
        public static T LastRequest<T>() => (T)(object)CommServ.Instance.Received.Last().request;

        /// <summary>Sets the session of a direct call, as a request with this Authtoken would.</summary>
        public static void SignIn(string token)
        {
            var accessor = Services.GetRequiredService<IHttpContextAccessor>();
            accessor.HttpContext = new DefaultHttpContext();
            accessor.HttpContext.Request.Headers["Authtoken"] = token;
        }
    }
}
