namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's procedures for agent (iDA) entities.
    /// </summary>
    public interface ICVIDAEntityDbContext
    {
        (int, string) AppWebEditPendingFileSet(ApiMsg.EdgeWebEditFileInfo fileInfo);
        (ApiMsg.EdgeWebEditFileInfo, int, string) AppWebEditPendingFileGet(int userId);
    }
}
