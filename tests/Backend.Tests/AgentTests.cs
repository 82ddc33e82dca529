/*
 * Posts JSON bodies to the agent web handler through the test server, then checks the answer and,
 * through LastRequest, the CommServe request the handler built. Tests that change CommServe exit
 * codes or response records save the record first and restore both in finally, because
 * CommServ.Instance is shared by every test. One test renames a laptop held by
 * LaptopClientDbContext to show the entity cache answering the old name until RetireAgent purges
 * the client.
 */
using System.Net;
using GALLANIX.WebServer.CommServe;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    public class AgentTests
    {
        [Fact]
        public async Task GetAllAgentsSendsTheAssociationAndLevel()
        {
            var answer = await Server.Ok("CVWebHandlerAgent/GetAllAgents",
                new { associations = new { entity = new[] { new { clientId = 11 } } }, propertyLevel = 1, isArchiverClient = true, userId = 1, localeId = 0 });
            Assert.Equal(33, (int)answer["agentProperties"][0]["idaEntity"]["applicationId"]);
            // propertyLevel 1 must arrive as the SUMMARY level, and isArchiverClient as the
            // getArchiverClients filter option; the association's client id passes through
            // unchanged.
            var request = Server.LastRequest<AppMsg.GetAgentPropertiesRequest>();
            Assert.Equal((11, AppMsg.ListPropertyLevels.SUMMARY, true), (request.association.entity[0].clientId, request.filterOptions.propertyLevel, request.filterOptions.getArchiverClients));
        }

        /// <summary>
        /// Client 0 means no client filter, and archiver agents are left out unless asked for. So
        /// asking for them adds one agent (2 to 3), and client 41, whose only agent is an archiver,
        /// lists nothing without the flag.
        /// </summary>
        [Theory]
        [InlineData(0, false, 2)]
        [InlineData(0, true, 3)]
        [InlineData(41, true, 1)]
        [InlineData(41, false, 0)]
        public async Task GetAgentsListFiltersByClientAndArchiver(int clientId, bool getArchiverClients, int count)
        {
            var answer = await Server.Ok("CVWebHandlerAgent/GetAgentsList", new { req = new { clientId, getArchiverClients } });
            Assert.Equal(count, answer["agents"].Count());
        }

        /// <summary>
        /// Client 999 is not held: the handler answers 404 with that message. The final check shows
        /// the request for it was sent all the same, with the client and application ids unchanged.
        /// </summary>
        [Theory]
        [InlineData(11, HttpStatusCode.OK)]
        [InlineData(41, HttpStatusCode.OK)]
        [InlineData(999, HttpStatusCode.NotFound)]
        public async Task UpdateAgentPropertiesOfAClientTheCommServeHolds(int clientId, HttpStatusCode status)
        {
            var answer = await Server.Call("CVWebHandlerAgent/UpdateAgentProperties", new { req = new { agentProperties = new { idaEntity = new { clientId, applicationId = 33 } } }, userId = 1, localeId = 0 });
            Assert.Equal(status, answer.status);
            Assert.Equal(status == HttpStatusCode.OK ? null : "The CommServe holds no client of that id", (string)answer.answer.SelectToken("errorMessage"));
            var sent = Server.LastRequest<AppMsg.SetAgentPropertiesRequest>().agentProperties.idaEntity;
            Assert.Equal((clientId, 33), (sent.clientId, sent.applicationId));
        }

        /// <summary>
        /// The CommServe exit code decides the HTTP status. Conflict, not found, forbidden and
        /// invalid each have their own status, while system and request errors, fatal errors and an
        /// unknown code such as 99 all become 500.
        /// </summary>
        [Theory]
        [InlineData(CommonMsg.ExitCode.kSystemError, HttpStatusCode.InternalServerError)]
        [InlineData(CommonMsg.ExitCode.kRequestError, HttpStatusCode.InternalServerError)]
        [InlineData(CommonMsg.ExitCode.kRequestConflict, HttpStatusCode.Conflict)]
        [InlineData(CommonMsg.ExitCode.kRequestNotFound, HttpStatusCode.NotFound)]
        [InlineData(CommonMsg.ExitCode.kRequestForbidden, HttpStatusCode.Forbidden)]
        [InlineData(CommonMsg.ExitCode.kRequestInvalid, HttpStatusCode.BadRequest)]
        [InlineData(CommonMsg.ExitCode.kSystemFatal, HttpStatusCode.InternalServerError)]
        [InlineData((CommonMsg.ExitCode)99, HttpStatusCode.InternalServerError)]
        public async Task UpdateAgentPropertiesExitCodeBecomesItsHttpStatus(CommonMsg.ExitCode exitCode, HttpStatusCode status)
        {
            // The shared response record is saved as raw JSON, so that finally can put it back
            // exactly, whatever this test stores there.
            var saved = CommServ.Instance.Record<JToken>("AppMsg.SetAgentPropertiesResponse");
            CommServ.Instance.SetExitCode("AppMsg.SetAgentPropertiesRequest", (int)exitCode);
            CommServ.Instance.SetRecord("AppMsg.SetAgentPropertiesResponse", new AppMsg.SetAgentPropertiesResponse
            {
                response = new List<AppMsg.EntityResponse> { new AppMsg.EntityResponse { errorCode = 17, errorString = "Agent busy" } }
            });
            try
            {
                // With an entity response present, its error code and string are answered as they
                // are, under the status the exit code mapped to.
                var answer = await Server.Call("CVWebHandlerAgent/UpdateAgentProperties", new { req = new { }, userId = 1, localeId = 0 });
                Assert.Equal((status, 17, "Agent busy"), (answer.status, (int)answer.answer["errorCode"], (string)answer.answer["errorMessage"]));

                // A null record, and then an answer of another message type, both leave the
                // handler without a SetAgentPropertiesResponse. It then answers code 0 with its
                // own message, still under the mapped status.
                CommServ.Instance.SetRecord("AppMsg.SetAgentPropertiesResponse", null);
                answer = await Server.Call("CVWebHandlerAgent/UpdateAgentProperties", new { req = new { }, userId = 1, localeId = 0 });
                Assert.Equal((status, 0, "Update Agent properties request processing failed"), (answer.status, (int)answer.answer["errorCode"], (string)answer.answer["errorMessage"]));

                CommServ.Instance.SetRecord("AppMsg.SetAgentPropertiesResponse", new[] { new { answerType = "AppMsg.GenericResp", answer = new { errorCode = 17 } } });
                answer = await Server.Call("CVWebHandlerAgent/UpdateAgentProperties", new { req = new { }, userId = 1, localeId = 0 });
                Assert.Equal((status, 0, "Update Agent properties request processing failed"), (answer.status, (int)answer.answer["errorCode"], (string)answer.answer["errorMessage"]));
            }
            finally
            {
                CommServ.Instance.SetExitCode("AppMsg.SetAgentPropertiesRequest", null);
                CommServ.Instance.SetRecord("AppMsg.SetAgentPropertiesResponse", saved);
            }
        }

        /// <summary>
        /// Lists client 34, renames it in the laptop store, and shows the list still answers the
        /// old name from the entity cache. RetireAgent for that client must purge it, so the next
        /// list reads the new name. The finally block restores the name and retires again, so later
        /// tests do not see the renamed client cached.
        /// </summary>
        [Fact]
        public async Task RetireAgentPurgesTheClientFromTheEntityCache()
        {
            var devices = new { request = new { }, userId = 1, args = new { fq = "client.clientId:eq:34" } };
            Assert.Equal("admin-travel", (string)(await Server.Ok("CVWebHandlerLaptop/GetAllDevices", devices))["clientsFileSystem"][0]["client"]["clientName"]);
            var laptop = LaptopClientDbContext.Laptops.Single(l => l.client.clientId == 34);
            laptop.client.clientName = "admin-travel-renamed";
            try
            {
                Assert.Equal("admin-travel", (string)(await Server.Ok("CVWebHandlerLaptop/GetAllDevices", devices))["clientsFileSystem"][0]["client"]["clientName"]);

                await Server.Ok("CVWebHandlerAgent/RetireAgent", new { inClientId = 34, inAppTypeId = 33, userId = 1, localeId = 0 });
                var request = Server.LastRequest<AppMsg.RetireAgentRequest>();
                Assert.Equal((34, 33), (request.idaEntity.clientId, request.idaEntity.applicationId));
                Assert.Equal("admin-travel-renamed", (string)(await Server.Ok("CVWebHandlerLaptop/GetAllDevices", devices))["clientsFileSystem"][0]["client"]["clientName"]);
            }
            finally
            {
                laptop.client.clientName = "admin-travel";
                await Server.Ok("CVWebHandlerAgent/RetireAgent", new { inClientId = 34, inAppTypeId = 33, userId = 1, localeId = 0 });
            }
        }

        [Fact]
        public async Task RetireAgentOfAClientTheCommServeDoesNotHoldIsRefused()
        {
            // Unlike UpdateAgentProperties, which answers 404 for an unheld client, RetireAgent
            // answers 500 with error code 4.
            var (status, answer) = await Server.Call("CVWebHandlerAgent/RetireAgent", new { inClientId = 999, inAppTypeId = 33, userId = 1, localeId = 0 });
            Assert.Equal((HttpStatusCode.InternalServerError, 4, "The CommServe holds no client of that id"), (status, (int)answer["errorCode"], (string)answer["errorMessage"]));
        }

        /// <summary>
        /// A nonzero exit code answers that code, and exit code 0 with an entity error answers the
        /// entity's code, both with the handler's own message. Exit code -1 with no entity error
        /// counts as success and answers 200.
        /// </summary>
        [Theory]
        [InlineData(5, 0, null, 5, "Error retiring agent")]
        [InlineData(0, 12, null, 12, "Error retiring agent")]
        [InlineData(-1, 0, null, 0, null)]
        public async Task RetireAgentFailuresAreInfoRetrievalErrors(int exitCode, int errorCode, string errorString, int answeredCode, string answeredMessage)
        {
            var saved = CommServ.Instance.Record<JToken>("AppMsg.RetireAgentResponse");
            CommServ.Instance.SetExitCode("AppMsg.RetireAgentRequest", exitCode);
            CommServ.Instance.SetRecord("AppMsg.RetireAgentResponse", new AppMsg.RetireAgentResponse { response = new AppMsg.EntityResponse { errorCode = errorCode, errorString = errorString } });
            try
            {
                var (status, answer) = await Server.Call("CVWebHandlerAgent/RetireAgent", new { inClientId = 35, inAppTypeId = 33, userId = 1, localeId = 0 });
                if (answeredMessage == null)
                {
                    Assert.Equal(HttpStatusCode.OK, status);
                    return;
                }
                Assert.Equal((HttpStatusCode.InternalServerError, answeredCode, answeredMessage), (status, (int)answer["errorCode"], (string)answer["errorMessage"]));
            }
            finally
            {
                CommServ.Instance.SetExitCode("AppMsg.RetireAgentRequest", null);
                CommServ.Instance.SetRecord("AppMsg.RetireAgentResponse", saved);
            }
        }

        /// <summary>
        /// Type 106 rows are read by client, so clients 11 and 12 differ. Other types are read by
        /// application, so client 99 answers the same as client 11 for type 81. The percentage is
        /// met over met plus missed, times 100: 9 of 10 gives 90.0, 2 of 4 gives 50.0, 6 of 8 gives
        /// 75.0.
        /// </summary>
        [Theory]
        [InlineData(106, 106, 11, 9, 1, 90.0)]
        [InlineData(106, 106, 12, 2, 2, 50.0)]
        [InlineData(81, 81, 11, 6, 2, 75.0)]
        [InlineData(81, 81, 99, 6, 2, 75.0)]
        public async Task FetchSLAFromDBReadsVsaByClientAndOtherAgentsByApp(int agentType, int appId, int clientId, int met, int missed, double percentage)
        {
            var answer = await Server.Ok("CVWebHandlerAgent/FetchSLAFromDB", new { userId = 1, agentType, appId, clientId });
            Assert.Equal((met, missed, percentage), ((int)answer["metSLA"], (int)answer["missedSLA"], (double)answer["slaPercentage"]));
        }
    }
}
