/*
 * Agent-entity procedures of the CommServe database, served through the container by
 * CVIDAEntityDbContext. Results arrive in three shapes: returned messages or values, tuples
 * pairing a numeric code with text, and ref parameters the call fills in.
 */
using System.Collections.Generic;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's procedures for agent (iDA) entities.
    /// </summary>
    public interface ICVIDAEntityDbContext
    {
        (int, string) AppWebEditPendingFileSet(ApiMsg.EdgeWebEditFileInfo fileInfo);
        (ApiMsg.EdgeWebEditFileInfo, int, string) AppWebEditPendingFileGet(int userId);
        AppMsg.GetAgentsListRes GetAgentsList(AppMsg.GetAgentsListReq req);
        CVGuiMsg.SLA_Entity RptGetSLAByVSAWrapper(int userId, int appId, int clientId);
        CVGuiMsg.SLA_Entity RptGetSLAByDBAgentWrapper(int userId, int appId);
        AppMsg.LapTopClientLstResp GetFLAClientList(AppMsg.LapTopClientListReq req);
        AppMsg.AppGetADClientsResp AppGetADClients(int userId, int appTypeId);
        AppMsg.GetAzureADMemberServersResponse AppGetAzureADMemberServers(int userId);
        /// <summary>
        /// Returns an int and hands the server's details back through the ref parameters, so
        /// callers pass variables they read after the call.
        /// </summary>
        int AppGetVSPseudoClientServerInfo(int clientId, string clientName, ref int? instanceId, ref int? serverType, ref string serverName, ref string userName, ref string password);
        AppMsg.MemberServers GetVirtualServerProxies(int clientId);
        List<CvEntitiesMsg.ClientEntity> GetClientGroupMembers(int clientGroupId);
        string GetClientHostName(int clientId);
        void PopulateVirtualServerProperties(int clientId, EVGuiMsg.GetVirtualMachineDestinationsReq req);
        /// <summary>
        /// These three hand their result back through the caller's ref argument rather than a
        /// return value.
        /// </summary>
        void GetVendors(ref StorageProvisioningMsg.MMSProvInfo vendorInfo);
        void GetVolumes(ref StorageProvisioningMsg.MMSProvStoragePoolInfo storagePoolInfo);
        void GetVMSubclientId(string vmGuid, ref CvEntitiesMsg.SubClientEntity subclientEntity);
        CvEntitiesMsg.VMSubClientEntity GetVMSubclientContent(int subclientId, int contentType);
        int GetClientId(int subclientId);
        bool IsSubclientCreationAllowed(AppMsg.CreateSubClientRequest request);
    }
}
