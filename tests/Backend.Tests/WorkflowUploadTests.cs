/*
 * Tests the workflow file upload endpoint by encoding a WorkflowUploadFileReq to XML, posting it
 * with raw bytes, and checking the temp result folders for the written file. One test checks that
 * accepted bytes are stored unchanged, and a theory checks that refused requests write nothing.
 */
using System.Net;
using System.Text;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using Xunit;

namespace Backend.Tests
{
    public class WorkflowUploadTests
    {
        /// <summary>
        /// Only the engine client, job, folder and file name vary; the workflow id is fixed at 12.
        /// </summary>
        private static string UploadXml(int engineClientId, int jobId, string folderName, string fileName)
            => XmlManagedMsg.XMLEncoder.encode(new WorkflowUploadFileReq
            {
                entity = new WorkflowEntity { workflowId = 12 },
                wfEngineClientId = engineClientId,
                jobId = jobId,
                folderName = folderName,
                fileContent = new FileContent { fileName = fileName },
                fileMetaData = new FileMetaData()
            });

        /// <summary>
        /// Client 2 maps to wf-engine-2 and any other id to client-N, so 4 gives
        /// client-4/JobResults.
        /// </summary>
        private static string ResultDir(int clientId)
            => Path.Combine(Path.GetTempPath(), "backend-stand-in", clientId == 2 ? "wf-engine-2" : "client-" + clientId, "JobResults");

        [Fact]
        public async Task UploadWritesTheFileIntoTheFolderUnderTheEnginesJobResults()
        {
            // A fresh GUID name keeps runs from seeing each other's files.
            string name = $"input-{Guid.NewGuid():N}.csv";
            byte[] bytes = Encoding.UTF8.GetBytes("id,amount\n1,20\n");
            await Server.Ok("WorkflowFileUpload/Upload", new { uploadXml = UploadXml(2, 400, "in", "staging/" + name), fileBytes = bytes });

            // The staging/ prefix sent in the file name is absent here, so only the last path part
            // is expected to be kept.
            string written = Path.Combine(ResultDir(2), "in", name);
            Assert.Equal(bytes, File.ReadAllBytes(written));
            File.Delete(written);
        }

        [Theory]
        [InlineData(2, 400, "in/..", Server.AdminToken, HttpStatusCode.BadRequest)]
        [InlineData(2, 400, "...", Server.AdminToken, HttpStatusCode.BadRequest)]
        [InlineData(4, 0, "in", Server.AdminToken, HttpStatusCode.BadRequest)]
        [InlineData(2, 400, "in", Server.TenantToken, HttpStatusCode.Forbidden)]
        [InlineData(3, 0, "in", Server.AdminToken, HttpStatusCode.Forbidden)]
        [InlineData(2, 401, "in", Server.AdminToken, HttpStatusCode.Forbidden)]
        public async Task RefusedUploadsAnswerAnErrorAndWriteNothing(int engineClientId, int jobId, string folderName, string token, HttpStatusCode expected)
        {
            string name = $"refused-{Guid.NewGuid():N}.txt";
            var (status, answer) = await Server.Call("WorkflowFileUpload/Upload", new { uploadXml = UploadXml(engineClientId, jobId, folderName, name), fileBytes = new byte[] { 1, 2 } }, token);

            Assert.Equal(expected, status);
            // Bad-request and forbidden answers alike must carry error code 2006.
            Assert.Equal(2006, (int)answer["errorCode"]);
            Assert.False(File.Exists(Path.Combine(ResultDir(engineClientId), "in", name)));
        }
    }
}
