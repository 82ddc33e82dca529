namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's client procedures.
    /// </summary>
    public interface ICVClientDbContext
    {
        AppMsg.LapTopClientLstResp AppGetDeviceList(string xmlRequest, ref int errorCode, ref string errorString);
    }
}
