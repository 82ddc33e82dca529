// Stand-in for the CommServe database's job manager procedures (host): answers from the records
// and the "jobs" section of commserve.json.
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    public class JobRecord
    {
        public int jobId { get; set; }
        public int appTypeId { get; set; }
        public bool isRestore { get; set; }
        public string jobLog { get; set; }
        public List<string> failedItems { get; set; }
    }

    public class JobManagerDbContext : IJobManagerDbContext
    {
        public JobManagerMsg.JobSummaryResp GetJobsSummary(int userId, JobManagerMsg.JobSummaryReq request)
        {
            return CommServ.Instance.Answer<JobManagerMsg.JobSummaryResp>();
        }

        public JobManagerMsg.JobsSucessFailCountResp GetJobSuccessFailCount(int userId, JobManagerMsg.JobsSucessFailCountReq request)
        {
            return CommServ.Instance.Answer<JobManagerMsg.JobsSucessFailCountResp>();
        }

        public JobManagerMsg.TopMostJobErrorsResp GetTopMostJobErrors(int userId, JobManagerMsg.TopMostJobErrorsReq request)
        {
            return CommServ.Instance.Answer<JobManagerMsg.TopMostJobErrorsResp>();
        }

        public bool IsRestoreJob(int jobId)
        {
            return CommServ.Instance.Data<List<JobRecord>>("jobs").Any(job => job.jobId == jobId && job.isRestore);
        }
    }
}
