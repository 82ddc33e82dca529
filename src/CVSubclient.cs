namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Subclients of the CommServe.
    /// </summary>
    public partial class CVSubclient : CVWebHandlerBase
    {
        /// <summary>
        /// Has the CommServe create a subclient; the answer's entity names the new subclient.
        /// </summary>
        public AppMsg.CreateSubClientResponse CreateSubclient(AppMsg.CreateSubClientRequest req)
        {
            return ProcessMessage<AppMsg.CreateSubClientResponse>(req, true, -1, -1, nameof(CreateSubclient));
        }

        /// <summary>
        /// Has the CommServe change a subclient's properties (its content and filters) as the user
        /// given.
        /// </summary>
        public AppMsg.UpdateSubClientPropertiesResponse SetSubclientProperties(AppMsg.UpdateSubClientPropertiesRequest req, int userId, int localeId)
        {
            return ProcessMessage<AppMsg.UpdateSubClientPropertiesResponse>(req, false, userId, localeId, nameof(SetSubclientProperties));
        }
    }
}
