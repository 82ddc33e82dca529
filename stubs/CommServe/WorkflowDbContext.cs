// Stand-in for the CommServe database's workflow procedures (host): answers from the data file's
// workflows and workflowJobs.
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    /// <summary>
    /// Grants a workflow upload (1) only to the workflow's listed users. The refs then flag whether
    /// the job belongs to that engine and whether it is still running.
    /// </summary>
    public class WorkflowRecord
    {
        public int workflowId { get; set; }
        public int engineClientId { get; set; }
        public List<int> uploadUserIds { get; set; }
    }

    public class WorkflowJobRecord
    {
        public int jobId { get; set; }
        public int engineClientId { get; set; }
        public bool completed { get; set; }
    }

    public class WorkflowDbContext : IWorkflowDbContext
    {
        public int canPerformWorkFlowFileUpload(int userId, int workflowId, int clientId, int jobId, ref int jobIdBelongsToWfEngine, ref int jobIdCompletedOrNotExist)
        {
            var workflow = CommServ.Instance.Data<List<WorkflowRecord>>("workflows").FirstOrDefault(w => w.workflowId == workflowId);
            if (workflow == null || !workflow.uploadUserIds.Contains(userId))
            {
                return 0;
            }
            var job = CommServ.Instance.Data<List<WorkflowJobRecord>>("workflowJobs").FirstOrDefault(j => j.jobId == jobId);
            jobIdBelongsToWfEngine = workflow.engineClientId == clientId && (jobId <= 0 || job?.engineClientId == clientId) ? 1 : 0;
            jobIdCompletedOrNotExist = job != null && !job.completed ? 1 : 0;
            return 1;
        }
    }
}
