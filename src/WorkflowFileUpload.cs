/*
 * Receives a file upload for a workflow and places it in a folder under the job result directory
 * of the workflow engine client. GetUploadReq decodes the request XML into the workflow, client,
 * job and folder fields and checks the folder name. It then builds the upload request with its
 * destination path. CanUserUpload checks the user's rights through the workflow database context,
 * using the fields GetUploadReq filled. After the upload, doPostUploadAction updates the cached
 * file's record and has the native helper move the file to its destination. Failures go through
 * logAndThrowEx, which records the code and message and then throws.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using AppMgrCppSharp;
using GALLANIX.WebServer.Handlers.Common;
using GALLANIX.WebServer.Services;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using XmlManagedMsg;


namespace GALLANIX.WebServer.Handlers
{
    public class WorkflowFileUpload : UploadHandlerBase
    {
        /// <summary>
        /// Stays at -1 from the constructor until GetUploadReq reads the id from the request.
        /// </summary>
        protected int m_workFlowId;
        protected int m_WFClient;
        protected int m_WFJobId;
        protected string m_WFDestPath;
        protected string m_FolderName;

        protected int m_userId;
        protected int m_localeId;
        protected int m_errorCode;
        protected string m_errorMsg;
        /// <summary>
        /// The workflow client's path separator; it ends the destination directory and is one of
        /// the characters the folder name is split on.
        /// </summary>
        protected char m_destPathDelimiter;

        public const int UnableTogetWorkflowInfo = 3000;
        protected UploadFileReq workFlowFileUploadReq = new UploadFileReq();

        public WorkflowFileUpload(int userId, int localeId)
        {
            m_userId = userId;
            m_localeId = localeId;
            m_workFlowId = -1;
            m_WFClient = 0;
            m_WFJobId = 0;
            m_WFDestPath = "";
        }

        /// <summary>
        /// Made by the start for an upload request: the upload is made as the session's user.
        /// </summary>
        public WorkflowFileUpload() : this(0, 0)
        {
            // The chained constructor stored zeros; these overwrite them with the session's ids.
            m_userId = WebSessionUser.userId;
            m_localeId = WebSessionLocale.localeId;
        }

        /// <summary>
        /// Looks up the workflow by id; it throws when no GetWorkflowResponse comes back, else
        /// takes the client and destination path from the first deployment.
        /// </summary>
        private void LoadWorkFlowInfo()
        {
            string msg = string.Empty;
            WorkflowMsg.GetWorkflowRequest wfRequest = new WorkflowMsg.GetWorkflowRequest();
            wfRequest.workflow = new WorkflowEntity();
            wfRequest.workflow.workflowId = (uint)m_workFlowId;

            var info = ProcessMessage(wfRequest, true, m_userId, m_localeId);

            var r = info as WorkflowMsg.GetWorkflowResponse;

            if (r == null)
            {
                // The encoded request goes into the error text so the failing lookup can be
                // identified.
                var msgXml = XMLEncoder.encode(wfRequest);
                logAndThrowEx("CVWorkFlowFileUploader::LoadWorkFlowInfo",
                    UnableTogetWorkflowInfo, String.Format("Could not get workflows because of error [{0}]", msgXml));
            }
            else
            {
                m_WFClient = r.container.deployments[0].client.clientId;
                m_WFDestPath = r.container.deployments[0].inputForm.destPath;
            }
        }

        protected override UploadFileReq
            GetUploadReq(string xmlStr, [CallerMemberName] string __lM = "", [CallerLineNumber] int __lN = 0)
        {
            UploadFileReq req = new UploadFileReq();
            WorkflowUploadFileReq f = new WorkflowUploadFileReq();
            XMLDecoder.ReadXml(xmlStr, f);

            m_workFlowId = (int)f.entity.workflowId;
            m_WFClient = f.wfEngineClientId;
            m_WFJobId = f.jobId;
            m_FolderName = f.folderName;
            // Fetched before validateFolderName, which splits on this character.
            m_destPathDelimiter = new ClientHelper().GetClientPathDelimiter(m_WFClient);
            // Copied to the base handler's field as well.
            destPathDelimiter = m_destPathDelimiter;
            validateFolderName(m_FolderName);

            req.destEntity = new GenericEntity();
            req.destEntity._type_ = EntityType.CLIENT_ENTITY;
            req.destEntity.clientId = m_WFClient;
            // No separator follows the folder: job result dir "C:\Jobs" with '\' and folder "in"
            // gives "C:\Jobs\in".
            req.destFilePath = getDestinationDirectoryPath() + m_FolderName;
            Logger.Write(Severity.eUserTrace,
                $"dest client ID  =  [{req.destEntity.clientId}] dest path  = [{req.destFilePath}]");
            req.fileContent = f.fileContent;
            req.fileMetaData = f.fileMetaData;
            // Generate composite file path
            req.fileContent.fileName = Path.GetFileName(Path.Combine(req.destFilePath, req.fileContent.fileName));
            return req;
        }

        /// <summary>
        /// An empty or null name passes. Every trimmed segment of two or more characters made only
        /// of dots, such as "..", is rejected with CanceledReasonCode. A single "." passes.
        /// </summary>
        private void validateFolderName(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
                return;

            foreach (var segment in folderName.Split('/', '\\', m_destPathDelimiter))
            {
                var s = segment.Trim();
                if (s.Length > 1 && s.Trim('.').Length == 0)
                {
                    logAndThrowEx("WorkflowFileUpload::validateFolderName", CanceledReasonCode,
                        $"Invalid folder name [{folderName}] for uploading workflow file.");
                }
            }
        }

        /// <summary>
        /// Both steps must succeed. A failed record update throws 2007 before the move is tried,
        /// and a nonzero helper result throws 2008.
        /// </summary>
        void moveFileToDestination()
        {
            string context = "setSynchronousFlag";
            var _fileProps = GetService<ISyncUploadDownloadDbContext>();
            var eof = 129;

            if (!_fileProps.UpdateLocalFilePathAndFlags(RequestId, LocalFilePath, eof, 0))
            {
                logAndThrowEx(context, 2007, $"Failed to update EOF for file path [{LocalFilePath}] and request [{RequestId}].");
            }
            else
            {
                Logger.Write(Severity.Debug1, $"Updated EOF for file path [{LocalFilePath}] and request [{RequestId}] eof [{eof}]. ");
            }

            var rc = CVClientCppSharp.CacheUploadHelperManaged(RequestId);
            if (rc != 0)
            {
                logAndThrowEx(context, 2008, $"Failed to move file from cache to destination [{DestPath}]");
            }
        }

        /// <summary>
        /// Returns true only when the move succeeded; otherwise the move throws first.
        /// </summary>
        protected override bool doPostUploadAction()
        {
            moveFileToDestination();
            return true;
        }

        /// <summary>
        /// Refuses, setting m_errorCode to CanceledReasonCode, when the database check does not
        /// return 1 or the client is not flagged as a workflow engine.
        /// </summary>
        protected override bool CanUserUpload()
        {
            int jobIdBelongsToWfEngine = 0;
            int jobIdCompletedOrNotExist = 0;
            var _workflowCb = GetService<IWorkflowDbContext>();
            if (_workflowCb.canPerformWorkFlowFileUpload(m_userId, m_workFlowId, m_WFClient, m_WFJobId,
                    ref jobIdBelongsToWfEngine, ref jobIdCompletedOrNotExist) == 1)
            {
                if (jobIdBelongsToWfEngine != 1)
                {
                    Logger.Write(Severity.Debug1,
                        $"UploadFile - The clientId [{m_WFClient}] given is not a valid workflow engine.");
                    m_errorCode = CanceledReasonCode;
                    return false;
                }
                else
                {
                    // A job id of 0 or below skips the job check, so jobId 0 passes even when the
                    // flag is 0, while jobId 5 with flag 0 is refused.
                    if (jobIdCompletedOrNotExist != 1 && m_WFJobId > 0)
                    {
                        Logger.Write(Severity.Debug1, $"UploadFile - Invalid jobId is passed [{m_WFJobId}]");
                        m_errorCode = CanceledReasonCode;
                        return false;
                    }
                }
            }
            else
            {
                Logger.Write(Severity.Debug1,
                    "UploadFile - User does not have capability to upload file for this workflow.");
                m_errorCode = CanceledReasonCode;
                return false;
            }

            return true;
        }

        protected string getDestinationDirectoryPath()
        {
            string context = "CVLicenseXmlUpload::getDestinationFilePath";

            var _edgeplan = GetService<ICVEdgePlanDbContext>();
            // Looked up by the workflow client id set in GetUploadReq.
            var jobResultDir = _edgeplan.GetClientJobResultDir(0, m_WFClient);
            if (string.IsNullOrEmpty(jobResultDir))
            {
                logAndThrowEx(context, 2005,
                    $@"Unable to get the destination path for uploading workflow file . ");
            }

            // The separator is appended here, so a job result dir "/var/jobs" with '/' yields
            // "/var/jobs/".
            var destinationDirectory = $@"{jobResultDir}{m_destPathDelimiter}";
            Logger.Write(Severity.Debug,
                $"destinationDirectory [{destinationDirectory}] obtained for uploading uploading workflow file.");
            return destinationDirectory;
        }

        /// <summary>
        /// The throw is unconditional, so code after a call, such as an else branch, only runs on
        /// success. m_errorCode and m_errorMsg keep the failure for anyone who catches the
        /// exception.
        /// </summary>
        protected void logAndThrowEx(string function, int errorCode, string errorMessage)
        {
            Logger.Write(Severity.Debug1, errorMessage);
            m_errorCode = errorCode;
            m_errorMsg = errorMessage;
            // For some reason this error message is not propagated to callers
            // It is set to default error message.
            // For time being sending out error message as part of exception
            throw new Exception(errorMessage);
        }
    }
}
