// Stand-in for the product's job manager message library JobManagerMsg (outside code): the job
// query and control types the job handler uses.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace JobManagerMsg
{
    public class Error : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errLogMessage { get; set; }
    }

    public class GenericResp : ProcessingInfoBase
    {
        public List<Error> errList { get; set; }
    }

    public class JobStreamInfoReq : ProcessingInfoBase
    {
    }

    public class JobStreamInfo : ProcessingInfoBase
    {
        public int activeStreams { get; set; }
        public int highWatermark { get; set; }
    }

    public class JobStreamInfoResp : ProcessingInfoBase
    {
        public JobStreamInfo jobStreamInfo { get; set; }
        public List<GenericResp> errors { get; set; }
    }

    public class JobsSucessFailCountReq : ProcessingInfoBase
    {
        public int lookupHours { get; set; }
    }

    public class JobsSucessFailCountResp : ProcessingInfoBase
    {
        public int successCount { get; set; }
        public int failedCount { get; set; }
    }

    public class TopMostJobErrorsReq : ProcessingInfoBase
    {
        public int count { get; set; }
    }

    public class JobError : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string description { get; set; }
        public int occurrences { get; set; }
    }

    public class TopMostJobErrorsResp : ProcessingInfoBase
    {
        public List<JobError> jobErrors { get; set; }
    }

    public class JobGetIndexInfoReq : ProcessingInfoBase
    {
        public int jobId { get; set; }
    }

    public class JobIndexingQueryResp : ProcessingInfoBase
    {
        public int jobId { get; set; }
        public string backupCopyStatus { get; set; }
    }

    public enum EJobType
    {
        JobTypes_Backup = 4,
        JobTypes_Restore = 5,
        JobTypes_AuxCopy = 13
    }

    /// <summary>Backup levels as the job manager names them (the same values as BackupLevel).</summary>
    public enum JMBackupLevel
    {
        FULL = 1,
        INCREMENTAL = 2,
        DIFFERENTIAL = 4,
        SYNTHETIC_FULL = 8
    }

    public enum BackupLevel
    {
        FULL = 1,
        INCREMENTAL = 2,
        DIFFERENTIAL = 4,
        SYNTHETIC_FULL = 8
    }

    public class JobFilter : ProcessingInfoBase
    {
        public List<string> statusList { get; set; }
        public List<ClientEntity> clientList { get; set; }
        public List<EJobType> jobTypeList { get; set; }
        public List<JMBackupLevel> backupLevel { get; set; }
        public bool showAgedJobs { get; set; }
        public int completedJobLookupTime { get; set; }
    }

    public enum MessageType
    {
        Request = 1
    }

    public class PerformJobOperationReq : ProcessingInfoBase
    {
        public int jobId { get; set; }
        public string operationType { get; set; }
    }

    public class PerformJobOperationResp : ProcessingInfoBase
    {
        public List<GenericResp> errors { get; set; }
    }

    public class PerformMultiCellJobOpReq : ProcessingInfoBase
    {
        public PerformJobOperationReq jobOpReq { get; set; }
        public EJobType jobType { get; set; }
        public MessageType message { get; set; }
        public string operationDescription { get; set; }
    }

    public class JobOpError : ProcessingInfoBase
    {
        public Error error { get; set; }
    }

    public class PerformMultiCellJobOpResp : ProcessingInfoBase
    {
        public List<JobOpError> errList { get; set; }
    }

    public class GetJobCompletedDetailsReq : ProcessingInfoBase
    {
        public int days { get; set; }
    }

    public class GetJobCompletedDetailsResp : ProcessingInfoBase
    {
        public List<Job> jobs { get; set; }
    }

    public class GetJobRunningDatesReq : ProcessingInfoBase
    {
        public int days { get; set; }
    }

    public class GetJobRunningDatesResp : ProcessingInfoBase
    {
        public List<string> dates { get; set; }
    }

    public class GetJobLogsRequest : ProcessingInfoBase
    {
        public int jobId { get; set; }
    }

    public class GetJobLogsResponse : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorString { get; set; }
        public string jobLog { get; set; }
    }

    public class GetJobResultsRequest : ProcessingInfoBase
    {
        public int jobId { get; set; }
        public bool failedItems { get; set; }
    }

    public class GetJobResultsResponse : ProcessingInfoBase
    {
        private string errorStringValue;
        public uint errorCode { get; set; }
        public string errorString { get => errorStringValue; set { errorStringValue = value; iserrorStringSet = true; } }
        public bool iserrorStringSet { get; private set; }
        public int appTypeId { get; set; }
        public List<string> failedItems { get; set; }
    }

    public class FailedJobItem : ProcessingInfoBase
    {
        public string entity { get; set; }
        public string failureReason { get; set; }
    }

    public class FailedJobItemsResponse : ProcessingInfoBase
    {
        public List<FailedJobItem> failedItems { get; set; }
    }
}
