namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's user procedures.
    /// </summary>
    public interface ICVUsersDbContext
    {
        string GetUserFullName(int userId);
    }
}
