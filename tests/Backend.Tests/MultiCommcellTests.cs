/*
 * Runs the multi-commcell handlers against a local web server started once from a static field.
 * That server counts probes of its search path, answers two API paths, and records every
 * company-creation call with the token it carried. Tests read ServiceCommcell before relying on
 * the server, so the initializer has surely run. Endpoint probing and its cache, landing pages,
 * associations, properties, the router's user space and security updates are checked through the
 * test host. The SAML token and HttpClient managers are checked directly, with reflection used to
 * age a cached token.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Handlers.Authentication;
using GALLANIX.WebServer.Handlers.MultiCommCellHelper;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using XmlManagedMsg;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The multi-commcell jobs. The service commcells of the stand-in's data answer on
    /// 127.0.0.1:5187 (started here); nothing answers on 127.0.0.1:5188.
    /// </summary>
    public class MultiCommcellTests
    {
        /// <summary>
        /// Raised from server request threads, so it is incremented with Interlocked; tests compare
        /// it as a difference, not an absolute count.
        /// </summary>
        private static int probes;
        /// <summary>
        /// Written by the organization handler on server threads and cleared by a test, both under
        /// a lock on the list.
        /// </summary>
        private static readonly List<(string token, ApiMsg.CreateOrganizationRequest request)> Created = new();
        /// <summary>
        /// A static initializer with no static constructor runs at or before the first static field
        /// access, so reading this field starts the server.
        /// </summary>
        private static readonly WebApplication ServiceCommcell = StartServiceCommcell();

        /// <summary>
        /// A service commcell's web server: its search service and API answer a probe, and it
        /// creates the companies asked for, except those it already has.
        /// </summary>
        private static WebApplication StartServiceCommcell()
        {
            var builder = WebApplication.CreateBuilder();
            // A fixed address, the one the tests' expected endpoints name; with no log providers
            // the server writes nothing to test output.
            builder.WebHost.UseUrls("http://127.0.0.1:5187");
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.MapGet("/SearchSvc/CVWebService.svc", () =>
            {
                // Counted so a test can tell a real probe from an answer served from the endpoint
                // cache.
                Interlocked.Increment(ref probes);
                return "search service";
            });
            app.MapGet("/api", () => "api");
            app.MapGet("/console/api", () => "api");
            // Reads the XML body into a CreateOrganizationRequest and records it with its
            // Authtoken header. It answers error code 2 with an exists message for dup-co, and an
            // empty success response otherwise.
            app.MapPost("/api/Organization", async (HttpContext context) =>
            {
                var request = (ApiMsg.CreateOrganizationRequest)XMLDecoder.ReadXml(await new StreamReader(context.Request.Body).ReadToEndAsync(), new ApiMsg.CreateOrganizationRequest());
                string name = request.organizationInfo.organization.shortName.domainName;
                lock (Created)
                {
                    Created.Add((context.Request.Headers["Authtoken"].ToString(), request));
                }
                var response = new ApiMsg.CreateOrganizationResponse
                {
                    response = name == "dup-co" ? new AppMsg.GenericEntityResponse { errorCode = 2, errorString = $"Company [{name}] already exists" } : new AppMsg.GenericEntityResponse()
                };
                return Results.Content(response.ToXML(), "application/xml");
            });
            // Start returns once the server listens, unlike Run, so the initializer can hand back
            // the app.
            app.Start();
            return app;
        }

        /// <summary>
        /// Uses AES-CBC with a key that is the SHA-256 of the passphrase. The first 16 bytes of the
        /// decoded data are the IV and the rest is ciphertext, so a 48-byte blob gives 32 bytes to
        /// decrypt.
        /// </summary>
        private static string Decrypt(string encrypted, string key)
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            byte[] data = Convert.FromBase64String(encrypted);
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }

        /// <summary>
        /// One three-way association of user 5, a company provider id and a commcell id.
        /// </summary>
        private static object Association(int providerId, int commcellId) => new { user = new { userId = 5 }, company = new { providerId }, commcell = new { commCellId = commcellId } };

        private static Task<JToken> UpdateSecurity(params object[] associations) => Server.Ok("CVWebHandlerMultiCommcell/UpdateMultiCommcellSecurity", new { req = new { associations } });

        /// <summary>
        /// Commcell 3 is reached first at the search path, and client 40 and the given GUID reach
        /// /api. Commcell 5 answers null because none of its endpoints responds.
        /// </summary>
        [Theory]
        [InlineData("", 3, 0, "http://127.0.0.1:5187/SearchSvc/CVWebService.svc")]
        [InlineData("", 0, 40, "http://127.0.0.1:5187/api")]
        [InlineData("6a2b1c3d-mcc-west", 0, 0, "http://127.0.0.1:5187/api")]
        [InlineData("", 5, 0, null)]
        public async Task FirstReachableEndpointIsFoundInProbeOrder(string guid, int commcellId, int clientId, string endpoint)
        {
            Assert.NotNull(ServiceCommcell);
            // Setting refreshCache to true makes each case probe instead of using a cached
            // endpoint.
            var answer = await Server.Ok("CVWebHandlerMultiCommcell/GetFirstAvailableWebEndPoint", new { commcellGuid = guid, commcellId, commcellClientId = clientId, refreshCache = true });
            Assert.Equal(endpoint, (string)answer);
        }

        [Fact]
        public async Task LastUsedEndpointIsTakenFromTheCache()
        {
            Assert.NotNull(ServiceCommcell);
            var call = new { commcellGuid = "5e1f0a2b-mcc-east", commcellId = 0, commcellClientId = 0, refreshCache = true };
            int before = probes;
            // The refreshed call probes once; the same call with refreshCache false returns the
            // cached endpoint without another probe.
            Assert.Equal("http://127.0.0.1:5187/SearchSvc/CVWebService.svc", (string)await Server.Ok("CVWebHandlerMultiCommcell/GetFirstAvailableWebEndPoint", call));
            Assert.Equal(before + 1, probes);
            Assert.Equal("http://127.0.0.1:5187/SearchSvc/CVWebService.svc", (string)await Server.Ok("CVWebHandlerMultiCommcell/GetFirstAvailableWebEndPoint", call with { refreshCache = false }));
            Assert.Equal(before + 1, probes);
        }

        [Theory]
        [InlineData(Server.AdminToken, "http://127.0.0.1:5187/webconsole")]
        [InlineData(Server.TenantToken, null)]
        public async Task LandingPageIsTheUsers(string token, string redirectUrl)
        {
            // The admin's landing page is on the service commcell; the tenant user has no
            // redirect.
            var answer = await Server.Ok("CVWebHandlerMultiCommcell/GetLandingPageForUser", new { }, token);
            Assert.Equal(redirectUrl, (string)answer["redirectUrl"]);
        }

        [Theory]
        [InlineData(3, new[] { 7 })]
        [InlineData(4, new[] { 8 })]
        [InlineData(0, new[] { 7, 8 })]
        [InlineData(9, new int[0])]
        public async Task ServiceCommcellAssociationsAreAskedOfTheCommServe(int commcellId, int[] providerIds)
        {
            // Commcell 0 gives the associations of all commcells, and the request sent carries the
            // requested id as entityId.
            var answer = await Server.Ok("CVWebHandlerMultiCommcell/GetServiceCommcellAssociations", new { commcellId });
            Assert.Equal(providerIds, answer["associations"].Select(a => (int)a["company"]["providerId"]));
            Assert.Equal(commcellId, Server.LastRequest<AppMsg.GetSecurityAssociationThreeWayRequest>().entityId);
        }

        [Theory]
        [InlineData(2, 0, null)]
        [InlineData(3, 1, "east")]
        public async Task ServiceCommcellPropertiesHoldAssociationsAndProperties(int commcellId, int associations, string region)
        {
            // Commcell 2 has neither associations nor a region property; a missing list reads as 0
            // and null.
            var answer = await Server.Ok("CVWebHandlerMultiCommcell/GetServiceCommcellProperties", new { commcellId });
            Assert.Equal(associations, answer["associations"]?.Count() ?? 0);
            Assert.Equal(region, (string)answer["properties"]?.FirstOrDefault(p => (string)p["key"] == "region")?["value"]);
        }

        [Fact]
        public async Task ServiceCommcellPropertiesAreUpdated()
        {
            var update = new { req = new { commcell = new { commCellId = 4 }, properties = new[] { new { key = "maxJobs", value = "60" } } }, userId = 1 };
            // The new value is read back after the update; an unknown commcell answers error code
            // 1.
            Assert.Equal(0, (int)(await Server.Ok("CVWebHandlerMultiCommcell/UpdateServiceCommcellProperties", update))["errorCode"]);
            var answer = await Server.Ok("CVWebHandlerMultiCommcell/GetServiceCommcellProperties", new { commcellId = 4 });
            Assert.Equal("60", (string)answer["properties"].Single(p => (string)p["key"] == "maxJobs")["value"]);
            var unknown = new { req = new { commcell = new { commCellId = 9 }, properties = new[] { new { key = "maxJobs", value = "60" } } }, userId = 1 };
            Assert.Equal(1, (int)(await Server.Ok("CVWebHandlerMultiCommcell/UpdateServiceCommcellProperties", unknown))["errorCode"]);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task RouterUserSpaceHoldsUsersRulesAndCredentials(bool getUMCreds)
        {
            // With getUMCreds, the user credentials and the provider list come back encrypted with
            // the router's password and decrypt to the router user and the two companies. Without
            // it, userCreds is null.
            var answer = await Server.Ok("CVWebHandlerMultiCommcell/GetServiceCommcellUserSpace", new { getUMCreds });
            Assert.Equal("operator@tenant.example", (string)answer["users"][0]["email"]);
            Assert.Equal("tenant.example", (string)answer["redirectRules"][0]["domainName"]);
            Assert.Equal(getUMCreds ? "mcc-router" : null, getUMCreds ? Decrypt((string)answer["userCreds"], "router-pass-3") : (string)answer["userCreds"]);
            var providers = getUMCreds ? (EVGuiMsg.UMDSProviderListResp)XMLDecoder.ReadXml(Decrypt((string)answer["encryptedProviders"], "router-pass-3"), new EVGuiMsg.UMDSProviderListResp()) : null;
            Assert.Equal(getUMCreds ? new[] { "tenant-co", "dup-co" } : null, providers?.providers.Select(p => p.providerName));
        }

        [Fact]
        public async Task SecurityIsUpdatedAfterTheCompanyIsCreatedOnTheServiceCommcell()
        {
            Assert.NotNull(ServiceCommcell);
            // Cleared first so that Single sees only this test's creation.
            lock (Created)
            {
                Created.Clear();
            }
            var answer = await UpdateSecurity(Association(7, 3));
            Assert.Equal((0, 0), ((int)answer["errorCode"], (int)answer["warningCode"]));
            var (token, request) = Created.Single();
            // The company is created with a SAML token, marked as coming from the IDP commcell,
            // with no email and no operators. The association update sent to the CommServe names
            // provider 7 and commcell 3.
            Assert.StartsWith("SAML ", token);
            Assert.Equal(("tenant-co", true, false), (request.organizationInfo.organization.shortName.domainName, request.isRequestFromIDPCommcell, request.sendEmail));
            Assert.Null(request.organizationInfo.organizationProperties.operators);
            var update = Server.LastRequest<AppMsg.SetSecurityAssociationsThreeWayAssociationRequest>();
            Assert.Equal((7, 3), (update.associations.Single().company.providerId, update.associations.Single().commcell.commCellId));
        }

        /// <summary>
        /// A company the service commcell rejects, and one whose commcell does not answer, both end
        /// as warning 1 with a message naming the company and the commcell. The update keeps only
        /// the association to commcell 4.
        /// </summary>
        [Theory]
        [InlineData(8, 3, "Company [dup-co] could not be created on [service-east]: Company [dup-co] already exists")]
        [InlineData(7, 5, "Company [tenant-co] could not be created on [service-offline]: ")]
        public async Task FailedCompanyCreationIsReportedAndItsAssociationLeftOut(int providerId, int commcellId, string warning)
        {
            Assert.NotNull(ServiceCommcell);
            var answer = await UpdateSecurity(Association(7, 4), Association(providerId, commcellId));
            Assert.Equal((0, 1), ((int)answer["errorCode"], (int)answer["warningCode"]));
            Assert.StartsWith(warning, (string)answer["warningMessage"]);
            var update = Server.LastRequest<AppMsg.SetSecurityAssociationsThreeWayAssociationRequest>();
            Assert.Equal(new[] { 4 }, update.associations.Select(a => a.commcell.commCellId));
        }

        [Fact]
        public async Task SecurityIsNotUpdatedWhenTheCompanyCannotBeCreated()
        {
            // Provider 9's company cannot be created, so the call fails with error 1 and sends
            // nothing to the CommServe, as the unchanged Received count shows.
            int before = CommServ.Instance.Received.Count;
            var answer = await UpdateSecurity(Association(9, 3));
            Assert.Equal((1, "Unable to update associations.Error while creating company on ServiceCommcell"), ((int)answer["errorCode"], (string)answer["errorString"]));
            Assert.Equal(before, CommServ.Instance.Received.Count);
        }

        [Fact]
        public void SamlTokenIsKeptPerUser()
        {
            Server.SignIn(Server.AdminToken);
            var manager = MultiCommCellSamlTokenManager.GetInstance();
            // Tokens are cached per user name: a second request returns the same token, another
            // user gets a different one, and an unknown user gets an empty string.
            string token = manager.GetSamlToken("admin");
            Assert.StartsWith("SAML ", token);
            Assert.Equal(token, manager.GetSamlToken("admin"));
            Assert.NotEqual(token, manager.GetSamlToken("tenant\\operator"));
            Assert.Equal(string.Empty, manager.GetSamlToken("nosuchuser"));
        }

        [Theory]
        [InlineData(3299, false)]
        [InlineData(3300, true)]
        public void SamlTokenIsRenewedAfter55Minutes(int age, bool renewed)
        {
            Server.SignIn(Server.AdminToken);
            var manager = MultiCommCellSamlTokenManager.GetInstance();
            string token = manager.GetSamlToken("admin");
            // Reaches the private map of user to (token, epoch seconds) and the private epoch
            // clock, then backdates the admin's entry by age seconds. An age of 3299 keeps the
            // token, and 3300 (55 minutes) renews it.
            var map = (ConcurrentDictionary<string, Tuple<string, long>>)typeof(MultiCommCellSamlTokenManager).GetField("samlTokenMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            long now = (long)typeof(MultiCommCellSamlTokenManager).GetMethod("GetEpoch", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            map["admin"] = new Tuple<string, long>(token, now - age);
            Assert.Equal(renewed, manager.GetSamlToken("admin") != token);
        }

        [Fact]
        public void HttpClientIsSharedPerServer()
        {
            Server.SignIn(Server.AdminToken);
            var manager = MultiCommCellHttpClientManager.GetInstance();
            var client = manager.GetHttpClient("http://127.0.0.1:5187");
            // One client per server address: the same address returns the same instance, and
            // another address returns a new one.
            Assert.Same(client, manager.GetHttpClient("http://127.0.0.1:5187"));
            Assert.NotSame(client, manager.GetHttpClient("http://127.0.0.1:5188"));
        }
    }
}
