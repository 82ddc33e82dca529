/*
 * Creates a VM replication group. It builds a replication plan from an XML template stored as a
 * global parameter, then either creates a hidden VM group subclient (periodic) or sends a
 * block-level replication request (other types). Control runs through a permission check, a
 * duplicate-name check, template edits from the request, plan creation, the type-specific step,
 * the replication group table update, an audit entry and optional guest credentials. The request
 * object is changed along the way and read back later, so several assignments must stay ahead of
 * the code that reads them. When plan, subclient or pair creation fails,
 * cleanupIncompleteReplicationGroups runs before a HandlerException is thrown; a cleanup failure
 * is only logged.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Text;
using AppMsg;
using CvEntitiesMsg;
using DM2WebDB;
using DM2WebLib;
using EvExternalCppSharp;
using TMMsgMsg;
using XmlManagedMsg;
using GALLANIX.WebServer.Services;
using GALLANIX.WebServer.Handlers.Plan;
using GALLANIX.WebServer.Handlers.Common;
using VirtualServerMsg;
using System.Threading.Tasks;
using GenericResp = AppMsg.GenericResp;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVWebHandlerVMManagement : CVWebHandlerBase
    {
        /// <summary>
        /// Returns a CreateReplicationGroupResp whose replicationGroup carries only the id filled
        /// in by updateReplicationGroupTables. Failures before the credential step throw
        /// HandlerException instead of returning an error response, while a credential failure is
        /// only logged.
        /// </summary>
        public ProcessingInfoBase CreateReplicationGroup(ApiMsg.CreateReplicationGroupReq req, int LoggedInUserId, int CurrentLocaleId)
        {
            ApiMsg.CreateReplicationGroupResp createReplicationGroupResp = new ApiMsg.CreateReplicationGroupResp();
            createReplicationGroupResp.replicationGroup = new CvEntitiesMsg.ReplicationGroupEntity();

            // Stays 0 until updateReplicationGroupTables sets it through its ref parameter; the
            // credential step and the response both read it after that call.
            int newReplicationGroupId = 0;
            XMLEncoder xe = new XMLEncoder();

            GenericEntityResponse genericEntityResponse = null;
            var createPlanReq = new ApiMsg.CreatePlanReq();
            ApiMsg.CreatePlanResp createPlanResp = null;
            var templatePlanResp = new ApiMsg.GetPlanDetailsResp();
            // These database contexts are resolved once and serve the security and name checks,
            // backupset lookup, cleanup, subclient name uniqueness and the full-name lookup.
            ICVReplicationDbContext dbReplication = base.GetService<ICVReplicationDbContext>();
            var dbClient = base.GetService<ICVClientDbContext>();
            var dbUserManagement = base.GetService<ICVUsersDbContext>();
            // Both are set only when the caller fails replicationGroupSecurityCheck but holds the
            // checked permission on the source hypervisor. They then decide the plan owner, the
            // task owner, the CreatePlan caller id and the later ownership flip.
            bool adminCredentialSession = false;
            int adminUserId = 0;
            GenericResp resp = new GenericResp();


 

            // When replicationGroupSecurityCheck returns false, the caller must instead pass
            // CheckPermissionOnEntity on the hypervisor client named in the request's subclient
            // entity; otherwise the request ends with 403 before anything is created.
            if (!dbReplication.replicationGroupSecurityCheck(LoggedInUserId))
            {
                //Proceeed further only if required admin rights on Current Hypervisor
                //So Custom user and Admin users can only perform this action.
                int vCenterClientId = req.replicationGroupInfo.sourceInfo.subClientEntity.clientId;

                if (!new dmSecurity().CheckPermissionOnEntity(LoggedInUserId,1, EntityType.HypervisorType, vCenterClientId))
                {
                    Logger.Write(Severity.Informational, string.Format("User[{0}] does not have admin rights on hypervisor: [{1}]", LoggedInUserId, vCenterClientId));
                    throw new HandlerException(HttpStatusCode.Forbidden, "User has no admin rights on the hypervior");
                }

                // From here on, the plan is built and created under the admin user id, and
                // ownership of the created entities is handed back to the caller after CreatePlan
                // succeeds.
                adminCredentialSession = true;
                adminUserId = this.GetService<ICVAuthDbContext>().GetAdminUserId();
                Logger.Write(Severity.Informational, $"Proceed with replication group creation using admin userId: [{adminUserId}]");
            }

            ApiMsg.GenericResp vsaBasedReplicationGroupExists = new ApiMsg.GenericResp();
            // Any nonzero errorCode from the name check stops the request with INVALID_ARGUMENT,
            // passing the check's own code and message through; nothing has been created yet, so
            // no cleanup runs.
            vsaBasedReplicationGroupExists = dbReplication.checkIfReplicationGroupExists(req.replicationGroupInfo.replicationGroup.replicationGroupName, LoggedInUserId, CurrentLocaleId);
            if (vsaBasedReplicationGroupExists.errorCode != 0)
            {
                throw new HandlerException(HandlerError.INVALID_ARGUMENT, vsaBasedReplicationGroupExists.errorCode,
                                            vsaBasedReplicationGroupExists.errorMessage);
            }

            // The template XML is decoded into templatePlanResp. Its plan supplies the schedule,
            // storage copies, snapInfo and replication target skeleton that the rest of the method
            // overwrites field by field. A missing or blank value stops the request.
            string xml = base.GetGlobalParam("Plan 83918853 template record");
            if (string.IsNullOrWhiteSpace(xml))
            {
                throw new HandlerException((int)HandlerError.INVALID_ARGUMENT, "Vsa replication template is missing from Database.");
            }

            //Build base plan from template
            XMLDecoder.ReadXml(xml, templatePlanResp);

            // The pattern match succeeds only when every link of the chain is non-null and an RPO
            // value is present; otherwise the template's RPO is kept. With rpoInMinutes 60, the
            // summary RPO and the first schedule subtask's freq_interval both become 60.
            // Convert.ToUInt32 throws OverflowException for a negative value.
            if (req?.replicationGroupInfo?.replicationInfo?.summary?.rpoInMinutes is int rpoInMinutes)
            {
                templatePlanResp.plan.summary.rpoInMinutes = rpoInMinutes;
                templatePlanResp.plan.schedule.subTasks[0].pattern.freq_interval = (int)Convert.ToUInt32(rpoInMinutes);
            }

            // The plan owner follows the session: the admin id when running under admin
            // credentials, otherwise the caller's id.
            if (adminCredentialSession)
                templatePlanResp.plan.summary.planOwner.userId = adminUserId;
            else
                templatePlanResp.plan.summary.planOwner.userId = LoggedInUserId;

            // For a group named Sales the plan becomes Sales_ReplicationPlan.
            templatePlanResp.plan.summary.plan.planName = req.replicationGroupInfo.replicationGroup.replicationGroupName + "_ReplicationPlan";
            templatePlanResp.plan.schedule.task.taskName = "Schedule policy";

            // These flags, with useGlobalStoragePolicy set, are attached only to the template's
            // snap copy below, and only when snap backup is enabled.
            StoragePolicyCopyExtendedFlags storagePolicyCopyExtendedFlags = new StoragePolicyCopyExtendedFlags();
            storagePolicyCopyExtendedFlags.useGlobalStoragePolicy = (FlagEnum)1;

            StoragePolicyEntity storagePolicyEntity = new StoragePolicyEntity();
            bool defaultCopyExists = false;
            bool additionalCopyExists = false;
            // Sorts the request copies. A copy marked default supplies the global storage policy
            // that is later reused for the snap copy; if several are marked, the last one wins.
            // Non-default, non-snap copies are flagged for replication, with extendedFlags created
            // when absent, and set additionalCopyExists. Non-default snap copies are left
            // untouched.
            foreach (StoragePolicyCopyInfo item in req.replicationGroupInfo.replicationInfo.storage.copy)
            {
                if(item.isDefault == (FlagEnum)1)
                {
                    defaultCopyExists = true;
                    storagePolicyEntity = item.useGlobalPolicy;
                }
                else if (item.isDefault == (FlagEnum)0 && item.isSnapCopy == (FlagEnum)0)
                {
                    additionalCopyExists = true;
                    if (item.extendedFlags == null)
                        item.extendedFlags = new StoragePolicyCopyExtendedFlags();
                    item.extendedFlags.isConfiguredForReplication = (FlagEnum)1;
                }
            }
       
            // With snap backup enabled, the request's first replication target is switched to
            // CONTINUOUSEDGEDR; for periodic groups that value is later copied into the plan. A
            // snap copy is added only when a default copy exists.
            if (req.replicationGroupInfo.sourceInfo.commonProperties != null)
            {
                if (req.replicationGroupInfo.sourceInfo.commonProperties.isSnapbackupEnabled)
                {
                    req.replicationGroupInfo.replicationInfo.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.replicationType = DRReplicationType.CONTINUOUSEDGEDR;
                    if(defaultCopyExists)
                    {
                        // Add snap copy inforrmation if snapbackup enabled in the plan
                        foreach(StoragePolicyCopyInfo item in templatePlanResp.plan.storage.copy)
                        {
                            if(item.copyType == CopyType.SNAP)
                            {
                                item.useGlobalPolicy = storagePolicyEntity;
                                item.extendedFlags = storagePolicyCopyExtendedFlags;
                                Logger.Write(Severity.Informational, "Naming the Storage Copy for Snap type as SnapCopy");
                                item.StoragePolicyCopy = new StoragePolicyCopyEntity();
                                item.StoragePolicyCopy.copyName = "SnapCopy";
                                req.replicationGroupInfo.replicationInfo.storage.copy.Add(item);
                                req.replicationGroupInfo.replicationInfo.storage.enableBackupCopy = additionalCopyExists ? true : false;
                                break;
                            }
                        }

                    }    
                }
            }

            // The plan's storage is replaced wholesale by the request's storage, so template
            // copies other than the appended snap copy are dropped. This step must follow the snap
            // copy addition.
            templatePlanResp.plan.storage = req.replicationGroupInfo.replicationInfo.storage;

            //Set backupset id in sourceInfo
            req.replicationGroupInfo.sourceInfo.subClientEntity.backupsetId = dbReplication.getBackupset(req.replicationGroupInfo.sourceInfo.subClientEntity.clientId);
            req.replicationGroupInfo.sourceInfo.subClientEntity.appName = "Virtual Server";
            req.replicationGroupInfo.sourceInfo.subClientEntity.applicationId = 106;

            // backupSet is shared: periodic groups place it in the plan's browse option, and other
            // types place it in the request task's browse option.
            BackupSetEntity backupSet = new BackupSetEntity();
            backupSet.clientId = req.replicationGroupInfo.sourceInfo.subClientEntity.clientId;
            backupSet.applicationId = req.replicationGroupInfo.sourceInfo.subClientEntity.applicationId;
            backupSet.instanceId = req.replicationGroupInfo.sourceInfo.subClientEntity.instanceId;
            backupSet.backupsetId = req.replicationGroupInfo.sourceInfo.subClientEntity.backupsetId;
            
            // Only noOfRecoveryPoints is taken from the request's snapInfo; the template's other
            // snapInfo fields stay.
            if(req.replicationGroupInfo.replicationInfo.snapInfo != null)
            {
                templatePlanResp.plan.snapInfo.noOfRecoveryPoints = req.replicationGroupInfo.replicationInfo.snapInfo.noOfRecoveryPoints;
            }

            // PERIODIC groups get a full restore task in the plan's first replication target.
            // Every other type drops replicationTargets from the plan and sends its task
            // separately through the block-level request.
            if (req.replicationGroupInfo.type == ReplicationType.PERIODIC)
            {
                // construct replication target params
                TMMsgMsg.Task task = new TMMsgMsg.Task();
                // The task owner follows the same admin-or-caller rule as the plan owner, cast to
                // uint.
                task.taskType = TaskType.RESTORE;
                task.initiatedFrom = InitFromType.GUI_CLIENT;

                if (adminCredentialSession)
                    task.ownerId = (uint)adminUserId;
                else
                    task.ownerId = (uint)LoggedInUserId;

                task.taskFlags = new TaskFlags();

                // for replication groups with vSphere content on replication task backup from snap
                // we should disbale the task so that it won't run in the pair creation job.
                // for non snap scenarios the replication will actually run cause it is part of
                // backup schedule, we need it for the EDGE data protection to be set and so that
                // its possible for the replication task to run after backup job completes
                if (req.replicationGroupInfo.replicationInfo.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.virtualServerRstOption
                    .diskLevelVMRestoreOption.createVmsDuringFailover)
                {
                    task.taskFlags.disabled = true;
                }
                // This task replaces whatever task the template held in taskInfo[0]. CreatePlan
                // later returns its taskId, which the periodic branch stores in the replication
                // group tables.
                templatePlanResp.plan.replicationTargets.taskInfo[0].task = task;

                SubTask subTask = new SubTask();
                subTask.subTaskName = "_ReplicationGroup";
                subTask.subTaskType = SubTaskType.RESTORE;
                subTask.operationType = TaskOperationType.DATA_REPLICATION_GROUP;

                templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].subTask = subTask;
                // Only selected restore options come from the request's first target: the
                // allocation policy flag, the replication type (already CONTINUOUSEDGEDR when snap
                // backup is on), the destination, the destination vendor and the whole
                // virtualServerRstOption. Other template restore options stay as they are.
                templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.useAllocationPolicyForRestore =
                    req.replicationGroupInfo.replicationInfo.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.useAllocationPolicyForRestore;
                templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.replicationType = req.replicationGroupInfo
                    .replicationInfo.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.replicationType;
                templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.browseOption.backupset = backupSet;

                RestoreDestination destination = new RestoreDestination();
                destination = req.replicationGroupInfo.replicationInfo.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.destination;
                templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.destination = destination;
                templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.volumeRstOption.destinationVendor = req.replicationGroupInfo
                    .replicationInfo.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.volumeRstOption.destinationVendor;

                // A missing replication GUID is generated on the request before the whole
                // virtualServerRstOption is copied into the plan, so the plan carries the
                // generated value. Reversing these two steps would leave the plan without it.
                string guid = req.replicationGroupInfo.replicationInfo.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.virtualServerRstOption.replicationGuid;
                if (string.IsNullOrEmpty(guid))
                {
                    req.replicationGroupInfo.replicationInfo.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.virtualServerRstOption.replicationGuid = Guid.NewGuid().ToString();
                }

                templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.virtualServerRstOption = req.replicationGroupInfo
                                .replicationInfo.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.virtualServerRstOption;

                // These defaults fill in a template that lacks mediaOption or copyPrecedence:
                // precedence 0, not applicable. In both cases the precedence values are
                // overwritten just below.
                var copy = new CopyPrecedence { copyPrecedence = 0, copyPrecedenceApplicable = false };
                MediaBrowseOption browseOption = new MediaBrowseOption();
               
                if (templatePlanResp?.plan?.replicationTargets?.taskInfo[0]?.subTasks[0]?.options?.restoreOptions?.browseOption?.mediaOption == null)
                {
                    templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.browseOption.mediaOption = browseOption;

                }
                if (templatePlanResp?.plan?.replicationTargets?.taskInfo[0]?.subTasks[0]?.options?.restoreOptions?.browseOption?.mediaOption?.copyPrecedence == null)
                {
                    templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.browseOption.mediaOption
                           .copyPrecedence = copy;

                }
                // Without a user-selected source storage policy, copyPrecedence stays not
                // applicable, with value 1 when snap backup is enabled and 0 otherwise. The
                // restore storage policy is named after the first copy in the request's list,
                // which is not necessarily the default copy.
                if (req.replicationGroupInfo?.replicationInfo?.replicationTargets?.taskInfo[0]?.subTasks[0]?.options?.restoreOptions?.storagePolicy == null)
                {
                    if (req.replicationGroupInfo.sourceInfo.commonProperties != null && req.replicationGroupInfo.sourceInfo.commonProperties.isSnapbackupEnabled)
                    {
                        templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.browseOption.mediaOption
                                            .copyPrecedence.copyPrecedenceApplicable = false;
                        templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.browseOption.mediaOption
                                            .copyPrecedence.copyPrecedence = 1;
                    }
                    else
                    {
                        templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.browseOption.mediaOption
                                        .copyPrecedence.copyPrecedenceApplicable = false;
                        templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.browseOption.mediaOption
                                        .copyPrecedence.copyPrecedence = 0;

                    }
                    StoragePolicyCopyEntity storagepolicycopy = new StoragePolicyCopyEntity();
                    storagepolicycopy.copyName = req.replicationGroupInfo.replicationInfo.storage.copy[0].StoragePolicyCopy.copyName;
                    templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.storagePolicy = storagepolicycopy;
                }
                else
                {
                    // Any replication plan that is created with the user provided source storage policy copy, set the copyPrecedence
                    // in mediaBrowseOption as 3 which forces the Job controller to pick the user selected storagepolicycopy in the
                    // restoreOptions at the time of pair creation.
                    templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.browseOption.mediaOption
                        .copyPrecedence.copyPrecedenceApplicable = true;
                    templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.browseOption.mediaOption
                        .copyPrecedence.copyPrecedence = 3;
                   templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.storagePolicy=  req.replicationGroupInfo.replicationInfo.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.storagePolicy;
                    Logger.Write(Severity.Informational, "User selected copy [" +
                    req.replicationGroupInfo.replicationInfo.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.storagePolicy.copyName
                    + "] as source of replication.");
                }

                // Each VM in the source content becomes a source item with a leading backslash; a
                // VM named app01 gives \app01.
                FileRstOption fileOption = new FileRstOption();
                fileOption.sourceItem = new List<string>();
                foreach (var vm in req.replicationGroupInfo.sourceInfo.vmContent.children)
                {
                    fileOption.sourceItem.Add("\\" + vm.name);
                }
                templatePlanResp.plan.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.fileOption = fileOption;
            }
            else
            {
                //To avoid conflicts delete the replication targets tags if replication type is BLOCKLEVEL
                templatePlanResp.plan.replicationTargets = null;
            }

            // createPlanReq.plan is the template plan object itself, so the status flag set next
            // lands on it and marks it as a replication group plan.
            createPlanReq.plan = templatePlanResp.plan;
            createPlanReq.plan.summary.planStatusFlag = PlanStatus.REPLICATION_GROUP;

            //Create the replication plan
            CVEdgePlanV2 cvPlan = new CVEdgePlanV2();
            // Under admin credentials the plan is created as the admin user; otherwise -1 is
            // passed in that position. An exception triggers cleanup of incomplete replication
            // groups and surfaces as HTTP 500 with the exception message.
            try
            {
                if (adminCredentialSession)
                    createPlanResp = cvPlan.CreatePlan(createPlanReq, adminUserId, -1, null);
                else
                    createPlanResp = cvPlan.CreatePlan(createPlanReq, -1, -1, null);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Informational, "Error occurred during replication plan creation. Cleaning up incomplete plan");
                GenericResp status = dbReplication.cleanupIncompleteReplicationGroups();
                if (status != null && status.errorCode != 0)
                {
                        Logger.Write(Severity.Informational, string.Format("Unable to cleanup incomplete replication groups. ErrorCode: [{0}]. ErrorString: [{1}]", status.errorCode, status.errorMessage));
                }
                throw new HandlerException(HttpStatusCode.InternalServerError, ex.Message);
            }

            // CreatePlan can also report failure without throwing. Only a positive errorCode in
            // the first error entry counts, and a null errors list skips the check. Cleanup then
            // runs and the error is thrown as INVALID_ARGUMENT.
            if (createPlanResp.errors?.Count > 0 && createPlanResp.errors[0].status.errorCode > 0)
            {
                Logger.Write(Severity.Informational, "Error occurred during replication plan creation. Cleaning up incomplete plan");
                GenericResp status = dbReplication.cleanupIncompleteReplicationGroups();
                if (status != null && status.errorCode != 0)
                {
                    Logger.Write(Severity.Informational, string.Format("Unable to cleanup incomplete replication groups. ErrorCode: [{0}]. ErrorString: [{1}]", status.errorCode, status.errorMessage));
                }
                throw new HandlerException(HandlerError.INVALID_ARGUMENT, createPlanResp.errors[0].status.errorCode, createPlanResp.errors[0].status.errorMessage ?? "Error creating replication plan and replication group");
            }

            // The flip reassigns ownership of the plan's associated entities from the admin id to
            // the caller, using the plan id returned by CreatePlan. Any nonzero return code is
            // thrown as INVALID_ARGUMENT.
            if (adminCredentialSession)
            {
                //Flip the userId of all the entities associated with plan created from admin userId
                //This will flip the owner id for current hypervisor and the entities protected by current hypervisor
                int nRet = 0;

                if ((nRet = dbReplication.flipUserIdForPlanAssocEntities(adminUserId, LoggedInUserId, createPlanResp.plan.summary.plan.planId)) != 0)
                    throw new HandlerException(HandlerError.INVALID_ARGUMENT, nRet, "Error in flipping permissions of entites associated to plan");
            }
            //Create the replication group on client server

            //Build subclient request
            if (req.replicationGroupInfo.type == ReplicationType.PERIODIC)
            {

                Logger.Write(Severity.Informational, "Replication plan created for PERIODIC replication");

                // The VM group is built from the request's sourceInfo object itself, so the edits
                // below also change the request. The subclient is named after the group, bound to
                // the new plan, hidden, and its VM content is added.
                var createSubClientRequest = new CreateSubClientRequest();
                CreateSubClientResponse createSubClientResponse = null;
                createSubClientRequest.subClientProperties = req.replicationGroupInfo.sourceInfo;
                createSubClientRequest.subClientProperties.subClientEntity.subclientName = req.replicationGroupInfo.replicationGroup.replicationGroupName;
                createSubClientRequest.subClientProperties.planEntity = new CvEntitiesMsg.PlanEntity();
                createSubClientRequest.subClientProperties.vmContentOperationType = ListOperationType.ADD;

                createSubClientRequest.subClientProperties.planEntity.planId = createPlanResp.plan.summary.plan.planId;
                (createSubClientRequest.subClientProperties.commonProperties ??= new SubClientCommonProp()).isSubclientHidden = true;
                // Each top-level VM content entry gets both match flags set to true before the
                // subclient is created.
                foreach (VMSubClientEntity v in createSubClientRequest.subClientProperties.vmContent.children)
                {
                    v.allOrAnyChildren = true;
                    v.equalsOrNotEquals = true;
                }

                //Create a replication group on ClientServer
                CVSubclient subclient = new CVSubclient();

                //Try replication group creation with auto-generated subclient name.
                if (!dbClient.isSubclientNameUnique(req.replicationGroupInfo.replicationGroup.replicationGroupName))
                {
                    var nonAdminUserFullName = dbUserManagement.GetUserFullName(LoggedInUserId);
                    createSubClientRequest.subClientProperties.subClientEntity.subclientName = req.replicationGroupInfo.replicationGroup.replicationGroupName + "_" + nonAdminUserFullName;
                }

                // An exception and a positive errorCode in the response both run the same cleanup
                // and end as HTTP 500, carrying either the exception message or the response's
                // errorString.
                try
                {
                    createSubClientResponse = subclient.CreateSubclient(createSubClientRequest);
                }
                catch(Exception ex)
                {
                    Logger.Write(Severity.Informational, "Error occurred during vmgroup creation. Cleaning up incomplete entities");
                    GenericResp status = dbReplication.cleanupIncompleteReplicationGroups();
                    if (status != null && status.errorCode !=0)
                    {
                        Logger.Write(Severity.Informational, string.Format("Unable to cleanup incomplete replication groups. ErrorCode: [{0}]. ErrorString: [{1}]", status.errorCode, status.errorMessage));
                    }
                    throw new HandlerException(HttpStatusCode.InternalServerError, ex.Message);
                }
               if (createSubClientResponse.response.errorCode > 0)
                {
                    Logger.Write(Severity.Informational, "Error occurred during vmgroup creation. Cleaning up incomplete entities");
                    GenericResp status = dbReplication.cleanupIncompleteReplicationGroups();
                    if (status != null && status.errorCode != 0)
                    {
                        Logger.Write(Severity.Informational, string.Format("Unable to cleanup incomplete replication groups. ErrorCode: [{0}]. ErrorString: [{1}]", status.errorCode, status.errorMessage));
                    }
                    throw new HandlerException((int)HttpStatusCode.InternalServerError, createSubClientResponse.response.errorString ?? "Unable to create replication group. Subclient creation failed");
                }

                Logger.Write(Severity.Informational, "VMgroup is created and associated to replication plan");

                // For periodic groups, the mask stored in the tables is the XML of a newly
                // constructed DiskLevelVMRestoreOption, and the task id comes from the plan that
                // CreatePlan returned.
                DiskLevelVMRestoreOption diskLevelVMRestoreOption = new DiskLevelVMRestoreOption();
                string replicationMask = XMLEncoder.encode(diskLevelVMRestoreOption);

                //Update replication group tables
                genericEntityResponse = dbReplication.updateReplicationGroupTables(ref newReplicationGroupId
                    , (int)createPlanResp.plan.replicationTargets.taskInfo[0].task.taskId
                    , replicationMask
                    , req.replicationGroupInfo.replicationGroup.replicationGroupName
                    , createPlanResp.plan.summary.plan.planId, 1);
            }
            else
            {
                // Non-periodic groups skip subclient creation. They send a block-level replication
                // request that carries the plan id and the first target's task as XML.
                Logger.Write(Severity.Informational, "Replication plan created for CONTINUOUS replication");
                //Set-VMBlockReplication request
                var setBlockReplication = new EVGuiMsg.SetVMBlockLevelReplicationReq();
                // The subclient id is read before the reset below zeroes it in sourceInfo; the
                // association entity also uses this saved value.
                setBlockReplication.subclientId = req.replicationGroupInfo.sourceInfo.subClientEntity.subclientId;
                setBlockReplication.opType = EVGuiMsg.SetReplicationOPType.ADDVMS_PERIODICTOCONTINUOUS;

                //Need to reset subclientId, commonProperties and vmContent for addVmsToPeriodicContinuous. Those are specific to Set-VMBlockReplication
                req.replicationGroupInfo.sourceInfo.subClientEntity.subclientId = 0;
                req.replicationGroupInfo.sourceInfo.commonProperties = null;
                req.replicationGroupInfo.sourceInfo.vmContent = null;

                // The stripped sourceInfo is reused as the request's subclient properties and
                // bound to the new plan.
                setBlockReplication.subClientProperties = req.replicationGroupInfo.sourceInfo;
                setBlockReplication.subClientProperties.planEntity = new CvEntitiesMsg.PlanEntity();
                setBlockReplication.subClientProperties.planEntity.planId = createPlanResp.plan.summary.plan.planId;
               
                if (req?.replicationGroupInfo?.replicationInfo?.replicationTargets?.taskInfo[0] != null)
                {
                    Logger.Write(Severity.Informational, "Received taskinfo for Continuous["
                                     + XMLEncoder.encode(req.replicationGroupInfo.replicationInfo.replicationTargets.taskInfo[0]) + "]");
                    // Adds a single client association built from the first target. The vCenter
                    // client and instance ids default to 0 when absent, the client name is read
                    // from esxServerName before that field is cleared further down, and the
                    // subclient id is the one saved above.
                    var bccrTaskInfo = req?.replicationGroupInfo?.replicationInfo?.replicationTargets?.taskInfo[0];
                    var restoreOptions = bccrTaskInfo.subTasks[0]?.options?.restoreOptions;
                    var associationEntity = new CvEntitiesMsg.GenericEntity();
                    var clientEntity = bccrTaskInfo.subTasks[0]?.options?.restoreOptions?.virtualServerRstOption?.vCenterInstance;
                    associationEntity.subclientId = setBlockReplication.subclientId;
                    associationEntity.applicationId = 106; //vsa
                    associationEntity.clientId = clientEntity?.clientId ?? 0;
                    associationEntity.clientName = restoreOptions?.virtualServerRstOption?.diskLevelVMRestoreOption?.esxServerName;
                    associationEntity.instanceId = clientEntity?.instanceId ?? 0;
                    associationEntity.instanceName = "VMWare";
                    associationEntity.srmReportSet = 0;
                    associationEntity.srmReportType = 0;
                    associationEntity.clientSidePackage = true;
                    associationEntity.consumeLicense = true;
                    associationEntity._type_ = EntityType.CLIENT_ENTITY;
                    bccrTaskInfo.associations = new List<GenericEntity>();
                    bccrTaskInfo.associations.Add(associationEntity);
                    // browseOption is replaced by one holding only the shared backupSet. The
                    // restore is marked block level, synchronous and ESX volume level, and
                    // commonOptions and volumeRstOption are created when missing.
                    // virtualServerRstOption must be present at this point.
                    if (restoreOptions != null)
                    {
                        //Add backupset
                        var browseOpt = new BrowseOption();
                        browseOpt.backupset = backupSet;
                        restoreOptions.browseOption = browseOpt; 
                        restoreOptions.virtualServerRstOption.isBlockLevelReplication = true;
                        //Set the following inplace of 3c2 options
                        if (restoreOptions.commonOptions == null) 
                        {
                            restoreOptions.commonOptions = new TMMsgMsg.RestoreCommonOptions(); 
                        }
                        restoreOptions.commonOptions.syncRestore = true;
                        restoreOptions.replicationType = DRReplicationType.BLOCK_LEVEL;
                        if (restoreOptions.volumeRstOption == null)
                        {
                            restoreOptions.volumeRstOption = new VolumeRestoreOption();
                        }
                        restoreOptions.volumeRstOption.volumeLevelRestoreType = VolumeLevelRestoreType.ESXServer;

                        // Fill empty nodes in info of advanced restore options,
                        // so that the webconsole does not show popup
                        // warning to take care of advanced restore options
                        DiskLevelVMRestoreOption diskLevelVMRestoreOption = restoreOptions.virtualServerRstOption?.diskLevelVMRestoreOption;
                        
                        if (diskLevelVMRestoreOption != null)
                        {
                            // esxServerName and power-on are cleared. When advanced restore
                            // options exist, the first one supplies the default host, resource
                            // pool, datastore and recovery options.
                            diskLevelVMRestoreOption.esxServerName = null;
                            diskLevelVMRestoreOption.powerOnVmAfterRestore = false; 
                            var advancedRestores = diskLevelVMRestoreOption.advancedRestoreOptions;
                            if (advancedRestores != null && advancedRestores.Count > 0)
                            {
                                if(diskLevelVMRestoreOption.defaultRestoreSettings == null)
                                {
                                    diskLevelVMRestoreOption.defaultRestoreSettings = new VMWAdvancedRestoreOptions();
                                }
                                diskLevelVMRestoreOption.defaultRestoreSettings.esxHost = advancedRestores[0].esxHost;
                                diskLevelVMRestoreOption.defaultRestoreSettings.resourcePoolPath = advancedRestores[0].resourcePoolPath;
                                diskLevelVMRestoreOption.defaultRestoreSettings.Datastore = advancedRestores[0].Datastore;
                                diskLevelVMRestoreOption.defaultRestoreSettings.blrRecoveryOpts = advancedRestores[0].blrRecoveryOpts;
                                // Adds one browse path node per advanced restore option. Both the
                                // plain and vm-prefixed host, datastore and resource pool fields
                                // get the same value, and the VM name fills browsePath and
                                // DisplayName.
                                bccrTaskInfo.subTasks[0].options.vmBrowsePathNodes = new List<VMBrowsePathNode>();
                                foreach (VMWAdvancedRestoreOptions vm in advancedRestores)
                                {
                                    var visited_vm = new VMBrowsePathNode();
                                     visited_vm.vmGUID= vm.guid;
					                 visited_vm.esxHost  = vm.esxHost;
                                     visited_vm.vmEsxHost = vm.esxHost;
					                 visited_vm.datastore = vm.Datastore;
                                     visited_vm.vmDataStore = vm.Datastore;
					                 visited_vm.isMetadataAvaiable= false;
					                 visited_vm.resourcePoolPath = vm.resourcePoolPath;
                                     visited_vm.vmeResourcePoolPath = vm.resourcePoolPath;
					                 visited_vm.browsePath = vm.name;
                                     visited_vm.DisplayName = vm.name;
                                     bccrTaskInfo.subTasks[0].options.vmBrowsePathNodes.Add(visited_vm);
                                }
                            }
                        }
                    }
                    Logger.Write(Severity.Informational, "Updated taskinfo for Continuous["
                                     + XMLEncoder.encode(req.replicationGroupInfo.replicationInfo.replicationTargets.taskInfo[0]) + "]");
                }
                //insert the modified schedule to set-vmbr
                string strTaskInfo = xe.encodeObject(req.replicationGroupInfo.replicationInfo.replicationTargets.taskInfo[0]);
                setBlockReplication.blockLevelReplicationTaskXML = strTaskInfo;

                string errorMessage = string.Empty;
                int errorCode = 0;
                (int, ProcessingInfoBase) res = CommServRef.HandleMessage(setBlockReplication, typeof(EVGuiMsg.SetVMBlockLevelReplicationResp), LoggedInUserId, CurrentLocaleId);
                var setVMBlockReplicationResponse = res.Item2 as EVGuiMsg.SetVMBlockLevelReplicationResp;
                if (res.Item1 != 0 || (setVMBlockReplicationResponse?.errorCode ?? 0) != 0)
                {
                    if (setVMBlockReplicationResponse != null)
                    {
                        errorMessage = setVMBlockReplicationResponse.errorMessage;
                        errorCode = setVMBlockReplicationResponse.errorCode;
                    }
                    else
                        errorMessage = "Failed to create continuous replication group";

                    Logger.Write(Severity.Informational, "Error occurred during pair creation. Cleaning up incomplete entities");
                    GenericResp status = dbReplication.cleanupIncompleteReplicationGroups();
                    if (status != null && status.errorCode != 0)
                    {
                        Logger.Write(Severity.Informational, string.Format("Unable to cleanup incomplete replication groups. ErrorCode: [{0}]. ErrorString: [{1}]", status.errorCode, status.errorMessage));
                    }
                    throw new HandlerException(HandlerError.INVALID_ARGUMENT, errorCode, errorMessage ?? "Unable to create replication group. Subclient creation failed.");

                }

                // The mask for this type lists only the VM names from the request's advanced
                // restore options, so two VMs give two entries holding nothing but a name. Task id
                // 0 is passed because no plan task exists here.
                DiskLevelVMRestoreOption replicationMaskOption = new DiskLevelVMRestoreOption();
                var advancedRestore = new List<VMWAdvancedRestoreOptions>();
                foreach (var vm in req.replicationGroupInfo.replicationInfo.replicationTargets.taskInfo[0].subTasks[0].options.restoreOptions.virtualServerRstOption.diskLevelVMRestoreOption.advancedRestoreOptions)
                {
                    var addvm = new VMWAdvancedRestoreOptions();
                    addvm.name = vm.name;
                    advancedRestore.Add(addvm);
                }
                replicationMaskOption.advancedRestoreOptions = advancedRestore;
                string replicationMask = XMLEncoder.encode(replicationMaskOption);

                //Update replication group tables. Associate the plan with null task id.
                genericEntityResponse = dbReplication.updateReplicationGroupTables(ref newReplicationGroupId
                    , 0 //Pass 0 as taskid for blockreplication as _ReplicationGroup task doesn't exist.
                    , replicationMask
                    , req.replicationGroupInfo.replicationGroup.replicationGroupName
                    , createPlanResp.plan.summary.plan.planId, 1);
            }

            // Both branches leave genericEntityResponse set. A positive errorCode is thrown as
            // INVALID_ARGUMENT even though the plan and subclient or pair already exist at this
            // point.
            if (genericEntityResponse.errorCode > 0)
            {
                throw new HandlerException(HandlerError.INVALID_ARGUMENT,
                (int)genericEntityResponse.errorCode,
                genericEntityResponse.errorString ?? "Unable to update replication group tables");
            }

            //Audit log operation
            EvExternalCppSharp.EvGuiAuditCppSharp guiAudit = new EvGuiAuditCppSharp();
            // Records an audit entry for the operation with the group name as its only message
            // parameter; guiAudit() submits it once the parameter has been added.
            guiAudit.setGUIAuditOperation(1409286816, LoggedInUserId);

            EvMessageContainerCppSharp msgEvent = new EvMessageContainerCppSharp();
            msgEvent.SetMessageID(1426065150, true);
            msgEvent.push(req.replicationGroupInfo.replicationGroup.replicationGroupName);
            guiAudit.addGUIAuditParam(msgEvent);

            guiAudit.guiAudit();

            // status1 starts at success, so skipping the credential step, or giving neither a user
            // name nor a positive credential id, counts as success.
            GenericResp status1 = new GenericResp();
            status1.errorCode = 0;
            //Add the credential information of client_backupset
            if (req.replicationGroupInfo.isvmGuestCredentialsSet == true)
            {
                //credentials entity is passed
                if (!string.IsNullOrEmpty(req.replicationGroupInfo.vmGuestCredentials.userPassword?.userName))
                {
                    // The password bytes are decoded as UTF-8 and encrypted before storage.
                    // Credentials are stored against newReplicationGroupId, which the table update
                    // must already have set.
                    string rawPassword = Encoding.UTF8.GetString(req.replicationGroupInfo.vmGuestCredentials.userPassword.password);

                    string encryptedPassword;
                    Common.Util.EncryptPasswordForDBStorage(rawPassword, out encryptedPassword);

                    status1 = dbReplication.setCredentialForReplicationGroup(newReplicationGroupId, 1,
                       req.replicationGroupInfo.vmGuestCredentials.userPassword.userName, encryptedPassword, 0, LoggedInUserId);
                }
                else if (req.replicationGroupInfo.vmGuestCredentials.credentialEntity?.credentialId > 0)
                {
                    // A saved credential is referenced only by its id, with an empty user name and
                    // password.
                    status1 = dbReplication.setCredentialForReplicationGroup(newReplicationGroupId, 1, "", "",
                        req.replicationGroupInfo.vmGuestCredentials.credentialEntity.credentialId, LoggedInUserId);
                }
            }

            // A credential failure is only logged; the group is still reported as created and its
            // id returned.
            if (status1.errorCode != 0)
            {
                Logger.Write(Severity.Informational, string.Format("Failed to set credentials for replication group:[{0}]",
                    newReplicationGroupId));
            }
            Logger.Write(Severity.Informational, string.Format("Successfully created replication group: [{0}]", newReplicationGroupId));
            // The response carries only the new group id.
            createReplicationGroupResp.replicationGroup.replicationGroupId = newReplicationGroupId;
            return createReplicationGroupResp;
        }
    }
}
