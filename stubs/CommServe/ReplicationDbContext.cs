// Stand-in for the CommServe database's replication group procedures (host): replication groups
// (periodic, continuous, DR saver) with their plans, tasks, block-level pairs, properties and
// guest credentials, and the backup sets of hypervisors, read from commserve.json's
// "replication"; what the procedures write is held in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;
using Newtonsoft.Json;
using XmlManagedMsg;

namespace GALLANIX.WebServer.CommServe
{
    public class ReplicationCredentialRecord
    {
        public string userName { get; set; }
        public string password { get; set; }
        public int credentialId { get; set; }
    }

    public class ReplicationGroupRecord
    {
        public int replicationGroupId { get; set; }
        public string replicationGroupName { get; set; }
        public TMMsgMsg.ReplicationType type { get; set; }
        public int planId { get; set; }
        public int taskId { get; set; }
        public int ownerId { get; set; }
        public int destinationVendor { get; set; }
        public string replicationMask { get; set; }
        /// <summary>The group's associations: the DR saver task, else the block-level pairs.</summary>
        public List<int> assocIds { get; set; } = new List<int>();
        public List<BlockReplicationMsg.BlockReplicationInfo> pairs { get; set; } = new List<BlockReplicationMsg.BlockReplicationInfo>();
        public Dictionary<int, int> pairSubclients { get; set; } = new Dictionary<int, int>();
        public Dictionary<int, TMMsgMsg.TaskInfo> pairTaskInfo { get; set; } = new Dictionary<int, TMMsgMsg.TaskInfo>();
        public TMMsgMsg.TaskInfo blrTaskInfo { get; set; }
        public TMMsgMsg.DRReplicationInfo failoverInfo { get; set; }
        public int destProxyClientId { get; set; }
        public ReplicationCredentialRecord credential { get; set; }
        public Dictionary<string, string> props { get; set; } = new Dictionary<string, string>();
    }

    public class ReplicationData
    {
        public List<ReplicationGroupRecord> groups { get; set; } = new List<ReplicationGroupRecord>();
        public Dictionary<int, int> backupsets { get; set; } = new Dictionary<int, int>();
        /// <summary>Users (besides administrators) that may create replication groups on any hypervisor.</summary>
        public List<int> replicationUsers { get; set; } = new List<int>();
    }

    public class ReplicationDbContext : ICVReplicationDbContext
    {
        private readonly ReplicationData data = CommServ.Instance.Data<ReplicationData>("replication") ?? new ReplicationData();

        /// <summary>The cleanups asked for, and the ownership moves made (from, to, plan).</summary>
        public int Cleanups { get; private set; }
        public List<(int fromUserId, int toUserId, int planId)> OwnershipMoves { get; } = new List<(int, int, int)>();

        public ReplicationGroupRecord Group(int replicationGroupId)
        {
            lock (data)
            {
                return data.groups.FirstOrDefault(g => g.replicationGroupId == replicationGroupId);
            }
        }

        private ReplicationGroupRecord GroupOfPair(int pairId)
        {
            lock (data)
            {
                return data.groups.FirstOrDefault(g => g.pairs.Any(p => p.id == pairId));
            }
        }

        private static T Copy<T>(T value)
        {
            return value == null ? default : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }

        private static int TypeNumber(TMMsgMsg.ReplicationType type)
        {
            return type == TMMsgMsg.ReplicationType.PERIODIC ? 1 : type == TMMsgMsg.ReplicationType.RT_CONTINUOUS_REPLICATION ? 2 : 0;
        }

        public bool replicationGroupSecurityCheck(int userId)
        {
            return ClientDbData.Instance.adminUsers.Contains(userId) || data.replicationUsers.Contains(userId);
        }

        public ApiMsg.GenericResp checkIfReplicationGroupExists(string replicationGroupName, int userId, int localeId)
        {
            lock (data)
            {
                return data.groups.Any(g => string.Equals(g.replicationGroupName, replicationGroupName, StringComparison.OrdinalIgnoreCase))
                    ? new ApiMsg.GenericResp { errorCode = 1, errorMessage = $"Replication group [{replicationGroupName}] already exists." }
                    : new ApiMsg.GenericResp { errorCode = 0 };
            }
        }

        public int getBackupset(int clientId)
        {
            return data.backupsets.TryGetValue(clientId, out var backupsetId) ? backupsetId : 0;
        }

