/*
 * Registers plan entity handlers. Most are configuration-policy entities that differ only in their
 * identifier and attribute label, and one also overrides its priority. The edge drive handler does
 * the real work, reading and writing `plan.featureInfo.edgedriveInfo` and the matching request
 * fields in place. `VerifyDefinition` strips or classifies the request's edge drive section and
 * chooses Create, Update or Ignore. `Create` configures an index server when none is given, then
 * creates the pseudo client through `Create_implement`. `Update` makes no change. `GetDetails`
 * lazily loads subclient policy details into the plan under a lock and caches them, and
 * `HasDetails` decides whether that load is still needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

using CvCommcellEntity;
using CvEntitiesMsg;
using SecurityMsg;
using ApiMsg;
using AppMsg;
using GALLANIX.WebServer.Services;

using static GALLANIX.WebServer.Handlers.Plan.PlanUtil;

namespace GALLANIX.WebServer.Handlers.Plan
{
    #region config policies

    /// <summary>
    /// Each class in this region supplies only an `Id` and an `AttributeName` to the shared
    /// configuration-policy base, which holds all the behaviour. Adding another policy type follows
    /// the same two-override pattern.
    /// </summary>
    class PlanEntity_ExchangeMB_Archiving : PlanEntity_ConfigurationPolicy_Base
    {
        public override PlanEntities Id
        {
            get { return PlanEntities.ExchangeMBArchiving; }
        }

        public override string AttributeName
        {
            get { return "Exchange mailbox archiving policy"; }
        }
    }

    class PlanEntity_ExchangeMB_Retention : PlanEntity_ConfigurationPolicy_Base
    {
        public override PlanEntities Id
        {
            get { return PlanEntities.ExchangeMBRetention; }
        }

        public override string AttributeName
        {
            get { return "Exchange mailbox retention policy"; }
        }
    }

    class PlanEntity_ExchangeMB_Cleanup : PlanEntity_ConfigurationPolicy_Base
    {
        public override PlanEntities Id
        {
            get { return PlanEntities.ExchangeMBCleanup; }
        }

        public override string AttributeName
        {
            get { return "Exchange mailbox cleanup policy"; }
        }
    }

    class PlanEntity_ExchangeMB_Journal : PlanEntity_ConfigurationPolicy_Base
    {
        public override PlanEntities Id
        {
            get { return PlanEntities.ExchangeMBJournal; }
        }

        public override string AttributeName
        {
            get { return "Exchange mailbox journal policy"; }
        }
    }

    class PlanEntity_Entity_Extraction_Policy : PlanEntity_ConfigurationPolicy_Base
    {
        public override PlanEntities Id
        {
            get { return PlanEntities.EntityExtraction; }
        }

        public override string AttributeName
        {
            get { return "Data classification policy"; }
        }
    }

    class PlanEntity_Content_Indexing_Policy : PlanEntity_ConfigurationPolicy_Base
    {
        public override PlanEntities Id
        {
            get { return PlanEntities.ContentConfig; }
        }

        public override string AttributeName
        {
            get { return "Content Indexing Policy"; }
        }

        /// <summary>
        /// This is the only entity in this region that overrides `Priority`. The others keep
        /// whatever value the base class returns.
        /// </summary>
        public override int Priority
        {
            get { return 90; }
        }
    }

    class PlanEntity_CloudCA_Backup : PlanEntity_ConfigurationPolicy_Base
    {
        public override PlanEntities Id
        {
            get { return PlanEntities.CACSBackup; }
        }

        public override string AttributeName
        {
            get { return "Office 365 backup policy"; }
        }
    }

    class PlanEntity_CloudCA_Cleanup : PlanEntity_ConfigurationPolicy_Base
    {
        public override PlanEntities Id
        {
            get { return PlanEntities.CACSCleanup; }
        }

        public override string AttributeName
        {
            get { return "Office 365 cleanup policy"; }
        }
    }

    class PlanEntity_CloudCA_Retention : PlanEntity_ConfigurationPolicy_Base
    {
        public override PlanEntities Id
        {
            get { return PlanEntities.CACSRetention; }
        }

        public override string AttributeName
        {
            get { return "Office 365 retention policy"; }
        }
    }


    class PlanEntity_Office365MB_Archiving : PlanEntity_ConfigurationPolicy_Base
    {
        public override PlanEntities Id
        {
            get { return PlanEntities.Office365MBArchiving; }
        }

        public override string AttributeName
        {
            get { return "Office365 mailbox archiving policy"; }
        }
    }

    class PlanEntity_Office365MB_Retention : PlanEntity_ConfigurationPolicy_Base
    {
        public override PlanEntities Id
        {
            get { return PlanEntities.Office365MBRetention; }
        }

        public override string AttributeName
        {
            get { return "Office365 mailbox retention policy"; }
        }
    }

    class PlanEntity_Office365MB_Cleanup : PlanEntity_ConfigurationPolicy_Base
    {
        public override PlanEntities Id
        {
            get { return PlanEntities.Office365MBCleanup; }
        }

        public override string AttributeName
        {
            get { return "Office365 mailbox cleanup policy"; }
        }
    }
    #endregion config policies


    /// <summary>
    /// Handles the plan's edge drive pseudo client: copying its definition between requests,
    /// applying template parameters, verifying, creating and loading details. `Update` does
    /// nothing, so an existing client is never modified through this class.
    /// </summary>
    class PlanEntity_EdgeDrive:PlanEntityImpl
    {
        /// <summary>
        /// Tag placed in the second bracket of every log prefix written by this class, after the
        /// plan id or name.
        /// </summary>
        private const string _entity_ = "edgedrive";
        
        public override PlanEntities Id
        {
            get { return PlanEntities.EdgeDrive; }
        }

        public override string AttributeName
        {
            get { return "Assgined Edge Drive"; }
        }

        public override EntityType EntityType
        {
            // The edge drive is a client entity because `Create_implement` creates it as a pseudo
            // client of edge drive client type.
            get { return EntityType.ENT_CLIENT; }
        }
        /// <summary>
        /// Copies the edge drive part of a create request into an update request and always returns
        /// true. When the create request has no edge drive info, the destination is marked as not
        /// defining the entity, with authorized override, and its edge drive info is cleared.
        /// </summary>
        bool _CopyDefinition(UpdatePlanReq update, CreatePlanReq create)
        {
            bool _r = true;
            // Every link from `create` down to `edgedriveInfo` must be non-null before
            // `GetEntityProperty` is used. Otherwise the fallback properties apply.
            bool cond = (create != null && create.plan != null && create.plan.featureInfo != null && create.plan.featureInfo.edgedriveInfo!=null);
            // The destination gets an empty feature info when it has none, so the two assignments
            // below always have a target.
            if (update.featureInfo == null)
                update.featureInfo = new AdditionalFeatureInfo();
            update.featureInfo.definesEdgeDriveInfo = cond ? create.plan.featureInfo.GetEntityProperty(create.plan.summary, "definesEdgeDriveInfo")
                : new EntityProperties { definesEntity = false, overrideEntity = PlanEntityOverride.SPEC_AUTHORIZED };
            // Edge drive info is copied only when the resolved properties say the source defines
            // the entity. With `definesEntity` false, any existing destination value is set to
            // null.
            update.featureInfo.edgedriveInfo = update.featureInfo.definesEdgeDriveInfo.definesEntity ? create.plan.featureInfo.edgedriveInfo : null;

            return _r;
        }
        /// <summary>
        /// Same as the create-request overload, but it reads from another update request and its
        /// summary. It also always returns true.
        /// </summary>
        bool _CopyDefinition(UpdatePlanReq dest, UpdatePlanReq source)
        {
            bool _r = true;
            bool cond = (source != null && source.featureInfo != null && source.featureInfo.edgedriveInfo!=null);
            if (dest.featureInfo == null)
                dest.featureInfo = new AdditionalFeatureInfo();
            dest.featureInfo.definesEdgeDriveInfo = cond ? source.featureInfo.GetEntityProperty(source.summary, "definesEdgeDriveInfo")
                        : new EntityProperties { definesEntity = false, overrideEntity = PlanEntityOverride.SPEC_AUTHORIZED };
            dest.featureInfo.edgedriveInfo = dest.featureInfo.definesEdgeDriveInfo.definesEntity ? source.featureInfo.edgedriveInfo : null;
            return _r;
        }

        /// <summary>
        /// Dispatches on the runtime type of `src`. Only create and update requests are handled;
        /// anything else, including null, returns false and is logged.
        /// </summary>
        public override bool CopyDefinition(UpdatePlanReq dest, object src)
        {
            bool _r = (src is CreatePlanReq) ? _CopyDefinition(dest, src as CreatePlanReq)
                        : ((src is UpdatePlanReq) ? _CopyDefinition(dest, src as UpdatePlanReq)
                        : false);
            // The log prefix uses the plan id when non-zero, otherwise the plan name, or "*new*"
            // when `dest` has no summary or plan.
            if (!_r)
                Logger.Write(Severity.ERROR, "[" + ((dest.summary != null  && dest.summary.plan != null) ? (dest.summary.plan.planId != 0 ? dest.summary.plan.planId.ToString()
                    : dest.summary.plan.planName) : "*new*") + "]:[edgedrive]: unable to set edge drive info. bad request type " + src?.GetType().ToString() + ".");

            return _r;
        }

        /// <summary>
        /// Applies a template parameter by parsing its value as the edge drive client id. For
        /// example, value "42" sets `clientId` to 42 and marks the plan as defining the entity with
        /// authorized override. The parse result is what gets returned.
        /// </summary>
        public override bool ApplyParameter(CreatePlanReq create, PlanTemplateParameter parameter)
        {
            bool _r=false;
            int edId;
            _r = Int32.TryParse(parameter.value, out edId);
            // When the create request has no summary plan, `PLAN_NAME_NONAME` is used only as the
            // log label.
            var planName = create.plan.summary != null && create.plan.summary.plan != null
                            ? create.plan.summary.plan.planName : PLAN_NAME_NONAME;
            switch (parameter.planEntity)
            {
                case PlanEntities.EdgeDrive:
                    if (_r)
                    {
                        // Each missing level of the feature info, edge drive info, association and
                        // client entity chain is created in turn, so the assignment of `clientId`
                        // below cannot meet a null.
                        if (create.plan.featureInfo == null)
                            create.plan.featureInfo = new AdditionalFeatureInfo();
                        if(create.plan.featureInfo.edgedriveInfo==null)
                            create.plan.featureInfo.edgedriveInfo = new EdgeDrivePseudoClientProperties();
                        if(create.plan.featureInfo.edgedriveInfo.edgeDriveAssociations==null)
                            create.plan.featureInfo.edgedriveInfo.edgeDriveAssociations= new EdgeDriveAssociation();
                        if (create.plan.featureInfo.edgedriveInfo.edgeDriveAssociations.clientEntity == null)
                            create.plan.featureInfo.edgedriveInfo.edgeDriveAssociations.clientEntity = new ClientEntity();
                        create.plan.featureInfo.edgedriveInfo.edgeDriveAssociations.clientEntity.clientId = edId;
                        // Marking the entity as defined means later copies through
                        // `_CopyDefinition` keep this edge drive info instead of clearing it.
                        create.plan.featureInfo.definesEdgeDriveInfo = new EntityProperties
                        {
                            definesEntity = true,
                            overrideEntity = PlanEntityOverride.SPEC_AUTHORIZED
                        };
                        Logger.Write(Severity.INFO, string.Format("[{0}]:[{1}]: {2} parameter applied. client id is set to {3}",
                            planName,
                            _entity_,
                            parameter.planEntity,
                            edId));
                    }
                    else
                    {
                        Logger.Write(Severity.ERROR, string.Format("[{0}]:[{1}]: invalid parameter for {2} : {3} cannot be converted to int.",
                            planName,
                            _entity_,
                            parameter.planEntity,
                            edId));
                    }
                    break;
                // Any other entity kind is only logged. The request is left unchanged.
                default:
                    Logger.Write(Severity.ERROR, string.Format("[{0}]:[{1}]: invalid operation. planop_applyparam_EdgeDrive being called for {2}.", planName, _entity_, parameter.planEntity));
                    break;
            }

            return _r;
        }

        /// <summary>
        /// Returns true only if all four conditions hold. The plan needs a storage policy id above
        /// zero, or the update must pass the primary storage check. The update's laptop features
        /// must grant the custom backup permission. The plan must already have a local user group.
        /// Under the `CloudOEM2` OEM id, the update must also name an index server with id above
        /// zero. `plan` and its summary must be non-null because the log line reads them.
        /// </summary>
        public override bool CheckDefinition(UpdatePlanReq update, PlanInfo plan)
        {
            var _r = false;
            if (update != null)
            {
                var feature = update.laptop?.features?.feature;
                var planDef = update.featureInfo;
                var internals = plan.autoCreatedEntities;
                // The null-conditional chains yield null when any link is missing. Comparing that
                // null with `> 0` or `== true` gives false, so a missing section fails the check
                // instead of throwing.
                if (((plan.storage?.storagePolicy?.storagePolicyId > 0) || new PlanEntity_Storage_Primary().CheckDefinition(update, plan))
                && feature?.categoryPermission?.categoriesPermissionList?.Any(customBackupFeature => customBackupFeature.permissionId == (uint)SecurityRole.ROLE_ID_CUSTOM_BACKUP) == true
                && (internals?.localUserGroup != null)
                && (CommServDB.GetOEMId() != (uint)CommcellID.CloudOEM2 || planDef?.edgedriveInfo?.edgeDriveAssociations?.indexServer?.clientId > 0)
                )
                    _r = true;
            }
            Logger.Write(Severity.INFO, $"[{plan.summary.plan.planId}]:[{_entity_}]: plan update request {(_r ? "contains" : "does not contain")} sufficient edge drive client definition.");
            return _r;
        }

        /// <summary>
        /// Only a missing featureInfo is replaced with an empty one. A missing edge drive info or
        /// association returns an empty EdgeDriveAssociation unless doNotReturnNull is false.
        /// </summary>
        public override ProcessingInfoBase GetDefintion(PlanInfo plan, bool doNotReturnNull = true)
        {
            var featureInfo = plan.featureInfo ?? new AdditionalFeatureInfo();
            return featureInfo.edgedriveInfo?.edgeDriveAssociations ?? (doNotReturnNull ? new EdgeDriveAssociation() : null);
        }
        /// <summary>
        /// Decides what to do with the request's edge drive section. The result stays `Ignore` when
        /// `update` is null, or when the entity is forbidden or restricted.
        /// </summary>
        public override Entity.Operation VerifyDefinition(UpdatePlanReq update, Entity.OperationFlag options, PlanInfo plan, PlanInfo basePlan)
        {
            var opr = Entity.Operation.Ignore;
            if (update != null)
            {
                // The base plan's `definesEdgeDriveInfo` property controls restriction. Without a
                // base plan, or when it has no feature info, the default is not defined with
                // authorized override, which never restricts.
                var DEDetail = (basePlan != null && basePlan.featureInfo != null) ? basePlan.featureInfo.GetEntityProperty(basePlan.summary, "definesEdgeDriveInfo") : null;
                DEDetail = DEDetail ?? new EntityProperties() { definesEntity = false, overrideEntity = PlanEntityOverride.SPEC_AUTHORIZED };
                // The update's subtype wins over the plan's current subtype, so a request that
                // changes subtype is checked against the new definition.
                PlanSubtype subType = update.summary != null ? update.summary.subtype : plan.summary.subtype;

                if ((Factory.PlanDefinition(subType).ForbiddenEntities != null
                    && Factory.PlanDefinition(subType).ForbiddenEntities.Contains(PlanEntities.EdgeDrive))  ||
                    DEDetail.overrideEntity == PlanEntityOverride.SPEC_RESTRICTED)
                {
                    // The edge drive info is removed from the request itself, so later processing
                    // of the same request skips it. The log names which rule applied.
                    if ((update.featureInfo != null) && (update.featureInfo.edgedriveInfo != null))
                    {
                        update.featureInfo.edgedriveInfo = null;
                        Logger.Write(Severity.INFO, string.Format("[{0}]:[{1}]: {2} restricted by {3}, request modified to skip processing.", plan.summary.plan.planId, _entity_, Id, (DEDetail.overrideEntity == PlanEntityOverride.SPEC_RESTRICTED) ? "base plan" : "plan definition"));
                    }
                }
                else
                {
                    var currentDetail = (plan != null && plan.featureInfo != null && plan.featureInfo.edgedriveInfo != null
                                         && plan.featureInfo.edgedriveInfo.edgeDriveAssociations != null)
                                        ? plan.featureInfo.edgedriveInfo.edgeDriveAssociations : null;

                    var newDetail = (update != null && update.featureInfo != null && update.featureInfo.edgedriveInfo != null
                                    && update.featureInfo.edgedriveInfo.edgeDriveAssociations != null)
                                    ? update.featureInfo.edgedriveInfo.edgeDriveAssociations : null;
                    // `derived` is true when the plan holds an association it does not define
                    // itself (`definesEntity` false), meaning the association was inherited. That
                    // case forces Create so the plan gets its own client.
                    bool derived = false;
                    if (plan != null && plan.featureInfo != null)
                    {
                        derived = (plan.featureInfo.edgedriveInfo != null && plan.featureInfo.edgedriveInfo.edgeDriveAssociations != null) &&
                                  (plan.featureInfo.definesEdgeDriveInfo != null && plan.featureInfo.definesEdgeDriveInfo.definesEntity == false);
                    }

                    // With the same client id in the plan and the request and no inheritance, the
                    // result is Update. Inheritance, no current client, or id 0 gives Create. For
                    // example, current 15 and new 15 gives Update; current 0 gives Create; current
                    // 15 and new 20 gives Ignore.
                    if (currentDetail != null && currentDetail.clientEntity != null
                        && newDetail != null && newDetail.clientEntity != null
                        && currentDetail.clientEntity.clientId == newDetail.clientEntity.clientId
                        && !derived)
                        opr = Entity.Operation.Update;
                    else if (derived || currentDetail == null
                        || currentDetail.clientEntity == null || currentDetail.clientEntity.clientId == 0)
                        opr = Entity.Operation.Create;
                    else
                        opr = Entity.Operation.Ignore;
                }
            }
            return opr;
        }

        /// <summary>
        /// Returns the plan's edge drive info, or null when absent. When a client id exists but
        /// details are missing, it first loads them into that object. The subclient policy id comes
        /// from the database, then its details come from a subclient policy info request.
        /// </summary>
        public override ProcessingInfoBase GetDetails(PlanInfo plan, int userId, int localeId)
        {
            ProcessingInfoBase _r = null;
            var subclient = 0;
            if (plan.featureInfo?.edgedriveInfo?.edgeDriveAssociations?.clientEntity?.clientId > 0)
            {
                // Double-checked under a lock on the plan's edge drive info. A thread that waited
                // on the lock re-tests and skips the lookup if another thread has already filled
                // the details.
                if (!HasDetails(plan))
                {
                    lock (plan.featureInfo?.edgedriveInfo)
                    {
                        if (!HasDetails(plan))
                        {
                            Logger.Write(Severity.DEBUG, $"[{plan.summary.plan.planId}]:[{_entity_}] getting edge drive subclient policy details for plan {Id} and edge drive {plan.featureInfo.edgedriveInfo.edgeDriveAssociations.clientEntity.clientId}.");
                            subclient = CommServDB.GetEdgeDriveAssociatedSubclientPolicy(plan.summary.plan.planId, plan.featureInfo.edgedriveInfo.edgeDriveAssociations.clientEntity.clientId, userId, localeId);
                            // A non-positive policy id stores nothing, so `HasDetails` stays false
                            // and the next call repeats the lookup.
                            if (subclient > 0)
                            {
                                var req = new GetSubClientPolicyInfoRequest
                                {
                                    subclientPolicyEntity = new SubclientPolicyEntity { subclientPolicyId = subclient }
                                };
                                var resp = ProcessMessage<GetSubClientPolicyInfoResponse>(req, false, userId, localeId);
                                if (resp != null)
                                {
                                    Logger.Write(Severity.INFO, $"[{plan.summary.plan.planId}]:[{_entity_}]: details for [{subclient}] retrieved");
                                    // Only the first subclient in the response list is read. Its
                                    // edge subclient policy properties and subclient entity are
                                    // cached on the plan, and both are what `HasDetails` checks.
                                    _r = resp.subClientPoliciesInfo?.subClientPolicy?.subClientList?[0]?.fsSubClientProp?.edgeSubclientPolicyProp;
                                    plan.featureInfo.edgedriveInfo.edgeSubclientPolicyProp = (EdgeSubclientPolicyProp)_r;
                                    plan.featureInfo.edgedriveInfo.subClientEntity = resp.subClientPoliciesInfo?.subClientPolicy?.subClientList?[0]?.subClientEntity;
                                }
                                else
                                    Logger.Write(Severity.ERROR, $"[{plan.summary.plan.planId}]:[{_entity_}]: unable to retrieve subclient policy details. Check [dbo.APP_BackupSetName] table for existence of id = [{subclient}]");
                            }
                        }
                    }

                }
            }

            return plan.featureInfo?.edgedriveInfo;
        }

        /// <summary>
        /// Details count as loaded only when both the subclient entity and the edge subclient
        /// policy properties are set. Either one alone means not loaded.
        /// </summary>
        public override bool HasDetails(PlanInfo plan)
        {
            return plan?.featureInfo?.edgedriveInfo?.subClientEntity != null
                && plan?.featureInfo?.edgedriveInfo?.edgeSubclientPolicyProp != null;
        }

        /// <summary>
        /// Asks the client layer to set up the edge analytics index server, passing the id and name
        /// by reference so the caller gets whatever values the call writes back. On failure it
        /// records a plan component error with code -1. The caller member name goes only to the
        /// first log line.
        /// </summary>
        public bool Create_ConfigureEdgeAnalytics(PlanInfo plan, Entity.OperationFlag options, List<PlanComponentError> errors,
            ref int indexServerId, ref string indexServername, int userId, int localeId, [System.Runtime.CompilerServices.CallerMemberName] String __lM = "")
        {
            var _r = false;

            Logger.Write(Severity.DEBUG, $"[{plan.summary.plan.planId}]:[{_entity_}] : configuring edge drive server.", __lM);

            //a. create analytics instance, if needed
            _r = (new CVClient()).ConfigureEdgeAnalytics(ref indexServerId, ref indexServername);
            if (_r)
                Logger.Write(Severity.INFO, $"[{plan.summary.plan.planId}]:[{_entity_}] : edge drive index server configuration succeeded.");
            else
            {
                Logger.Write(Severity.ERROR, $"[{plan.summary.plan.planId}]:[{_entity_}] : edge drive index server configuration failed.");
                errors.Add(new PlanComponentError().Set(Id, EntityType.ENT_CLIENT, -1, $"Edge drive index server configuration failed."));
            }

            return _r;
        }

        /// <summary>
        /// Creates the edge drive pseudo client only when the association has no client or a client
        /// id of zero or below. Otherwise it just logs that the id supplied in the request will be
        /// used. The caller must ensure that the association and `internals.localUserGroup` are
        /// non-null; `Create` checks both before calling.
        /// </summary>
        void Create_implement(EdgeDrivePseudoClientProperties edgedriveInfo, StoragePolicyInfoResp sp, List<PlanUser> users, PlanInternalEntities internals,
            PlanInfo plan, Entity.OperationFlag options, List<PlanComponentError> errors, int userId, int localeId, [System.Runtime.CompilerServices.CallerMemberName] String __lM = "")
        {

            if (edgedriveInfo.edgeDriveAssociations.clientEntity == null || edgedriveInfo.edgeDriveAssociations.clientEntity.clientId <= 0)
            {
                // Both capability lists are replaced, so any capabilities already on the request's
                // association are discarded. The plan's local user group is added first, with the
                // same capability value used for every group below.
                edgedriveInfo.edgeDriveAssociations.userGroupCapabilities = new List<UserGroupCapability>();
                edgedriveInfo.edgeDriveAssociations.externalGroupCapabilities = new List<ExternalGroupCapability>();
                edgedriveInfo.edgeDriveAssociations.storagePolicy = sp.storagePolicy;
                edgedriveInfo.edgeDriveAssociations.userGroupCapabilities.Add(new UserGroupCapability
                {
                    capabilities = 549755818032,
                    group = new UserGroupEntity { userGroupId = internals.localUserGroup.userGroupId }
                });

                if (users != null)
                {
                    // Each plan user can add two entries, one for its user group and one for its
                    // external group, so a user with both yields two capabilities.
                    foreach (var user in users)
                    {
                        if (user.userGroup != null)
                        {
                            edgedriveInfo.edgeDriveAssociations.userGroupCapabilities.Add(new UserGroupCapability
                            {
                                capabilities = 549755818032,
                                group = new UserGroupEntity { userGroupId = user.userGroup.userGroupId, userGroupName = user.userGroup.userGroupName }
                            });
                        }
                        if (user.externalUserGroup != null)
                        {
                            edgedriveInfo.edgeDriveAssociations.externalGroupCapabilities.Add(new ExternalGroupCapability
                            {
                                capabilities = 549755818032,
                                externalGroup = new ExternalGroups { id = user.externalUserGroup.groupId, name = user.externalUserGroup.externalGroupName, umdsProviderId = user.externalUserGroup.providerId }
                            });
                        }
                    }
                }
                // The client name is made unique for the plan and then trimmed. With the prepend
                // option set, plan "Sales" gives a base of "Sales Edge Drive". Without it, the
                // base is " Edge Drive" and the leading space is trimmed away.
                var req = new CreatePseudoClientRequest
                {
                    entity = new GenericEntity { clientName = CommServDB.GetUniqueNameForEntity(plan.summary.plan.planId, ((options & Entity.OperationFlag.PrependEntityNamesWithPlanName) == 0 ? String.Empty : plan.summary.plan.planName) + " Edge Drive", EntityType.ENT_CLIENT, userId, localeId).Trim() },
                    clientType = ClientType.CLIENT_TYPE_EDGE_DRIVE_OS_CLIENT,
                    clientInfo = new PseudoClientsInfo { edgeDrivePseudoClientProperties = edgedriveInfo },
                    description = GetEntityDescription(plan, EntityType.ENT_CLIENT, (int)ClientType.CLIENT_TYPE_EDGE_DRIVE_OS_CLIENT, localeId)
                };

                Logger.Write(Severity.DEBUG, $"[{plan.summary.plan.planId}]:[{_entity_}]: sending edge drive pseudo client creation request.", __lM);

                var default_resp = new TMMsgMsg.GenericResp { errorCode = PlanEntityImpl.INVALID_ENTITY_ID, errorMessage = PLAN_ERROR_GENERIC };
                var resp = ProcessMessage<CreatePseudoClientResponse>(req, false, userId, localeId);
                // In all three outcomes (success, error code, or no response) `clientEntity` ends
                // up non-null. Only success can carry a real id. The two failure paths store
                // `INVALID_ENTITY_ID` and add an error when an error list is supplied.
                if (resp?.response != null)
                {
                    if (resp.response.errorCode == 0)
                    {
                        edgedriveInfo.edgeDriveAssociations.clientEntity = new ClientEntity
                        {
                            clientId = resp.response.entity?.clientId ?? PlanEntityImpl.INVALID_ENTITY_ID,
                            clientName = resp.response.entity?.clientName ?? string.Empty
                        };
                        Logger.Write(Severity.INFO, $"[{plan.summary.plan.planId}]:[{_entity_}]: edge drive pseudo client creation succeeded. Entity [{edgedriveInfo.edgeDriveAssociations.clientEntity.clientId}:{edgedriveInfo.edgeDriveAssociations.clientEntity.clientName}]", __lM);
                    }
                    else
                    {
                        edgedriveInfo.edgeDriveAssociations.clientEntity = new ClientEntity
                        {
                            clientId = PlanEntityImpl.INVALID_ENTITY_ID,
                            clientName = String.Empty
                        };
                        Logger.Write(Severity.ERROR, $"[{plan.summary.plan.planId}]:[{_entity_}]: edge drive pseudo client creation failed : [{resp.response.errorCode}:{resp.response.errorString}].", __lM);
                        errors?.Add(new PlanComponentError().Set(Id, EntityType.ENT_CLIENT, (int)resp.response.errorCode, resp.response.errorString));
                    }
                }
                else
                { 
                    edgedriveInfo.edgeDriveAssociations.clientEntity = new ClientEntity
                    {
                        clientId = PlanEntityImpl.INVALID_ENTITY_ID,
                        clientName = String.Empty
                    };
                    Logger.Write(Severity.ERROR, $"[{plan.summary.plan.planId}]:[{_entity_}]: edge drive pseudo client creation failed.", __lM);
                    errors?.Add(new PlanComponentError().Set(Id, EntityType.ENT_CLIENT, PlanEntityImpl.INVALID_ENTITY_ID, $"Edge drive pseudo client creation failed"));
                }
            }
            else
            {
                Logger.Write(Severity.INFO, $"[{plan.summary.plan.planId}]:[{_entity_}]: edge drive client entity [{edgedriveInfo.edgeDriveAssociations.clientEntity.clientId}] specified in the request will be assigned to the plan.", __lM);
            }
        }
        /// <summary>
        /// Creates the edge drive client only when the request grants the custom backup permission
        /// and carries edge drive info. It also needs the plan's local user group and a storage
        /// policy. It returns true only if a positive client id results, and false when nothing was
        /// attempted.
        /// </summary>
        public override bool Create(UpdatePlanReq update, PlanInfo plan, Entity.OperationFlag options, List<PlanComponentError> errors, int userId, int localeId)
        {
            var _r = false;
            StoragePolicyInfoResp sp;
            Logger.Write(Severity.DEBUG, $"[{plan.summary.plan.planId}]:[{_entity_}]: creating EdgeDrive pseudo client for user {userId}.");
            // The body runs once per matching permission entry. On a repeat pass the index server
            // id is already set, so configuration is not attempted again.
            for (var i = 0; i < (update?.laptop?.features?.feature?.categoryPermission?.categoriesPermissionList?.Count ?? 0); ++i)
            {
                var categoryFeature = update.laptop.features.feature.categoryPermission.categoriesPermissionList[i];
                if (categoryFeature.permissionId == (uint)SecurityRole.ROLE_ID_CUSTOM_BACKUP
                    && update.featureInfo != null && update.featureInfo.edgedriveInfo != null)
                {
                    // The request's storage is used only when its policy id is above zero;
                    // otherwise the plan's current storage applies. For example, a request id of 0
                    // selects `plan.storage`.
                    sp = (update?.storage?.storagePolicy?.storagePolicyId ?? 0) > 0 ? update.storage : plan.storage;

                    if (plan.autoCreatedEntities != null && plan.autoCreatedEntities.localUserGroup != null
                        && sp != null)
                    {
                        // The lock is held on the request's association object, so concurrent
                        // creates on the same request are serialized. A request without one gets
                        // an empty one.
                        if (update.featureInfo.edgedriveInfo.edgeDriveAssociations == null)
                            update.featureInfo.edgedriveInfo.edgeDriveAssociations = new EdgeDriveAssociation();
                        lock (update.featureInfo.edgedriveInfo.edgeDriveAssociations)
                        {
                            // configure edge drive server
                            if (update.featureInfo.edgedriveInfo.edgeDriveAssociations.indexServer == null)
                                update.featureInfo.edgedriveInfo.edgeDriveAssociations.indexServer = new ClientEntity();

                            // Automatic index server configuration runs only when the request
                            // names none (id 0). Whatever id and name the configuration returns
                            // are written back to the request, even on failure.
                            if (update.featureInfo.edgedriveInfo.edgeDriveAssociations.indexServer.clientId == 0)
                            {
                                int iServerId = 0;
                                string iServerName = string.Empty;
                                Create_ConfigureEdgeAnalytics(plan, options, errors, ref iServerId, ref iServerName, userId, localeId);
                                update.featureInfo.edgedriveInfo.edgeDriveAssociations.indexServer.clientId = iServerId;
                                update.featureInfo.edgedriveInfo.edgeDriveAssociations.indexServer.clientName = iServerName;
                            }

                            var edInfo = update.featureInfo.edgedriveInfo;
                            // `IsAutoSetup` records whether an index server id is available at
                            // this point. Only then is `Create_implement` called to create or
                            // accept the pseudo client.
                            var IsAutoSetup = edInfo.edgeDriveAssociations.indexServer.clientId > 0;
                            if (edInfo.edgeDriveAssociations.indexServer.clientId > 0)
                                Create_implement(edInfo, sp, update.laptop?.users?.users, plan.autoCreatedEntities, plan, options, errors, userId, localeId);
                            else
                            {
                                if (edInfo.edgeDriveAssociations.clientEntity?.clientId > 0)
                                    Logger.Write(Severity.ERROR, $"[{plan.summary.plan.planId}]:[{_entity_}]: index server id is not specified and automatic configuration failed. Plan will use pseudo client id [{edInfo.edgeDriveAssociations.clientEntity.clientId}] provided in the request.");
                                else
                                    Logger.Write(Severity.ERROR, $"[{plan.summary.plan.planId}]:[{_entity_}]: index server id is not specified and automatic configuration failed. Edge drive pseudo client creation skipped. Plan can be in incomplete state.");
                            }

                            _r = edInfo.edgeDriveAssociations.clientEntity?.clientId > 0;
                            // `OnEntityCreated` is called only when no index server is available
                            // and the request itself supplied a positive client id. This is the
                            // branch that reuses a provided pseudo client.
                            if (!IsAutoSetup && _r)
                                OnEntityCreated(update, plan, Id, EntityType.ENT_CLIENT, edInfo.edgeDriveAssociations.clientEntity.clientId, errors);
                        }
                    }
                }
            }
            return _r;
        }

        /// <summary>
        /// Always returns false and changes nothing, even when `VerifyDefinition` chose Update.
        /// </summary>
        public override bool Update(UpdatePlanReq update, PlanInfo plan, Entity.OperationFlag options, List<PlanComponentError> errors, int userId, int localeId)
        {
            // unsupported, hence no op.
            return false;
        }
    }
}
