/*
 * Declares the CommServe database calls for job reports, each given a user id and a request
 * message, and one check of whether a single job is a restore job.
 */
namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's job manager procedures.
    /// </summary>
    public interface IJobManagerDbContext
    {
        JobManagerMsg.JobSummaryResp GetJobsSummary(int userId, JobManagerMsg.JobSummaryReq request);
        JobManagerMsg.JobsSucessFailCountResp GetJobSuccessFailCount(int userId, JobManagerMsg.JobsSucessFailCountReq request);
        JobManagerMsg.TopMostJobErrorsResp GetTopMostJobErrors(int userId, JobManagerMsg.TopMostJobErrorsReq request);
        bool IsRestoreJob(int jobId);
    }
}
