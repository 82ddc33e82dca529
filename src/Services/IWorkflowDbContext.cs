namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's workflow procedures.
    /// </summary>
    public interface IWorkflowDbContext
    {
        /// <summary>
        /// 1 when the user may upload files for the workflow. jobIdBelongsToWfEngine is 1 when the
        /// client is the workflow's engine (and runs the job, if one is given);
        /// jobIdCompletedOrNotExist is 1 when the given job is still running.
        /// </summary>
        int canPerformWorkFlowFileUpload(int userId, int workflowId, int clientId, int jobId, ref int jobIdBelongsToWfEngine, ref int jobIdCompletedOrNotExist);
    }
}
