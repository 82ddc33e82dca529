/*
 * Carries out replication group operations for a web handler: changing a group's name, VM content,
 * pairs, recovery options and guest credentials; listing groups; running failover and related
 * operations; enabling or disabling groups; store operations; creating continuous groups; and
 * reading DR group details. Most methods fetch an ICVReplicationDbContext through GetService,
 * encode request objects as XML with XMLEncoder, and send messages through ProcessMessage,
 * CommServRef.HandleMessage or CVWebHandlerTask. Service and DB errors are turned into
 * HandlerException, or logged and skipped inside per-pair loops. ModifyReplicationGroup runs its
 * steps in a fixed order (rename, content add or pair delete, recovery options, credentials), and
 * a throw in a later step does not undo the earlier DB or service calls made by this code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using GALLANIX.WebServer.Handlers.Common;
using AppMsg;
using ApiMsg;
using CvEntitiesMsg;
using GALLANIX.WebServer.Services;
using static ApiMsg.DrEntities;
using Newtonsoft.Json.Linq;
using TMMsgMsg;
using System;
using BlockReplicationMsg;
using IdaMsg;
using EVGuiMsg;



namespace GALLANIX.WebServer.Handlers
{
    ///
    /// Replication group related handling
    ///
    public partial class CVWebHandlerVMManagement : CVWebHandlerBase
    {
        ///
        /// Modify replication group name and contents. Edit/delete vm pairs inside replication group
        ///
        /// 
        ///  replicationgroupId of the group to be modified
        /// Object containing group properties to be modified.
        /// 
        public ProcessingInfoBase ModifyReplicationGroup(int replicationGroupId, ModifyReplicationGroupReq req, int LoggedInUserId, int CurrentLocaleId)
		{
            // errorMessage and errorCode carry the detail passed into HandlerException; errorCode
            // is filled only from service responses, otherwise literal codes are used.
            String errorMessage = String.Empty;
            int errorCode = 0;

            // A zero group id or missing group details stops the call before any DB work; req
            // itself must be non-null because its member is read in this check.
            if (replicationGroupId == 0 || req.replicationGroupDetails == null)
            {
                errorMessage = "Invalid replicationgroupId provided";
                throw new HandlerException(HttpStatusCode.InternalServerError, errorMessage);
            }


            // Form a XML with modifications

            if (req.replicationGroupDetails.replicationGroup == null)
                req.replicationGroupDetails.replicationGroup = new ReplicationGroupEntity();
            // The id from the method argument overwrites any id in the body, so the group passed
            // as replicationGroupId is the one every later call modifies.
            req.replicationGroupDetails.replicationGroup.replicationGroupId = replicationGroupId;

            // Response structure for DB query

            ApiMsg.ModifyReplicationGroupResp dbResp = new ApiMsg.ModifyReplicationGroupResp();
            // dbResp only echoes the group id and name back to the caller; its other fields keep
            // their defaults.
            dbResp.replicationGroup = new ReplicationGroupEntity();

            // Call DB Context object. Rename group and delete the vm pairs provide in req

            GALLANIX.WebServer.Services.ICVReplicationDbContext dbContext = GetService<GALLANIX.WebServer.Services.ICVReplicationDbContext>();
            // The empty content string is passed to the rename call, so that call carries only the
            // new name.
            String replicationGroupContent = "";

            AppMsg.GenericEntityResponse dbResponse = new AppMsg.GenericEntityResponse();
            // Presetting errorCode to 0 lets the two checks below pass when no rename call is
            // made.
            dbResponse.errorCode = 0;

            // Only a name different from "" triggers the rename; a null name is also not equal to
            // "", so it still reaches the DB call.
            if (req.replicationGroupDetails.replicationGroup.replicationGroupName != "")
            {
                 // The group id is passed by ref, so the value the DB call leaves in it is what
                 // later calls and the response use; plan 0 and the trailing 2 are sent as
                 // literals, and the later content update passes the same trailing 2.
                 dbResponse = dbContext.updateReplicationGroupTables(ref replicationGroupId, 0, replicationGroupContent, req.replicationGroupDetails.replicationGroup.replicationGroupName, 0, 2);
            }

            // A DB error code of 1 is reported as a duplicate group name with code 1; every other
            // nonzero code becomes a plain internal server error below.
            if(dbResponse.errorCode == 1)
            {
                errorMessage = "Replication group [" + req.replicationGroupDetails.replicationGroup.replicationGroupName + "] already exists";
                throw new HandlerException(HandlerError.Error, (int)dbResponse.errorCode, errorMessage, null, "ModifyReplicationGroup");
            }

            if(dbResponse.errorCode != 0)
            {
                errorMessage = "DB error while modifying replication group";
                throw new HandlerException(HttpStatusCode.InternalServerError, errorMessage);
            }

            // Set dbResp for returning modified group information
            dbResp.replicationGroup.replicationGroupId = replicationGroupId;
            // The name echoed is the requested one, so it is empty when the request carried no
            // name and no rename ran.
            dbResp.replicationGroup.replicationGroupName = req.replicationGroupDetails.replicationGroup.replicationGroupName;

            // *********************
            // *** Add group content - only new vm pairs have been provided
            // *********************

            if (req.replicationGroupDetails.repGroupContentOpType == ReplicationGroupContentOpType.BLOCKLEVEL_ADD)
            {
                // The new TaskInfo is replaced at once by the stored task; client is used only to
                // look up a default subclient.
                TaskInfo dbtask = new TaskInfo();
                CVClient client = new CVClient();
                // Fetch existing task information
                dbtask = dbContext.getBlrPairTaskInfo(replicationGroupId);
                // When associations exist, the first one is switched to the client's default
                // subclient and its name cleared; the configure request below reads
                // associations[0] whether or not this branch ran.
                if (dbtask.isassociationsSet)
                {
                    dbtask.associations[0].subclientId = client.getDefaultSubclient(dbtask.associations[0].clientId );
                    dbtask.associations[0].subclientName = "";
                }
                //replace the content with the new changes
                if (dbtask?.subTasks[0]?.options?.restoreOptions?.virtualServerRstOption?.diskLevelVMRestoreOption.advancedRestoreOptions != null)
                {
                    // The stored task's advanced restore options are replaced outright by the
                    // request's content list, not merged with the existing entries.
                    dbtask.subTasks[0].options.restoreOptions.virtualServerRstOption.diskLevelVMRestoreOption.advancedRestoreOptions = req.replicationGroupDetails.replicationGroupContent;
                }
                // Browse path nodes and file source items are rebuilt only when the stored task
                // already has both; otherwise they keep their stored values.
                if (dbtask?.subTasks[0]?.options?.restoreOptions?.fileOption.sourceItem != null && dbtask?.subTasks[0]?.options.vmBrowsePathNodes != null)
                {
                    // The fresh FileRstOption gets only sourceItem, and it replaces the stored
                    // fileOption whole at the end of this block.
                    FileRstOption fileOption = new FileRstOption();

                    // clear the values and lists
                    dbtask.subTasks[0].options.vmBrowsePathNodes.Clear();

                    // After the clear, a new list is assigned, so the result holds exactly one
                    // node per VM in the request, in request order.
                    dbtask.subTasks[0].options.vmBrowsePathNodes = new List<VMBrowsePathNode>();
                    fileOption.sourceItem = new List<string>();
                    foreach (VMWAdvancedRestoreOptions eachvm in req.replicationGroupDetails.replicationGroupContent)
                    {
                        // Each source item is a backslash followed by the VM guid; a guid "abc"
                        // gives the item "\abc".
                        fileOption.sourceItem.Add(@"\" + eachvm.guid);
                        VMBrowsePathNode vmBrowsePathNode = new VMBrowsePathNode();
                        // The name fills both browsePath and DisplayName, and host, datastore and
                        // resource pool are each written to two fields with the same value.
                        vmBrowsePathNode.browsePath = eachvm.name;
                        vmBrowsePathNode.vmGUID = eachvm.guid;
                        vmBrowsePathNode.vmEsxHost = eachvm.esxHost;
                        vmBrowsePathNode.datastore = eachvm.Datastore;
                        vmBrowsePathNode.resourcePoolPath = eachvm.resourcePoolPath;
                        vmBrowsePathNode.vmDataStore = eachvm.Datastore;
                        vmBrowsePathNode.esxHost = eachvm.esxHost;
                        vmBrowsePathNode.vmeResourcePoolPath = eachvm.resourcePoolPath;
                        vmBrowsePathNode.DisplayName = eachvm.name;
                        dbtask.subTasks[0].options.vmBrowsePathNodes.Add(vmBrowsePathNode);
                    }
                    dbtask.subTasks[0].options.restoreOptions.fileOption = fileOption;
                }

                // Send configure request for subclient to edit subclient
                EVGuiMsg.SetVMBlockLevelReplicationReq configReq = new EVGuiMsg.SetVMBlockLevelReplicationReq();
                // The edit targets the subclient of the first association, which may have just
                // been switched to the client's default subclient.
                configReq.subclientId = dbtask.associations[0].subclientId;
                configReq.opType = EVGuiMsg.SetReplicationOPType.EEDIT_MODIFY;
                AppMsg.SubClientInfo subclient = new AppMsg.SubClientInfo();
                CvEntitiesMsg.SubClientEntity subclientEntity = new CvEntitiesMsg.SubClientEntity();
                // The subclient entity names the backupset taken from the stored task's browse
                // options, with subclientId left at 0.
                subclientEntity.clientId = dbtask.subTasks[0].options.restoreOptions.browseOption.backupset.clientId;
                subclientEntity.subclientId = 0;
                subclientEntity.instanceId = dbtask.subTasks[0].options.restoreOptions.browseOption.backupset.instanceId;
                subclientEntity.applicationId = dbtask.subTasks[0].options.restoreOptions.browseOption.backupset.applicationId;
                subclientEntity.backupsetId = dbtask.subTasks[0].options.restoreOptions.browseOption.backupset.backupsetId;
                subclient.subClientEntity = subclientEntity;
                configReq.subClientProperties = subclient;

                // we need estimatedSize param for call to TS with GetReplicationGroupISAUsagereq request. And it is part of ConfigSubClient response
                configReq.subClientProperties.planEntity = new CvEntitiesMsg.PlanEntity();
                // The plan id read here is sent with the configure request and reused in the DB
                // content update after the service call succeeds.
                int planid = dbContext.getReplicationGroupPlan(replicationGroupId);
                configReq.subClientProperties.planEntity.planId = planid;

                XmlManagedMsg.XMLEncoder taskXmlEncoder = new XmlManagedMsg.XMLEncoder();
                // The whole modified task, with its replaced content and rebuilt browse nodes, is
                // serialized to XML and carried inside the configure request.
                string taskXmlForReplicationGroup = taskXmlEncoder.encodeObject(dbtask as object);
                configReq.blockLevelReplicationTaskXML = taskXmlForReplicationGroup;

                // HandleMessage returns a transport code and a response object; both are checked
                // below.
                var (code, resp) = CommServRef.HandleMessage(configReq, typeof(EVGuiMsg.SetVMBlockLevelReplicationResp), LoggedInUserId, CurrentLocaleId, "ModifyReplicationGroup");
                EVGuiMsg.SetVMBlockLevelReplicationResp configResp = resp as EVGuiMsg.SetVMBlockLevelReplicationResp;

                // A nonzero transport code or a nonzero errorCode in the response counts as
                // failure; a null response with code 0 passes as success.
                if (code != 0 || ((configResp?.errorCode ?? 0) != 0))
                {
                    // When a typed response exists its own code and message are used, with a
                    // fallback text if the message is null; otherwise a generic internal server
                    // error is thrown.
                    if(configResp != null)
                    {
                        errorMessage = configResp.errorMessage;
                        errorCode = configResp.errorCode;
                        throw new HandlerException(HandlerError.Error, errorCode, errorMessage ?? "Unable to add VM pairs to replication group", null, "ModifyReplicationGroup");
                    }
                    errorMessage = "Failed to add vm pairs to replication group";
                    throw new HandlerException(HttpStatusCode.InternalServerError, errorMessage);
                }

                // Go ahead and add vm pairs to the database - add to new replication group after deleting from old one
                TMMsgMsg.DiskLevelVMRestoreOption xmlFragment = new TMMsgMsg.DiskLevelVMRestoreOption();
                // Only the name of each VM is copied into the fragment; guid, host and datastore
                // are not sent to the DB here.
                List<TMMsgMsg.VMWAdvancedRestoreOptions> VmGuids = new List<TMMsgMsg.VMWAdvancedRestoreOptions>();

                foreach (TMMsgMsg.VMWAdvancedRestoreOptions eachvm in req.replicationGroupDetails.replicationGroupContent)
                {
                    TMMsgMsg.VMWAdvancedRestoreOptions eachevm = new TMMsgMsg.VMWAdvancedRestoreOptions();
                    eachevm.name = eachvm.name;
                    VmGuids.Add(eachevm);
                }
                xmlFragment.advancedRestoreOptions = VmGuids;

                // For two requested VMs the encoded fragment holds an advancedRestoreOptions list
                // of two entries that each carry only a name.
                String xmlvmlist = XmlManagedMsg.XMLEncoder.encode(xmlFragment);
                // DB call to add new vm pairs to replication group

                dbResponse = dbContext.updateReplicationGroupTables(ref replicationGroupId,0,xmlvmlist,"", planid, 2);
                // This DB update passes an empty name, so no rename occurs, plus the plan id; by
                // this point the configure request has already been accepted by the service.
                if (dbResponse.errorCode != 0)
                {
                    errorMessage = "DB error while adding vm pairs to replication group";
                    throw new HandlerException(HttpStatusCode.InternalServerError, errorMessage);
                }

            }

            // *********************
            // *** Delete group content - only new vm pairs have been provided
            // *********************
            if (req.replicationGroupDetails.repGroupContentOpType == ReplicationGroupContentOpType.BLOCKLEVEL_DEL)
            {
                // Pairs are deleted only when siteInfo is set; a BLOCKLEVEL_DEL request without
                // siteInfo changes nothing in this block.
                if(req.replicationGroupDetails.issiteInfoSet)
                {
                    // call for multiple pair deletion
                    BlockReplicationMsg.BLRDeletePairsReq deletepairreq = new BlockReplicationMsg.BLRDeletePairsReq();
                    deletepairreq.deletePair = new List<BlockReplicationMsg.BLRDeletePairReq>();
                    // Build delete request
                    foreach (BlockReplicationMsg.BlockReplicationInfo eachpair in req.replicationGroupDetails.siteInfo)
                    {
                        BlockReplicationMsg.BLRDeletePairReq eachpairreq = new BlockReplicationMsg.BLRDeletePairReq();
                        // Each delete entry is keyed only by the pair id from the request's
                        // siteInfo.
                        eachpairreq.pairId = eachpair.id;
                        deletepairreq.deletePair.Add(eachpairreq);
                    }

                    // All pairs go to the DB context in one encoded batch instead of one call per
                    // pair.
                    String pairstodeletexml = XmlManagedMsg.XMLEncoder.encode(deletepairreq);

                    // We've to call delete pair for all the pairs deleted from replication group manually.
                    AppMsg.GenericResp delresp = dbContext.deleteContinuousReplicationPairs(pairstodeletexml, replicationGroupId, LoggedInUserId, CurrentLocaleId);
                    // The delete call's own code and message are propagated, with a fallback text
                    // when the message is null.
                    if(delresp.errorCode != 0)
                    {
                        errorMessage = delresp.errorMessage;
                        errorCode = delresp.errorCode;
                        throw new HandlerException(HandlerError.Error, errorCode, errorMessage ?? "Unable to delete pairs from replication group", null, "ModifyReplicationGroup");
                    }

                    // Inside the deletepair function.
                    // DB call to remove pair and delete monitors is called in there.
                    // DB call to delete pairs from replication group and delete replication group itself if required, is called in there

                }
            }

            if (req.replicationGroupDetails.isblrRecoveryOptsSet)
            {
                ReplicationType type = ReplicationType.INVALID;
                string magClientIdString = "";
                int subclientId = 0;
                // The association ids drive the loop; type and magClientIdString are filled by ref
                // but not read afterwards in this method.
                List<int> associds = dbContext.getReplicationGroupAssocId(replicationGroupId, ref type, ref magClientIdString);
                // Iterate through all the subclients associated with the replication group.
                foreach (int aid in associds)
                {
                    // Each association id is used both to look up the subclient and as the pair id
                    // in the update request.
                    subclientId = dbContext.getBlrSubclientId(aid);
                    BlockReplicationMsg.BLRUpdateRecoveryOptionsReq BLRUpdaterecoveryoptsreq = new BlockReplicationMsg.BLRUpdateRecoveryOptionsReq();
                    BLRUpdaterecoveryoptsreq.pairId = aid;
                    BLRUpdaterecoveryoptsreq.subClientId = subclientId;
                    BlockReplicationMsg.BLRGranularRecoveryOptionsV2 granularV2 = new BlockReplicationMsg.BLRGranularRecoveryOptionsV2();
                    BlockReplicationMsg.BLRGranularRecoveryOptions granular = new BlockReplicationMsg.BLRGranularRecoveryOptions();
                    BlockReplicationMsg.BLRSnapRecoveryOptions snap = new BlockReplicationMsg.BLRSnapRecoveryOptions();
                    BLRUpdaterecoveryoptsreq.newOptions = new BlockReplicationMsg.BLRRecoveryOptions();
                    // Every per-pair request receives the same recovery type and the same snap,
                    // granular and granularV2 objects taken from the request.
                    BLRUpdaterecoveryoptsreq.newOptions.recoveryType = req.replicationGroupDetails.blrRecoveryOpts.recoveryType;
                    snap = req.replicationGroupDetails.blrRecoveryOpts.snap;
                    granular = req.replicationGroupDetails.blrRecoveryOpts.granular;
                    granularV2 = req.replicationGroupDetails.blrRecoveryOpts.granularV2;
                    BLRUpdaterecoveryoptsreq.newOptions.granular = granular;
                    BLRUpdaterecoveryoptsreq.newOptions.granularV2 = granularV2;
                    BLRUpdaterecoveryoptsreq.newOptions.snap = snap;
                    // The update is sent through ProcessMessage with the default arguments and
                    // cast to the expected response type.
                    BlockReplicationMsg.BLRUpdateRecoveryOptionsResp blrUpdateRecoveryOptionsResp = ProcessMessage(BLRUpdaterecoveryoptsreq, typeof(BlockReplicationMsg.BLRUpdateRecoveryOptionsResp)) as BlockReplicationMsg.BLRUpdateRecoveryOptionsResp;
                    // A failing pair is only logged; the loop goes on and the group property below
                    // is still written.
                    if (blrUpdateRecoveryOptionsResp.errorCode != 0)
                    {
                        Logger.Write(Severity.Error, string.Format("Failed to update recovery options for blrpair: [{0}]. Error Message: [{1}]", aid, blrUpdateRecoveryOptionsResp.errorMsg), "ModifyReplicationGroup");
                    }
                }
                Logger.Write(Severity.Error, string.Format("Updating replicationGroupProp by calling stored proc [AppSetReplicationGroupProp]"), "ModifyReplicationGroup");
                // The full recovery options object is stored as XML under the property name "BLR
                // recovery options", and a failure there throws.
                string recoveryOptionString = XmlManagedMsg.XMLEncoder.encode(req.replicationGroupDetails.blrRecoveryOpts);

                string propName = "BLR recovery options";
                AppMsg.GenericResp genericResp = new AppMsg.GenericResp();

                genericResp = dbContext.setReplicationGroupProp(replicationGroupId, propName, 1, recoveryOptionString);
                if (genericResp.errorCode != 0)
                {
                    throw new HandlerException(HttpStatusCode.InternalServerError, "Unable to update replication group prop");
                }
            }

            AppMsg.GenericResp dbgenericResp = new AppMsg.GenericResp();
            // Presetting errorCode to 0 lets the credential check after this block pass when no
            // credential change was requested.
            dbgenericResp.errorCode = 0;

            // Credentials - async operation
            if (req.replicationGroupDetails.isvmGuestCredentialsSet)
            {
                // A user name with password adds stored credentials, a credential entity adds a
                // reference by its id with empty user and password, and neither removes the
                // group's credentials.
                if (req.replicationGroupDetails.vmGuestCredentials.isuserPasswordSet)
                {
                    // The password bytes are decoded as UTF-8 and encrypted for DB storage before
                    // being written with the user name.
                    string strDecodedPassword = System.Text.Encoding.UTF8.GetString(req.replicationGroupDetails.vmGuestCredentials.userPassword.password);

                    string strEncryptedPassword;
                    Common.Util.EncryptPasswordForDBStorage(strDecodedPassword, out strEncryptedPassword);

                    dbgenericResp = dbContext.setCredentialForReplicationGroup(replicationGroupId, (int)CredentialOperationType.CRED_OP_ADD, req.replicationGroupDetails.vmGuestCredentials.userPassword.userName, strEncryptedPassword, 0, LoggedInUserId);
                }
                else if (req.replicationGroupDetails.vmGuestCredentials.iscredentialEntitySet)
                {
                    // Only the credential id is passed in this case; user name and password go as
                    // empty strings.
                    dbgenericResp = dbContext.setCredentialForReplicationGroup(replicationGroupId, (int)CredentialOperationType.CRED_OP_ADD, "", "", req.replicationGroupDetails.vmGuestCredentials.credentialEntity.credentialId, LoggedInUserId);
                }
                else
                {
                    dbgenericResp = dbContext.setCredentialForReplicationGroup(replicationGroupId, (int)CredentialOperationType.CRED_OP_REMOVE, "", "", 0, LoggedInUserId);
                }
            }


            // Any credential failure is logged with the group id and thrown with code 1.
            if (dbgenericResp.errorCode != 0)
            {
                Logger.Write(Severity.Error, String.Format("Failed to edit credentials for replication group:[{0}]",replicationGroupId), "ModifyReplicationGroup");
                throw new HandlerException(HandlerError.Error,1, "Failed to edit credentials for replication group");
            }

            // The returned response holds only the group id and name, whatever content, pair,
            // option or credential changes were made.
            return dbResp;
        }


        /// <summary>
        /// Returns the group list exactly as the DB context builds it for the given user and
        /// locale; no filtering or mapping happens here.
        /// </summary>
        public TMMsgMsg.ReplicationGroupListResp GetReplicationGroupList(int LoggedInUserId, int CurrentLocaleId)
        {
            Logger.Write(Severity.Error, "Fetching replication group list", "GetReplicationGroupList");
            GALLANIX.WebServer.Services.ICVReplicationDbContext dbContext = GetService<GALLANIX.WebServer.Services.ICVReplicationDbContext>();
            TMMsgMsg.ReplicationGroupListResp entities = dbContext.getReplicationGroupList(LoggedInUserId, CurrentLocaleId);
            return entities;
        }

        /// <summary>
        /// Builds one CreateTaskReq for the comma separated group ids, adding a subtask per
        /// periodic group and per continuous test failover or failover, while continuous failback
        /// is run at once pair by pair. The task-level initiatedFrom is rewritten for each group,
        /// so the last periodic or continuous group processed decides it. For "5,7" the loop runs
        /// twice and CreateTask is called at most once.
        /// </summary>
        public ApiMsg.ReplicationGroupOperationResp FailoverFailbackReplicationGroup(string replicationGroupIds, ReplicationGroupOpType opType, int recoveryPointTime, int LoggedInUserId, int CurrentLocaleId)
        {
            // One task request is shared by all groups; its subtasks are added inside the loop.
            TMMsgMsg.CreateTaskReq createTaskReq = new TMMsgMsg.CreateTaskReq();
            ApiMsg.ReplicationGroupOperationResp repGrpOpResp = new ApiMsg.ReplicationGroupOperationResp();
            // Parse comma seperated replicationgroupids

            string[] repGrpIds = replicationGroupIds.Split(',');
            GALLANIX.WebServer.Services.ICVReplicationDbContext dbContext = GetService<GALLANIX.WebServer.Services.ICVReplicationDbContext>();

            createTaskReq.taskInfo = new TMMsgMsg.TaskInfo();
            createTaskReq.taskInfo.task = new TMMsgMsg.Task();
            createTaskReq.taskInfo.task.ownerId = (uint)LoggedInUserId;
            createTaskReq.taskInfo.task.taskType = TMMsgMsg.TaskType.IMMEDIATE_TASK;
            createTaskReq.taskInfo.task.taskFlags = new TMMsgMsg.TaskFlags();
            createTaskReq.taskInfo.task.taskFlags.disabled = false;

            createTaskReq.taskInfo.subTasks = new List<TMMsgMsg.SubTaskInfo>();

            bool bCreateTask = false;
            // errorCode and errorMessage are shared across iterations through the ref arguments
            // below, and any nonzero value aborts the whole call.
            int errorCode = 0;
            string errorMessage = "";
            for (int i = 0; i < repGrpIds.Length; i++)
            {
                // int.Parse accepts surrounding spaces such as " 7", but an empty entry from
                // "5,,7" throws and stops the call before any task is created.
                int replicationGroupId = int.Parse(repGrpIds[i]);

                // Construct replicationgroup structure and fetch required information for failover
                CvEntitiesMsg.ReplicationGroupEntity repGrpEntity = new CvEntitiesMsg.ReplicationGroupEntity();
                repGrpEntity.replicationGroupId = replicationGroupId;

                TMMsgMsg.SubTaskInfo subTask = new TMMsgMsg.SubTaskInfo();

                // Each subtask is created as an ADD immediate subtask; it is only attached to the
                // task when its group type branch adds it.
                subTask.subTaskOperation = TMMsgMsg.TModifyOperationType.ADD;

                subTask.subTask = new TMMsgMsg.SubTask();

                subTask.subTask.subTaskType = TMMsgMsg.SubTaskType.IMMEDIATE_TASK;

                subTask.options = new TMMsgMsg.JobOption();

                subTask.options.adminOpts = new TMMsgMsg.AdminOption();

                // Get replication group type
                int replicationGroupType = dbContext.getReplicationGroupType(replicationGroupId);
                // Type 0 groups add no subtask and no action.
                if (replicationGroupType == 0)
                {
                    // VM group not required for now.
                }
                else if (replicationGroupType == 1)
                {
                    //periodic platform
                    createTaskReq.taskInfo.task.initiatedFrom = TMMsgMsg.InitFromType.OTHERS_INITFROM_TYPE;
                    // Periodic groups are run as DR orchestration operations, with the operation
                    // kind chosen from opType below.
                    subTask.subTask.operationType = TMMsgMsg.TaskOperationType.DR_ORCHESTRATION_OPERATION;

                    // Build drOrchestrationOption part

                    subTask.options.adminOpts.drOrchestrationOption = new TMMsgMsg.DROrchestrationOption();

                    // Each listed opType maps to one orchestration type; an opType not listed
                    // leaves operationType at its default value.
                    switch (opType)
                    {
                        case ReplicationGroupOpType.TEST_FAILOVER:
                            subTask.options.adminOpts.drOrchestrationOption.operationType = TMMsgMsg.DROrchestrationType.TEST_FAILOVER;
                            break;
                        case ReplicationGroupOpType.FAILOVER:
                            subTask.options.adminOpts.drOrchestrationOption.operationType = TMMsgMsg.DROrchestrationType.FAILOVER;
                            break;
                        case ReplicationGroupOpType.FAILBACK:
                            subTask.options.adminOpts.drOrchestrationOption.operationType = TMMsgMsg.DROrchestrationType.FAIL_BACK;
                            // A Hyper-V destination takes UNDO_FAILOVER for this operation.
                            int vendor = dbContext.getReplicationGroupDestinationVendor(replicationGroupId);
                            // For FAILBACK, a destination vendor equal to the Hyper-V value
                            // switches the operation to UNDO_FAILOVER, as the log line records.
                            if (vendor > 0 && vendor == (int)DrEntities.VM_VENDORS_NAMES.vendor_hyperv)
                            {
                                Logger.Write(Severity.Error, String.Format("Replication Group Id [{0}], Received operationType [FAILBACK].TargetVendor[Hyper-V]. Changing operationType as [UNDO_FAILOVER]", replicationGroupId), "FailoverFailbackReplicationGroup");
                                subTask.options.adminOpts.drOrchestrationOption.operationType = TMMsgMsg.DROrchestrationType.UNDO_FAILOVER;
                            }
                            break;
                        case ReplicationGroupOpType.PLANNEDFAILOVER:
                            subTask.options.adminOpts.drOrchestrationOption.operationType = TMMsgMsg.DROrchestrationType.PLANNED_FAILOVER;
                            break;
                        case ReplicationGroupOpType.UNDOFAILOVER:
                            subTask.options.adminOpts.drOrchestrationOption.operationType = TMMsgMsg.DROrchestrationType.UNDO_FAILOVER;
                            break;
                        case ReplicationGroupOpType.UNDOFAILBACK:
                            subTask.options.adminOpts.drOrchestrationOption.operationType = TMMsgMsg.DROrchestrationType.UNDO_FAILBACK;
                            break;
                        case ReplicationGroupOpType.UNDOPLANNEDFAILBACK:
                            subTask.options.adminOpts.drOrchestrationOption.operationType = TMMsgMsg.DROrchestrationType.UNDO_PLAN_FAILBACK;
                            break;
                        case ReplicationGroupOpType.FAILBACK_PLANNEDFAILOVER:
                            subTask.options.adminOpts.drOrchestrationOption.operationType = TMMsgMsg.DROrchestrationType.FAILBACK_PLANNEDFAILOVER;
                            break;
                        case ReplicationGroupOpType.FAILOVER_INPLACE:
                            subTask.options.adminOpts.drOrchestrationOption.operationType = TMMsgMsg.DROrchestrationType.FAILOVER_INPLACE;
                            break;
                        case ReplicationGroupOpType.FAILBACK_INPLACE:
                            subTask.options.adminOpts.drOrchestrationOption.operationType = TMMsgMsg.DROrchestrationType.FAIL_BACK_INPLACE;
                            break;
                        case ReplicationGroupOpType.REPLICATION_ENABLE:
                            subTask.options.adminOpts.drOrchestrationOption.operationType = TMMsgMsg.DROrchestrationType.REPLICATION_ENABLE;
                            break;
                        case ReplicationGroupOpType.REPLICATION_DISABLE:
                            subTask.options.adminOpts.drOrchestrationOption.operationType = TMMsgMsg.DROrchestrationType.REPLICATION_DISABLE;
                            break;
                    }
                    //Changes for EVE-43540: Currently we always try to delete the commserve subclient during undo-failover.
                    //This operation eventually causes attaching "backup copy" to the SC which should not be the case.
                    subTask.options.adminOpts.drOrchestrationOption.deleteDestVmFromHypervisor = false;

                    // The onus to make initiatedfrommonitor as true is of TS
                    subTask.options.adminOpts.drOrchestrationOption.initiatedfromMonitor = true;

                    // Populate replicationInfo - to make the build page work
                    TMMsgMsg.DRReplicationInfo replicationInfo = new TMMsgMsg.DRReplicationInfo();

                    // We need to fetch the replication info and plug it in here
                    replicationInfo = dbContext.getXmlForPeriodRepGroupFailover(replicationGroupId, ref errorCode, ref errorMessage);
                    // A failure to fetch replication info aborts the call, including any subtasks
                    // already gathered for earlier groups.
                    if (errorCode != 0)
                    {
                        // something went wrong while fetching the xml
                        Logger.Write(Severity.Error, string.Format("Unable to run failover for replication group : [{0}]. Error in fetching replicationInfo XML", replicationGroupId), "FailoverFailbackReplicationGroup");
                        throw new HandlerException(HttpStatusCode.InternalServerError, "Unable to run failover for replication group");
                    }
                    
                    // The fetched replication info is attached to the subtask before the subtask
                    // joins the shared task request.
                    subTask.options.adminOpts.drOrchestrationOption.replicationInfo = replicationInfo;

                    createTaskReq.taskInfo.subTasks.Add(subTask);
                    // bCreateTask records that at least one subtask exists, so CreateTask is not
                    // called with an empty list.
                    bCreateTask = true;

                }

                else if (replicationGroupType == 2)
                {
                    // continuous replication
                    createTaskReq.taskInfo.task.initiatedFrom = TMMsgMsg.InitFromType.COMMANDLINE_INITFROM_TYPE;
                    // Continuous groups run as a backup task with aux copy options covering all
                    // copies at maximum streams.
                    subTask.subTask.operationType = TMMsgMsg.TaskOperationType.BACKUP_TASK;

                    subTask.options.adminOpts.blockOperation = new TMMsgMsg.BlockLevelOperation();

                    // Block replication monitors are having sister task operations. Move the backup option inside subTaskInfo
                    subTask.options.backupOpts = new TMMsgMsg.BackupOption();
                    TMMsgMsg.MediaBkpOption mediaOptions = new TMMsgMsg.MediaBkpOption();
                    TMMsgMsg.AuxcopyOption auxcopyOption = new TMMsgMsg.AuxcopyOption();
                    auxcopyOption.allCopies = true;
                    auxcopyOption.useMaximumStreams = true;
                    mediaOptions.auxcopyJobOption = auxcopyOption;
                    subTask.options.backupOpts.mediaOpt = mediaOptions;

                    TMMsgMsg.BlockLevelOperation blrOperation = new TMMsgMsg.BlockLevelOperation();

                    int operationType = 0;
                    if (opType == ReplicationGroupOpType.TEST_FAILOVER || opType == ReplicationGroupOpType.FAILOVER)
                    {
                        // The operation code sent to the DB is 1 for test failover and 2 for
                        // failover; failback below sends 3.
                        operationType = (opType == ReplicationGroupOpType.TEST_FAILOVER) ? 1 : 2;
                        // recoveryPointTime is used only for continuous groups, and is passed
                        // straight to the DB context.
                        blrOperation = dbContext.getXmlForContRepGroupFailover(replicationGroupId, operationType, recoveryPointTime, ref errorCode, ref errorMessage);
                        if (errorCode != 0)
                        {
                            // something went wrong while fetching the xml
                            Logger.Write(Severity.Error, string.Format("Unable to run failover for replication group : [{0}]. Error in fetching blocklevelOperation XML", replicationGroupId), "FailoverFailbackReplicationGroup");
                            throw new HandlerException(HttpStatusCode.InternalServerError, "Unable to run failover for replication group");
                        }

                        // The block operation fetched from the DB replaces the empty one assigned
                        // to the subtask earlier.
                        subTask.options.adminOpts.blockOperation = blrOperation;

                        createTaskReq.taskInfo.subTasks.Add(subTask);
                        bCreateTask = true;
                    }
                    else if(opType == ReplicationGroupOpType.FAILBACK)
                    {
                        // failback for cont
                        // we need to call a different service here.
                        operationType = 3;
                        // For continuous failback the DB returns per-pair operations, which are
                        // sent one by one instead of being added as a subtask.
                        blrOperation = dbContext.getXmlForContRepGroupFailover(replicationGroupId, operationType, recoveryPointTime, ref errorCode, ref errorMessage);
                        if (errorCode != 0)
                        {
                            // something went wrong while fetching the xml
                            Logger.Write(Severity.Error, string.Format("Unable to run failover for replication group : [{0}]", replicationGroupId), "FailoverFailbackReplicationGroup");
                            throw new HandlerException(HttpStatusCode.InternalServerError, "Unable to run failover for replication group");
                        }

                        // call BlrStartFailbackReq one after the other for all pairs retrieved in the XML
                        foreach (BLRVMOpReq eachpair in blrOperation.operations)
                        {
                            // Only appId, opType, dstProxyClientId and the boot pair id are copied
                            // into each new request.
                            BLRVMOpReq blrstartreq = new BLRVMOpReq();
                            blrstartreq.appId = eachpair.appId;
                            blrstartreq.opType = eachpair.opType;
                            blrstartreq.dstProxyClientId = eachpair.dstProxyClientId;

                            // create bootinfo
                            BlockReplicationMsg.BlrVmOp bootinfo = new BlockReplicationMsg.BlrVmOp();
                            bootinfo.blrPairId = eachpair.vmBootInfo.blrPairId;

                            blrstartreq.vmBootInfo = bootinfo;

                            // A failed pair is logged and skipped, so one bad pair does not stop
                            // the others; failback adds no subtask and leaves bCreateTask
                            // unchanged.
                            var (faResp, success) = PerformReplicationMonitorOperation(blrstartreq, LoggedInUserId, CurrentLocaleId);

                            if (!success)
                            {
                                // update a warning here and move on.
                                Logger.Write(Severity.Error, string.Format("Unable to complete failback for pair:[{0}] belonging to replication group:[{1}]", eachpair.vmBootInfo.blrPairId, replicationGroupId), "FailoverFailbackReplicationGroup");
                            }
                        }

                    }
                }
            } // end for each group

            // Finished processing each replication group id; check if task creation is request and call CreateTask
            if (bCreateTask)
            {
                CVWebHandlerTask taskHandler = new CVWebHandlerTask();
                TMMsgMsg.CreateTaskResp taskCreateResp = new TMMsgMsg.CreateTaskResp();
                // All gathered subtasks are submitted in one CreateTask call; a null response
                // becomes an internal server error.
                taskCreateResp = taskHandler.CreateTask(createTaskReq, LoggedInUserId, CurrentLocaleId);
                if (taskCreateResp == null)
                {
                    throw new HandlerException(HttpStatusCode.InternalServerError, "Unable to create task for failover/failback. Please check logs");
                }
                // construct the response back
                repGrpOpResp.repGroupJobIds = new List<ApiMsg.ReplicationGroupJobs>();
                // Each job id is wrapped in its own ReplicationGroupJobs entry; two job ids give
                // two entries with one id each, and entries are not tied to group ids.
                foreach (string jobid in taskCreateResp.jobIds)
                {
                    ApiMsg.ReplicationGroupJobs replicationGroupJob = new ApiMsg.ReplicationGroupJobs();
                    replicationGroupJob.jobIds = new List<string>();
                    replicationGroupJob.jobIds.Add(jobid);
                    repGrpOpResp.repGroupJobIds.Add(replicationGroupJob);
                }
            }
            // When no task was created, repGroupJobIds is left unset in the response.
            return repGrpOpResp;
        }

        /// <summary>        
        /// Enable or disable all tasks associated to given replication group
        /// </summary>
        /// <param name="replicationGroupIds">comma separated replication group IDs</param>
        /// <returns></returns>
        public TMMsgMsg.GenericResp EnableDisableReplicationGroup(string replicationGroupIds,
            int LoggedInUserId, int CurrentLocaleId, bool toEnable)
        {
            // Enables or disables periodic tasks first and continuous pair monitors second,
            // stopping at the first failure and returning its code and message instead of
            // throwing.
            Logger.Write(Severity.Info, (toEnable ? "Enabling" : "Disabling") + " replication groups : " + replicationGroupIds, "EnableDisableReplicationGroup");
            CVWebHandlerTask taskHandler = new CVWebHandlerTask();
            ApiMsg.ReplicationGroupOperationReq getTasksReq = new ApiMsg.ReplicationGroupOperationReq();
            getTasksReq.replicationGroups = new List<ReplicationGroupEntity>();
            TMMsgMsg.GenericResp operationResp = new TMMsgMsg.GenericResp();

            // The same group list is encoded once and used for both the periodic task lookup and
            // the continuous pair lookup.
            string[] repGrpIds = replicationGroupIds.Split(',');

            for (int i = 0; i < repGrpIds.Length; i++)
            {
                // A non-numeric or empty id entry makes int.Parse throw before any task or monitor
                // is changed.
                int replicationGroupId = int.Parse(repGrpIds[i]);

                // Construct replicationgroup structure and fetch required information for failover
                CvEntitiesMsg.ReplicationGroupEntity repGrpEntity = new CvEntitiesMsg.ReplicationGroupEntity();
                repGrpEntity.replicationGroupId = replicationGroupId;
                getTasksReq.replicationGroups.Add(repGrpEntity);
            }

            string getTasksInRepGroupRequest = XmlManagedMsg.XMLEncoder.encode(getTasksReq);

            // Get associated tasks for the given replication groups
            GALLANIX.WebServer.Services.ICVReplicationDbContext dbcontext = GetService<GALLANIX.WebServer.Services.ICVReplicationDbContext>();

            TMMsgMsg.TaskOperationReq taskOperationReq = dbcontext.getAssociatedTasksForReplicationGroup(getTasksInRepGroupRequest);

            // The opType is set and the task operation run only when the DB returned task
            // entities.
            if (taskOperationReq.istaskEntitiesSet)
            {
                // Set required operation type param
                taskOperationReq.opType = toEnable ? TMMsgMsg.TaskOpType.ENABLE_TASK : TMMsgMsg.TaskOpType.DISABLE_TASK;
                operationResp = taskHandler.PerformOperationReq(taskOperationReq, LoggedInUserId, CurrentLocaleId);
                // A failure on the periodic tasks returns at once, so continuous monitors are left
                // untouched.
                if (operationResp.errorCode != 0)
                {
                    Logger.Write(Severity.Fatal, "Unable to " + (toEnable ? "enable" : "disable") + " the periodic replication groups. Error: [" + operationResp.errorMessage + "]", "EnableDisableReplicationGroup");
                    return operationResp;
                }

            }
            // Fetch continuous replication group associations and invoke service to enable replication monitor
            BlockReplicationMsg.GetBlockReplicationInfoResp continuousRepGrpinfo = dbcontext.getContinuousReplicationPairs(getTasksInRepGroupRequest, CurrentLocaleId, LoggedInUserId);
            // Continuous pairs found for the groups all get the same status, running or suspended
            // according to toEnable.
            if (continuousRepGrpinfo.issiteInfoSet)
            {
                // enable continuous replication group
                foreach (BlockReplicationMsg.BlockReplicationInfo eachpair in continuousRepGrpinfo.siteInfo)
                {
                    if (!toEnable)
                    {
                        eachpair.status = BlockReplicationMsg.BlockReplicationStatus.MONITOR_RUNNING_SUSPENED;
                    }
                    else
                    {
                        eachpair.status = BlockReplicationMsg.BlockReplicationStatus.MONITOR_RUNNING;
                    }
                }

                BlockReplicationMsg.SetBlockReplicationInfoReq updateReq = new BlockReplicationMsg.SetBlockReplicationInfoReq();
                updateReq.siteInfo = continuousRepGrpinfo.siteInfo;
                // All pairs are updated in one monitor request, whose result reports success plus
                // a response object.
                var (cResp, cSuccess) = UpdateContinuousReplicationMonitors(updateReq, LoggedInUserId, CurrentLocaleId);
                if (!cSuccess)
                {
                    string errorMessage = "";
                    int errorCode = 0;
                    // The error detail comes from a CVGuiMsg.GenericResp when the response has
                    // that type, and otherwise from an AppMsg.GenericResp.
                    CVGuiMsg.GenericResp CVGenericResp = cResp as CVGuiMsg.GenericResp;
                    if (CVGenericResp != null)
                    {
                        CVGuiMsg.GenericResp cvGenRes = cResp as CVGuiMsg.GenericResp;
                        errorMessage = cvGenRes.errorMessage;
                        errorCode = cvGenRes.errorCode;
                    }
                    else
                    {
                        AppMsg.GenericResp appResp = cResp as AppMsg.GenericResp;
                        errorMessage = appResp.errorMessage;
                        errorCode = appResp.errorCode;
                    }
                    Logger.Write(Severity.Fatal, "Unable to " + (toEnable ? "enable" : "disable") + " the continuous replication groups. Error: [" + errorMessage + "]", "EnableDisableReplicationGroup");
                    operationResp.errorCode = errorCode;
                    operationResp.errorMessage = errorMessage;
                    // On continuous failure the message and code are copied into the response and
                    // returned without throwing; on success the method goes on to a final
                    // PerformOperationReq with the same task request.
                    return operationResp;
                }
            }
            // Expectation is to call CVJobsyn service corresponding to each task's associations now
            // Build TaskOperationReq and call PerformOperateRequest in CVTaskManager

            return taskHandler.PerformOperationReq(taskOperationReq, LoggedInUserId, CurrentLocaleId);
        }


        /// <summary> 
        /// Add, Edit, Remove Replication Store (while creating Replication Group)
        /// </summary>
        /// <param name="Request">Request with store operation detail</param>
        /// <returns>Response with store details</returns>
        public EVGuiMsg.RPStoreLibraryResp PerformReplicationStoreOperation(EVGuiMsg.RPStoreLibraryReq req)
        {

            // ProcessMessage may return either the store response or a GenericResp; user and
            // locale are passed as -1.
            ProcessingInfoBase Response = ProcessMessage(req as ProcessingInfoBase, typeof(EVGuiMsg.RPStoreLibraryResp), typeof(EVGuiMsg.GenericResp), true, -1, -1, "PerformReplicationStoreOperation");

            // startSict
            EVGuiMsg.GenericResp errorResp = Response as EVGuiMsg.GenericResp;
            // A GenericResp response is treated as an error and thrown with its code and message.
            if (errorResp != null)
            {
                throw new HandlerException(HandlerError.Error, errorResp.errorCode, errorResp.errorMessage, null, "PerformReplicationStoreOperation");
            }
            // endSict

            // startCmd
            EVGuiMsg.RPStoreLibraryResp RPStoreLibraryResp = Response as EVGuiMsg.RPStoreLibraryResp;
            // A store response with a nonzero errorCode is thrown as well, so only a zero code is
            // returned.
            if (RPStoreLibraryResp.errorCode != 0)
            {
                throw new HandlerException(HandlerError.Error, RPStoreLibraryResp.errorCode, RPStoreLibraryResp.errorMessage, null, "PerformReplicationStoreOperation");
            }
            // endCmd


            return RPStoreLibraryResp;
        }

        /// <summary>
        /// Create Continuous Replication Group
        /// </summary>
        /// <param name="request">detailsof Continuous Replication Group</param>
        /// <returns>Response</returns>
        public EVGuiMsg.SetBlockLevelReplicationResp CreateContinuousReplicationGroup(EVGuiMsg.SetBlockLevelReplicationRequest request)
        {
            //  Send request
            ProcessingInfoBase Response = ProcessMessage(request as ProcessingInfoBase, typeof(EVGuiMsg.SetBlockLevelReplicationResp), typeof(EVGuiMsg.GenericResp), true, WebSessionUser.userId, WebSessionLocale.localeId, "CreateContinuousReplicationGroup");
            // startSict
            EVGuiMsg.GenericResp errorResp = Response as EVGuiMsg.GenericResp;
            if (errorResp != null)
            {
                throw new HandlerException(HandlerError.Error, errorResp.errorCode, errorResp.errorMessage, null, "CreateContinuousReplicationGroup");
            }
            // endSict

            // startCmd
            EVGuiMsg.SetBlockLevelReplicationResp errorMessage = Response as EVGuiMsg.SetBlockLevelReplicationResp;
            // Only a zero errorCode is returned; any other code is thrown with the response's own
            // message.
            if (errorMessage.errorCode == 0)
            {
                return errorMessage;
            }
            else
            {
                throw new HandlerException(HandlerError.Error, errorMessage.errorCode, errorMessage.errorMessage, null, "CreateContinuousReplicationGroup");
            }
            // endCmd

        }

        /// <summary>
        /// Fetches a DR group as a version 3 virtual app, with deep set so the full group details
        /// are asked for.
        /// </summary>
        public GetVirtualAppResp GetDRGroupDetails(int drGroupId)
        {
            ApiMsg.GetVirtualAppReq request = new ApiMsg.GetVirtualAppReq();
            request.filters = new VirtualAppFilters();
            request.filters.version = VappVersionType.VAPP_VERSION_3;
            request.vappId = drGroupId;
            request.deep = true;

            // The encoded request is logged before it is sent.
            Logger.Write(Severity.Info, "Processing request [" + XmlManagedMsg.XMLEncoder.encode(request) + "]", "GetDRGroupDetails");
            GetVirtualAppResp resp = ProcessMessage(request, typeof(ApiMsg.GetVirtualAppResp)) as ApiMsg.GetVirtualAppResp;
            // A null response or a null inner resp is treated as success and the response is
            // returned as-is.
            if ((resp?.resp?.errorCode ?? 0) != 0)
            {
                throw new HandlerException(HandlerError.Error, resp.resp.errorCode, resp.resp.errorMessage, null, "GetDRGroupDetails");
            }

            return resp;
        }
    } // partial class - GALLANIX WebService
} // namespace
