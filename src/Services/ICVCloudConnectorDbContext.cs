namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's commcell details for the cloud registration.
    /// </summary>
    public interface ICVCloudConnectorDbContext
    {
        bool GetCommCellInfoForRegistration(int commCellId, out string commCellGuid, out string commCellInfo, out int installTime, out int majorBrandId, out int miniBrandId);
    }
}
