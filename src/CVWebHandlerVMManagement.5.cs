/*
 * Handles requests for managing virtual machine groups and related storage and replication
 * settings, turning API messages into server messages or database calls. For content requests, it
 * checks each content association, compares it with the stored group content and filters, and then
 * either updates the existing group, creates a new group, or does both. The update is always sent
 * before the create. Metadata requests load the stored instance host and credentials for the
 * hypervisor client and pass them to an external authentication object. The group create and
 * update methods, the datastore methods and the replication recovery update each build one
 * request, send it, and turn failures into HandlerException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CvEntitiesMsg;
using GALLANIX.WebServer.Services;
using XmlManagedMsg;
using System.Net;
using VirtualServerMsg;
using DM2WebLib;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVWebHandlerVMManagement : CVWebHandlerBase
    {
        private static readonly uint ADMIN_USER_ID = 1;
        public static readonly string VMGroupNameTemplate = "System_Created_vmGroup_for_vCD_backup_";

        #region VM BACKUP
        /// <summary>
        /// Processes one content association and returns the same object, changed. If a new group
        /// was created, vmGroup holds the new group and its id. Otherwise VCDContent is replaced by
        /// the stored group content, or it is emptied and backupActivity is set false when backup
        /// was disabled. The local flags carry decisions from the check step down to the update and
        /// create steps.
        /// </summary>
        public ApiMsg.VCDContentDetail HandleVCDContentRequest(ApiMsg.VCDContentDetail vcd, ApiMsg.VCDContentOperationType opType, ClientEntity vClient)
        {
            bool isVMGroupEdited = false;
            bool isAdded = false;
            bool isRemoved = false;
            bool hasToProtect = false;
            bool needToCreateVMGroup = false;

            ICVIDAEntityDbContext dbContext = GetService<ICVIDAEntityDbContext>();

            // Modify and remove both work on an existing group, so they need its subclient id to
            // load stored content. Add creates a group and does not need one.
            if (opType != ApiMsg.VCDContentOperationType.VCDContentAdd &&
                (vcd.vmGroup == null || !vcd.vmGroup.issubclientIdSet))
                throw new HandlerException(System.Net.HttpStatusCode.BadRequest, 3, "VMGroup Id is missing, nothing to process.");

            // Add and modify may create a group with the given plan, so they need a plan id.
            // Remove never reaches the create path, so it can omit the plan.
            if (opType != ApiMsg.VCDContentOperationType.VCDContentRemove && (vcd.plan == null || !vcd.plan.isplanIdSet))
                throw new HandlerException(System.Net.HttpStatusCode.BadRequest, 4, "Plan information not provided, nothing to process.");

            // Duplicates are found by grouping on GUID, display name and type together. For
            // example, two entries with the same GUID and type but different display names are not
            // duplicates. This check runs before incomplete entries are dropped, so two identical
            // incomplete entries are still rejected with code 5.
            if (vcd.VCDContent.GroupBy(x => new { x.contentGUID, x.contentDisplayName, x.contentType }).Any(y => y.Count()>1))
                throw new HandlerException(System.Net.HttpStatusCode.BadRequest, 5, "Duplicate content exists in request, not processing.");

            // Drops every entry that lacks a type, a GUID or a display name. If nothing is left,
            // the next check rejects the request with code 6.
            vcd.VCDContent.RemoveAll(x => !x.iscontentTypeSet ||
                                        (string.IsNullOrWhiteSpace(x.contentGUID)) == true ||
                                        (string.IsNullOrWhiteSpace(x.contentDisplayName)) == true);
            if (vcd.VCDContent == null || !vcd.VCDContent.Any())
                throw new HandlerException(System.Net.HttpStatusCode.BadRequest, 6, "No content provided, nothing to process.");

            AppMsg.UpdateSubClientPropertiesRequest updateClientRequest = null;
            AppMsg.CreateSubClientRequest createClientRequest = null;
            VMSubClientEntity existingContent = null;
            List<VMSubClientEntity> managedFilters = null;
            // For modify and remove, the update request is built around the existing group and its
            // stored content is loaded. The second argument picks what is read: 1 here, and 2 for
            // the filter list further down. For add, both stay null.
            if (opType != ApiMsg.VCDContentOperationType.VCDContentAdd)
            {
                updateClientRequest = GenerateUpdateSubclientrequestObject(vcd.vmGroup);
                existingContent = dbContext.GetVMSubclientContent(vcd.vmGroup.subclientId, 1);
            }

            // This converted list is the working set. It is checked against stored content,
            // appended to the filter on removal, or sent as the full content of a new group.
            List<VMSubClientEntity> vcdContentToProcess = TransformVDCContentToVMSubclientEntity(vcd.VCDContent);

            if (opType == ApiMsg.VCDContentOperationType.VCDContentModify)
            {
                // The check step sets the flags by reference and can change the stored content,
                // the working list and managedFilters. When the group is reported as edited in
                // place, the requested plan goes on the update. Otherwise a new group is created,
                // and the old group is still updated if content was added to it or removed from
                // it.
                PerformCheckForUnprotectVCDContent(ref existingContent, ref vcdContentToProcess, ref managedFilters, ref isVMGroupEdited, ref isAdded, ref isRemoved);
                if (isVMGroupEdited)
                {
                    updateClientRequest.subClientProperties.planEntity = vcd.plan;
                }
                else
                {
                    needToCreateVMGroup = true;
                    if (isAdded || isRemoved)
                        isVMGroupEdited = true;
                }
            }
            else if (opType == ApiMsg.VCDContentOperationType.VCDContentRemove)
            {
                // On remove, the same check writes its fourth result into hasToProtect instead.
                // Any of the three flags means the existing group must be updated.
                PerformCheckForUnprotectVCDContent(ref existingContent, ref vcdContentToProcess, ref managedFilters, ref hasToProtect, ref isAdded, ref isRemoved);
                if (isAdded || isRemoved || hasToProtect)
                    isVMGroupEdited = true;
            }
            else
            {
                // Add always creates a new group. No update request exists on this path.
                needToCreateVMGroup = true;
            }

            // hasToProtect is set only on the remove path. It turns off backup for the group
            // instead of changing its content or filter lists.
            if (hasToProtect)
            {
                updateClientRequest.subClientProperties.commonProperties = new AppMsg.SubClientCommonProp() { enableBackup = false, enableBackupAfterDelay = false }; // No content for client, put it to false
            }
            else
            {
                if (isAdded)
                {
                    updateClientRequest.subClientProperties.vmContentOperationType = AppMsg.ListOperationType.LIST_MODIFY;
                    // LIST_MODIFY with the stored content object sends the content as the check
                    // step left it.
                    updateClientRequest.subClientProperties.vmContent = existingContent;// Contains new and old content when user press add
                }

                if (isRemoved)
                {
                    // The stored filter list is loaded and defaulted to an empty entity with an
                    // empty child list, so the AddRange below always has a target.
                    VMSubClientEntity existingFilterContent = dbContext.GetVMSubclientContent(vcd.vmGroup.subclientId, 2);
                    if (existingFilterContent == null) existingFilterContent = new VMSubClientEntity();
                    if (existingFilterContent.children == null) existingFilterContent.children = new List<VMSubClientEntity>();
                    updateClientRequest.subClientProperties.vmFilterOperationType = AppMsg.ListOperationType.LIST_MODIFY; // Always ADD regardless of opType that user did REMOVE at UI
                    // Only entries not already in the filter are appended, matched on name,
                    // displayName and type together. For example, a filter holding A and a request
                    // for A and B gives a filter of A and B, so removing the same item twice does
                    // not duplicate it.
                    existingFilterContent.children.AddRange(vcdContentToProcess.Where(x => !existingFilterContent.children.Any(y => x.name == y.name && x.displayName == y.displayName && x.type == y.type)).ToList());
                    updateClientRequest.subClientProperties.vmFilter = existingFilterContent; // Always ADD regardless of opType that user did REMOVE at UI
                }

            }

            // The update is sent before any create, so a failed update throws code 10 and no new
            // group is made. Only the first response entry is checked, and a missing response or
            // error code is read as 0, which counts as success.
            if (isVMGroupEdited)
            {
                AppMsg.UpdateSubClientPropertiesResponse updateClientResponse = ProcessMessage<AppMsg.UpdateSubClientPropertiesResponse>(updateClientRequest);
                if ((updateClientResponse?.response?[0]?.errorCode ?? 0) != 0)
                {
                    throw new HandlerException(System.Net.HttpStatusCode.InternalServerError, 10, string.Format("Failed to process vmGroup content modify request for vmGroup {0}", vcd.vmGroup.subclientId));
                }

            }

            if (needToCreateVMGroup)
            {
                SubClientEntity newVMGroup = null;
                // On modify, the client is looked up from the existing group's id, and the vClient
                // passed in is replaced. On add, the caller's client is used as given.
                if (opType == ApiMsg.VCDContentOperationType.VCDContentModify)
                {
                    vClient = new ClientEntity() { clientId = dbContext.GetClientId(vcd.vmGroup.subclientId) };
                }
                newVMGroup = GetNewVMGroupEntity(vClient);
                createClientRequest = GenerateCreateSubclientrequestObject(newVMGroup);
                // The returned detail now names the new group. This is why the failure message
                // below uses the new group's name.
                vcd.vmGroup = newVMGroup;
                if (vcd.plan != null)
                    createClientRequest.subClientProperties.planEntity = vcd.plan;
                // LIST_REPLACE makes the new group's content exactly this list: the request
                // entries plus any managed filters returned by the check step.
                createClientRequest.subClientProperties.vmContentOperationType = AppMsg.ListOperationType.LIST_REPLACE;
                if (managedFilters != null && managedFilters.Any())
                    vcdContentToProcess.AddRange(managedFilters);
                createClientRequest.subClientProperties.vmContent = new VMSubClientEntity() { children = vcdContentToProcess };
                AppMsg.CreateSubClientResponse createClientResponse = ProcessMessage<AppMsg.CreateSubClientResponse>(createClientRequest);
                // An id below 1, or a missing response, counts as a failed create and throws code
                // 8. Otherwise the server-assigned id is written back into the returned group.
                if ((createClientResponse?.response?.entity?.subclientId ?? 0) < 1)
                {
                    throw new HandlerException(System.Net.HttpStatusCode.InternalServerError, 8, "Failed to create vmGroup  " + vcd.vmGroup.subclientName);
                }
                vcd.vmGroup.subclientId = createClientResponse.response.entity.subclientId;
            }
            else
            {
                // When no group is created, the request's own content is discarded and the
                // response reports the stored content instead.
                vcd.VCDContent.Clear();
                if (hasToProtect)
                {
                    vcd.backupActivity = false;
                }
                else
                {
                    vcd.VCDContent = TransformVMSubclientEntityToVDCContent(existingContent.children);
                }
            }

            return vcd;
        }


        /// <summary>
        /// Validates the whole request, then runs HandleVCDContentRequest on each association in
        /// order. It collects the returned details into one response.
        /// </summary>
        public ApiMsg.VCloudDirectorContentManageResponse VCloudDirectorContentManage(ApiMsg.VCloudDirectorContentManageRequest request)
        {
            if (!request.isopTypeSet)
                throw new HandlerException(System.Net.HttpStatusCode.BadRequest, 1, "Content operation type is missing, nothing to process.");
            if (!request.iscontentsAssocSet || request.contentsAssoc == null || !request.contentsAssoc.Any())
                throw new HandlerException(System.Net.HttpStatusCode.BadRequest, 2, "Content information is missing, nothing to process.");

            ApiMsg.VCDContentOperationType opType = request.opType;
            ClientEntity vClient = request.virtulizationClient;
            if (opType == ApiMsg.VCDContentOperationType.VCDContentAdd)
            {
                // For add, the request is rejected only when there is no client at all, or when
                // both the id and the name are unusable. For example, clientId 1 with name "x"
                // passes, while clientId 1 with a blank name fails with code 7.
                if (vClient == null || (!vClient.isclientIdSet || vClient.clientId < 2) && (!vClient.isclientNameSet || string.IsNullOrWhiteSpace(vClient.clientName)))
                    throw new HandlerException(System.Net.HttpStatusCode.BadRequest, 7, "Virtualization client information is not provide to create vmGroup.");
            }
            // Associations with no content are dropped silently. If all are dropped, the response
            // has errorCode 0 and an empty content list.
            request.contentsAssoc.RemoveAll(x => x.VCDContent == null || !x.VCDContent.Any());
            ApiMsg.VCloudDirectorContentManageResponse resp = new ApiMsg.VCloudDirectorContentManageResponse()
            {
                response = new ApiMsg.GenericResp { errorCode = 0 },
                content = new List<ApiMsg.VCDContentDetail>()
            };

            // Associations are processed one at a time, and nothing rolls back the ones already
            // done. A HandlerException escapes unchanged. Any other error becomes errorCode 1 with
            // its message, and the response keeps the details completed before the failure.
            try
            {
                foreach (ApiMsg.VCDContentDetail vcd in request.contentsAssoc)
                {
                    resp.content.Add(HandleVCDContentRequest(vcd, opType, request.virtulizationClient));
                }
            }
            catch (HandlerException)
            {
                throw;
            }
            catch (Exception e)
            {
                resp.response.errorCode = 1;
                resp.response.errorMessage = e.Message;
            }
            return resp;
        }

        /// <summary>
        /// Maps an object type to the path segment used when building the external URLs. Any other
        /// type is rejected with 400 and code 5.
        /// </summary>
        private string GetObjTypeForURL(VSObjType objType)
        {
            switch(objType)
            {
                case VSObjType.VS_OBJECT_TYPE_ORGANIZATION: return "admin/org";
                case VSObjType.VS_OBJECT_TYPE_VDC:return "admin/vdc";
                case VSObjType.VS_OBJECT_TYPE_VAPP:return "vApp";
                default: throw new HandlerException(HttpStatusCode.BadRequest, 5, "Unsupported Obj Type passed in request.");
            }
        }
        /// <summary>
        /// Needs a hypervisor client id or name, plus a key name, key value and object GUID. Loads
        /// the stored host and credentials for that client and forwards the metadata through
        /// VCloudExternalAuthentication.
        /// </summary>
        public ApiMsg.GenericResp VCloudDirectorMetadata(ApiMsg.VCDMetadata request)
        {
            if(request.hypervisorInfo == null || (!request.hypervisorInfo.isclientIdSet && !request.hypervisorInfo.isclientNameSet))
                throw new HandlerException(System.Net.HttpStatusCode.BadRequest, 1, "Hypervisor client information is not provided.");

            if (string.IsNullOrWhiteSpace(request.keyName) || string.IsNullOrWhiteSpace(request.keyValue) || string.IsNullOrWhiteSpace(request.objGUID))
                throw new HandlerException(System.Net.HttpStatusCode.BadRequest, 2, "Header key/GUID information is not provided.");

            try
            {
                ICVIDAEntityDbContext dbContext = GetService<ICVIDAEntityDbContext>();

                ClientEntity VCDClient = request.hypervisorInfo;
                // These values are filled by reference from the database call. An instance
                // operation type still at 0, or a blank user name or password, means no usable
                // instance was found, which throws code 3.
                int? iInstanceOptype = 0, iCloudDirServer = 0;
                string VCDinstanceUserName = string.Empty, VCDinstancePwd = string.Empty, strHost = string.Empty;
                dbContext.AppGetVSPseudoClientServerInfo(VCDClient.clientId, VCDClient.clientName, ref iInstanceOptype, ref iCloudDirServer, ref strHost, ref VCDinstanceUserName, ref VCDinstancePwd);

                string instanceUserName = VCDinstanceUserName, instancePassword = VCDinstancePwd;

                if (iInstanceOptype == 0 || string.IsNullOrWhiteSpace(instanceUserName) || string.IsNullOrWhiteSpace(instancePassword))
                    throw new HandlerException(System.Net.HttpStatusCode.InternalServerError, 3, string.Format("Unable to load instance information for hypervisor [{0}].", VCDClient.clientId));

                // A user name without the suffix gets it appended, so "admin" becomes
                // "admin@system", while "admin@system" is left as is.
                if (!instanceUserName.EndsWith("@system"))
                    instanceUserName += "@system";

                // The stored password is decrypted here, just before it is placed in the
                // credential request.
                string decPassword = DM2WebLib.dmConf.GetDecryptedPassword(instancePassword);

                DM2ContentIndexingMsg.CheckCredentialReq credReq = new DM2ContentIndexingMsg.CheckCredentialReq { username = instanceUserName, password = decPassword };

                GALLANIX.WebServer.Handlers.Authentication.VCloudExternalAuthentication extAuth = new GALLANIX.WebServer.Handlers.Authentication.VCloudExternalAuthentication();
                // The URLs must be set up before the metadata call. An unsupported object type
                // throws from GetObjTypeForURL here, and that HandlerException is rethrown
                // unchanged.
                extAuth.InitializeVCloudExternalURLs(strHost, GetObjTypeForURL(request.objType), request.objGUID);
                extAuth.VCloudDirectorMetadata(request, credReq);
            }
            catch (HandlerException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Any error that is not a HandlerException is reported as 500 with code 4 and the
                // original message.
                throw new HandlerException(System.Net.HttpStatusCode.InternalServerError, 4, e.Message);
            }
            ApiMsg.GenericResp resp = new ApiMsg.GenericResp { errorCode = 0 };
            return resp;
        }
        #endregion VM BACKUP

        #region VM BACKUP REWRITE
        /// <summary>
        /// Requires a group name, client name, plan name and non-null content. Each missing field
        /// is rejected with 400 before anything is sent.
        /// </summary>
        public ApiMsg.VMGroupResp CreateVmGroup(ApiMsg.VMGroupReq vmGroupInfoReq, Object param = null)
        {
            if (string.IsNullOrEmpty(vmGroupInfoReq?.vmGroupInfo?.vmGroupEntity?.subclientName))
                throw new HandlerException(System.Net.HttpStatusCode.BadRequest, "VmGroup name must be provided");

            if (string.IsNullOrEmpty(vmGroupInfoReq?.vmGroupInfo?.clientEntity?.clientName))
                throw new HandlerException(System.Net.HttpStatusCode.BadRequest, "Client name must be provided");

            if (string.IsNullOrEmpty(vmGroupInfoReq?.vmGroupInfo?.planEntity?.planName))
                throw new HandlerException(System.Net.HttpStatusCode.BadRequest, "Plan name must be provided");

            if (vmGroupInfoReq?.vmGroupInfo?.content == null)
                throw new HandlerException(System.Net.HttpStatusCode.BadRequest, "Content must be provided");


            string errStr = string.Empty;
            ICVIDAEntityDbContext dbContext = GetService<ICVIDAEntityDbContext>();

            XmlManagedMsg.XMLEncoder encoder = new XmlManagedMsg.XMLEncoder();
            CVSubclient subClient = new CVSubclient();
            // The group info is copied into subclient properties with LIST_REPLACE, so the new
            // group's content is exactly what the request holds. UpdateVmGroup uses LIST_MODIFY
            // instead.
            AppMsg.CreateSubClientRequest request = new AppMsg.CreateSubClientRequest() { subClientProperties = copyVmGroupInfoToSubclientInfo(vmGroupInfoReq.vmGroupInfo, AppMsg.ListOperationType.LIST_REPLACE) };

            // The database decides whether this create is allowed. A refusal throws before any
            // request is sent.
            if (!dbContext.IsSubclientCreationAllowed(request))
            {
                throw new HandlerException(HandlerError.ERR_INTERNAL_ERR, -1, "Only one collection allowed to be created.");
            }

            Logger.Write(Severity.Info, "Sending CreateSubClientRequest . Payload [" + encoder.encodeObject(request) + "]");

            AppMsg.CreateSubClientResponse resp;
            try
            {
                resp = subClient.CreateSubclient(request);
            }
            catch (Exception e)
            {
                throw new HandlerException(System.Net.HttpStatusCode.InternalServerError, -1, e.Message, tMethod: "CreateVmGroup");
            }

            // A missing entity or an id of 0 means the create failed, which gives 500. On success
            // the response carries only the new id, wrapped in a single group info entry.
            int subclientId = resp.response.entity?.subclientId ?? 0;

            if (subclientId == 0)
            {
                errStr = "VmGroupId is not present in the response";

                throw new HandlerException(System.Net.HttpStatusCode.InternalServerError, -1, errStr, tMethod: "CreateVmGroup");
            }

            ApiMsg.VMGroupResp response = new ApiMsg.VMGroupResp() { vmGroupInfo = new List<ApiMsg.VMGroupInfo>() { new ApiMsg.VMGroupInfo() { vmGroupEntity = new CvEntitiesMsg.SubClientEntity() { subclientId = subclientId } } } };

            return response;
        }

        /// <summary>
        /// The id from the parameter replaces whatever group entity the body holds. It is also
        /// written into the first association entity, so the built request must contain an
        /// association with at least one entity.
        /// </summary>
        public AppMsg.UpdateSubClientPropertiesResponse UpdateVmGroup(int iVmGroupId, ApiMsg.VMGroupReq vmGroupInfoReq)
        {
            if (vmGroupInfoReq?.vmGroupInfo == null)
                throw new HandlerException(System.Net.HttpStatusCode.BadRequest, "vmGroupInfo must be provided");

            XmlManagedMsg.XMLEncoder encoder = new XmlManagedMsg.XMLEncoder();
            CVSubclient subClient = new CVSubclient();
            vmGroupInfoReq.vmGroupInfo.vmGroupEntity = new CvEntitiesMsg.SubClientEntity() { subclientId = iVmGroupId };
            AppMsg.UpdateSubClientPropertiesRequest request = new AppMsg.UpdateSubClientPropertiesRequest() { subClientProperties = copyVmGroupInfoToSubclientInfo(vmGroupInfoReq.vmGroupInfo, AppMsg.ListOperationType.LIST_MODIFY) };
            request.association.entity[0].subclientId = iVmGroupId;
            Logger.Write(Severity.Info, "Sending UpdateSubClientPropertiesRequest : [" + encoder.encodeObject(request) + "]");

            AppMsg.UpdateSubClientPropertiesResponse resp;

            try
            {
                // Sent with the session user and locale. The server response is returned without
                // checking its error code, and only a thrown exception becomes 500.
                resp = subClient.SetSubclientProperties(request, WebSessionUser.userId, WebSessionLocale.localeId);
            }
            catch (Exception e)
            {
                throw new HandlerException(System.Net.HttpStatusCode.InternalServerError, -1, e.Message, tMethod: "UpdateVmGroup");
            }

            return resp;

        }
        #endregion VM BACKUP REWRITE

        #region HEDVIGSTORAGE Methods

        /// <summary>
        /// Sends the provisioning request and returns the response. A nonzero errorCode becomes a
        /// HandlerException that carries the server's own code and message. Delete and edit follow
        /// the same pattern.
        /// </summary>
        public TMMsgMsg.GenericResp CreateHedvigDatastore(TMMsgMsg.VMProvisioningOption request)
        {
            TMMsgMsg.GenericResp hRes = ProcessMessage(request, typeof(TMMsgMsg.GenericResp), true) as TMMsgMsg.GenericResp;
            if (hRes.errorCode != 0)
            {
                throw new HandlerException(HandlerError.ERR_INTERNAL_ERR, hRes.errorCode, hRes.errorMessage, tMethod: "CreateHedvigDatastore");
            }
            return hRes;
        }

        /// <summary>
        /// Builds a datastore query from the distributed storage id, the target host and the
        /// hypervisor client id, tagged with the session user and locale. The response is returned
        /// unchecked.
        /// </summary>
        public IdaMsg.GetHedvigDataStoreResp GetHedvigDatastores(int iPropertyLevel, int clientId, string VMHost, int distributeStorageId)
        {
            IdaMsg.GetHedvigDataStoreReq getHedvigDataStoreReq = new IdaMsg.GetHedvigDataStoreReq();
            IdaMsg.HedVigDatastoreInfo hedvigReq = new IdaMsg.HedVigDatastoreInfo();
            getHedvigDataStoreReq.processinginstructioninfo = new ProcessingInstructionInfo();
            getHedvigDataStoreReq.processinginstructioninfo.user = new UserEntity();
            getHedvigDataStoreReq.processinginstructioninfo.user.userId = WebSessionUser.userId;
            getHedvigDataStoreReq.processinginstructioninfo.locale = new LocaleEntity();
            getHedvigDataStoreReq.processinginstructioninfo.locale.localeId = WebSessionLocale.localeId;
            DistributedStorageEntity distributedStorageEntity = new DistributedStorageEntity();
            distributedStorageEntity.distributedStorageId = distributeStorageId;
            hedvigReq.distributedStorage = distributedStorageEntity;
            hedvigReq.targetHost = VMHost;
            ClientEntity clientEntity = new ClientEntity();
            clientEntity.clientId = clientId;
            hedvigReq.hypervisorDetails = clientEntity;
            getHedvigDataStoreReq.HedvigRequest = hedvigReq;

            IdaMsg.GetHedvigDataStoreResp response = ProcessMessage(getHedvigDataStoreReq, typeof(IdaMsg.GetHedvigDataStoreResp), true) as IdaMsg.GetHedvigDataStoreResp;
            return response;
        }

        /// <summary>
        /// Same message flow and error handling as create, with the method name recorded in the
        /// exception.
        /// </summary>
        public TMMsgMsg.GenericResp DeleteHedvigDatastore(TMMsgMsg.VMProvisioningOption request)
        {
            TMMsgMsg.GenericResp hRes = ProcessMessage(request, typeof(TMMsgMsg.GenericResp), true) as TMMsgMsg.GenericResp;
            if (hRes.errorCode != 0)
            {
                throw new HandlerException(HandlerError.ERR_INTERNAL_ERR, hRes.errorCode, hRes.errorMessage, tMethod: "DeleteHedvigDatastore");
            }
            return hRes;
        }

        /// <summary>
        /// Same message flow and error handling as create, with the method name recorded in the
        /// exception.
        /// </summary>
        public TMMsgMsg.GenericResp EditHedvigDatastore(TMMsgMsg.VMProvisioningOption request)
        {
            TMMsgMsg.GenericResp hRes = ProcessMessage(request, typeof(TMMsgMsg.GenericResp), true) as TMMsgMsg.GenericResp;
            if (hRes.errorCode != 0)
            {
                throw new HandlerException(HandlerError.ERR_INTERNAL_ERR, hRes.errorCode, hRes.errorMessage, tMethod: "EditHedvigDatastore");
            }
            return hRes;
        }
        #endregion HEDVIGSTORAGE Methods

        #region Replication Recovery Options Methods 
        // Function to update Override options with recoveryPointTime, takesover on the same VM name,takesover on a different VM name option for Replication Pair
        public AppMsg.GenericResp UpdateReplicationRecoveryOptions(TMMsgMsg.UpdateReplicationOverrideOptionsReq overrideReqFromUser, int userId, int localeId)
        {
            // For each pair in the request, loads its stored task info, overwrites the override
            // fields and collects the result. All pairs are then encoded into one XML document and
            // written with a single database call, so any invalid pair stops the loop before
            // anything is written.
            ICVReplicationDbContext dbContext = GetService<ICVReplicationDbContext>();
            AppMsg.GenericResp gResp = new AppMsg.GenericResp();
            try
            {
                if (overrideReqFromUser.updateOverrideOptionsReq != null)
                {
                    TMMsgMsg.UpdateReplicationTaskInfoReq updateTaskInfoReq = new TMMsgMsg.UpdateReplicationTaskInfoReq();
                    List<TMMsgMsg.ReplicationTaskInfo> listOfTaskInfo = new List<TMMsgMsg.ReplicationTaskInfo>();
                    string finalTaskInfoString;

                    foreach (TMMsgMsg.ReplicationOverrideOptions item in overrideReqFromUser.updateOverrideOptionsReq)
                    {
                        int iPairId = item.pairId;
                        TMMsgMsg.VMWAdvancedRestoreOptions advRestoreOptionsFromUser = item.advancedRestoreOptions;
                        if (iPairId > 0)
                        {
                            TMMsgMsg.TaskInfo finalTaskInfoForPair = dbContext.GetTaskInfoXMLForContinuousReplGrpBLRPair(iPairId);
                            // Only the first sub task and the first advanced restore option of the
                            // stored task info are edited. A pair whose stored task info lacks
                            // advanced restore options aborts the whole update.
                            if (finalTaskInfoForPair?.subTasks[0]?.options?.restoreOptions?.virtualServerRstOption?.diskLevelVMRestoreOption.advancedRestoreOptions != null)
                            {
                                TMMsgMsg.VMWAdvancedRestoreOptions advRestoreOptions = finalTaskInfoForPair.subTasks[0].options.restoreOptions.virtualServerRstOption.diskLevelVMRestoreOption.advancedRestoreOptions[0];

                                // The user's values replace the stored ones outright, and a
                                // missing or empty NIC list clears the stored list to null. IP
                                // options work the same way, but destComputerName is copied only
                                // when IP options are given; otherwise it keeps its stored value.
                                if (advRestoreOptionsFromUser?.nics?.Count > 0)
                                {
                                    Logger.Write(Severity.Debug, "advRestoreOptionsFromUser [NICS] has value, updating DB object with it");
                                    advRestoreOptions.nics = advRestoreOptionsFromUser.nics;
                                }
                                else
                                {
                                    Logger.Write(Severity.Debug, "advRestoreOptionsFromUser [NICS] is empty, updating DB object NULL");
                                    advRestoreOptions.nics = null;
                                }

                                if (advRestoreOptionsFromUser?.vmIPAddressOptions?.Count > 0)
                                {
                                    Logger.Write(Severity.Debug, "advRestoreOptionsFromUser [vmIPAddressOptions] has value, updating DB object with it");
                                    advRestoreOptions.vmIPAddressOptions = advRestoreOptionsFromUser.vmIPAddressOptions;
                                    advRestoreOptions.destComputerName = advRestoreOptionsFromUser.destComputerName;
                                }
                                else
                                {
                                    Logger.Write(Severity.Debug, "advRestoreOptionsFromUser [vmIPAddressOptions] is empty, updating DB object NULL");
                                    advRestoreOptions.vmIPAddressOptions = null;
                                }

                                TMMsgMsg.ReplicationTaskInfo taskInfoPerPair = new TMMsgMsg.ReplicationTaskInfo();
                                taskInfoPerPair.pairId = iPairId;
                                taskInfoPerPair.taskInfo = finalTaskInfoForPair;
                                listOfTaskInfo.Add(taskInfoPerPair);

                            }
                            else
                            {
                                throw new HandlerException(HandlerError.ERR_INTERNAL_ERR, -1, "UpdateReplicationRecoveryOptions failed. advancedRestoreOptions is not available in DB to update");
                            }
                        }
                        else
                        {
                            // A pair id of 0 or below is rejected, which aborts every pair in the
                            // request.
                            throw new HandlerException(HandlerError.ERR_INTERNAL_ERR, -1, "UpdateReplicationRecoveryOptions failed. updateOverrideOptionsReq is not valid in one of the list of advancedRestoreOptions");
                        }
                    }
                    updateTaskInfoReq.replicationTaskInfo = listOfTaskInfo;
                    finalTaskInfoString = XMLEncoder.encode(updateTaskInfoReq);

                    Logger.Write(Severity.Info, "Final taskInfo sent for DB is :" + finalTaskInfoString + ".");

                    // The database call's response is returned directly. gResp is used only on the
                    // error path.
                    return dbContext.UpdateReplicationRecoveryOptions(finalTaskInfoString, userId, localeId);
                }
                else
                {
                    throw new HandlerException(HandlerError.ERR_INTERNAL_ERR, -1, "UpdateReplicationRecoveryOptions failed. updateOverrideOptionsReq is null, cannot execute further");
                }
            }
            catch (Exception e)
            {
                // Every failure lands here, including HandlerExceptions thrown inside the try.
                // Each one is logged and rethrown as a new HandlerException that carries gResp
                // with errorCode -1 and the original message.
                Logger.Write(Severity.Error, e.Message);
                gResp.errorCode = -1;
                gResp.errorMessage = e.Message;
                throw new HandlerException(HandlerError.ERR_INTERNAL_ERR, gResp, e.Message, tMethod: "UpdateReplicationRecoveryOptions");
            }
        }
        #endregion Replication Recovery Options Methods 
    }
}
