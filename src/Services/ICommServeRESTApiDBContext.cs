namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's REST API procedures.
    /// </summary>
    public interface ICommServeRESTApiDBContext
    {
        AppMsg.EntityDetails GetNameIdEntity(int entityType, int userId, string whereClause);
        void cvEntitySearchInsertSearchEntity(int userId, int entityType, int entityId);
    }
}