        /// <summary>Drops groups left without a plan or task by a failed creation.</summary>
        public AppMsg.GenericResp cleanupIncompleteReplicationGroups()
        {
            lock (data)
            {
                Cleanups++;
                data.groups.RemoveAll(g => g.planId == 0 && g.taskId == 0);
            }
            return new AppMsg.GenericResp { errorCode = 0 };
        }

        public int flipUserIdForPlanAssocEntities(int fromUserId, int toUserId, int planId)
        {
            lock (data)
            {
                OwnershipMoves.Add((fromUserId, toUserId, planId));
                foreach (var group in data.groups.Where(g => g.planId == planId && g.ownerId == fromUserId))
                {
                    group.ownerId = toUserId;
                }
            }
            return 0;
        }

        /// <summary>
        /// Operation 1 records a new group (its id comes back in replicationGroupId); operation 2
        /// renames a group (a name taken by another group: error 1), and sets its VM mask and plan
        /// when given. An unknown group is error 2.
        /// </summary>
        public AppMsg.GenericEntityResponse updateReplicationGroupTables(ref int replicationGroupId, int taskId, string replicationMask, string replicationGroupName, int planId, int operation)
        {
            lock (data)
            {
                int id = replicationGroupId;
                if (!string.IsNullOrEmpty(replicationGroupName) && data.groups.Any(g => g.replicationGroupId != id && string.Equals(g.replicationGroupName, replicationGroupName, StringComparison.OrdinalIgnoreCase)))
                {
                    return new AppMsg.GenericEntityResponse { errorCode = 1, errorString = $"Replication group [{replicationGroupName}] already exists." };
                }
                if (operation == 1)
                {
                    var created = new ReplicationGroupRecord
                    {
                        replicationGroupId = data.groups.Select(g => g.replicationGroupId).DefaultIfEmpty(0).Max() + 1,
                        replicationGroupName = replicationGroupName,
                        // A continuous group's mask names its VMs; a periodic group's is empty.
                        type = (replicationMask ?? string.Empty).Contains("advancedRestoreOptions") ? TMMsgMsg.ReplicationType.RT_CONTINUOUS_REPLICATION : TMMsgMsg.ReplicationType.PERIODIC,
                        taskId = taskId,
                        planId = planId,
                        replicationMask = replicationMask
                    };
                    if (taskId != 0)
                    {
                        created.assocIds.Add(taskId);
                    }
                    data.groups.Add(created);
                    replicationGroupId = created.replicationGroupId;
                    return new AppMsg.GenericEntityResponse { errorCode = 0, entity = new CvEntitiesMsg.GenericEntity { entityId = created.replicationGroupId } };
                }
                var group = data.groups.FirstOrDefault(g => g.replicationGroupId == id);
                if (group == null)
                {
                    return new AppMsg.GenericEntityResponse { errorCode = 2, errorString = $"No replication group [{id}]." };
                }
                if (!string.IsNullOrEmpty(replicationGroupName))
                {
                    group.replicationGroupName = replicationGroupName;
                }
                if (!string.IsNullOrEmpty(replicationMask))
                {
                    group.replicationMask = replicationMask;
                }
                if (planId != 0)
                {
                    group.planId = planId;
                }
                return new AppMsg.GenericEntityResponse { errorCode = 0 };
            }
        }

        /// <summary>Operation 1 stores the guest credentials (a user and encrypted password, or a saved credential), 2 removes them.</summary>
        public AppMsg.GenericResp setCredentialForReplicationGroup(int replicationGroupId, int operation, string userName, string encryptedPassword, int credentialId, int userId)
        {
            var group = Group(replicationGroupId);
            if (group == null)
            {
                return new AppMsg.GenericResp { errorCode = 1, errorMessage = $"No replication group [{replicationGroupId}]." };
            }
            group.credential = operation == (int)ApiMsg.CredentialOperationType.CRED_OP_ADD
                ? new ReplicationCredentialRecord { userName = userName, password = encryptedPassword, credentialId = credentialId }
                : null;
            return new AppMsg.GenericResp { errorCode = 0 };
        }

        public List<int> getReplicationGroupAssocId(int replicationGroupId, ref TMMsgMsg.ReplicationType replicationType, ref string replicationGroupName)
        {
            var group = Group(replicationGroupId);
            if (group == null)
            {
                replicationType = TMMsgMsg.ReplicationType.INVALID;
                return new List<int>();
            }
            replicationType = group.type;
            replicationGroupName = group.replicationGroupName;
            return group.assocIds.ToList();
        }

