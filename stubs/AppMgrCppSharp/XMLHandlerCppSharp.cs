// Stand-in for the product's native XML request handler (AppMgrCppSharp): a job's log, from the
// "jobs" section of commserve.json.
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.CommServe;
using XmlManagedMsg;

namespace AppMgrCppSharp
{
    public enum EMessages
    {
        GetJobLogsRequest = 1
    }

    public enum EAppError
    {
        e_Success = 0,
        eAppPreCond_ObjNotSet = 2
    }

    public class XMLHandlerCppSharp
    {
        /// <summary>Answers the request XML in data with the response XML; e_Success when handled.</summary>
        public int handleXMLRequest_Service(uint userId, uint localeId, EMessages message, ref string data, ref string error)
        {
            var request = (JobManagerMsg.GetJobLogsRequest)XMLDecoder.ReadXml(data, new JobManagerMsg.GetJobLogsRequest());
            var job = CommServ.Instance.Data<List<JobRecord>>("jobs").FirstOrDefault(j => j.jobId == request.jobId);
            data = XMLEncoder.encode(job?.jobLog == null
                ? new JobManagerMsg.GetJobLogsResponse { errorCode = (int)EAppError.eAppPreCond_ObjNotSet, errorString = $"No log for job [{request.jobId}]" }
                : new JobManagerMsg.GetJobLogsResponse { jobLog = job.jobLog });
            return (int)EAppError.e_Success;
        }
    }
}
