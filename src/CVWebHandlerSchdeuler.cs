using TMMsgMsg;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Schedules kept by the CommServe's task manager.
    /// </summary>
    public class CVWebHandlerSchdeuler : CVWebHandlerBase
    {
        /// <summary>
        /// The schedules of one task type ("1" backup, "7" update) set for a DR group.
        /// </summary>
        public GetTaskListResp GetScheduleForDRGroups(string taskType, string drGroupId)
        {
            var req = new GetTaskListReq { taskType = int.Parse(taskType), vAppId = int.Parse(drGroupId) };
            return ProcessMessage<GetTaskListResp>(req, true, -1, -1, nameof(GetScheduleForDRGroups));
        }
    }
}
