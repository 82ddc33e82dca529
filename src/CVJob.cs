/*
 * Handles job-related web requests by passing each one to one of three back ends. The
 * IJobManagerDbContext service serves summaries, counts and top errors. ProcessMessage or
 * CVWebHandlerQAPI.ProcessMessageQAPI carries message requests such as job operations, task lookup
 * and resubmission, completed-job details and failed items. Native wrappers read stream settings
 * and job logs. The usual error signal is a CVGuiMsg.GenericResp with a set, nonzero errorCode,
 * which most methods turn into a HandlerException with a fallback message when none is given. Some
 * handlers rethrow exceptions as HandlerException, while others only log them and return the empty
 * response they started with.
 */
namespace GALLANIX.WebServer.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;

    using GALLANIX.WebServer.Services;
    using GALLANIX.WebServer.Handlers.Comet;
    using CvEntitiesMsg;
    using CVGuiMsg;
    using TMMsgMsg;
    using JobManagerMsg;
    using BackupLevel = JobManagerMsg.BackupLevel;
    using ApiMsg;
    using AppMgrCppSharp;
    using XmlManagedMsg;
    using DM2ContentIndexingMsg;
    using System.IO;
    using GALLANIX.WebServer.Handlers.Common;
    using AppMsg;
    using System.Text.RegularExpressions;
    
    public class CVJob : CVWebHandlerBase
    {
        /// <summary>
        /// Gets the summary for the current session user, then passes both the request and the
        /// finished response to a new CometHandler. Because the comet step runs inside the same
        /// try, a failure there throws away the fetched summary and surfaces as an HTTP 500
        /// HandlerException carrying the full exception text.
        /// </summary>
        public JobSummaryResp GetJobsSummaryHandler(JobSummaryReq request)
        {
            this.Logger.Write(Severity.MessageVerbose, "request to get Jobs summary.", "GetJobsSummaryHandler", 35);
            JobSummaryResp response = new JobSummaryResp();
            try
            {
                var service = this.GetService<IJobManagerDbContext>();
                response = service.GetJobsSummary(this.WebSessionUser.userId, request);
                CometHandler cometHandler = new CometHandler();
                cometHandler.ProcessOperationForCometContext(request, response);

            }
            catch (Exception e)
            {
                this.Logger.Write(Severity.MessageError, "Exception occured: " + e.ToString(), "GetJobsSummaryHandler", 46);
                throw new HandlerException(HttpStatusCode.InternalServerError, 1, "Exception occured: " + e.ToString(), null, "GetJobsSummaryHandler", 47);
            }

            return response;
        }

        /// <summary>
        /// Reports its outcome inside the response rather than by throwing. errors always holds one
        /// GenericResp with one Error: code 0 "Success" when the native read works, code 1 when it
        /// reports failure. Only an exception becomes an HTTP 500.
        /// </summary>
        public JobStreamInfoResp GetJobStreamInfoHandler(JobStreamInfoReq request)
        {
            this.Logger.Write(Severity.MessageVerbose, "request to get job stream activity.", "GetJobStreamInfoHandler", 55);
            JobStreamInfoResp response = new JobStreamInfoResp() { jobStreamInfo = new JobStreamInfo(), errors = new List<JobManagerMsg.GenericResp>() };
            try
            {
                JobManagerMsg.GenericResp error = new JobManagerMsg.GenericResp() { errList = new List<JobManagerMsg.Error>() };

                JMManagedDBForJMCppSharp nativePost = new JMManagedDBForJMCppSharp();
                int tempActiveStreams = 0, tempHighWatermark = 0, tempJobActivityControlEnabled = 0;
                // The native call fills the three counters through ref parameters and returns
                // whether the database read succeeded.
                bool isSuccess = nativePost.GetJobActivityLevelSettings(ref tempActiveStreams, ref tempHighWatermark, ref tempJobActivityControlEnabled);
                if (isSuccess)
                {
                    response.jobStreamInfo.activeStreams = tempActiveStreams;
                    response.jobStreamInfo.highWatermark = tempHighWatermark;

                    JobManagerMsg.Error sucess = new JobManagerMsg.Error() { errorCode = (0), errLogMessage = "Success" };
                    error.errList.Add(sucess);
                    response.errors.Add(error);
                }
                else
                {
                    // On failure activeStreams and highWatermark are left as they are in a freshly
                    // created JobStreamInfo.
                    JobManagerMsg.Error sucess = new JobManagerMsg.Error() { errorCode = (1), errLogMessage = "Failed to retrieve job activity level settings from database" };
                    error.errList.Add(sucess);
                    response.errors.Add(error);
                }

            }
            catch (Exception e)
            {
                this.Logger.Write(Severity.MessageError, "Exception occured: " + e.ToString(), "GetJobStreamInfoHandler", 98);
                throw new HandlerException(HttpStatusCode.InternalServerError, 1, "Exception occured: " + e.ToString(), null, "GetJobStreamInfoHandler", 99);
            }
            return response;
        }

        /// <summary>
        /// To Get Job Success/fail status
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public JobsSucessFailCountResp GetJobSuccessFailCountHandler(JobsSucessFailCountReq request)
        {
            this.Logger.Write(Severity.MessageVerbose, "request to get Job Success Fail Count.", "GetJobSuccessFailCountHandler", 107);
            JobsSucessFailCountResp response = new JobsSucessFailCountResp();
            try
            {
                var service = this.GetService<IJobManagerDbContext>();
                response = service.GetJobSuccessFailCount(this.WebSessionUser.userId, request);
            }
            catch (Exception e)
            {
                // Unlike GetJobsSummaryHandler, the exception is only logged. The caller receives
                // the empty JobsSucessFailCountResp created before the try, with nothing marking
                // the failure.
                this.Logger.Write(Severity.MessageError, "Exception occured: " + e.ToString(), "GetJobSuccessFailCountHandler", 116);

            }

            return response;
        }

        /// <summary>
        /// Get top most errors of the day
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
       public TopMostJobErrorsResp GetTopMostJobErrorsHandler(TopMostJobErrorsReq request)
        {
            this.Logger.Write(Severity.MessageVerbose, "request to get TopMost Job Errors.", "GetTopMostJobErrorsHandler", 124);
            TopMostJobErrorsResp response = new TopMostJobErrorsResp();
            try
            {
                var service = this.GetService<IJobManagerDbContext>();
                response = service.GetTopMostJobErrors(this.WebSessionUser.userId, request);
            }
            catch (Exception e)
            {
                // The exception is only logged, so a failure returns the empty
                // TopMostJobErrorsResp created before the try.
                this.Logger.Write(Severity.MessageError, "Exception occured: " + e.ToString(), "GetTopMostJobErrorsHandler", 133);

            }

            return response;
        }

        /// <summary>
        /// Get VSA Back copy status handler
        /// </summary>
        /// <param name="request"></param>
        /// <param name="userId"></param>
        /// <param name="localeId"></param>
        /// <returns></returns>
        public ProcessingInfoBase GetVSABackupCopyStatusHandler(JobGetIndexInfoReq request, int userId, int localeId)
        {
            ProcessingInfoBase response = null;
            // Passes JobIndexingQueryResp as the expected reply type and the current method's
            // name. Whatever ProcessMessage returns, including an error reply, goes back to the
            // caller without inspection.
            response = this.ProcessMessage<JobIndexingQueryResp>(request, true, userId, localeId, MethodBase.GetCurrentMethod().Name);
            return response;
        }

        /// <summary>
        /// To Perform Job Operation for a Multicell environment
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ProcessingInfoBase PerformMultiJobOperationHandler(PerformMultiCellJobOpReq request)
        {
            this.Logger.Write(Severity.MessageVerbose, "request to Perform MultiJobOperation", "PerformMultiJobOperationHandler", 148);
            try
            {
                // Any exception is turned into a returned CVGuiMsg.GenericResp with errorCode 1
                // and the exception message rather than a throw, so callers must check the
                // returned type to spot failure.
                var response = CVWebHandlerQAPI.ProcessMessageQAPI<PerformMultiCellJobOpReq>(request);
                return response;
            }
            catch (Exception e)
            {
                this.Logger.Write(Severity.MessageError, "Exception occured: " + e.Message, "PerformMultiJobOperationHandler", 156);
                CVGuiMsg.GenericResp genricResponse = new CVGuiMsg.GenericResp();
                genricResponse.errorCode = 1;
                genricResponse.errorMessage = e.Message;
                return genricResponse;
            }
        }

        /// <summary>
        /// Splits a comma-separated list and parses each entry case-insensitively into EJobType.
        /// Enum.Parse throws on an unknown name or an empty entry, for example the trailing comma
        /// in "A,B,". GetJobFilterObject does not catch this, so the exception leaves that method.
        /// </summary>
        private static List<EJobType> GetFilterEJobTypeList(string jobFilter)
        {
            List<EJobType> response = new List<EJobType>();
            string[] sArray = jobFilter.Split(',');
            foreach (var item in sArray)
            {
                response.Add((EJobType)Enum.Parse(typeof(EJobType), item, true));
            }
            return response;
        }

        /// <summary>
        /// Each entry is parsed against the BackupLevel type named in the using alias and the
        /// result is cast to JMBackupLevel. The accepted names are therefore those of BackupLevel,
        /// and the numeric value carries over.
        /// </summary>
        private static List<JMBackupLevel> GetFilterBackupLevelList(string jobFilter)
        {
            List<JMBackupLevel> response = new List<JMBackupLevel>();
            string[] sArray = jobFilter.Split(',');
            foreach (var item in sArray)
            {
                response.Add((JMBackupLevel)Enum.Parse(typeof(BackupLevel), item, true));
            }
            return response;
        }

        /// <summary>
        /// Builds a JobFilter from query-style name/value pairs in two passes. First the
        /// list-valued keys are handled explicitly; then reflection assigns every public bool or
        /// int property whose name matches a key, ignoring case. A null collection yields an empty
        /// JobFilter, because each null-conditional key check evaluates to false.
        /// </summary>
        public static JobFilter GetJobFilterObject(NameValueCollection jobFilterCollection)
        {
            JobFilter filter = new JobFilter();

            // The trailing == true turns the null-propagated bool? into false when the collection
            // or its key array is null.
            if (jobFilterCollection?.AllKeys?.Contains("statusList", StringComparer.InvariantCultureIgnoreCase) == true)
            {
                try
                {
                    // Entries are kept as raw strings without trimming, so "A, B" gives "A" and "
                    // B". A null value makes Split throw, and the catch leaves statusList unset.
                    filter.statusList = jobFilterCollection["statusList"].Split(',').ToList();
                }
                catch (Exception)
                {
                }
            }
            if (jobFilterCollection?.AllKeys?.Contains("clientList", StringComparer.InvariantCultureIgnoreCase) == true)
            {
                try
                {
                    List<ClientEntity> clientList = new List<ClientEntity>();
                    // Every entry must parse as an int. One bad entry, such as the x in "2,x",
                    // throws inside the loop, and since clientList is only assigned after the loop
                    // the filter gets no client list at all, not a partial one.
                    List<string> clients = jobFilterCollection["clientList"].Split(',').ToList();
                    foreach(var client in clients)
                    {
                        ClientEntity clientEntity = new ClientEntity();
                        clientEntity.clientId = int.Parse(client);

                        clientList.Add(clientEntity);
                    }
                    filter.clientList = clientList;
                }
                catch (Exception)
                {
                }
            }
            if (jobFilterCollection?.AllKeys?.Contains("jobTypeList", StringComparer.InvariantCultureIgnoreCase) == true)
            {
                // This parse and the backupLevel one below sit outside any try/catch, unlike
                // statusList and clientList.
                filter.jobTypeList = GetFilterEJobTypeList(jobFilterCollection["jobTypeList"]);
            }
            if (jobFilterCollection?.AllKeys?.Contains("backupLevel", StringComparer.InvariantCultureIgnoreCase) == true)
            {
                filter.backupLevel = GetFilterBackupLevelList(jobFilterCollection["backupLevel"]);
            }
            // Reflection pass: for a matching key, a bool property takes a value such as "true"
            // and an int property takes one such as "25". A value that fails to parse leaves value
            // null, so the property keeps its default.
            Type type = filter.GetType();
            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo property in properties)
            {
                if (jobFilterCollection?.AllKeys?.Contains(property.Name, StringComparer.InvariantCultureIgnoreCase) == true)
                {
                    MethodInfo setter = property.GetSetMethod();
                    if (property.PropertyType.IsPublic)
                    {
                        Object value = null;
                        // Properties of any other type, including the list properties filled
                        // above, leave value null and are never assigned in this loop.
                        if (property.PropertyType == typeof(bool))
                        {
                            try
                            {
                                value = bool.Parse(jobFilterCollection[property.Name]);
                            }
                            catch (Exception) { }
                        }

                        if (property.PropertyType == typeof(int))
                        {
                            try
                            {
                                value = int.Parse(jobFilterCollection[property.Name]);
                            }
                            catch (Exception) { }
                        }

                        if (value != null)
                        {
                            setter.Invoke(filter, new Object[] { value });
                        }
                    }
                }
            }
            return filter;
        }
        /// <summary>
        /// This method will send Command msg to QSDK get the job details of Completed Backup Copy Job Type.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="userId"></param>
        /// <param name="localeId"></param>
        /// <returns></returns>
        public GetJobCompletedDetailsResp GetCompletedBackupJobDetails(GetJobCompletedDetailsReq request, int userId, int localeId)
        {
            ProcessingInfoBase response = null;
            int errorCode = 1;
            string errorMessage = string.Empty;
            // No try/catch here, so exceptions from ProcessMessage propagate unchanged.
            response = this.ProcessMessage(request, false, userId, localeId, MethodBase.GetCurrentMethod().Name);
            // Only a GenericResp with a set, nonzero errorCode becomes a HandlerException, with a
            // fallback text if no message is set. A GenericResp with code 0 or no code set, or any
            // other unexpected type, falls through, and the as cast returns null.
            if (response is CVGuiMsg.GenericResp)
            {
                CVGuiMsg.GenericResp genericResponse = response as CVGuiMsg.GenericResp;
                if (genericResponse != null && genericResponse.iserrorCodeSet && genericResponse.errorCode != 0)
                {
                    if (genericResponse.iserrorMessageSet && !string.IsNullOrEmpty(genericResponse.errorMessage))
                        errorMessage = genericResponse.errorMessage;
                    errorCode = genericResponse.errorCode;
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        errorMessage = "GET Jobs/Calendar request failed";
                    }
                    this.Logger.Write(Severity.MessageError, errorMessage, "GetCompletedBackupJobDetails", 304);
                    throw new HandlerException(HandlerError.e_Generic_Error, errorCode, errorMessage, null, "GetCompletedBackupJobDetails", 305);
                }                
            }
            return response as GetJobCompletedDetailsResp;
        }

        /// <summary>
        /// This method will send Command msg to QSDK get the job running dates of the past X completed days.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="userId"></param>
        /// <param name="localeId"></param>
        /// <returns></returns>
        public GetJobRunningDatesResp GetJobRunningDates(GetJobRunningDatesReq request, int userId, int localeId)
        {
            ProcessingInfoBase response = null;
            try
            {
                // Every exception from ProcessMessage is logged and rethrown as a generic
                // HandlerException with code 1. Error replies are not inspected, so a reply of
                // another type makes the method return null.
                response = this.ProcessMessage(request, true, userId, localeId, MethodBase.GetCurrentMethod().Name);
            }
            catch(Exception e)
            {
                this.Logger.Write(Severity.MessageError, e, "GetJobRunningDates", 320);
                throw new HandlerException(HandlerError.e_Generic_Error, 1, e.Message, null, "GetJobRunningDates", 321);
            }
            return response as GetJobRunningDatesResp;
        }

        /// <summary>
        /// Resubmits in two QAPI steps: it fetches the job's task definition with
        /// GetTaskDetailByJobReq, then sends a CreateTaskReq that reuses that taskInfo with
        /// submitJobId set to the job id. An error GenericResp at either step becomes a
        /// HandlerException.
        /// </summary>
        public ProcessingInfoBase ResubmitJob(int jobId, int userId, int localeId)
        {
            GetTaskDetailByJobReq jobDetailReq = new GetTaskDetailByJobReq() { jobId = jobId };
            string errorMessage = string.Empty;
            int errorCode = 1;

            ProcessingInfoBase processingInforatbm = null;
            processingInforatbm = CVWebHandlerQAPI.ProcessMessageQAPI<GetTaskDetailByJobReq>(jobDetailReq);
            if (processingInforatbm is CVGuiMsg.GenericResp)
            {
                CVGuiMsg.GenericResp genericResponse = processingInforatbm as CVGuiMsg.GenericResp;
                if (genericResponse != null && genericResponse.iserrorCodeSet && genericResponse.errorCode != 0)
                {
                    if (genericResponse.iserrorMessageSet && !string.IsNullOrEmpty(genericResponse.errorMessage))
                        errorMessage = genericResponse.errorMessage;
                    errorCode = genericResponse.errorCode;
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        errorMessage = "GetTaskDetailByJobReq request processing failed";
                    }
                    this.Logger.Write(Severity.MessageError, errorMessage, "ResubmitJob", 354);
                    throw new HandlerException(HandlerError.e_Generic_Error, errorCode, errorMessage, null, "ResubmitJob", 355);
                }
            }

            // Submit job request is submitted
            ProcessingInfoBase jobDetailResp = processingInforatbm;
            // If the first reply is neither an error GenericResp nor a GetTaskDetailResp, nothing
            // is submitted and that reply is returned as it is.
            if (jobDetailResp is GetTaskDetailResp)
            {
                CreateTaskReq submitJobReq = new CreateTaskReq()
                {
                    submitJobId = (uint)jobId,
                    taskInfo = ((GetTaskDetailResp)jobDetailResp).taskInfo
                };

                // It will get submit job response obj
                processingInforatbm = CVWebHandlerQAPI.ProcessMessageQAPI<CreateTaskReq>(submitJobReq);
                if (processingInforatbm is CVGuiMsg.GenericResp)
                {
                    CVGuiMsg.GenericResp genericResponse = processingInforatbm as CVGuiMsg.GenericResp;
                    if (genericResponse != null && genericResponse.iserrorCodeSet && genericResponse.errorCode != 0)
                    {
                        if (genericResponse.iserrorMessageSet && !string.IsNullOrEmpty(genericResponse.errorMessage))
                            errorMessage = genericResponse.errorMessage;
                        errorCode = genericResponse.errorCode;
                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            errorMessage = "CreateTaskReq request processing failed";
                        }
                        this.Logger.Write(Severity.MessageError, errorMessage, "ResubmitJob", 384);
                        throw new HandlerException(HandlerError.e_Generic_Error, errorCode, errorMessage, null, "ResubmitJob", 385);
                    }
                }

            }
            // Returns the CreateTaskReq reply when a submit happened, otherwise the task-detail
            // reply.
            return processingInforatbm;
        }

        /// <summary>
        /// Always returns a PerformJobOperationResp holding one error entry. A null request gives
        /// code 400, and otherwise the entry carries the code and message picked from the
        /// multi-cell reply.
        /// </summary>
        public PerformJobOperationResp PerformJobOperation(PerformJobOperationReq req, int userId, int localeId)
        {
            PerformJobOperationResp response = new PerformJobOperationResp();
            PerformMultiCellJobOpResp oResponse = new PerformMultiCellJobOpResp();

            if (req == null)
                response = GetPerformJobOperationErrorResp(400, "Request is null.");
            else
            {
                // The wrapper always sets jobType to JobTypes_Backup, whatever operation req
                // describes, and leaves the description empty.
                PerformMultiCellJobOpReq requestMultiCellOPReq = new PerformMultiCellJobOpReq()
                {
                    jobOpReq = req,
                    jobType = EJobType.JobTypes_Backup,
                    message = JobManagerMsg.MessageType.Request,
                    operationDescription = ""
                };

                int nErrCode = 0;
                // These defaults are what gets reported when nothing signals failure. A reply of
                // any other type leaves oResponse null and skips both branches, so it is reported
                // as code 0 "SUCCESS.".
                string errorString = "SUCCESS.";
                object processingInfo = CVWebHandlerQAPI.ProcessMessageQAPI(requestMultiCellOPReq);
                oResponse = processingInfo as PerformMultiCellJobOpResp;
                // An error reply (a GenericResp) is reported with its code and message. Otherwise
                // only the first error entry is examined, and only a positive errorCode counts as
                // failure; zero or negative codes report success.
                if (processingInfo is CVGuiMsg.GenericResp genericResponse && genericResponse.errorCode != 0)
                {
                    nErrCode = genericResponse.errorCode;
                    errorString = genericResponse.errorMessage;
                }
                else if (oResponse?.errList != null && oResponse.errList.Count > 0) // if any error.
                {
                    var error = oResponse.errList[0].error;
                    // The type test is false for a null entry, so an errList whose first item has
                    // no error object counts as success.
                    if (error is JobManagerMsg.Error && error.errorCode > 0)
                    {
                        nErrCode = error.errorCode;
                        errorString = error.errLogMessage;
                    }
                }
                
                response = GetPerformJobOperationErrorResp(nErrCode, errorString);
            }
            return response;
        }
        /// <summary>
        /// Wraps one code and message in the nested shape errors[0].errList[0]. PerformJobOperation
        /// uses it for both success and failure, so callers always read the same slot.
        /// </summary>
        public PerformJobOperationResp GetPerformJobOperationErrorResp(int errorcode, string errorMessage)
        {
            PerformJobOperationResp response = new PerformJobOperationResp();
            response.errors = new List<JobManagerMsg.GenericResp>();

            JobManagerMsg.GenericResp error = new JobManagerMsg.GenericResp() { errList = new List<JobManagerMsg.Error>() };
            JobManagerMsg.Error sucess = new JobManagerMsg.Error() { errorCode = errorcode, errLogMessage = errorMessage };
            error.errList.Add(sucess);
            response.errors.Add(error);
            return response;
        }
        /// <summary>
        /// Sends a GetJobLogsRequest as XML through the native handler, which writes its reply back
        /// into the same ref string. An XML reply that cannot be decoded is returned as raw UTF-8
        /// text. A decoded reply with errorCode 0 returns jobLog as UTF-8. A nonzero code raises a
        /// HandlerException after the try: NotFound for eAppPreCond_ObjNotSet, generic otherwise.
        /// </summary>
        public Stream GetJobLogs(int jobId, int userId, int localeId)
        {
            MemoryStream oStream = null;
            string errString = string.Empty;
            bool bOutXml = true;
            string pOutXml = null;
            int ret = 0;
            GetJobLogsRequest request = new GetJobLogsRequest();
            GetJobLogsResponse response = new GetJobLogsResponse();
            request.jobId = jobId;
            string processingInfo = "";
            HandlerError handlerErr = HandlerError.e_OK;

            try
            {

                XMLHandlerCppSharp xmlHandler = new XMLHandlerCppSharp();
                string pInData = XMLEncoder.encode(request);

                // pInData goes in as the encoded request and comes back holding the reply XML;
                // errString is filled on failure.
                ret = xmlHandler.handleXMLRequest_Service((uint)userId, (uint)localeId, EMessages.GetJobLogsRequest, ref pInData, ref errString);
                if (ret != (int)EAppError.e_Success)
                {
                    Logger.Write(Severity.MessageError, errString, MethodBase.GetCurrentMethod().Name, 459);
                    // This throw is inside the try, so the catch below wraps it again as a generic
                    // HandlerException with code 1, built from its Message.
                    throw new HandlerException(HandlerError.e_Generic_Error, 1, "Service Error. Please check logs for more details.", null, "GetJobLogs", 460);
                }

                pOutXml = pInData;
                try
                {
                    // A decode failure is not an error here; it only switches the method to
                    // returning the raw reply text.
                    XMLDecoder.ReadXml(pOutXml, response);

                }
                catch (Exception)
                {
                    bOutXml = false;

                }

                if (!bOutXml)
                {
                    byte[] byteArray = Encoding.UTF8.GetBytes(pOutXml);
                    oStream = new MemoryStream(byteArray, 0, byteArray.Length);
                }
                else
                {
                    if (response.errorCode == 0)
                    {
                        byte[] byteArray = Encoding.UTF8.GetBytes(response.jobLog);
                        oStream = new MemoryStream(byteArray, 0, byteArray.Length);
                    }
                    else
                    {
                        // The error is recorded and thrown after the try instead of here, so the
                        // outer catch cannot replace NotFound with a generic error.
                        ret = (int)response.errorCode;

                        if (ret == (int)EAppError.eAppPreCond_ObjNotSet)
                            handlerErr = HandlerError.e_NotFound;
                        else
                            handlerErr = HandlerError.e_Generic_Error;

                        processingInfo = response.errorString;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Write(Severity.MessageError, e, MethodBase.GetCurrentMethod().Name, 501);
                throw new HandlerException(HandlerError.e_Generic_Error, 1, e.Message, null, "GetJobLogs", 502);
            }
            // When the reply has a nonzero errorCode but an empty errorString, nothing is thrown
            // and the method returns a null stream.
            if (!string.IsNullOrEmpty(processingInfo))
                throw new HandlerException(handlerErr, ret, processingInfo, null, "GetJobLogs", 506);

            return oStream;
        }

        /// <summary>
        /// This method will send Command msg to QSDK to get Failed Items.
        /// </summary>
        /// <param name="jobId"></param>
        /// <param name="userId"></param>
        /// <param name="localeId"></param>
        public FailedJobItemsResponse GetJobFailedItems(int jobId, int userId, int localeId)
        {
            FailedJobItemsResponse response = new FailedJobItemsResponse();
            GetJobResultsRequest getJobResultsRequest = new GetJobResultsRequest()
            {
                jobId = jobId,
                failedItems = true
            };

            string errorMessage = string.Empty;
            int errorCode;

            // failedItems = true asks for the failed-item list in the job results.
            var processingInfo = this.ProcessMessage(getJobResultsRequest, false, userId, localeId, MethodBase.GetCurrentMethod().Name);
            var getJobResults = processingInfo as GetJobResultsResponse;
            // A reply of another type, including an error GenericResp, skips this block and
            // returns an empty response whose failedItems is unset, with no exception.
            if (getJobResults != null)
            {
                if (getJobResults != null && getJobResults.errorCode != 0)
                {
                    if (getJobResults.iserrorStringSet && !string.IsNullOrEmpty(getJobResults.errorString))
                        errorMessage = getJobResults.errorString;
                    errorCode = (int)getJobResults.errorCode;
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        errorMessage = "GET job failed items request failed";
                    }
                    this.Logger.Write(Severity.MessageError, errorMessage, "GetJobFailedItems", 533);
                    throw new HandlerException(HandlerError.e_Generic_Error, errorCode, errorMessage, null, "GetJobFailedItems", 534);
                }
                // failedItems stays unset for a null or empty list, so callers see no list rather
                // than an empty one.
                if (getJobResults.failedItems != null && getJobResults.failedItems.Count > 0)
                {
                    response.failedItems = GetFailedItems(getJobResults.failedItems,getJobResults.appTypeId, jobId);
                }
            }
            return response;
        }

        /// <summary>
        /// Turns raw failed-item strings into FailedJobItem objects. Restore jobs keep only lines
        /// whose last token is "3". Other jobs are parsed by appTypeId, and an unknown type keeps
        /// each line whole. Any exception clears the partial result and falls back to one item per
        /// remaining raw line, with no failure reason.
        /// </summary>
        private List<FailedJobItem> GetFailedItems(List<string> failedItemsList, int appTypeId, int jobId)
        {
            List<FailedJobItem> failedItems = new List<FailedJobItem>();
            try
            {
                var jobManagerDbContext = this.GetService<IJobManagerDbContext>();
                bool isRestoreJob = jobManagerDbContext.IsRestoreJob(jobId);

                //client computer type failed item list has events entries appended at front and end.
                //Need to discard those entries, else parsing fails
                for (int i = failedItemsList.Count-1; i >= 0; i--)
                {
                    if (failedItemsList[i].Contains("BeginDistributedRestore pid:") || failedItemsList[i].Contains("EndDistributedRestore pid:"))
                        failedItemsList.RemoveAt(i);
                }

                if (isRestoreJob)
                {
                    foreach (string failedItemEntry in failedItemsList)
                    {
                        // For example "C:\data\a.txt 12 3" has last token "3" and is kept whole as
                        // the entity, while "x 5" is dropped. Blank lines give no tokens and are
                        // skipped.
                        var tempItem = failedItemEntry.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                        if (tempItem.Count() > 0)
                        {
                            if (tempItem.Last() == "3") //id 3: file entries
                            {
                                FailedJobItem item = new FailedJobItem();
                                item.entity = failedItemEntry;
                                failedItems.Add(item);
                            }
                        }
                    }
                }
                else
                {
                    switch (appTypeId)
                    {
                        case 33: //exchwriterAppTypeId
                            foreach (string failedItemString in failedItemsList)
                            {
                                FailedJobItem item = new FailedJobItem();

                                // The first pattern takes the text inside the first pair of square
                                // brackets. "[Mailbox A] Access denied" gives entity "Mailbox A";
                                // a line with no brackets gives an empty entity.
                                Match match = Regex.Match(failedItemString, @"(?<=\[)[^]]*(?=\])");
                                item.entity = match.Groups[0].Value;

                                // The greedy .* backtracks to the last "] ", and group 1 takes the
                                // text after it up to the next "]". The same line gives
                                // failureReason "Access denied".
                                match = Regex.Match(failedItemString, @".*((?<=\] )[^]]*)");
                                item.failureReason = match.Groups[1].Value;

                                failedItems.Add(item);
                            }
                            break;
                        case 78: //AP_SalesForceCRM
                            foreach (string failedItemString in failedItemsList)
                            {
                                FailedJobItem item = new FailedJobItem();
                                // The separator has two spaces on each side of FAILED. "Acct 1
                                // FAILED  Timeout" gives entity "Acct 1" and reason "Timeout". A
                                // line without it splits into one element, index 1 throws, and the
                                // whole list goes to the fallback in the catch.
                                string[] sArray = { "  FAILED  " };
                                var multipleSubItems= failedItemString.Split(sArray, StringSplitOptions.RemoveEmptyEntries);
                                item.entity = multipleSubItems[0].Trim();
                                item.failureReason = multipleSubItems[1].Trim();
                                failedItems.Add(item);
                            }
                            break;
                        default:
                            foreach (string failedItemString in failedItemsList)
                            {
                                FailedJobItem item = new FailedJobItem();
                                item.entity = failedItemString;
                                failedItems.Add(item);
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                this.Logger.Write(Severity.MessageError, "Exception occured: " + e.ToString(), "GetFailedItems", 626);
                // Clearing first means the fallback never mixes parsed items with raw ones. The
                // raw list already lacks any marker lines removed before the failure.
                failedItems.Clear();
                foreach (string failedItemString in failedItemsList)
                {
                    FailedJobItem item = new FailedJobItem();
                    item.entity = failedItemString;
                    failedItems.Add(item);
                }
            }

            return failedItems;
        }
    }
}
