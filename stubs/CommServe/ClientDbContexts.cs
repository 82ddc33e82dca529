// Stand-in for the CommServe database's client procedures (host): clients, their subclients and
// agents, stored credentials, client view rights, client group quotas, virtualization instance
// properties, MongoDB clients, snap arrays and the impersonation account, read from
// commserve.json's "clientDb"; what the procedures write (client properties, client credentials,
// MongoDB statuses, snap array associations, search index entries) is held in this process.
// Also the impersonation account's look-up (IDADataContext).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    public class ClientRecord
    {
        public int clientId { get; set; }
        public string clientName { get; set; }
        public string displayName { get; set; }
        public string hostName { get; set; }
        public int instanceId { get; set; }
        public bool needsCriticalUpdate { get; set; }
        public List<int> applicationIds { get; set; } = new List<int>();
        public string userName { get; set; }
        public string password { get; set; }
        public bool azureADMemberServer { get; set; }

        public CvEntitiesMsg.ClientEntity ToEntity()
        {
            return new CvEntitiesMsg.ClientEntity { clientId = clientId, clientName = clientName, displayName = displayName, hostName = hostName };
        }
    }

    public class CredentialRecord
    {
        public int credentialId { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        public string credInfoXML { get; set; }
        public List<int> userIds { get; set; } = new List<int>();
    }

    public class MongoClientRecord
    {
        public int clientId { get; set; }
        public string clientName { get; set; }
        public string displayName { get; set; }
        public string connectionString { get; set; }
    }

    public class ADContentRecord
    {
        public int clientId { get; set; }
        public string path { get; set; }
        public string name { get; set; }
    }

    public class ClientDbData
    {
        public List<ADContentRecord> adContent { get; set; } = new List<ADContentRecord>();
        public List<ClientRecord> clients { get; set; } = new List<ClientRecord>();
        public List<CvEntitiesMsg.SubClientEntity> subclients { get; set; } = new List<CvEntitiesMsg.SubClientEntity>();
        public List<CredentialRecord> credentials { get; set; } = new List<CredentialRecord>();
        public List<int> adminUsers { get; set; } = new List<int>();
        public Dictionary<int, List<int>> clientView { get; set; } = new Dictionary<int, List<int>>();
        public Dictionary<int, long> groupQuota { get; set; } = new Dictionary<int, long>();
        public Dictionary<int, List<VSInstanceProperty>> vsInstanceProperties { get; set; } = new Dictionary<int, List<VSInstanceProperty>>();
        public List<MongoClientRecord> mongoClients { get; set; } = new List<MongoClientRecord>();
        public List<int> snapArrays { get; set; } = new List<int>();
        public List<AppMsg.LapTopClientInfo> flaClients { get; set; } = new List<AppMsg.LapTopClientInfo>();
        public CvEntitiesMsg.UserEntity impersonation { get; set; }
        public string impersonationPassword { get; set; }

        public static ClientDbData Instance { get; } = CommServ.Instance.Data<ClientDbData>("clientDb") ?? new ClientDbData();

        public ClientRecord Client(int clientId)
        {
            return clients.FirstOrDefault(c => c.clientId == clientId);
        }
    }

    public partial class LaptopClientDbContext
    {
        /// <summary>The client properties written, in order.</summary>
        public static List<(int clientId, string name, string value)> ClientPropertiesWritten { get; } = new List<(int, string, string)>();

        private static ClientDbData Db => ClientDbData.Instance;

        public CvEntitiesMsg.SubClientEntity GetSubclientEntity(int clientId, int applicationId)
        {
            return Db.subclients.FirstOrDefault(s => s.clientId == clientId && s.applicationId == applicationId);
        }

        public bool DoesClientNeedCriticalUpdate(int clientId)
        {
            return Db.Client(clientId)?.needsCriticalUpdate ?? false;
        }

        public int GetInstance(int serverId)
        {
            return Db.Client(serverId)?.instanceId ?? 0;
        }

        /// <summary>
        /// Changes the account the client runs under; the current password (both passwords come
        /// encrypted for storage) must be the stored one.
        /// </summary>
        public CVGuiMsg.GenericResp SetUserCredentialsForClient(int userId, int clientId, string userName, string currentPassword, string newPassword)
        {
            var client = Db.Client(clientId);
            if (client == null)
            {
                return new CVGuiMsg.GenericResp { errorCode = 1, errorMessage = $"Client [{clientId}] not found." };
            }
            lock (client)
            {
                if (client.password != null && Decrypt(currentPassword) != client.password)
                {
                    return new CVGuiMsg.GenericResp { errorCode = 2, errorMessage = "The current password is not correct." };
                }
                client.userName = userName;
                client.password = Decrypt(newPassword);
            }
            return new CVGuiMsg.GenericResp { errorCode = 0, errorMessage = string.Empty };
        }

        private static string Decrypt(string encrypted)
        {
            var plain = new StringBuilder(1024);
            int size = plain.Capacity;
            return QSDKApiCsWrapper.QSDKApi.QsdkApiWrapper.QDecryptPasswordAnsi(encrypted, plain, ref size) == 0 ? plain.ToString() : null;
        }

        public AppMsg.GetClientsForIPAddressResponse FetchClientsForIPAddressesFromDB(AppMsg.GetClientsForIPAddressRequest request)
        {
            var addresses = request?.ipAddress ?? new List<string>();
            return new AppMsg.GetClientsForIPAddressResponse { clients = Db.clients.Where(c => c.hostName != null && addresses.Contains(c.hostName)).Select(c => c.ToEntity()).ToList() };
        }

        public void InsertClientProperties(int clientId, int isPIT, long createdTime, string attrName, int attrType, string attrValue)
        {
            lock (ClientPropertiesWritten)
            {
                ClientPropertiesWritten.Add((clientId, attrName, attrValue));
            }
        }

        /// <summary>The clients, other than the source, that have the agent the restore is of.</summary>
        public ApiMsg.GetClientsForRestoreResponse GetDestinationsToRestore(int userId, int clientId, int appId, int flag, string instanceName, int instanceId)
        {
            if (Db.Client(clientId) == null)
            {
                throw new InvalidOperationException($"Client [{clientId}] not found.");
            }
            return new ApiMsg.GetClientsForRestoreResponse { clients = Db.clients.Where(c => c.clientId != clientId && c.applicationIds.Contains(appId)).Select(c => c.ToEntity()).ToList() };
        }

        /// <summary>The quota the group's clients consume; -1 when quota is not on for the group.</summary>
        public long GetClientGroupQuota(int clientGroupId, int userId, int localeId)
        {
            return Db.groupQuota.TryGetValue(clientGroupId, out long quota) ? quota : -1;
        }
    }

    public partial class CVIDAEntityDbContext
    {
        /// <summary>The file level archive clients of the request's user (all of them without one).</summary>
        public AppMsg.LapTopClientLstResp GetFLAClientList(AppMsg.LapTopClientListReq req)
        {
            var clients = ClientDbData.Instance.flaClients.Where(c => req?.user == null || c.owners?.Any(o => o.userId == req.user.userId) == true).ToList();
            return new AppMsg.LapTopClientLstResp { clientsFileSystem = clients, filterQueryCount = clients.Count };
        }

        public AppMsg.AppGetADClientsResp AppGetADClients(int userId, int appTypeId)
        {
            return new AppMsg.AppGetADClientsResp { clients = ClientDbData.Instance.clients.Where(c => c.applicationIds.Contains(appTypeId)).Select(c => c.ToEntity()).ToList() };
        }

        public AppMsg.GetAzureADMemberServersResponse AppGetAzureADMemberServers(int userId)
        {
            return new AppMsg.GetAzureADMemberServersResponse { memberServers = ClientDbData.Instance.clients.Where(c => c.azureADMemberServer).Select(c => c.ToEntity()).ToList() };
        }
    }

    public partial class CommServeRESTApiDBContext
    {
        /// <summary>The search index entries inserted, in order.</summary>
        public static List<(int userId, int entityType, int entityId)> SearchEntities { get; } = new List<(int, int, int)>();

        public void cvEntitySearchInsertSearchEntity(int userId, int entityType, int entityId)
        {
            lock (SearchEntities)
            {
                SearchEntities.Add((userId, entityType, entityId));
            }
        }
    }

    public partial class AuthDbContext : ICVAuthDbContext
    {
        /// <summary>The stored credential, for a user the credential is shared with.</summary>
        public bool GetAssocToCMCredentials(int credentialId, int userId, int sessionUserId, out string userName, out string password, out string credInfoXML)
        {
            var credential = ClientDbData.Instance.credentials.FirstOrDefault(c => c.credentialId == credentialId
                && (c.userIds.Contains(userId) || c.userIds.Contains(sessionUserId)));
            userName = credential?.userName;
            password = credential?.password;
            credInfoXML = credential?.credInfoXML;
            return credential != null;
        }

        /// <summary>Administrators hold every capability; other users view the clients listed for them.</summary>
        public bool UserHasCapabilitiesOnEntity(int userId, CvEntitiesMsg.EntityType entityType, int entityId, Capabilities[] capabilities, bool all)
        {
            var db = ClientDbData.Instance;
            return db.adminUsers.Contains(userId)
                || (entityType == CvEntitiesMsg.EntityType.Client && capabilities.All(c => c == Capabilities.ClientView)
                    && db.clientView.TryGetValue(userId, out var clientIds) && clientIds.Contains(entityId));
        }
    }

    public partial class VirtualizationDbContext : IVirtualizationDbContext
    {
        public List<VSInstanceProperty> GetVSInstanceProperties(int instanceId)
        {
            return ClientDbData.Instance.vsInstanceProperties.TryGetValue(instanceId, out var properties) ? properties : null;
        }
    }

    public class MongoDBContext : ICVMongoDBContext
    {
        /// <summary>The connection status last set for each client.</summary>
        public static ConcurrentDictionary<int, int> Statuses { get; } = new ConcurrentDictionary<int, int>();

        public List<CvEntitiesMsg.GenericEntity> GetMongoDBClientList(int userId)
        {
            return ClientDbData.Instance.mongoClients.Select(m => new CvEntitiesMsg.GenericEntity { clientId = m.clientId, clientName = m.clientName, displayName = m.displayName }).ToList();
        }

        public string GetMongoDBConnectionString(int clientId, int appId, int checkInfra)
        {
            return ClientDbData.Instance.mongoClients.FirstOrDefault(m => m.clientId == clientId)?.connectionString;
        }

        public bool SetMongoDBConnectionStatus(int clientId, int status)
        {
            if (ClientDbData.Instance.mongoClients.All(m => m.clientId != clientId))
            {
                return false;
            }
            Statuses[clientId] = status;
            return true;
        }
    }

    public class IntelliSnapDbContext : IIntelliSnapDbContext
    {
        /// <summary>The snap array each client is associated with.</summary>
        public static ConcurrentDictionary<int, int> ArrayOfClient { get; } = new ConcurrentDictionary<int, int>();

        public void ExecuteAppSetArrayAssociationToClient(string requestXml, int userId, ref SqlParameter responseXml, ref SqlParameter clientIds, ref SqlParameter errorCode, ref SqlParameter errorMessage)
        {
            var request = (ApiMsg.UpdateClientAssociationToSnapPlan)XmlManagedMsg.XMLDecoder.ReadXml(requestXml, new ApiMsg.UpdateClientAssociationToSnapPlan());
            var clients = request.clients ?? new List<CvEntitiesMsg.ClientEntity>();
            int code = (int)ErrorCodes.ReturnValueSuccess_NO_MSG;
            string message = string.Empty;
            if (request.opType != AppMsg.ListOperationType.LOPT_REMOVE && !ClientDbData.Instance.snapArrays.Contains(request.arrayId))
            {
                code = (int)ErrorCodes.ReturnValueFailure_SEE_MSG;
                message = $"Array [{request.arrayId}] not found.";
            }
            else if (clients.FirstOrDefault(c => ClientDbData.Instance.Client(c.clientId) == null) is CvEntitiesMsg.ClientEntity unknown)
            {
                code = (int)ErrorCodes.ReturnValueFailure_SEE_MSG;
                message = $"Client [{unknown.clientId}] not found.";
            }
            else
            {
                foreach (var client in clients)
                {
                    if (request.opType == AppMsg.ListOperationType.LOPT_REMOVE)
                    {
                        ArrayOfClient.TryRemove(client.clientId, out _);
                    }
                    else
                    {
                        ArrayOfClient[client.clientId] = request.arrayId;
                    }
                }
            }
            responseXml.Value = XmlManagedMsg.XMLEncoder.encode(new CVGuiMsg.GenericResp { errorCode = code, errorMessage = message });
            clientIds.Value = string.Join(",", clients.Select(c => c.clientId));
            errorCode.Value = code;
            errorMessage.Value = message;
        }

        /// <summary>The subclients of the clients, of the request's agents unless it takes all.</summary>
        public List<int> GetApplicableSubclientsForAssociation(ApiMsg.UpdateClientAssociationToSnapPlan request, string clientIds)
        {
            var ids = (clientIds ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            return ClientDbData.Instance.subclients
                .Where(s => ids.Contains(s.clientId) && (request.includeAllAppTypes || request.appIds == null || request.appIds.Contains(s.applicationId)))
                .Select(s => s.subclientId).ToList();
        }
    }
}

namespace GALLANIX.WebServer.Services
{
    /// <summary>Stand-in for the CommServe database's agent data access: the impersonation account.</summary>
    public static class IDADataContext
    {
        public static void GetElteraImpersonationCredentials(ref string userName, ref string password)
        {
            var db = GALLANIX.WebServer.CommServe.ClientDbData.Instance;
            if (db.impersonation != null)
            {
                userName = db.impersonation.userName;
                password = db.impersonationPassword;
            }
        }
    }
}
