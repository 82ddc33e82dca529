/*
 * Client procedures of the CommServe database that handlers resolve through the service container,
 * where this interface is served by LaptopClientDbContext. Some calls answer with message objects
 * and others with plain values.
 */
namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's client procedures.
    /// </summary>
    public interface ICVClientDbContext
    {
        /// <summary>
        /// Takes its request as an XML string and hands an error code and text back through the
        /// caller's ref variables, which the call can overwrite.
        /// </summary>
        AppMsg.LapTopClientLstResp AppGetDeviceList(string xmlRequest, ref int errorCode, ref string errorString);
        CvEntitiesMsg.SubClientEntity GetSubclientEntity(int clientId, int applicationId);
        bool DoesClientNeedCriticalUpdate(int clientId);
        int GetInstance(int serverId);
        CVGuiMsg.GenericResp SetUserCredentialsForClient(int userId, int clientId, string userName, string currentPassword, string newPassword);
        AppMsg.GetClientsForIPAddressResponse FetchClientsForIPAddressesFromDB(AppMsg.GetClientsForIPAddressRequest request);
        void InsertClientProperties(int clientId, int isPIT, long createdTime, string attrName, int attrType, string attrValue);
        ApiMsg.GetClientsForRestoreResponse GetDestinationsToRestore(int userId, int clientId, int appId, int flag, string instanceName, int instanceId);
        long GetClientGroupQuota(int clientGroupId, int userId, int localeId);
        bool isSubclientNameUnique(string subclientName);
    }
}
