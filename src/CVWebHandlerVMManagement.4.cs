/*
 * Wraps disaster-recovery group, virtual machine browse and storage provisioning requests for the
 * web layer. Most methods build a request message, log it as XML, send it through ProcessMessage
 * or CommServRef.HandleMessage, and turn a nonzero error code in the reply into a
 * HandlerException. The VM browse methods first read the pseudo client's server info and proxy
 * list from the entity database. They then pick one or more proxy clients and attach credentials
 * before sending. The storage provisioning methods skip messaging and fill a request object in
 * place through database calls, wrapping any exception as an internal server error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

using GALLANIX.WebServer.Services;

using XmlManagedMsg;

using Common = GALLANIX.WebServer.Handlers.Common;
using System.Net.Http;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVWebHandlerVMManagement : CVWebHandlerBase
    {
        #region VM DRGroups

        /// <summary>
        /// Returns DR groups (virtual apps) filtered by operation type and always by VappVersion3.
        /// When deep is set, the request asks for expanded details.
        /// </summary>
        public ApiMsg.GetVirtualAppResp GetDRGroups(bool deep, IdaMsg.VAppOperation vAppOpType)
        {
            // The version filter is fixed here, so callers can't list groups of other versions
            // through this method.
            ApiMsg.GetVirtualAppReq req = new ApiMsg.GetVirtualAppReq() { filters = new ApiMsg.VirtualAppFilters() { operationType = vAppOpType, version = IdaMsg.VappVersionType.VappVersion3 }, deep = deep };
            Logger.Write(Severity.Trace, "Processing request [" + XMLEncoder.encode(req) + "]",
                                       "GetDRGroups");

            ApiMsg.GetVirtualAppResp resp = ProcessMessage(req, typeof(ApiMsg.GetVirtualAppResp)) as ApiMsg.GetVirtualAppResp;

            // A null reply, or a reply with no resp block, counts as success (code 0), so the
            // caller may receive null rather than an exception.
            if ((resp?.resp?.errorCode ?? 0) != 0)
            {
                // The server's own error code and message are passed through, so the caller sees
                // the backend failure rather than a generic one.
                throw new HandlerException(HandlerError.Error, resp.resp.errorCode, resp.resp.errorMessage,
                                           methodName: "GetDRGroups");
            }
            return resp;
        }

        /// <summary>
        /// Lists the clients that can be used for a DR group source, scoped to a single client or
        /// client group. The integer arguments are cast straight to enums without range checks.
        /// </summary>
        public IdaMsg.ClientListForVAppResp GetDRGroupClientList(int vAppSource, int entityType, int entityId)
        {
            // The request always holds exactly one entity, so entity[0] below is always present.
            IdaMsg.ClientListForVAppReq req = new IdaMsg.ClientListForVAppReq() { source = (IdaMsg.VAppSource)vAppSource, entity = new List<CvEntitiesMsg.GenericEntity>() { new CvEntitiesMsg.GenericEntity() { _type_ = (CvEntitiesMsg.EntityType)entityType } } };
            // Only CLIENTNAME routes the id to clientId. Any other entity type, including an
            // unexpected value, puts it in clientGroupId. For example, entityType CLIENTNAME with
            // id 42 sets clientId = 42, while any other type sets clientGroupId = 42.
            if (req.entity[0]._type_ == CvEntitiesMsg.EntityType.CLIENTNAME)
                req.entity[0].clientId = entityId;
            else
                req.entity[0].clientGroupId = entityId;

            Logger.Write(Severity.Trace, "Processing request [" + XMLEncoder.encode(req) + "]",
                                       "GetDRGroupClientList");

            IdaMsg.ClientListForVAppResp resp = ProcessMessage(req, typeof(IdaMsg.ClientListForVAppResp)) as IdaMsg.ClientListForVAppResp;

            if ((resp?.resp?.errorCode ?? 0) != 0)
            {
                throw new HandlerException(HandlerError.Error, resp.resp.errorCode, resp.resp.errorMessage,
                                           methodName: "GetDRGroupClientList");
            }
            return resp;
        }

        /// <summary>
        /// Fetches job details for one DR group job. The job, replication, DR group and client ids
        /// are all copied into the request unchanged.
        /// </summary>
        public ApiMsg.VirtualAppJobDetailsResp GetDRGroupJobStats(int jobId, int drGroupId, int replicationId, int clientId)
        {
            // drGroupId goes into the virtual app entity's vAppId, and clientId goes into a
            // separate client entity.
            ApiMsg.VirtualAppJobDetailsReq req = new ApiMsg.VirtualAppJobDetailsReq() { jobId = jobId, replicationId = replicationId, entity = new CvEntitiesMsg.VirtualAppEntity() { vAppId = drGroupId }, client = new CvEntitiesMsg.ClientEntity() { clientId = clientId } };
            Logger.Write(Severity.Trace, "Processing request [" + XMLEncoder.encode(req) + "]",
                                       "GetDRGroupJobStats");

            ApiMsg.VirtualAppJobDetailsResp resp = ProcessMessage(req, typeof(ApiMsg.VirtualAppJobDetailsResp)) as ApiMsg.VirtualAppJobDetailsResp;

            if ((resp?.resp?.errorCode ?? 0) != 0)
            {
                throw new HandlerException(HandlerError.Error, resp.resp.errorCode, resp.resp.errorMessage,
                                           methodName: "GetDRGroupJobStats");
            }
            return resp;
        }

        /// <summary>
        /// Creates a DR group by forcing action Create and VappVersion2 onto the caller's request
        /// object. The caller's instance is changed in place.
        /// </summary>
        public ApiMsg.VirtualAppResp CreateDRGroup(ApiMsg.VirtualAppReq req)
        {
            // Populate fields for versionType and action.
            req.action = ApiMsg.VirtualAppAction.Create;
            // A missing vApp is replaced with an empty one, so the version can be set without a
            // null check.
            req.vApp = req.vApp ?? new ApiMsg.VirtualApp();
            req.vApp.version = IdaMsg.VappVersionType.VappVersion2;

            Logger.Write(Severity.Trace, "Processing request [" + XMLEncoder.encode(req) + "]",
                                         "CreateDRGroup");

            ApiMsg.VirtualAppResp resp = ProcessMessage(req, typeof(ApiMsg.VirtualAppResp)) as ApiMsg.VirtualAppResp;

            if ((resp?.resp?.errorCode ?? 0) != 0)
            {
                throw new HandlerException(HandlerError.Error, resp.resp.errorCode, resp.resp.errorMessage,
                                           methodName: "CreateDRGroup");
            }
            return resp;
        }

        /// <summary>
        /// Modifies an existing DR group. The drGroupId argument always overwrites any vAppId
        /// already in the request body.
        /// </summary>
        public ApiMsg.VirtualAppResp UpdateDRGroup(int drGroupId, ApiMsg.VirtualAppReq req)
        {
            // Populate fields for versionType and action.
            req.action = ApiMsg.VirtualAppAction.Modify;
            req.vApp = req.vApp ?? new ApiMsg.VirtualApp();
            req.vApp.version = IdaMsg.VappVersionType.VappVersion2;
            // vAppEntity may be absent in the incoming body, so one is created before the id is
            // assigned.
            req.vApp.vAppEntity = req.vApp.vAppEntity ?? new CvEntitiesMsg.VirtualAppEntity();
            req.vApp.vAppEntity.vAppId = drGroupId;

            Logger.Write(Severity.Trace, "Processing request [" + XMLEncoder.encode(req) + "]",
                                         "UpdateDRGroup");

            ApiMsg.VirtualAppResp resp = ProcessMessage(req, typeof(ApiMsg.VirtualAppResp)) as ApiMsg.VirtualAppResp;

            if ((resp?.resp?.errorCode ?? 0) != 0)
            {
                throw new HandlerException(HandlerError.Error, resp.resp.errorCode, resp.resp.errorMessage,
                                           methodName: "UpdateDRGroup");
            }
            return resp;
        }

        /// <summary>
        /// Deletes a DR group, then deletes its schedules. The order matters: if the group delete
        /// fails, an exception is thrown and no schedule is touched.
        /// </summary>
        public ApiMsg.VirtualAppResp DeleteDRGroup(int drGroupId, int LoggedInUserId, int CurrentLocaleId)
        {
            // The delete request carries only the group id. No version is set, unlike create and
            // update.
            ApiMsg.VirtualAppReq request = new ApiMsg.VirtualAppReq() { action = ApiMsg.VirtualAppAction.Delete, vApp = new ApiMsg.VirtualApp() { vAppEntity = new CvEntitiesMsg.VirtualAppEntity() { vAppId = drGroupId } } };
            Logger.Write(Severity.Trace, "Processing request [" + XMLEncoder.encode(request) + "]", "DeleteDRGroup");
            ApiMsg.VirtualAppResp deleteResponse = ProcessMessage(request, typeof(ApiMsg.VirtualAppResp)) as ApiMsg.VirtualAppResp;
            if ((deleteResponse?.resp?.errorCode ?? 0) != 0)
            {
                throw new HandlerException(HandlerError.Error, deleteResponse.resp.errorCode, deleteResponse.resp.errorMessage, methodName: "DeleteDRGroup");
            }

            // Schedules of both task-type codes are gathered into this single request, so they are
            // removed with one delete operation.
            TMMsgMsg.TaskOperationReq taskOperationRequest = new TMMsgMsg.TaskOperationReq();
            taskOperationRequest.taskEntities = new List<CvEntitiesMsg.TaskEntity>();
            String taskType = "1";
            // Looks up schedules tied to this DR group for the first task-type code, passing the
            // id as a string. A null reply or null taskDetail adds nothing.
            TMMsgMsg.GetTaskListResp scheduleResBackUp = new CVWebHandlerSchdeuler().GetScheduleForDRGroups(taskType, drGroupId.ToString());
            if (scheduleResBackUp?.taskDetail != null)
            {
                foreach (TMMsgMsg.TaskInfo task in scheduleResBackUp.taskDetail)
                {
                    CvEntitiesMsg.TaskEntity taskEntity = new CvEntitiesMsg.TaskEntity();
                    // Convert.ToUInt32 throws OverflowException for a negative taskId, which would
                    // abort the method after the group itself is already deleted.
                    taskEntity.taskId = Convert.ToUInt32(task.task.taskId);
                    taskOperationRequest.taskEntities.Add(taskEntity);
                }
            }

            // The same lookup and collection run again for the second task-type code, appending to
            // the same list.
            taskType = "7";
            TMMsgMsg.GetTaskListResp scheduleResUpdate = new CVWebHandlerSchdeuler().GetScheduleForDRGroups(taskType, drGroupId.ToString());
            if (scheduleResUpdate?.taskDetail != null)
            {
                foreach (TMMsgMsg.TaskInfo task in scheduleResUpdate.taskDetail)
                {
                    CvEntitiesMsg.TaskEntity taskEntity = new CvEntitiesMsg.TaskEntity();
                    taskEntity.taskId = Convert.ToUInt32(task.task.taskId);
                    taskOperationRequest.taskEntities.Add(taskEntity);
                }
            }
            // With no schedules found for either code, no task operation is sent and the delete
            // response is returned directly.
            if (taskOperationRequest.taskEntities != null && taskOperationRequest.taskEntities.Any())
            {
                taskOperationRequest.opType = TMMsgMsg.TaskOpType.DELETE;
                TMMsgMsg.GenericResp scheduleResponse = new CVWebHandlerTask().PerformOperationReq(taskOperationRequest, LoggedInUserId, CurrentLocaleId);
                // At this point the group is already deleted, so a failed schedule deletion
                // reports code -1, with the schedule error code placed in the message.
                if (scheduleResponse.errorCode != 0) throw new HandlerException(HandlerError.Error, -1, string.Format("Failed deleting the schedule of the drGroupId {0}. Error [{1}]", drGroupId, scheduleResponse.errorCode), methodName: "DeleteDRGroup");
            }

            return deleteResponse;
        }

        /// <summary>
        /// Sends an auto failover request unchanged and returns the generic reply.
        /// </summary>
        public CVGuiMsg.GenericResp PerformAutoFailover(ApiMsg.AutoFailoverOpReq req)
        {
            CVGuiMsg.GenericResp resp = ProcessMessage(req, typeof(CVGuiMsg.GenericResp)) as CVGuiMsg.GenericResp;

            // A null reply defaults to -1 here, so unlike the DR group methods, a missing reply is
            // treated as a failure.
            if ((resp?.errorCode ?? -1) != 0)
            {
                // Each field falls back separately, so a null reply produces code -1 with the
                // message "Auto failover failed".
                throw new HandlerException(HandlerError.Error, resp?.errorCode ?? -1, resp?.errorMessage ?? "Auto failover failed", methodName: "PerformAutoFailover");
            }
            return resp;
        }

        #endregion

        #region Jobs UI Extn

        /// <summary>
        /// Discovers the virtual machine destinations of a pseudo client through its proxy
        /// </summary>
        public ProcessingInfoBase GetVMDestinations(int pseudoClientId, EVGuiMsg.VMBrowseReqType requestType,
            string entityName, string browseHost, string server, CommonMsg.VSVendor vendor,
            Tuple<string, string, string> credentials, bool includeVMs, string filterSet, int userId, int localeId, int proxyClientId)
        {

            // filterSet is normalised so a null argument is sent as an empty string.
            EVGuiMsg.GetVirtualMachineDestinationsReq req = new EVGuiMsg.GetVirtualMachineDestinationsReq()
            {
                browseReqType = requestType,
                filterSet = string.IsNullOrEmpty(filterSet) ? string.Empty : filterSet,
                includeVMs = includeVMs,
                instanceEntity = new CvEntitiesMsg.InstanceEntity() { flags = new CvEntitiesMsg.EntityFlags() }
            };

            // For Hyper-V, the third credential item is a domain that is prefixed to the user name
            // unless it is already there. For example, user "admin" with domain "dom" becomes
            // "dom\admin", while "DOM\admin" is left alone because the prefix test ignores case.
            if (vendor == CommonMsg.VSVendor.HYPERV && !string.IsNullOrEmpty(credentials?.Item3)) //for HyperV, cred3 is domain
                if (!credentials.Item1.StartsWith(string.Format("{0}{1}", credentials.Item3, '\\'), StringComparison.CurrentCultureIgnoreCase))
                    credentials = new Tuple<string, string, string>(string.Format("{0}{1}{2}", credentials.Item3, '\\', credentials.Item1), credentials.Item2, credentials.Item3);

            string hostName = string.Empty, serverProxy = string.Empty, backupAccount = string.Empty, vmDbPassword = string.Empty;
            // The server-type code starts as the vendor value and is passed by reference to the
            // database lookup below. Later checks read it after that call.
            Int32? pseudoClientServerInfo = (int)vendor;
            Int32? pseudoClientInstanceId = 0;

            ICVIDAEntityDbContext instance = GetService<ICVIDAEntityDbContext>();
            ICVAuthDbContext authInstance = GetService<ICVAuthDbContext>();
            try
            {
                Logger.Write(Severity.Data, $"Querying pseudo client server info for pseudo client {pseudoClientId}, vendor type {vendor}.", "GetVMDestinations");
                // The lookup's return value replaces pseudoClientId. A result of 0 is treated as
                // "not found" and raised as 404.
                pseudoClientId = instance.AppGetVSPseudoClientServerInfo(pseudoClientId, "", ref pseudoClientInstanceId, ref pseudoClientServerInfo, ref serverProxy, ref backupAccount, ref hostName);
                if (pseudoClientId == default(int))
                {
                    throw new HandlerException(HttpStatusCode.NotFound, "Pseudo client info not found");
                }
            }
            catch (Exception ex) when (!(ex is HandlerException))
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, ex.Message, ex, "GetVMDestinations");
            }

            //Check if the current user has permission to browse via the target client
            if (string.IsNullOrEmpty(server))
            {
                //Block browsing on server directly if the current user does not have permission on VC/HV pseudoclient
                if (!authInstance.UserHasPermissionOnEntity(userId, CvEntitiesMsg.EntityType.CLIENTNAME, 0, RolesMsg.PermissionType.BROWSE, pseudoClientId))
                {
                    // The permission check runs only when no explicit server is given, that is,
                    // when browsing the pseudo client's own server with its stored account.
                    throw new HandlerException(HandlerError.AccessDenied, -1, $"Browse of server represented by pseudo client [{pseudoClientId}] could not be completed. User [{userId}] has no necessary permissions. Browse aborted.", methodName: "GetVMDestinations");
                }
            }

            if (string.IsNullOrEmpty(server))
                Logger.Write(Severity.Data, $"Discovering content for pseudo client [{pseudoClientId}] of the [{serverProxy}] as [{backupAccount}]", "GetVMDestinations");
            else
                Logger.Write(Severity.Data, $"Discovering content for server [{server}] as [{credentials.Item1}] using pseudo client [{pseudoClientId}]", "GetVMDestinations");

            // A datastore name is sent only for datastore browses. browseHost is empty for
            // datastore and host browses, and otherwise uses browseHost, falling back to
            // entityName.
            req.browseDatastore = requestType == EVGuiMsg.VMBrowseReqType.BROWSE_DATASTORE ? entityName : string.Empty;
            req.browseHost = (requestType == EVGuiMsg.VMBrowseReqType.BROWSE_DATASTORE || requestType == EVGuiMsg.VMBrowseReqType.BROWSE_HOST) ? string.Empty : string.IsNullOrEmpty(browseHost) ? entityName : browseHost;

            // proxy client
            if (proxyClientId != default(int))
            {
                // An explicit proxy client id takes precedence, and the database proxy list is not
                // consulted.
                req.clientId = proxyClientId;
                Logger.Write(Severity.Data, $"Proxy client for pseudo client [{pseudoClientId}] is [{req.clientId}]", "GetVMDestinations");
            }
            else
            {
                // When no proxy is given, the configured proxies are read. If there are none,
                // req.clientId is not set here.
                AppMsg.MemberServers proxyClientServers = instance.GetVirtualServerProxies(pseudoClientId);

                //if proxy client not set, and there are proxies configured, pick the first one
                if (proxyClientServers?.memberServers?.Count > 0)
                {
                    req.clientId = default(int);
                    //VSA browse restriction adjustment if possible
                    if (!String.IsNullOrWhiteSpace(req.browseHost) && vendor == CommonMsg.VSVendor.VMWARE)
                    {
                        // For VMware with a browse host, the first proxy whose host name matches
                        // browseHost (case-insensitive) is chosen. The loop stops as soon as
                        // clientId becomes nonzero.
                        for (int i = 0; req.clientId == default(int) && i < proxyClientServers.memberServers.Count; i++)
                        {
                            req.clientId = String.Compare(proxyClientServers.memberServers[i].client.hostName, req.browseHost, true) == 0 ? proxyClientServers.memberServers[i].client.clientId : default(int);
                        }
                    }
                    // With no host match, or for other vendors, the first configured proxy is
                    // used.
                    if (req.clientId == default(int))
                    {
                        req.clientId = proxyClientServers.memberServers[0].client.clientId;
                    }
                    Logger.Write(Severity.Data, $"Proxy client for pseudo client [{pseudoClientId}] is [{req.clientId}]", "GetVMDestinations");
                }
            }

            // userPassword is created after this call, so the credentials below are what the
            // request carries, replacing any userPassword the call may have set.
            instance.PopulateVirtualServerProperties(pseudoClientId, req);
            req.userPassword = new CommonMsg.UserPassword();
            if (!string.IsNullOrEmpty(server))
            {
                // An explicit server sends the caller's credentials. The password is sent as the
                // ASCII bytes of the supplied string, tagged with the PELVEVEL_ENCRYPTION type.
                req.esxServerName = server;
                req.userPassword.userName = credentials.Item1;
                if (!string.IsNullOrEmpty(credentials.Item2))
                {
                    req.userPassword.password = Encoding.ASCII.GetBytes(credentials.Item2);
                    req.userPassword.passwordEncryptionType = CommonMsg.PasswordEncryptionTypes.PELVEVEL_ENCRYPTION;
                }
            }
            else
            {
                // Without an explicit server, the stored backup account is used as the user name
                // only for server types outside the seven listed here, and only if it is
                // non-empty. No password is set in this branch.
                if (pseudoClientServerInfo != (int)CvEntitiesMsg.VM_SERVER_TYPE.ESX &&
                    pseudoClientServerInfo != (int)CvEntitiesMsg.VM_SERVER_TYPE.VSSVC &&
                    pseudoClientServerInfo != (int)CvEntitiesMsg.VM_SERVER_TYPE.MICRICA &&
                    pseudoClientServerInfo != (int)CvEntitiesMsg.VM_SERVER_TYPE.OPENSTACK &&
                    pseudoClientServerInfo != (int)CvEntitiesMsg.VM_SERVER_TYPE.AZURE_ARM &&
                    pseudoClientServerInfo != (int)CvEntitiesMsg.VM_SERVER_TYPE.AZURE_RM &&
                    pseudoClientServerInfo != (int)CvEntitiesMsg.VM_SERVER_TYPE.ORACLE_VM &&
                    !string.IsNullOrEmpty(backupAccount))
                {
                    req.userPassword.userName = backupAccount;
                }
            }
            // These two fields are recomputed from the same inputs as before. The AWS line below
            // can then clear browseHost.
            req.browseDatastore = requestType == EVGuiMsg.VMBrowseReqType.BROWSE_DATASTORE ? entityName : string.Empty;
            req.browseHost = (requestType == EVGuiMsg.VMBrowseReqType.BROWSE_DATASTORE || requestType == EVGuiMsg.VMBrowseReqType.BROWSE_HOST) ? string.Empty : string.IsNullOrEmpty(browseHost) ? entityName : browseHost;
            // An AWS public cloud volume browse always sends an empty browse host.
            if (requestType == EVGuiMsg.VMBrowseReqType.BROWSE_PUBLIC_CLOUD_VOLUMES && pseudoClientServerInfo == (int)CvEntitiesMsg.VM_SERVER_TYPE.AWS) req.browseHost = string.Empty;

            string responseString = string.Empty, exceptionString = string.Empty;
            // The reply is expected as either a generic response or a VM destination. The explicit
            // cast throws InvalidCastException if ProcessMessage returns another type.
            object response = ProcessMessage(req, typeof(CVGuiMsg.GenericResp), typeof(EVGuiMsg.VirtualMachineDestination), true, userId, localeId, "GetVMDestinations");
            return (ProcessingInfoBase)response;
        }

        /// <summary>
        /// Browses the content of a virtual machine guest through the pseudo client's proxies
        /// </summary>
        public AppMsg.VirtualMachineBrowseResp BrowseVMGuestContent(int iPseudoClientId, string vmGuid, string vm_login, string vm_password, string server, string srv_login, string srv_password, string path, bool bFoldersOnly)
        {
            // The log line shows the server and pseudo client when a server is given, otherwise
            // just the pseudo client id.
            Logger.Write(Severity.Data, $"Processing request for browse virtual machine [{vmGuid}] on [{(string.IsNullOrEmpty(server) ? iPseudoClientId.ToString() : string.Format("[{0}] via [{1}]", server, iPseudoClientId))}] for [{path}] for folders {(bFoldersOnly ? "only." : "and files.")}",
                "BrowseVMGuestContent");

            string srvPassword2 = null;
            string vmPassword2 = null;
            // Each password is converted with EncryptPasswordForDBStorage only when both its login
            // and password are non-blank. Otherwise it stays null and no password is attached
            // later.
            if (!string.IsNullOrWhiteSpace(vm_login) && !string.IsNullOrWhiteSpace(vm_password)) Common.Util.EncryptPasswordForDBStorage(vm_password, out vmPassword2);
            if (!string.IsNullOrWhiteSpace(srv_login) && !string.IsNullOrWhiteSpace(srv_password)) Common.Util.EncryptPasswordForDBStorage(srv_password, out srvPassword2);

            AppMsg.VirtualMachineBrowseResp response = null;
            string hostName = string.Empty, srvLoginCredential = string.Empty, pseudoClientName = string.Empty, pseudoClientVendorName = string.Empty;
            Int32? pseudoClientServerInfo = 0;
            Int32? pseudoClientInstanceId = 0;

            ICVIDAEntityDbContext getSqlDB = GetService<ICVIDAEntityDbContext>();

            // The values come back by position. The slots GetVMDestinations reads as server proxy,
            // backup account and host name fill the vendor name, login credential and client name
            // here.
            getSqlDB.AppGetVSPseudoClientServerInfo(iPseudoClientId, "", ref pseudoClientInstanceId, ref pseudoClientServerInfo, ref pseudoClientVendorName, ref srvLoginCredential, ref pseudoClientName);
            Logger.Write(Severity.Data, $"Discovering content for pseudo client [{iPseudoClientId}] of the [{pseudoClientVendorName}] as [{srvLoginCredential}]", "BrowseVMGuestContent");

            //Get all proxies, and expand clientgroups to form a flat list
            SortedList<int, Tuple<string, string>> proxyClientList = new SortedList<int, Tuple<string, string>>(16);
            AppMsg.MemberServers proxyClientServers = getSqlDB.GetVirtualServerProxies(iPseudoClientId);
            for (int clientIndex = 0; proxyClientServers != null && proxyClientServers.memberServers != null && clientIndex < (proxyClientServers.memberServers?.Count ?? 0); clientIndex++)
            {
                if (proxyClientServers.memberServers[clientIndex].client._type_ == CvEntitiesMsg.EntityType.CLIENTGROUPNAME)
                {
                    // Client group entries are expanded into their members, which carry host
                    // names. Direct client entries store an empty host name that is resolved
                    // later.
                    List<CvEntitiesMsg.ClientEntity> clientGroupMembersList = getSqlDB.GetClientGroupMembers(proxyClientServers.memberServers[clientIndex].client.clientGroupId);
                    if (clientGroupMembersList != null)
                    {
                        foreach (CvEntitiesMsg.ClientEntity clientGroupMember in clientGroupMembersList)
                            if (!proxyClientList.ContainsKey(clientGroupMember.clientId)) proxyClientList.Add(clientGroupMember.clientId, new Tuple<string, string>(clientGroupMember.clientName, clientGroupMember.hostName));
                    }
                }
                else if (proxyClientServers.memberServers[clientIndex].client._type_ == CvEntitiesMsg.EntityType.CLIENTNAME)
                {
                    if (!proxyClientList.ContainsKey(proxyClientServers.memberServers[clientIndex].client.clientId)) proxyClientList.Add(proxyClientServers.memberServers[clientIndex].client.clientId, new Tuple<string, string>(proxyClientServers.memberServers[clientIndex].client.clientName, string.Empty));
                }
            }

            //  If no proxies resolved, exit
            if (proxyClientList.Count == 0) throw new HandlerException(HttpStatusCode.NotFound, -1, $"Unable to resolve proxy client for pseudoClient {iPseudoClientId}", methodName: "BrowseVMGuestContent");

            AppMsg.VirtualMachineBrowseReq origReq = new AppMsg.VirtualMachineBrowseReq() { clientId = iPseudoClientId, foldersOnly = bFoldersOnly, path = path };
            // The server name falls back to the value read into the vendor name slot when no
            // server is given.
            origReq.serverName = string.IsNullOrEmpty(server) ? pseudoClientVendorName : server;
            origReq.vmGuid = vmGuid;
            // The instance name is "Hyper-V" or "VMware" only when the instance id equals the
            // matching agent type plus subtype sum, and is empty otherwise.
            origReq.instanceEntity = new CvEntitiesMsg.InstanceEntity() { instanceId = pseudoClientInstanceId.Value, instanceName = pseudoClientInstanceId == ((int)eDiagnosticInstanceType.INST_TYPE_AGENT + (int)eDiagnosticInstanceSubType.SubTypeAgentHyperv) ? "Hyper-V" : (pseudoClientInstanceId == ((int)eDiagnosticInstanceType.INST_TYPE_AGENT + (int)eDiagnosticInstanceSubType.SubTypeAgentVCloudVirtualServer) || pseudoClientInstanceId == ((int)eDiagnosticInstanceType.INST_TYPE_AGENT + (int)eDiagnosticInstanceSubType.SubTypeAgentESX)) ? "VMware" : "" };

            //  passwords
            origReq.userPassword = new CommonMsg.UserPassword();
            // The guest user name is always set, even when blank. A guest password is attached
            // only if encryption produced one.
            origReq.guestUserPassword = new CommonMsg.UserPassword() { userName = vm_login };
            if (!string.IsNullOrEmpty(server))
            {
                // Server credentials are attached only for an explicit server.
                origReq.userPassword.userName = srv_login;
                if (!string.IsNullOrEmpty(srvPassword2))
                {
                    origReq.userPassword.password = Encoding.ASCII.GetBytes(srvPassword2);
                    origReq.userPassword.passwordEncryptionType = CommonMsg.PasswordEncryptionTypes.PELVEVEL_ENCRYPTION;
                }
            }
            if (!string.IsNullOrEmpty(vmPassword2))
            {
                origReq.guestUserPassword.password = Encoding.ASCII.GetBytes(vmPassword2);
                origReq.guestUserPassword.passwordEncryptionType = CommonMsg.PasswordEncryptionTypes.PELVEVEL_ENCRYPTION;
            }

            // Proxies are tried in key order until one yields a VirtualMachineBrowseResp.
            for (int iClient = 0; iClient < proxyClientList.Keys.Count && response == null; iClient++)
            {
                // req refers to the same object as origReq, so each pass overwrites
                // proxyClientEntity on that one request.
                AppMsg.VirtualMachineBrowseReq req = origReq;
                // A group member's host name is used as listed. A direct client's name is looked
                // up in the database, with null becoming empty.
                req.proxyClientEntity = new CvEntitiesMsg.ClientEntity() { clientId = proxyClientList.Keys[iClient], clientName = proxyClientList[proxyClientList.Keys[iClient]].Item1, hostName = string.IsNullOrWhiteSpace(proxyClientList[proxyClientList.Keys[iClient]].Item2) ? (getSqlDB.GetClientHostName(proxyClientList.Keys[iClient]) ?? string.Empty) : proxyClientList[proxyClientList.Keys[iClient]].Item2 };
                // A blank host name throws at once and ends the whole browse, without trying the
                // remaining proxies.
                if (string.IsNullOrWhiteSpace(req.proxyClientEntity.hostName)) throw new HandlerException(HttpStatusCode.NotFound, -1, $"Unable to resolve host name for proxy client {proxyClientList.Keys[iClient]}:{proxyClientList[proxyClientList.Keys[iClient]].Item1}", methodName: "BrowseVMGuestContent");

                string reqString = string.Empty;
                reqString = XMLEncoder.encode(req);

                Logger.Write(Severity.Data, $"attempting to browse vm using proxy [{req.proxyClientEntity.clientId}:{req.proxyClientEntity.clientName}:{req.proxyClientEntity.hostName}]",
                    "BrowseVMGuestContent");

                (int errorCode, ProcessingInfoBase resp) = CommServRef.HandleMessage(req, typeof(AppMsg.VirtualMachineBrowseResp), typeof(CVGuiMsg.GenericResp), WebSessionUser.userId,
                                                                                      WebSessionLocale.localeId, nameof(BrowseVMGuestContent));
                // A nonzero code or a generic-response reply is handed to _processResponse before
                // the type check below.
                if (errorCode != 0 || resp is CVGuiMsg.GenericResp)
                {
                    _processResponse((errorCode, resp), "BrowseVMGuestContent");
                }
                // A reply of another type leaves response null, so the loop moves to the next
                // proxy.
                response = resp as AppMsg.VirtualMachineBrowseResp;
            }

            // Reached only when every proxy produced no browse response.
            if (response == null) throw new HandlerException(HttpStatusCode.InternalServerError, $"Response is empty { XMLEncoder.encode(response)}, please check the request");
            if (response != null && response.browseItems != null && bFoldersOnly)
            {
                // For folder-only browses, the items kept are those whose file type is set and
                // equals the directory type. Items with no file type are dropped.
                response.browseItems.RemoveAll(item => { return !item.isfileTypeSet || item.fileType != (UInt64)CvEntitiesMsg.MACHINE_BROWSE_FILE_TYPE.FILE_TYPE_DIR; });
            }
            return response;
        }

        #endregion

        #region VM Storage Provisioning Provider

        /// <summary>
        /// Fills a provisioning info object with vendor data from the database. The session user is
        /// passed inside a single LUN entry.
        /// </summary>
        public StorageProvisioningMsg.MMSProvInfo GetVendors()
        {
            ICVIDAEntityDbContext getSqlDB = GetService<ICVIDAEntityDbContext>();

            StorageProvisioningMsg.MMSProvInfo vendorInfo = new StorageProvisioningMsg.MMSProvInfo();
            vendorInfo.lunList = new List<StorageProvisioningMsg.MMSProvLUNInfo>();
            StorageProvisioningMsg.MMSProvLUNInfo infoItem = new StorageProvisioningMsg.MMSProvLUNInfo();
            infoItem.user = new CvEntitiesMsg.UserEntity();
            infoItem.user.userId = WebSessionUser.userId;
            // The list always holds exactly this one entry going in. The database call receives
            // the object by reference and may replace it.
            vendorInfo.lunList.Add(infoItem);

            String requestString = XMLEncoder.encode(vendorInfo);
            Logger.Write(Severity.Data, "XML Input to SP [" + requestString + "]", "GetVendors");
            try
            {
                // Any database failure becomes a 500 carrying only the exception message.
                getSqlDB.GetVendors(ref vendorInfo);
            }
            catch (Exception ex)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, ex.Message);
            }

            return vendorInfo;
        }

        /// <summary>
        /// Reads storage volumes from the database, passing the session user id in the reserve
        /// block's integer field.
        /// </summary>
        public StorageProvisioningMsg.MMSProvStoragePoolInfo GetVolumes()
        {
            ICVIDAEntityDbContext getSqlDB = GetService<ICVIDAEntityDbContext>();

            StorageProvisioningMsg.MMSProvStoragePoolInfo request = new StorageProvisioningMsg.MMSProvStoragePoolInfo();

            StorageProvisioningMsg.MMSProvReserve reserve = new StorageProvisioningMsg.MMSProvReserve();
            reserve.reserveInt = WebSessionUser.userId;
            request.reserve = reserve;

            String requestString = XMLEncoder.encode(request);
            Logger.Write(Severity.Data, "XML Input to SP [" + requestString + "]", "GetVolumes");
            try
            {
                // The request object is passed by reference, and whatever the call leaves in it is
                // returned.
                getSqlDB.GetVolumes(ref request);
            }
            catch (Exception ex)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, ex.Message);
            }

            return request;
        }

        /// <summary>
        /// Looks up the subclient that covers a VM by its GUID, starting from an empty entity that
        /// the database call fills or replaces.
        /// </summary>
        public CvEntitiesMsg.SubClientEntity GetVMSubclientId(string vmGuid)
        {
            ICVIDAEntityDbContext getSqlDB = GetService<ICVIDAEntityDbContext>();

            CvEntitiesMsg.SubClientEntity subclientEntity = new CvEntitiesMsg.SubClientEntity();
            try
            {
                // Exceptions are wrapped as 500 with the message only, separately from the null
                // result check below.
                getSqlDB.GetVMSubclientId(vmGuid, ref subclientEntity);
            }
            catch (Exception ex)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, ex.Message);
            }

            // The entity is passed by reference, so the call can set it to null. That case is
            // reported as a 500 naming the GUID.
            if (subclientEntity == null)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, -1, "Not able to fetch the subclient if for the VM " + vmGuid, methodName: "GetVMSubclientId");
            }

            return subclientEntity;
        }

        #endregion
    }
}