        public int getReplicationGroupPlan(int replicationGroupId)
        {
            return Group(replicationGroupId)?.planId ?? 0;
        }

        public ApiMsg.GetReplicationGroupResp getReplicationGroupDetails(int replicationGroupId, int userId, int localeId)
        {
            var group = Group(replicationGroupId);
            return new ApiMsg.GetReplicationGroupResp
            {
                replicationGroupDetails = group == null ? null : new ApiMsg.ReplicationGroupDetails
                {
                    replicationGroup = new CvEntitiesMsg.ReplicationGroupEntity { replicationGroupId = group.replicationGroupId, replicationGroupName = group.replicationGroupName },
                    type = group.type,
                    siteInfo = group.pairs.Count > 0 ? Copy(group.pairs) : null
                }
            };
        }

        /// <summary>Administrators see every group, other users the groups they own.</summary>
        public TMMsgMsg.ReplicationGroupListResp getReplicationGroupList(int userId, int localeId)
        {
            lock (data)
            {
                bool admin = ClientDbData.Instance.adminUsers.Contains(userId);
                return new TMMsgMsg.ReplicationGroupListResp
                {
                    replicationGroups = data.groups.Where(g => admin || g.ownerId == userId)
                        .Select(g => new CvEntitiesMsg.ReplicationGroupEntity { replicationGroupId = g.replicationGroupId, replicationGroupName = g.replicationGroupName }).ToList()
                };
            }
        }

        public int getReplicationGroupType(int replicationGroupId)
        {
            var group = Group(replicationGroupId);
            return group == null ? 0 : TypeNumber(group.type);
        }

        public int getReplicationGroupDestinationVendor(int replicationGroupId)
        {
            return Group(replicationGroupId)?.destinationVendor ?? 0;
        }

        public TMMsgMsg.TaskInfo getBlrPairTaskInfo(int replicationGroupId)
        {
            return Copy(Group(replicationGroupId)?.blrTaskInfo) ?? new TMMsgMsg.TaskInfo();
        }

        /// <summary>Deletes the listed pairs of the group; a pair the group does not hold is error 1.</summary>
        public AppMsg.GenericResp deleteContinuousReplicationPairs(string deletePairsXml, int replicationGroupId, int userId, int localeId)
        {
            var request = (BlockReplicationMsg.BLRDeletePairsReq)XMLDecoder.ReadXml(deletePairsXml, new BlockReplicationMsg.BLRDeletePairsReq());
            var group = Group(replicationGroupId);
            lock (data)
            {
                var missing = (request.deletePair ?? new List<BlockReplicationMsg.BLRDeletePairReq>()).Where(d => group == null || group.pairs.All(p => p.id != d.pairId)).ToList();
                if (group == null || missing.Any())
                {
                    return new AppMsg.GenericResp { errorCode = 1, errorMessage = $"Replication group [{replicationGroupId}] holds no pair [{string.Join(",", missing.Select(m => m.pairId))}]." };
                }
                foreach (var pair in request.deletePair)
                {
                    group.pairs.RemoveAll(p => p.id == pair.pairId);
                    group.assocIds.Remove(pair.pairId);
                }
            }
            return new AppMsg.GenericResp { errorCode = 0 };
        }

        public int getBlrSubclientId(int pairId)
        {
            var group = GroupOfPair(pairId);
            return group != null && group.pairSubclients.TryGetValue(pairId, out var subclientId) ? subclientId : 0;
        }

        public AppMsg.GenericResp setReplicationGroupProp(int replicationGroupId, string propName, int propType, string propValue)
        {
            var group = Group(replicationGroupId);
            if (group == null)
            {
                return new AppMsg.GenericResp { errorCode = 1, errorMessage = $"No replication group [{replicationGroupId}]." };
            }
            lock (data)
            {
                group.props[propName] = propValue;
            }
            return new AppMsg.GenericResp { errorCode = 0 };
        }

        public TMMsgMsg.DRReplicationInfo getXmlForPeriodRepGroupFailover(int replicationGroupId, ref int errorCode, ref string errorMessage)
        {
            var group = Group(replicationGroupId);
            if (group?.failoverInfo == null)
            {
                errorCode = 1;
                errorMessage = $"No failover information for replication group [{replicationGroupId}].";
                return null;
            }
            return Copy(group.failoverInfo);
        }

