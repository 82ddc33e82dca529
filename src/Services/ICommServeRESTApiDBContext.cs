namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's REST API procedures.
    /// </summary>
    public interface ICommServeRESTApiDBContext
    {
        AppMsg.EntityDetails GetNameIdEntity(int entityType, int userId, string whereClause);
    }
}
