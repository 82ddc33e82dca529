using System.Net;
using GALLANIX.WebServer.Services;
using TMMsgMsg;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Tasks (jobs and schedules) sent to the CommServe's task manager.
    /// </summary>
    public class CVWebHandlerTask : CVWebHandlerBase
    {
        /// <summary>
        /// Creates the task as the given user; the answer names the task and the jobs it started.
        /// A refused task is thrown with the CommServe's error.
        /// </summary>
        public CreateTaskResp CreateTask(CreateTaskReq request, int userId, int localeId)
        {
            var resp = CommServRef.HandleMessage(request, typeof(CreateTaskResp), typeof(TMMsgMsg.GenericResp), userId, localeId, nameof(CreateTask));
            _processResponse(resp, nameof(CreateTask));
            if (!(resp.Item2 is CreateTaskResp created))
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, "Task creation gave no task.", null, nameof(CreateTask));
            }
            Logger.Write(Severity.Info, $"Task [{created.taskId}] created with [{created.jobIds?.Count ?? 0}] jobs", nameof(CreateTask));
            return created;
        }

        /// <summary>
        /// The task's details (its task, associations and subtasks) as the user given.
        /// </summary>
        public GetTaskDetailResp GetTaskDetails(SvcGetTaskDetailReq request, int userId, int localeId)
        {
            return ProcessMessage<GetTaskDetailResp>(request, false, userId, localeId, nameof(GetTaskDetails));
        }

        /// <summary>
        /// Has the CommServe run an operation (delete, enable, disable) on the tasks given, as the
        /// user given; its answer carries the error, if any.
        /// </summary>
        public TMMsgMsg.GenericResp PerformOperationReq(TaskOperationReq request, int userId, int localeId)
        {
            return ProcessMessage<TMMsgMsg.GenericResp>(request, false, userId, localeId, nameof(PerformOperationReq));
        }

        /// <summary>
        /// Has the CommServe change a task (its subtasks and their patterns) as the user given.
        /// </summary>
        public TMMsgMsg.GenericResp ModifyTask(TMMsgMsg.ModifyTaskReq req, int userId, int localeId)
        {
            return ProcessMessage<TMMsgMsg.GenericResp>(req, false, userId, localeId, nameof(ModifyTask));
        }
    }
}
