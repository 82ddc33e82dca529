/*
 * Declares the CommServe database calls that list laptop clients, read one device's properties and
 * list laptops activated by a user or group; the list call takes group GUIDs as one string.
 */
namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's laptop procedures.
    /// </summary>
    public interface ILaptopClientDbContext
    {
        AppMsg.LapTopClientLstResp GetClientSummary(AppMsg.LapTopClientListReq req, string userGroupGuids);
        AppMsg.LapTopClientLstResp GetDeviceProperties(int userId, int clientId);
        AppMsg.LaptopActivatedByUserOrUserGroupResp GetActivatedLaptops(int userId, int localeId, AppMsg.LaptopActivatedByUserOrUserGroupReq req);
    }
}