        /// <summary>One operation (1 test failover, 2 failover, 3 failback) per pair of the group.</summary>
        public TMMsgMsg.BlockLevelOperation getXmlForContRepGroupFailover(int replicationGroupId, int operation, int recoveryPointTime, ref int errorCode, ref string errorMessage)
        {
            var group = Group(replicationGroupId);
            if (group == null || group.pairs.Count == 0)
            {
                errorCode = 1;
                errorMessage = $"No replication pairs in replication group [{replicationGroupId}].";
                return null;
            }
            return new TMMsgMsg.BlockLevelOperation
            {
                operations = group.pairs.Select(p => new BlockReplicationMsg.BLRVMOpReq
                {
                    appId = group.pairSubclients.TryGetValue(p.id, out var subclientId) ? subclientId : 0,
                    opType = operation,
                    dstProxyClientId = group.destProxyClientId,
                    vmBootInfo = new BlockReplicationMsg.BlrVmOp { blrPairId = p.id }
                }).ToList()
            };
        }

        /// <summary>The periodic groups' tasks among the groups given.</summary>
        public TMMsgMsg.TaskOperationReq getAssociatedTasksForReplicationGroup(string replicationGroupsXml)
        {
            var request = (ApiMsg.ReplicationGroupOperationReq)XMLDecoder.ReadXml(replicationGroupsXml, new ApiMsg.ReplicationGroupOperationReq());
            var tasks = (request.replicationGroups ?? new List<CvEntitiesMsg.ReplicationGroupEntity>())
                .Select(r => Group(r.replicationGroupId)).Where(g => g != null && g.type == TMMsgMsg.ReplicationType.PERIODIC && g.taskId != 0)
                .Select(g => new CvEntitiesMsg.TaskEntity { taskId = (uint)g.taskId }).ToList();
            var taskOperation = new TMMsgMsg.TaskOperationReq();
            if (tasks.Any())
            {
                taskOperation.taskEntities = tasks;
            }
            return taskOperation;
        }

        /// <summary>The pairs of the continuous groups among the groups given.</summary>
        public BlockReplicationMsg.GetBlockReplicationInfoResp getContinuousReplicationPairs(string replicationGroupsXml, int localeId, int userId)
        {
            var request = (ApiMsg.ReplicationGroupOperationReq)XMLDecoder.ReadXml(replicationGroupsXml, new ApiMsg.ReplicationGroupOperationReq());
            var pairs = (request.replicationGroups ?? new List<CvEntitiesMsg.ReplicationGroupEntity>())
                .Select(r => Group(r.replicationGroupId)).Where(g => g != null && g.type == TMMsgMsg.ReplicationType.RT_CONTINUOUS_REPLICATION)
                .SelectMany(g => g.pairs).ToList();
            var resp = new BlockReplicationMsg.GetBlockReplicationInfoResp();
            if (pairs.Any())
            {
                resp.siteInfo = Copy(pairs);
            }
            return resp;
        }

        public TMMsgMsg.TaskInfo GetTaskInfoXMLForContinuousReplGrpBLRPair(int pairId)
        {
            var group = GroupOfPair(pairId);
            return group != null && group.pairTaskInfo.TryGetValue(pairId, out var taskInfo) ? Copy(taskInfo) : null;
        }

        /// <summary>Stores each pair's task information from the XML; a pair no group holds is error 1.</summary>
        public AppMsg.GenericResp UpdateReplicationRecoveryOptions(string taskInfoXml, int userId, int localeId)
        {
            var request = (TMMsgMsg.UpdateReplicationTaskInfoReq)XMLDecoder.ReadXml(taskInfoXml, new TMMsgMsg.UpdateReplicationTaskInfoReq());
            foreach (var pair in request.replicationTaskInfo ?? new List<TMMsgMsg.ReplicationTaskInfo>())
            {
                var group = GroupOfPair(pair.pairId);
                if (group == null)
                {
                    return new AppMsg.GenericResp { errorCode = 1, errorMessage = $"No replication pair [{pair.pairId}]." };
                }
                lock (data)
                {
                    group.pairTaskInfo[pair.pairId] = pair.taskInfo;
                }
            }
            return new AppMsg.GenericResp { errorCode = 0 };
        }
    }
}
