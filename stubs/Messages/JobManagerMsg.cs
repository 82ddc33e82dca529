// Stand-in for the product's job manager message library JobManagerMsg (outside code): the types
// and members the handlers use.
using System.Collections.Generic;

namespace JobManagerMsg
{
    public class Job : ProcessingInfoBase
    {
        public int jobId { get; set; }
        public string jobType { get; set; }
    }

    public class JobListResponse : ProcessingInfoBase
    {
        private int totalRecords;
        public List<Job> jobs { get; set; }
        public int totalRecordsWithoutPaging { get => totalRecords; set { totalRecords = value; istotalRecordsWithoutPagingSet = true; } }
        public bool istotalRecordsWithoutPagingSet { get; private set; }
    }

    public class JobSummaryReq : ProcessingInfoBase
    {
    }

    public class JobSummaryResp : ProcessingInfoBase
    {
        public int runningJobs { get; set; }
        public int pendingJobs { get; set; }
        public int waitingJobs { get; set; }
        public int completedJobs { get; set; }
        public int suspendedJobs { get; set; }
        public int failedJobs { get; set; }
        public int killedJobs { get; set; }
        public int queuedJobs { get; set; }
        public int killPendingJobs { get; set; }
        public int suspendPendingJobs { get; set; }
        public int interruptPendingJobs { get; set; }
        public int anomalousJobs { get; set; }
    }
}
