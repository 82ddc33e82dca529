/*
 * Drives the job handlers through the test host and checks the answers built from recorded
 * CommServe replies. It also checks how each handler reports failure: some answer 500 with a
 * message, some answer zeros, and some put the failure into an errors list. Failures come from
 * swapping a recorded reply inside WithRecord, or from switching the reply type the CommServe
 * gives a request and switching it back in a finally block. LastRequest and
 * CommServ.Instance.Received show what a handler sent, and a few tests call CVJob directly after
 * SignIn.
 */
using System.Collections.Specialized;
using System.Net;
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Handlers;
using JobManagerMsg;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    public class JobTests
    {
        [Fact]
        public async Task GetJobsSummaryHandlerAnswersTheSummary()
        {
            var summary = await Server.Ok("CVJob/GetJobsSummaryHandler", new { request = new { } });
            // The three counts are compared as one tuple, so a failure shows all of them.
            Assert.Equal((3, 120, 1), ((int)summary["runningJobs"], (int)summary["completedJobs"], (int)summary["anomalousJobs"]));
        }

        [Fact]
        public async Task JobsSummaryFailureIsA500WithTheExceptionText()
        {
            // The body runs with the JobSummaryResp record given an unreadable value; the
            // handler's exception becomes a 500 whose errorMessage starts with this prefix.
            await Server.WithRecord("JobManagerMsg.JobSummaryResp", "unreadable", async () =>
            {
                var (status, answer) = await Server.Call("CVJob/GetJobsSummaryHandler", new { request = new { } });
                Assert.Equal(HttpStatusCode.InternalServerError, status);
                Assert.StartsWith("Exception occured: ", (string)answer["errorMessage"]);
            });
        }

        [Fact]
        public async Task SuccessFailCountsAndTopErrorsAnswerTheDashboardAndNothingOnFailure()
        {
            var counts = await Server.Ok("CVJob/GetJobSuccessFailCountHandler", new { request = new { lookupHours = 24 } });
            Assert.Equal((118, 2), ((int)counts["successCount"], (int)counts["failedCount"]));
            var errors = await Server.Ok("CVJob/GetTopMostJobErrorsHandler", new { request = new { count = 5 } });
            Assert.Equal("Media not found", (string)errors["jobErrors"][0]["description"]);

            // This handler does not fail with an error status: with its reply unreadable the call
            // still succeeds through Ok, and the counts are zero.
            await Server.WithRecord("JobManagerMsg.JobsSucessFailCountResp", "unreadable", async () =>
                Assert.Equal(0, (int)(await Server.Ok("CVJob/GetJobSuccessFailCountHandler", new { request = new { } }))["successCount"]));
        }

        [Fact]
        public async Task JobStreamInfoReportsSuccessOrFailureInErrors()
        {
            var info = await Server.Ok("CVJob/GetJobStreamInfoHandler", new { request = new { } });
            Assert.Equal((40, 100), ((int)info["jobStreamInfo"]["activeStreams"], (int)info["jobStreamInfo"]["highWatermark"]));
            Assert.Equal("Success", (string)info["errors"][0]["errList"][0]["errLogMessage"]);

            // With jobActivity null the handler answers a zero stream count and puts the failure
            // text and error code 1 where the success case had "Success".
            await Server.WithRecord("jobActivity", null, async () =>
            {
                var failed = await Server.Ok("CVJob/GetJobStreamInfoHandler", new { request = new { } });
                Assert.Equal(0, (int)failed["jobStreamInfo"]["activeStreams"]);
                Assert.StartsWith("Failed to retrieve", (string)failed["errors"][0]["errList"][0]["errLogMessage"]);
                Assert.Equal(1, (int)failed["errors"][0]["errList"][0]["errorCode"]);
            });
        }

        [Fact]
        public async Task VsaBackupCopyStatusAnswersTheJobAskedFor()
        {
            var status = await Server.Ok("CVJob/GetVSABackupCopyStatusHandler", new { request = new { jobId = 101 }, userId = 1, localeId = 0 });
            Assert.Equal("COMPLETED", (string)status["backupCopyStatus"]);
        }

        [Fact]
        public async Task CompletedJobDetailsAndRunningDates()
        {
            // Seven days of completed backup jobs hold two jobs in the recorded data.
            var details = await Server.Ok("CVJob/GetCompletedBackupJobDetails", new { request = new { days = 7 }, userId = 1, localeId = 0 });
            Assert.Equal(2, details["jobs"].Count());
            var dates = await Server.Ok("CVJob/GetJobRunningDates", new { request = new { days = 7 }, userId = 1, localeId = 0 });
            Assert.Equal("2026-12-12", (string)dates["dates"][1]);
        }

        [Fact]
        public async Task GenericRespAnswerIsAGenericError()
        {
            // Makes the CommServe answer this request with a GenericResp, whose errorCode and
            // errorMessage come back as a 500. The finally block puts the normal response type
            // back so later tests are unaffected.
            CommServ.Instance.SetResponseType("JobManagerMsg.GetJobCompletedDetailsReq", "CVGuiMsg.GenericResp");
            try
            {
                await Server.WithRecord("CVGuiMsg.GenericResp", new CVGuiMsg.GenericResp { errorCode = 9, errorMessage = "Calendar unavailable" }, async () =>
                {
                    var (status, answer) = await Server.Call("CVJob/GetCompletedBackupJobDetails", new { request = new { days = 7 }, userId = 1, localeId = 0 });
                    Assert.Equal((HttpStatusCode.InternalServerError, 9, "Calendar unavailable"), (status, (int)answer["errorCode"], (string)answer["errorMessage"]));
                });
            }
            finally
            {
                CommServ.Instance.SetResponseType("JobManagerMsg.GetJobCompletedDetailsReq", "JobManagerMsg.GetJobCompletedDetailsResp");
            }
        }

        [Fact]
        public void JobFilterIsBuiltFromTheQueryParameters()
        {
            // Lists are split on commas. A client list with a non-number ("x") is dropped whole,
            // so clientList is null. Job types accept a name in any case or a number (5 gives
            // JobTypes_Restore), backup levels ignore case, and the flag and lookup time are
            // parsed as bool and int.
            var filter = CVJob.GetJobFilterObject(new NameValueCollection
            {
                ["statusList"] = "Running,Failed", ["clientList"] = "2,x", ["jobTypeList"] = "jobtypes_backup,5",
                ["backupLevel"] = "FULL,incremental", ["showAgedJobs"] = "true", ["completedJobLookupTime"] = "3600"
            });
            Assert.Equal(new[] { "Running", "Failed" }, filter.statusList);
            Assert.Null(filter.clientList);
            Assert.Equal(new[] { EJobType.JobTypes_Backup, EJobType.JobTypes_Restore }, filter.jobTypeList);
            Assert.Equal(new[] { JMBackupLevel.FULL, JMBackupLevel.INCREMENTAL }, filter.backupLevel);
            Assert.Equal((true, 3600), (filter.showAgedJobs, filter.completedJobLookupTime));
            // A list of numbers alone gives one client per id, in order.
            Assert.Equal(new[] { 2, 3 }, CVJob.GetJobFilterObject(new NameValueCollection { ["clientList"] = "2,3" }).clientList.Select(c => c.clientId));

            // "Backup" is neither a number nor a job type name, and the parse throws rather than
            // skipping it.
            Assert.Throws<ArgumentException>(() => CVJob.GetJobFilterObject(new NameValueCollection { ["jobTypeList"] = "Backup" }));
        }

        [Fact]
        public async Task PerformMultiJobOperationSendsTheRequest()
        {
            await Server.Ok("CVJob/PerformMultiJobOperationHandler", new { request = new { jobOpReq = new { jobId = 101, operationType = "KILL" } } });
            // LastRequest shows that the handler passed the job id through to the CommServe
            // request.
            Assert.Equal(101, Server.LastRequest<PerformMultiCellJobOpReq>().jobOpReq.jobId);
        }

        [Fact]
        public async Task PerformJobOperationSendsABackupJobOperation()
        {
            // Success is reported inside errors, as code 0 with message "SUCCESS.". The request
            // sent is typed as a backup job operation carrying the operation that was asked for.
            var answer = await Server.Ok("CVJob/PerformJobOperation", new { req = new { jobId = 101, operationType = "SUSPEND" }, userId = 1, localeId = 0 });
            Assert.Equal((0, "SUCCESS."), ((int)answer["errors"][0]["errList"][0]["errorCode"], (string)answer["errors"][0]["errList"][0]["errLogMessage"]));
            var sent = Server.LastRequest<PerformMultiCellJobOpReq>();
            Assert.Equal((EJobType.JobTypes_Backup, "SUSPEND"), (sent.jobType, sent.jobOpReq.operationType));
        }

        [Fact]
        public async Task PerformJobOperationReportsTheFirstError()
        {
            // Two errors come back; only the first one's code and message are reported.
            var failure = new PerformMultiCellJobOpResp { errList = new List<JobOpError> { new JobOpError { error = new Error { errorCode = 12, errLogMessage = "Job already completed" } }, new JobOpError { error = new Error { errorCode = 13 } } } };
            await Server.WithRecord("JobManagerMsg.PerformMultiCellJobOpResp", failure, async () =>
            {
                var answer = await Server.Ok("CVJob/PerformJobOperation", new { req = new { jobId = 101 }, userId = 1, localeId = 0 });
                Assert.Equal((12, "Job already completed"), ((int)answer["errors"][0]["errList"][0]["errorCode"], (string)answer["errors"][0]["errList"][0]["errLogMessage"]));
            });
            // Called directly after signing in so a session exists, a null request is answered
            // with error code 400.
            Server.SignIn(Server.AdminToken);
            Assert.Equal(400, new CVJob().PerformJobOperation(null, 1, 0).errors[0].errList[0].errorCode);
        }

        [Fact]
        public async Task PerformJobOperationReportsAnErrorReply()
        {
            // Unlike the 500 from the completed-jobs handler, a GenericResp reply here is reported
            // inside the errors list of a normal answer. The finally block restores the usual
            // reply type.
            CommServ.Instance.SetResponseType("JobManagerMsg.PerformMultiCellJobOpReq", "CVGuiMsg.GenericResp");
            try
            {
                await Server.WithRecord("CVGuiMsg.GenericResp", new CVGuiMsg.GenericResp { errorCode = 9, errorMessage = "Job manager unavailable" }, async () =>
                {
                    var answer = await Server.Ok("CVJob/PerformJobOperation", new { req = new { jobId = 101 }, userId = 1, localeId = 0 });
                    Assert.Equal((9, "Job manager unavailable"), ((int)answer["errors"][0]["errList"][0]["errorCode"], (string)answer["errors"][0]["errList"][0]["errLogMessage"]));
                });
            }
            finally
            {
                CommServ.Instance.SetResponseType("JobManagerMsg.PerformMultiCellJobOpReq", "JobManagerMsg.PerformMultiCellJobOpResp");
            }
        }

        /// <summary>
        /// Each job maps to the task that ran it in the recorded data: job 101 to task 55, job 102
        /// to task 58.
        /// </summary>
        [Theory]
        [InlineData(101, 55)]
        [InlineData(102, 58)]
        public async Task ResubmitJobCreatesATaskFromTheJobsTask(int jobId, int taskId)
        {
            var answer = await Server.Ok("CVJob/ResubmitJob", new { jobId, userId = 1, localeId = 0 });
            Assert.Equal(taskId, (int)answer["taskId"]);
            // The answer carries the new job's id as a string, and it is checked to be above 9000.
            Assert.True(int.Parse((string)answer["jobIds"][0]) > 9000);
            // The CreateTaskReq sent names the original job as submitJobId and reuses the task id
            // that was found.
            var created = Server.LastRequest<TMMsgMsg.CreateTaskReq>();
            Assert.Equal(((uint)jobId, taskId), (created.submitJobId, created.taskInfo.taskId));
        }

        [Fact]
        public async Task ResubmitJobOfAnUnknownJobIsRefused()
        {
            var (status, answer) = await Server.Call("CVJob/ResubmitJob", new { jobId = 999, userId = 1, localeId = 0 });
            Assert.Equal((HttpStatusCode.InternalServerError, 2, "The CommServe holds no job of that id"), (status, (int)answer["errorCode"], (string)answer["errorMessage"]));
            // The last message sent was the task lookup, so no task creation followed the failed
            // lookup.
            Assert.IsType<TMMsgMsg.GetTaskDetailByJobReq>(CommServ.Instance.Received.Last().request);
        }

        [Fact]
        public async Task GetJobLogsAnswersTheLogTextOrNotFound()
        {
            // A raw HTTP client is used because the log comes back as plain text; the token goes
            // in the Authtoken header.
            var client = Server.Factory.CreateClient();
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/CVJob/GetJobLogs") { Content = new StringContent("{\"jobId\":101,\"userId\":1,\"localeId\":0}", System.Text.Encoding.UTF8, "application/json") };
            request.Headers.Add("Authtoken", Server.AdminToken);
            Assert.StartsWith("12/12 02:00:01 Job started\n", await (await client.SendAsync(request)).Content.ReadAsStringAsync());

            // Job 102 has no log, which answers 404.
            var (status, _) = await Server.Call("CVJob/GetJobLogs", new { jobId = 102, userId = 1, localeId = 0 });
            Assert.Equal(HttpStatusCode.NotFound, status);
        }

        [Fact]
        public async Task GetJobFailedItemsAnswersTheJobsFailedItems()
        {
            // Items keep their order; the second is a relative log file path.
            var items = (await Server.Ok("CVJob/GetJobFailedItems", new { jobId = 101, userId = 1, localeId = 0 }))["failedItems"];
            Assert.Equal(("mailbox01.edb", "access denied"), ((string)items[0]["entity"], (string)items[0]["failureReason"]));
            Assert.Equal(("logs\\E00.log", "file locked by writer"), ((string)items[1]["entity"], (string)items[1]["failureReason"]));
        }

        [Fact]
        public async Task FailedItemsOfSalesforceAndRestoreJobs()
        {
            // Job 102's failed records come back in order, each with its reason.
            var crm = (await Server.Ok("CVJob/GetJobFailedItems", new { jobId = 102, userId = 1, localeId = 0 }))["failedItems"];
            Assert.Equal(new[] { ("Account/001", "Timeout"), ("Contact/017", "Record locked") }, crm.Select(i => ((string)i["entity"], (string)i["failureReason"])));
            var restore = (await Server.Ok("CVJob/GetJobFailedItems", new { jobId = 103, userId = 1, localeId = 0 }))["failedItems"];
            // The restore job's one failed item has, as its entity, a file path followed by a
            // space and a number.
            Assert.Equal("C:\\data\\a.txt 3", (string)restore.Single()["entity"]);
        }
    }
}
