namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Tasks and schedules of the CommServe.
    /// </summary>
    public partial class CVWebHandlerTask : CVWebHandlerBase
    {
        /// <summary>
        /// Has the CommServe change a task (its subtasks and their patterns) as the user given.
        /// </summary>
        public TMMsgMsg.GenericResp ModifyTask(TMMsgMsg.ModifyTaskReq req, int userId, int localeId)
        {
            return ProcessMessage<TMMsgMsg.GenericResp>(req, false, userId, localeId, nameof(ModifyTask));
        }
    }
}
