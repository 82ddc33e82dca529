// Stand-in for the CommServe database's virtualization procedures (host): hypervisor pseudo
// clients with their proxies and credentials, client groups, VM groups and their content, the
// storage provisioning vendors and volumes, and continuous replication boot information, read from
// commserve.json's "virtualization"; what the procedures write (VM groups, boot information) is
// held in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    /// <summary>
    /// Loads the "virtualization" data once into a static instance, or an empty one when that data
    /// is absent, and answers the partial database contexts from it. A pseudo client is matched by
    /// id, or by case-insensitive name only when the id is 0 or less. Capability and permission
    /// checks ignore the capability and permission asked for, and pass for administrators or the
    /// hypervisor's listed users. Subclient content is returned as a JSON round-trip copy, so
    /// callers never change the stored tree. Boot records are read newest first and replaced per
    /// pair under a lock on their list.
    /// </summary>
    public class PseudoClientRecord
    {
        public int clientId { get; set; }
        public string clientName { get; set; }
        public int instanceId { get; set; }
        public int serverType { get; set; }
        public string serverName { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        public List<CvEntitiesMsg.GenericEntity> proxies { get; set; } = new List<CvEntitiesMsg.GenericEntity>();
        /// <summary>Users allowed to browse and administer the hypervisor (administrators always are).</summary>
        public List<int> users { get; set; } = new List<int>();
        /// <summary>Only one VM group (collection) may be created for this hypervisor.</summary>
        public bool singleCollection { get; set; }
    }

    public class VMGroupRecord
    {
        public int subclientId { get; set; }
        public string subclientName { get; set; }
        public int clientId { get; set; }
        public string clientName { get; set; }
        public int planId { get; set; }
        public CvEntitiesMsg.VMSubClientEntity content { get; set; }
        public CvEntitiesMsg.VMSubClientEntity filter { get; set; }
        public List<string> vmGuids { get; set; } = new List<string>();
    }

    public class VirtualizationData
    {
        public List<PseudoClientRecord> pseudoClients { get; set; } = new List<PseudoClientRecord>();
        public Dictionary<int, List<CvEntitiesMsg.ClientEntity>> clientGroups { get; set; } = new Dictionary<int, List<CvEntitiesMsg.ClientEntity>>();
        public List<VMGroupRecord> vmGroups { get; set; } = new List<VMGroupRecord>();
        public List<StorageProvisioningMsg.MMSProvLUNInfo> storageVendors { get; set; } = new List<StorageProvisioningMsg.MMSProvLUNInfo>();
        public List<StorageProvisioningMsg.MMSProvVolume> storageVolumes { get; set; } = new List<StorageProvisioningMsg.MMSProvVolume>();
        public List<BlockReplicationMsg.BootInfo> bootInfo { get; set; } = new List<BlockReplicationMsg.BootInfo>();
        public Dictionary<int, string> userFullNames { get; set; } = new Dictionary<int, string>();
        public int adminUserId { get; set; } = 1;

        public static VirtualizationData Instance { get; } = CommServ.Instance.Data<VirtualizationData>("virtualization") ?? new VirtualizationData();

        public PseudoClientRecord PseudoClient(int clientId, string clientName = "")
        {
            return pseudoClients.FirstOrDefault(p => p.clientId == clientId || (clientId <= 0 && !string.IsNullOrEmpty(clientName) && string.Equals(p.clientName, clientName, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>Administrators, and the users listed for the hypervisor, may act on it.</summary>
        public bool MayUse(int userId, int clientId)
        {
            return ClientDbData.Instance.adminUsers.Contains(userId) || (PseudoClient(clientId)?.users.Contains(userId) ?? false);
        }
    }

    public partial class CVIDAEntityDbContext
    {
        private static VirtualizationData Vs => VirtualizationData.Instance;

        /// <summary>
        /// The pseudo client's id, instance, server type, server, backup account and stored
        /// (encrypted) password; 0 when there is no such pseudo client.
        /// </summary>
        public int AppGetVSPseudoClientServerInfo(int clientId, string clientName, ref int? instanceId, ref int? serverType, ref string serverName, ref string userName, ref string password)
        {
            var pseudoClient = Vs.PseudoClient(clientId, clientName);
            if (pseudoClient == null)
            {
                return 0;
            }
            instanceId = pseudoClient.instanceId;
            serverType = pseudoClient.serverType;
            serverName = pseudoClient.serverName;
            userName = pseudoClient.userName;
            password = pseudoClient.password;
            return pseudoClient.clientId;
        }

        public AppMsg.MemberServers GetVirtualServerProxies(int clientId)
        {
            var pseudoClient = Vs.PseudoClient(clientId);
            return pseudoClient == null ? null : new AppMsg.MemberServers
            {
                memberServers = pseudoClient.proxies.Select(p => new AppMsg.MemberServer { client = p }).ToList()
            };
        }

        public List<CvEntitiesMsg.ClientEntity> GetClientGroupMembers(int clientGroupId)
        {
            return Vs.clientGroups.TryGetValue(clientGroupId, out var members) ? members : null;
        }

        public string GetClientHostName(int clientId)
        {
            return ClientDbData.Instance.Client(clientId)?.hostName;
        }

        /// <summary>The pseudo client's instance, for the destination browse.</summary>
        public void PopulateVirtualServerProperties(int clientId, EVGuiMsg.GetVirtualMachineDestinationsReq req)
        {
            var pseudoClient = Vs.PseudoClient(clientId);
            req.instanceEntity ??= new CvEntitiesMsg.InstanceEntity();
            req.instanceEntity.clientId = clientId;
            req.instanceEntity.instanceId = pseudoClient?.instanceId ?? 0;
        }

        public void GetVendors(ref StorageProvisioningMsg.MMSProvInfo vendorInfo)
        {
            var userId = vendorInfo?.lunList?.FirstOrDefault()?.user?.userId ?? 0;
            vendorInfo = new StorageProvisioningMsg.MMSProvInfo
            {
                lunList = Vs.storageVendors.Select(v => new StorageProvisioningMsg.MMSProvLUNInfo { vendorId = v.vendorId, vendorName = v.vendorName, user = new CvEntitiesMsg.UserEntity { userId = userId } }).ToList()
            };
        }

        public void GetVolumes(ref StorageProvisioningMsg.MMSProvStoragePoolInfo storagePoolInfo)
        {
            storagePoolInfo.volumes = Vs.storageVolumes.ToList();
        }

        /// <summary>The VM group whose content holds the VM; null when none does.</summary>
        public void GetVMSubclientId(string vmGuid, ref CvEntitiesMsg.SubClientEntity subclientEntity)
        {
            var group = Vs.vmGroups.FirstOrDefault(g => g.vmGuids.Contains(vmGuid, StringComparer.OrdinalIgnoreCase));
            subclientEntity = group == null ? null : new CvEntitiesMsg.SubClientEntity
            {
                subclientId = group.subclientId,
                subclientName = group.subclientName,
                clientId = group.clientId,
                clientName = group.clientName,
                applicationId = 106
            };
        }

        /// <summary>The VM group's content (1) or filter (2) tree.</summary>
        public CvEntitiesMsg.VMSubClientEntity GetVMSubclientContent(int subclientId, int contentType)
        {
            var group = Vs.vmGroups.FirstOrDefault(g => g.subclientId == subclientId);
            var tree = contentType == 2 ? group?.filter : group?.content;
            return tree == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<CvEntitiesMsg.VMSubClientEntity>(Newtonsoft.Json.JsonConvert.SerializeObject(tree));
        }

        /// <summary>The client a subclient belongs to; 0 when unknown.</summary>
        public int GetClientId(int subclientId)
        {
            return Vs.vmGroups.FirstOrDefault(g => g.subclientId == subclientId)?.clientId
                ?? ClientDbData.Instance.subclients.FirstOrDefault(s => s.subclientId == subclientId)?.clientId ?? 0;
        }

        /// <summary>False when the hypervisor allows one collection and already has a VM group.</summary>
        public bool IsSubclientCreationAllowed(AppMsg.CreateSubClientRequest request)
        {
            var entity = request?.subClientProperties?.subClientEntity;
            var pseudoClient = Vs.PseudoClient(entity?.clientId ?? 0, entity?.clientName);
            return pseudoClient == null || !pseudoClient.singleCollection || Vs.vmGroups.All(g => g.clientId != pseudoClient.clientId);
        }
    }

    public partial class AuthDbContext
    {
        public bool UserHasCapabilityOnClient(int userId, int clientId, Capabilities capability)
        {
            return VirtualizationData.Instance.MayUse(userId, clientId);
        }

        public bool UserHasPermissionOnEntity(int userId, CvEntitiesMsg.EntityType entityType, int entityId, RolesMsg.PermissionType permission, int clientId)
        {
            return VirtualizationData.Instance.MayUse(userId, entityId != 0 ? entityId : clientId);
        }

        public int GetAdminUserId()
        {
            return VirtualizationData.Instance.adminUserId;
        }
    }

    public partial class VirtualizationDbContext
    {
        /// <summary>The pair's boot records of that type (type 0: all), or only the latest one.</summary>
        public BlockReplicationMsg.GetBlockReplicationBootInfoResp GetContinuousReplicationMonitorBootInfo(BlockReplicationMsg.GetBlockReplicationBootInfoReq req)
        {
            List<BlockReplicationMsg.BootInfo> records;
            lock (VirtualizationData.Instance.bootInfo)
            {
                records = VirtualizationData.Instance.bootInfo.Where(b => b.pairId == req.pairId).OrderByDescending(b => b.recoveryPointTime).ToList();
            }
            return new BlockReplicationMsg.GetBlockReplicationBootInfoResp { bootInfo = req.getLatest ? records.Take(1).ToList() : records };
        }

        /// <summary>Replaces the pair's boot records.</summary>
        public AppMsg.GenericResp UpdateContinuousReplicationMonitorBootInfo(BlockReplicationMsg.SetBlockReplicationBootInfoReq req)
        {
            if (req.pairId <= 0)
            {
                return new AppMsg.GenericResp { errorCode = 2, errorMessage = "Invalid replication pair id." };
            }
            lock (VirtualizationData.Instance.bootInfo)
            {
                VirtualizationData.Instance.bootInfo.RemoveAll(b => b.pairId == req.pairId);
                foreach (var boot in req.bootInfo ?? new List<BlockReplicationMsg.BootInfo>())
                {
                    boot.pairId = req.pairId;
                    VirtualizationData.Instance.bootInfo.Add(boot);
                }
            }
            return new AppMsg.GenericResp { errorCode = 0 };
        }
    }

    public partial class EdgePlanDbContext
    {
        /// <summary>The plan a subclient is associated with; 0 when none.</summary>
        public int AppGetSubclientPlan(int subclientId)
        {
            return VirtualizationData.Instance.vmGroups.FirstOrDefault(g => g.subclientId == subclientId)?.planId ?? 0;
        }
    }

    public partial class LaptopClientDbContext
    {
        public bool isSubclientNameUnique(string subclientName)
        {
            return ClientDbData.Instance.subclients.All(s => !string.Equals(s.subclientName, subclientName, StringComparison.OrdinalIgnoreCase))
                && VirtualizationData.Instance.vmGroups.All(g => !string.Equals(g.subclientName, subclientName, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class UsersDbContext : ICVUsersDbContext
    {
        public string GetUserFullName(int userId)
        {
            return VirtualizationData.Instance.userFullNames.TryGetValue(userId, out var name) ? name : string.Empty;
        }
    }
}
