/*
 * Serves virtual-server and replication requests for the web handler. It browses a pseudo client's
 * inventory, reads and sets a hypervisor's proxy member servers, reads and updates
 * block-replication boot info, recovery options and VM scale data, and assembles replication group
 * details. Most methods build a request message and send it through ProcessMessage, the CommServ
 * app manager or a database context obtained from GetService. An error code in the reply becomes a
 * HandlerException. The browse method needs a fixed order: resolve the pseudo client, check the
 * Browse capability, parse the path into typed nodes, then, for Hyper-V instances, set a discovery
 * flag around the call and restore it in a finally block.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using ApiMsg;
using AppMsg;
using BlockReplicationMsg;
using CommonMsg;
using GALLANIX.WebServer.Constants;
using GALLANIX.WebServer.Handlers.Plan;
using GALLANIX.WebServer.Services;
using CvEntitiesMsg;
using CVGuiMsg;
using EVGuiMsg;
using TMMsgMsg;
using VirtualServerMsg;
using XmlManagedMsg;

#endregion

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVWebHandlerVMManagement : CVWebHandlerBase
    {
        /// <summary>
        /// This method will bwoose the inventory of virtual server/psuedo client given by its id.
        /// </summary>
        /// <param name="iClientId"></param>
        /// Inventory of psuedo client to browse.
        /// <param name="server"></param>
        /// Name of the virtual server to browse. This can be a vcenter name or esx server name. Must represent/managed at inventory/pseudo client level.
        /// <param name="username"></param>
        /// Login ID to use for accessing server inventory.
        /// <param name="password"></param>
        /// Password of the login ID to be used for browse operation.
        /// <param name="inventoryPath"></param>
        /// Path to the browse (without server or client name).
        /// <param name="delimiter_1"></param>
        /// Delimiter of the browse path.
        /// <param name="delimiter_2"></param>
        /// Object:Value pair delimiter
        /// <param name="iSortOrder"></param>
        /// Sort order for the virtual machines returned by the operation
        /// May be 0 (ignore sorting), 1(Ascending on name), -1(Descending on name)
        /// <param name="userId"></param>
        /// <param name="localeId"></param>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public BrowseInventory BrowseVSPseudoClientInventory(int iClientId, string server, string username, string password,
            string inventoryPath, string delimiter_1, string delimiter_2, int iSortOrder, int userId, int localeId)
        {
            // Only the first character of each delimiter argument is used. A null or empty
            // argument falls back to backslash for path segments and colon for the parts inside a
            // segment, so "//" yields a single '/' delimiter.
            char[] del1 = {string.IsNullOrEmpty(delimiter_1) ? '\\' : delimiter_1[0]};
            char[] del2 = {string.IsNullOrEmpty(delimiter_2) ? ':' : delimiter_2[0]};
            BrowseInventory retval = null;
            // The leading backslash is added whatever del1 is. With the default delimiter, the
            // RemoveEmptyEntries split below drops the empty first segment this creates.
            if (!inventoryPath.StartsWith("\\"))
                inventoryPath = "\\" + inventoryPath;

            // These locals are filled by reference from the pseudo client lookup below.
            // serverToBrowse and appType are the values used later.
            string GUID = string.Empty;
            string serverToBrowse = string.Empty;
            string serverOSName = string.Empty;
            int? proxyClientId = 0;
            int? appType = 0;
            var veEntityDataProvider = GetService<ICVIDAEntityDbContext>();
            try
            {
                base.Logger.Write(Severity.Information,
                    $"Querying pseudo client server info for pseudo client {iClientId}",
                    nameof(BrowseVSPseudoClientInventory));
                // The lookup returns the resolved client id, which overwrites iClientId, so the
                // permission check and the request use the returned id. A return of zero means no
                // pseudo client matched and produces a 404.
                if ((iClientId = veEntityDataProvider.AppGetVSPseudoClientServerInfo(iClientId, "", ref proxyClientId,
                        ref appType, ref serverToBrowse, ref serverOSName,
                        ref GUID)) == 0)
                    throw new HandlerException(HttpStatusCode.NotFound, nameof(BrowseVSPseudoClientInventory));
            }
            catch (Exception dbException) when (!(dbException is HandlerException))
            {
                // The exception filter lets the NotFound HandlerException above pass through
                // unchanged. Any other failure during the lookup is wrapped as a
                // DbExecutionFailure that carries the original message.
                throw new HandlerException(HandlerError.DbExecutionFailure, ErrorCodes.CVP_ERR_UNDEFINED_ERROR_CODE,
                    dbException.Message, null, nameof(BrowseVSPseudoClientInventory));
            }

            var authDataProvider = GetService<ICVAuthDbContext>();
            // The capability check runs only after a successful lookup, so an unknown client
            // yields NotFound rather than PermissionDenied.
            if (!authDataProvider.UserHasCapabilityOnClient(userId, iClientId, Capabilities.Browse))
                throw new HandlerException(HandlerError.PermissionDenied, ErrorCodes.CVP_ERR_UNDEFINED_ERROR_CODE,
                    $"Browse content of server represented by pseudo client [{iClientId}] could not be completed. User [{userId}] has no necessary permissions. Browse aborted.",
                    null, nameof(BrowseVSPseudoClientInventory));
            // A server name from the caller overrides the name stored for the pseudo client.
            // Otherwise the stored name from the lookup is browsed.
            if (!string.IsNullOrEmpty(server))
            {
                serverToBrowse = server;
            }

            if (string.IsNullOrEmpty(server))
                base.Logger.Write(Severity.Information,
                    $"Browse content for pseudo client [{iClientId}] of the [{serverToBrowse}]",
                    nameof(BrowseVSPseudoClientInventory));
            else
                base.Logger.Write(Severity.Information,
                    $"Browse content for server [{server}] using pseudo client [{iClientId}]",
                    nameof(BrowseVSPseudoClientInventory));

            // Each tuple holds the object type, the object name and an optional GUID taken from
            // one path segment, in path order.
            List<Tuple<VSObjType, string, string>> browsePaths =
                new List<Tuple<VSObjType, string, string>>();
            // Example with default delimiters: "\A:x\B:y:g" splits into "A:x" and "B:y:g". If A
            // and B parse as VSObjType names, these become the tuples (A, x, "") and (B, y, g).
            var components = inventoryPath.Split(del1, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < components.Length; i++)
            {
                if (components[i].Length > 0)
                {
                    string[] obj = components[i].Split(del2);
                    // A segment must split into exactly two or three parts. For example "A" or
                    // "A:x:g:z" is rejected with 400, and a name containing the pair delimiter
                    // also produces too many parts.
                    if (obj.Length == 2 || obj.Length == 3)
                    {
                        VSObjType t;
                        // Type names are matched case-insensitively. Enum.TryParse also accepts a
                        // numeric string here.
                        if (!Enum.TryParse(obj[0], true, out t))
                            throw new HandlerException(HttpStatusCode.BadRequest,
                                $"Invalid virtual server object type {obj[0]}. Operation could not be completed.");
                        else
                            browsePaths.Add(new Tuple<VSObjType, string, string>(t, obj[1],
                                obj.Length == 2 ? string.Empty : obj[2]));
                    }
                    else
                    {
                        throw new HandlerException(HttpStatusCode.BadRequest,
                            $"Invalid inventory path format {components[i]} : Expected 2 or 3 elements, got {obj.Length}. Operation could not be completed.");
                    }
                }
            }

            // apptypeId is fixed and instanceId is the app type returned by the lookup.
            // InventoryInfo is built only when the path has two or more nodes: its root is the
            // first node, with the delimiter prefixed to the name and no GUID.
            GetBrowseInventoryReq req =
                new GetBrowseInventoryReq()
                {
                    appId = new AppId()
                    {clientId = iClientId, apptypeId = 106, instanceId = appType.Value},
                    InventoryInfo = browsePaths.Count <= 1
                        ? null
                        : new VMInventoryInfo()
                        {
                            type = browsePaths[0].Item1, name = $"{del1[0]}{browsePaths[0].Item2}",
                            inventoryInfo = new List<VMInventoryInfo>()
                        },
                    userPassword = new UserPassword()
                };
            // This is the child list that the next node is appended to. It is null only when
            // InventoryInfo is null, that is with fewer than two nodes, and in that case the loop
            // below never takes its i > 0 branch.
            List<VMInventoryInfo> currenParentList = req.InventoryInfo?.inventoryInfo;
            if (!string.IsNullOrEmpty(username)) req.userPassword.userName = username;
            if (!string.IsNullOrEmpty(password))
            {
                // The password is sent as ASCII bytes, so any non-ASCII character becomes '?'.
                req.userPassword.password = System.Text.Encoding.ASCII.GetBytes(password);
                req.userPassword.passwordEncryptionType = 5;
            }

            // browsePath gets the delimiter plus the name of every node, without types or GUIDs.
            // Each node after the first becomes the single child of the previous node. Example:
            // nodes x, y, z with '\' give browsePath "\x\y\z" and the chain x→y→z under the root.
            for (int i = 0; i < browsePaths.Count; i++)
            {
                // browsePath starts out null, and interpolating null yields an empty string, so
                // the first pass produces just the delimiter and the first name.
                req.browsePath = $"{req.browsePath}{del1[0]}{browsePaths[i].Item2}";
                if (i > 0)
                {
                    VMInventoryInfo newInventory =
                        new VMInventoryInfo()
                        {
                            type = browsePaths[i].Item1, name = browsePaths[i].Item2, strGUID = browsePaths[i].Item3,
                            inventoryInfo = new List<VMInventoryInfo>()
                        };
                    currenParentList.Add(newInventory);
                    currenParentList = newInventory.inventoryInfo;
                }
            }

            // With no path nodes, the browse starts at the root, which is a single delimiter.
            if (string.IsNullOrEmpty(req.browsePath))
                req.browsePath = $"{del1[0]}";

            // Holds the values returned when the Hyper-V discovery flag is set, so the finally
            // block can restore them. It stays null for every other instance type.
            object[] flagStates = null;

            if (!String.IsNullOrEmpty(server))
            {
                //Specific server name is passed as a parameter
                req.serverName = serverToBrowse;
            }

            // For Hyper-V instances, the server name is sent even when the caller passed none. The
            // discovery flag is set to 1 only for the duration of the call.
            if (appType.HasValue && appType.Value == (int) VirtualizationInstanceType.Hyper_VInstance)
            {
                req.serverName = serverToBrowse;
                flagStates = __setHyperVDiscoveryFlag(1);
            }

            try
            {
                // Item1 zero means a reply arrived, and Item2 is then either a BrowseInventory or
                // the GenericResp error type. Any nonzero Item1 is reported as a 500 below,
                // without details.
                var response = CommServRef.HandleMessageAppManager(req, typeof(BrowseInventory), typeof(CVGuiMsg.GenericResp),
                    false, userId, localeId);
                if (response.Item1 == 0)
                {
                    var errResponse = response.Item2 as CVGuiMsg.GenericResp;
                    if (errResponse != null)
                    {
                        // A GenericResp reply is an error from the app manager; its own code and
                        // message are passed on to the caller.
                        throw new HandlerException(HandlerError.UnderlyingService, errResponse.errorCode,
                            errResponse.errorMessage, null, nameof(BrowseVSPseudoClientInventory));
                    }
                    else
                    {
                        retval = response.Item2 as BrowseInventory;
                        // An iSortOrder of -1 sorts names descending, 0 keeps the server's order,
                        // and any other value sorts ascending, so 2 behaves like 1.
                        if (iSortOrder != 0)
                            __inventory_Sort(retval.inventoryInfo, (iSortOrder == -1 ? false : true));
                    }
                }
                else
                {
                    throw new HandlerException((int) HttpStatusCode.InternalServerError,
                        nameof(BrowseVSPseudoClientInventory));
                }
            }
            finally
            {
                // This runs after success and after every exception from the call. The condition
                // repeats the one that captured flagStates, so restoring happens only when the
                // flag was actually set.
                if (appType.HasValue && appType.Value == (int) VirtualizationInstanceType.Hyper_VInstance)
                    __setHyperVDiscoveryFlag(flagStates);
            }

            return retval;
        }
        /// <summary>
        /// Reads the instance at the associated-clients property level. If no instance comes back,
        /// entity is left unset. If one does, entity becomes a list filled with member-server
        /// clients only for the HYPERVISOR_HVVM app type, and stays empty for other types.
        /// </summary>
        public ApiMsg.ProxyInfoResp GetHypervisorProxies(int hypervisorId)
        {
            var req = new GetInstancePropertiesRequest()
            {
                association = new Associations()
                {
                    entity = new List<GenericEntity>()
                    {
                        new GenericEntity()
                        {
                            clientId = hypervisorId
                        }
                    }
                },
                filterOptions = new ListOptions()
                {
                    propertyLevel = ListPropertyLevels.LIST_PROPERTY_LEVEL_ASSOCIATED_CLIENTS
                }
            };

            var response = GetInstanceProperties(req);
            //if instance is present, get list of members
            var respAPi = new ApiMsg.ProxyInfoResp();
            if (response != null && response.instanceProperties?.Any() == true)
            {
                //Get members 
                respAPi.entity = new List<GenericEntity>(); //converted to generic entity structure
                // Only the first instance in the response is examined.
                if (ConstVars.HYPERVISOR_HVVM == response.instanceProperties[0].appType)
                {
                    var members = response?.instanceProperties[0].virtualServerInstance?.associatedClients?.memberServers;

                    if (members != null)
                    {
                        foreach (var m in members)
                        {
                            // Each member server contributes its client entity unchanged, so the
                            // caller receives GenericEntity values rather than MemberServer
                            // wrappers.
                            respAPi.entity.Add(m.client);
                        }
                    }
                }

            }
            return respAPi; //response
        }
        /// <summary>
        /// Any entry in errors turns into a DbExecutionFailure with the first error's code and
        /// string; later errors are not reported. A null response is returned as null, and
        /// GetHypervisorProxies handles that case.
        /// </summary>
        private GetInstancePropertiesResponse GetInstanceProperties(GetInstancePropertiesRequest request)
        {
            GetInstancePropertiesResponse resp =
                ProcessMessage(request, typeof(GetInstancePropertiesResponse), true) as GetInstancePropertiesResponse;
            if (resp?.errors?.Count > 0)
            {
                string errStr = resp.errors[0].errorString;
                int errCode = (int)resp.errors[0].errorCode;
                throw new HandlerException(HandlerError.DbExecutionFailure, errCode,
                        errStr, null, nameof(GetInstanceProperties));
            }
            return resp;
        }
        /// <summary>
        /// Sends the given entities as the hypervisor's associated member servers. A null or empty
        /// entity list sends an empty member list.
        /// </summary>
        public ApiMsg.GenericResp UpdateHypervisorProxies(int hypervisorId, UpdateProxyInfoReq updateProxyInfoReq)
        {
            //Convert from list<GenericEntity> to list<MemberServer> as AppManager implementation dependent upon it.
            //At DataAccess layer, MemberServers will again get converted back to list<GenericEntity>
            MemberServers memservers = new MemberServers();
            memservers.memberServers = new List<MemberServer>();
            if (updateProxyInfoReq?.entity?.Any() == true)
            {
                foreach (var e in updateProxyInfoReq.entity)
                {
                    MemberServer m = new MemberServer() { client = e };
                    memservers.memberServers.Add(m);
                }
            }
            // Only associatedClients carries data here; the GUID and path are null and the flag is
            // 0. The hypervisor is identified through the association's clientId.
            var req = new UpdateInstancePropertiesRequest()
            {
                instanceProperties = new InstanceInformation()
                {
                    virtualServerInstance = new VirtualServerInstance()
                    {
                        associatedClients = memservers,
                        hypervisorGuid = null,
                        instancePath = null,
                        instancePropertiesFlag = 0,
                    },
                },
                association = new Associations()
                {
                    entity = new List<GenericEntity>()
                    {
                        new GenericEntity()
                        {
                            clientId = hypervisorId
                        }
                    }
                }
            };

            var response =
                ProcessMessage(req, typeof(UpdateInstancePropertiesResponse), true) as UpdateInstancePropertiesResponse;
            // Any entry in the response list is treated as a failure and the first one is
            // reported, so a successful reply carries an empty or null list. A null reply also
            // counts as success.
            if (response?.response?.Count > 0)
            {
                string errStr = response.response[0].errorString;
                int errCode = (int)response.response[0].errorCode;
                throw new HandlerException(HandlerError.DbExecutionFailure, errCode,
                        errStr, null, nameof(UpdateHypervisorProxies));
            }

            // An empty GenericResp is the success result.
            return new ApiMsg.GenericResp() { };
        }

        /// <summary>
        /// The integer boot type is cast directly to BlockReplicationBootType, so any integer is
        /// passed on as is. The request is logged XML-encoded at Debug level and the database
        /// context's result is returned as given.
        /// </summary>
        public GetBlockReplicationBootInfoResp GetContinuousReplicationMonitorBootInfo(int replicationPairId, int bootType, bool getLatest)
        {
            var request = new GetBlockReplicationBootInfoReq()
            {
                pairId = replicationPairId, 
                bootType = (BlockReplicationBootType)bootType,
                getLatest=getLatest
            };
            Logger.Write(Severity.Debug, $"Processing request [{XMLEncoder.encode(request)}]",
                nameof(GetContinuousReplicationMonitorBootInfo));

            var vrDataProvider = GetService<IVirtualizationDbContext>();
            var retVal = vrDataProvider.GetContinuousReplicationMonitorBootInfo(request);
            return retVal;
        }
        public AppMsg.GenericResp UpdateContinuousReplicationMonitorBootInfo(SetBlockReplicationBootInfoReq req)
        {
            var vrDataProvider = GetService<IVirtualizationDbContext>();
            var retval = vrDataProvider.UpdateContinuousReplicationMonitorBootInfo(req);
            // A nonzero errorCode from the database context becomes an UnderlyingService
            // exception. Otherwise the same response object is returned.
            if (retval.errorCode != 0)
            {
                throw new HandlerException(HandlerError.UnderlyingService,
                   retval.errorCode, retval.errorMessage, null, nameof(UpdateContinuousReplicationMonitorBootInfo));
            }
            return retval;
        }

        public BLRUpdateRecoveryOptionsResp UpdateContinuousReplicationMonitorRecoveryOptions(BLRUpdateRecoveryOptionsReq req)
        {
            // The request goes through ProcessMessage unchanged. A nonzero errorCode is raised
            // with the reply's errorMsg.
            var resp = ProcessMessage(req, typeof(BLRUpdateRecoveryOptionsResp), true) as BLRUpdateRecoveryOptionsResp;
            if (resp.errorCode != 0)
            {
                throw new HandlerException(HandlerError.UnderlyingService,
                   resp.errorCode, resp.errorMsg, null, nameof(UpdateContinuousReplicationMonitorRecoveryOptions));
            }
            return resp;
        }

        public GetVMScaleResp GetContinuousReplicationMonitorVmScaleInfo(int subclientId, string vmUuid, int destProxyClientId)
        {
            // The subclient id is sent as appId, together with the VM UUID and the destination
            // proxy client.
            var request = new GetVMScaleReq()
            {
                appId = subclientId,
                vmUUId = vmUuid,
                dstProxyClientId = destProxyClientId
            };
            Logger.Write(Severity.Debug, $"Processing request [{XMLEncoder.encode(request)}]",
                nameof(GetContinuousReplicationMonitorVmScaleInfo));
            var resp = ProcessMessage(request,typeof(GetVMScaleResp),true) as GetVMScaleResp;
            // A nonzero errorCode is raised as UnderlyingService; otherwise the scale reply is
            // returned unchanged.
            if (resp.errorCode != 0)
            {
                throw new HandlerException(HandlerError.UnderlyingService,
                    resp.errorCode, resp.errorMsg, null, nameof(GetContinuousReplicationMonitorVmScaleInfo));
            }
            return resp;
        }

        /// <summary>
        /// Gets replication group details
        /// </summary>
        /// <param name="replicationGroupId">
        /// replication group ID of the replication group whose details are to be fetched
        /// </param>
        /// <param name="LoggedInUserId">
        /// user ID of the logged in user for which replication group details are to be fetched
        /// </param>
        /// <param name="CurrentLocaleId">
        /// Locale id of the language the GUI is present on(For translation purposes)
        /// </param>
        /// <returns>
        /// Returns a replicationGroup details object consiting of various details about the replication group
        /// </returns>
        public GetReplicationGroupResp GetReplicationGroupDetails(int replicationGroupId, int LoggedInUserId, int CurrentLocaleId)
        {
            var replicationDataProvider = GetService<ICVReplicationDbContext>();
            var replicationType = ReplicationType.RT_CONTINUOUS_REPLICATION;
            var replicationGroupName = "";
            // Returns the associated ids and fills replicationType and replicationGroupName by
            // reference. The type chooses which branch below interprets the group id.
            var assocIds = replicationDataProvider.getReplicationGroupAssocId(replicationGroupId, ref replicationType, ref replicationGroupName);
            var replicationGroupResp = new GetReplicationGroupResp();
            // These plan lookup arguments are the same in both branches.
            var planClass = PlanClass.cvUnknownPlanEntity;
            var planType = PlanType.cvReplication;
            var planSubtype = PlanSubtype.cvEdgePlan;
            var listPropertyLevels = ListPropertyLevels.LIST_PROPERTY_LEVEL_PLAN;
            var error = new ApiMsg.GenericResp();
            var edgePlanDataProvider = GetService<ICVEdgePlanDbContext>();
            var planInfo = new PlanInfo();
            var planH = new CVEdgePlanV2();//We have used edge plan planobject as it is also similar to replication plans

            var subclientId = 0;
            var planId = 0;
            //If type is VDS type, replicationGroupId in GUI is the taskId. In case of continuous type, it is planId. 
            //So we need to get subclientId of subclient in replication group and use it to get plan
            if (replicationType == TMMsgMsg.ReplicationType.RT_VIRTUAL_DR_SAVER_REPLICATION)
            {
                // For this type, the first associated id is treated as the task id.
                var taskId = assocIds[0];
                var getTaskDetailsResp = new TMMsgMsg.GetTaskDetailResp();
                var request = new TMMsgMsg.SvcGetTaskDetailReq();
                if (request.taskReq == null)
                {
                    request.taskReq = new TMMsgMsg.GetTaskDetailReq();
                }
                request.taskReq.taskId = taskId;
                var taskH = new CVWebHandlerTask();
                getTaskDetailsResp = taskH.GetTaskDetails(request, LoggedInUserId, CurrentLocaleId);
                // A missing task, or a task with id 0, is reported as an invalid replication group
                // id.
                if (getTaskDetailsResp.taskInfo == null || getTaskDetailsResp.taskInfo.task == null
                    || getTaskDetailsResp.taskInfo.task.taskId == 0)
                    throw new HandlerException(HandlerError.UnderlyingService, "Invalid replicationGroupId provided. Please try again");
                Logger.Write(Severity.Information, $"Obtained task details taskId: {taskId}", nameof(GetReplicationGroupDetails));
                // subclientId stays 0 when the task has no associations or its first association
                // has subclient 0. The plan lookup below then runs with 0.
                if (getTaskDetailsResp.taskInfo.associations != null &&
                    getTaskDetailsResp.taskInfo.associations[0].subclientId != 0)
                {
                    subclientId = getTaskDetailsResp.taskInfo.associations[0].subclientId;
                }
                Logger.Write(Severity.Information, $"Obtained subclientId: {subclientId}", nameof(GetReplicationGroupDetails));
                planId = edgePlanDataProvider.AppGetSubclientPlan(subclientId);
                Logger.Write(Severity.Information, $"Obtained planId: {planId}", nameof(GetReplicationGroupDetails));
                // Plan errors come back through the ref error rather than as exceptions; they are
                // checked only after the plan has been attached, and that attachment is discarded
                // on throw.
                planInfo = planH.GetPlanObject(planId, planClass, planType, planSubtype, listPropertyLevels, ref error, -1, -1, 0);
                if (planInfo.replicationTargets == null)
                {
                    planInfo.replicationTargets = new PlanReplicationTargets();
                }
                // The fetched task is attached as the only replication target task only when the
                // plan has no task list. An existing list is kept and the fetched task is not
                // added to it.
                if (planInfo.replicationTargets.taskInfo == null)
                {
                    planInfo.replicationTargets.taskInfo = new List<TaskInfo>();
                    planInfo.replicationTargets.taskInfo.Add(getTaskDetailsResp.taskInfo);
                }
                replicationGroupResp.replicationInfo = planInfo;
                Logger.Write(Severity.Information, $"Obtained plan details and populated replication group info in planInfo", nameof(GetReplicationGroupDetails));
                if (error != null && error.errorCode > 0)
                {
                    throw new HandlerException(HandlerError.UnderlyingService,
                                error.errorCode, error.errorMessage ?? "Error fetching replication group",
                                null, nameof(GetReplicationGroupDetails));
                }
                // In this branch the group details are built locally from the id, name and type
                // returned by the first lookup, rather than read from the replication database
                // context.
                replicationGroupResp.replicationGroupDetails = new ReplicationGroupDetails();
                replicationGroupResp.replicationGroupDetails.replicationGroup = new ReplicationGroupEntity();
                replicationGroupResp.replicationGroupDetails.replicationGroup.replicationGroupId = replicationGroupId;
                replicationGroupResp.replicationGroupDetails.replicationGroup.replicationGroupName = replicationGroupName;
                replicationGroupResp.replicationGroupDetails.type = replicationType;
            }
            else
            {
                // For every other type, the group id maps directly to a plan, and plan id 0 means
                // the group is unknown.
                planId = replicationDataProvider.getReplicationGroupPlan(replicationGroupId);
                if (planId == 0)
                    throw new HandlerException(HandlerError.UnderlyingService, "Invalid replicationGroupId provided. Please try again");
                planInfo = planH.GetPlanObject(planId, planClass, planType, planSubtype, listPropertyLevels, ref error, -1, -1, 0);
                if (error != null && error.errorCode > 0)
                {
                    throw new HandlerException(HandlerError.UnderlyingService,
                                error.errorCode, error.errorMessage ?? "Error fetching replication plan details",
                                null, nameof(GetReplicationGroupDetails));
                }
                Logger.Write(Severity.Information, $"Obtained plan details successfully", nameof(GetReplicationGroupDetails));
                // This replaces the response object created at the top with the one from the
                // database context. The plan fetched above is then set on it.
                replicationGroupResp = replicationDataProvider.getReplicationGroupDetails(replicationGroupId, LoggedInUserId, CurrentLocaleId);
                replicationGroupResp.replicationInfo = planInfo;
            }
            Logger.Write(Severity.Information, $"Obtained replication group details successfully", nameof(GetReplicationGroupDetails));
            return replicationGroupResp;
        }

    }
}
