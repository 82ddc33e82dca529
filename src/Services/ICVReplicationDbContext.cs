/*
 * Declares the CommServe database calls for replication groups: access and existence checks,
 * writing group tables, credentials and properties, reading details and lists,
 * continuous-replication pairs, failover XML and recovery options. Several calls take their input
 * as an XML string, and several hand extra results back through ref arguments besides the return
 * value.
 */
using System.Collections.Generic;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's replication group procedures.
    /// </summary>
    public interface ICVReplicationDbContext
    {
        bool replicationGroupSecurityCheck(int userId);
        ApiMsg.GenericResp checkIfReplicationGroupExists(string replicationGroupName, int userId, int localeId);
        int getBackupset(int clientId);
        AppMsg.GenericResp cleanupIncompleteReplicationGroups();
        int flipUserIdForPlanAssocEntities(int fromUserId, int toUserId, int planId);
        /// <summary>
        /// replicationGroupId is a ref argument, so the implementation can write a group id back
        /// into the caller's variable; the caller must pass an assigned int.
        /// </summary>
        AppMsg.GenericEntityResponse updateReplicationGroupTables(ref int replicationGroupId, int taskId, string replicationMask, string replicationGroupName, int planId, int operation);
        AppMsg.GenericResp setCredentialForReplicationGroup(int replicationGroupId, int operation, string userName, string encryptedPassword, int credentialId, int userId);
        /// <summary>
        /// Besides the returned id list, the replication type and the group name come back through
        /// the two ref arguments.
        /// </summary>
        List<int> getReplicationGroupAssocId(int replicationGroupId, ref TMMsgMsg.ReplicationType replicationType, ref string replicationGroupName);
        int getReplicationGroupPlan(int replicationGroupId);
        ApiMsg.GetReplicationGroupResp getReplicationGroupDetails(int replicationGroupId, int userId, int localeId);
        TMMsgMsg.ReplicationGroupListResp getReplicationGroupList(int userId, int localeId);
        int getReplicationGroupType(int replicationGroupId);
        int getReplicationGroupDestinationVendor(int replicationGroupId);
        TMMsgMsg.TaskInfo getBlrPairTaskInfo(int replicationGroupId);
        AppMsg.GenericResp deleteContinuousReplicationPairs(string deletePairsXml, int replicationGroupId, int userId, int localeId);
        int getBlrSubclientId(int pairId);
        AppMsg.GenericResp setReplicationGroupProp(int replicationGroupId, string propName, int propType, string propValue);
        /// <summary>
        /// errorCode and errorMessage are ref arguments, so a failure can be reported alongside the
        /// returned object; the continuous-replication variant below works the same way.
        /// </summary>
        TMMsgMsg.DRReplicationInfo getXmlForPeriodRepGroupFailover(int replicationGroupId, ref int errorCode, ref string errorMessage);
        TMMsgMsg.BlockLevelOperation getXmlForContRepGroupFailover(int replicationGroupId, int operation, int recoveryPointTime, ref int errorCode, ref string errorMessage);
        TMMsgMsg.TaskOperationReq getAssociatedTasksForReplicationGroup(string replicationGroupsXml);
        BlockReplicationMsg.GetBlockReplicationInfoResp getContinuousReplicationPairs(string replicationGroupsXml, int localeId, int userId);
        TMMsgMsg.TaskInfo GetTaskInfoXMLForContinuousReplGrpBLRPair(int pairId);
        AppMsg.GenericResp UpdateReplicationRecoveryOptions(string taskInfoXml, int userId, int localeId);
    }
}
