/*
 * Handles plan pseudo-client entities, with every concrete branch keyed to the analytics engine
 * Id. For any other Id the copy methods return false, CheckDefinition returns false, and the
 * getters return null or an empty ClientEntity. CopyDefinition fills the update's eDiscoveryInfo
 * with an index server and its definesAnalyticsIndexServer property, taken from a create request,
 * an update request or a bare ClientEntity. VerifyDefinition first removes the requested server
 * when the plan subtype forbids the entity or the base plan overrides it. Otherwise it picks
 * Create, Update or Ignore by comparing the requested server with the plan's. Create only checks
 * that a positive client id is present, and Update always fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using CvEntitiesMsg;
using GALLANIX.WebServer.Services;
#nullable enable
namespace GALLANIX.WebServer.Handlers.Plan
{
    #region PlanEntity_PseudoClientEntity_Base :
    internal abstract class PlanEntity_PseudoClientEntity_Base : PlanEntityImpl
    {
        /// <summary>
        /// The padded text is the second bracketed tag in this class's log lines.
        /// </summary>
        private const String _entity_ = "client    ";
        public override EntityType EntityType
        {
            get { return EntityType.OptivanType_client; }
        }

        /// <summary>
        /// update must be non-null; update.eDiscoveryInfo is created when missing. A server counts
        /// only if the whole chain is non-null and its clientId is non-zero. Otherwise a default
        /// property (not defining, no override) is stored. The server is then copied only if the
        /// stored property says definesEntity. For example, a server with clientId 0 gets the
        /// default property, and analyticsIndexServer ends up null.
        /// </summary>
        private bool _CopyDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.CreatePlanReq create)
        {
            var r = false;
            if (Id == ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine)
            {
                var hasIndexServer = (create != null && create.plan != null && create.plan.eDiscoveryInfo != null
                    && create.plan.eDiscoveryInfo.analyticsIndexServer != null
                    && create.plan.eDiscoveryInfo.analyticsIndexServer.clientId != 0);

                if (update.eDiscoveryInfo == null) update.eDiscoveryInfo = new ApiMsg.EdiscoveryInfo();

                // When a server exists, the property comes from GetEntityProperty on the plan
                // summary. If that property reports definesEntity false, the next step still
                // clears the server.
                update.eDiscoveryInfo.definesAnalyticsIndexServer = hasIndexServer
                    ? create.plan.eDiscoveryInfo.GetEntityProperty(create.plan.summary,
                    nameof(ApiMsg.EdiscoveryInfo.definesAnalyticsIndexServer))
                    : new ApiMsg.EntityProperties { definesEntity = false, overrideEntity = ApiMsg.PlanEntityOverride.ePlanEntity_NoOverride };

                update.eDiscoveryInfo.analyticsIndexServer = update.eDiscoveryInfo.definesAnalyticsIndexServer.definesEntity
                    ? create.plan.eDiscoveryInfo.analyticsIndexServer
                    : null;
                r = true;
            }
            return r;
        }

        /// <summary>
        /// Same rules as the create-request overload, reading from an update request.
        /// GetEntityProperty receives source.summary. A source that is null or has no server leaves
        /// dest with the default property and no server.
        /// </summary>
        private bool _CopyDefinition(ApiMsg.UpdatePlanReq dest, ApiMsg.UpdatePlanReq source)
        {
            var r = false;
            if (Id == ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine)
            {
                var hasIndexServer = (source != null && source.eDiscoveryInfo != null
                    && source.eDiscoveryInfo.analyticsIndexServer != null && source.eDiscoveryInfo.analyticsIndexServer.clientId != 0);

                if (dest.eDiscoveryInfo == null) dest.eDiscoveryInfo = new ApiMsg.EdiscoveryInfo();

                dest.eDiscoveryInfo.definesAnalyticsIndexServer = hasIndexServer
                    ? source.eDiscoveryInfo.GetEntityProperty(source.summary,
                    nameof(ApiMsg.EdiscoveryInfo.definesAnalyticsIndexServer))
                    : new ApiMsg.EntityProperties
                    {
                        definesEntity = false,
                        overrideEntity = ApiMsg.PlanEntityOverride.ePlanEntity_NoOverride
                    };

                dest.eDiscoveryInfo.analyticsIndexServer = dest.eDiscoveryInfo.definesAnalyticsIndexServer.definesEntity
                    ? source.eDiscoveryInfo.analyticsIndexServer
                    : null;
                r = true;
            }
            return r;
        }

        /// <summary>
        /// Reached through CopyDefinition only with a non-null ClientEntity, because the is-test is
        /// false for null, so definesEntity is true there. No clientId check is made, and
        /// overrideEntity keeps its default value.
        /// </summary>
        private bool _CopyDefinition(ApiMsg.UpdatePlanReq update, ClientEntity source)
        {
            var r = false;
            if (Id == ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine)
            {
                if (update.eDiscoveryInfo == null) update.eDiscoveryInfo = new ApiMsg.EdiscoveryInfo();
                update.eDiscoveryInfo.definesAnalyticsIndexServer = new ApiMsg.EntityProperties
                {
                    definesEntity = source != null
                };
                update.eDiscoveryInfo.analyticsIndexServer = source;
                r = true;
            }
            return r;
        }

        /// <summary>
        /// Dispatches on the runtime type of src. Unmatched or null sources return false and are
        /// logged with the plan id, the plan name, or "*new*" when summary or plan is missing.
        /// </summary>
        public override bool CopyDefinition(ApiMsg.UpdatePlanReq dest, Object src)
        {
            var r = (src is ApiMsg.CreatePlanReq ? _CopyDefinition(dest, src as ApiMsg.CreatePlanReq) :
                src is ApiMsg.UpdatePlanReq ? _CopyDefinition(dest, src as ApiMsg.UpdatePlanReq) :
                src is ClientEntity ? _CopyDefinition(dest, src as ClientEntity) :
                false);

            if (!r)
            {
                String s = ((dest.summary != null && dest.summary.plan != null) ?
                    (dest.summary.plan.planId != 0 ? dest.summary.plan.planId.ToString() : dest.summary.plan.planName) :
                    "*new*");

                Logger.Write(Services.Severity.SeverityError,
                    String.Format("[{0}]:[{1}]: index server unable to set in plan eDiscovery definition. bad request type {2}.",
                    s, _entity_, src?.GetType()), "CopyDefinition");
            }

            return r;
        }

        /// <summary>
        /// The return value is whether parameter.value parsed as an Int32. The create request
        /// changes only when the entity matches and the parse succeeds. Example: "42" sets
        /// analyticsIndexServer to a ClientEntity with clientId 42, marked as defined with no
        /// override. "abc" returns false and leaves the plan untouched. Zero and negative values
        /// parse and are accepted.
        /// </summary>
        public override bool ApplyParameter(ApiMsg.CreatePlanReq create, ApiMsg.PlanTemplateParameter parameter)
        {
            bool r;
            int id;
            r = Int32.TryParse(parameter.value, out id);

            // create.plan must be non-null; only a missing summary or summary.plan falls back to
            // "noname" in the logs.
            String s = (create.plan.summary != null && create.plan.summary.plan != null ?
                create.plan.summary.plan.planName : "noname");

            if (parameter.planEntity == ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine)
            {
                if (r)
                {
                    if (create.plan.eDiscoveryInfo == null) create.plan.eDiscoveryInfo = new ApiMsg.EdiscoveryInfo();

                    if (parameter.planEntity == ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine)
                    {
                        create.plan.eDiscoveryInfo.analyticsIndexServer = new ClientEntity() { clientId = id };
                        create.plan.eDiscoveryInfo.definesAnalyticsIndexServer = new ApiMsg.EntityProperties
                        {
                            definesEntity = true,
                            overrideEntity = ApiMsg.PlanEntityOverride.ePlanEntity_NoOverride
                        };
                    }

                    Logger.Write(Services.Severity.SeverityNotify,
                        String.Format("[{0}]:[{1}]: {2} parameter applied. Index Server Client id is set to {3}",
                        s, _entity_, parameter.planEntity, id), "ApplyParameter");
                }
                else
                {
                    Logger.Write(Services.Severity.SeverityError,
                        String.Format("[{0}]:[{1}]: invalid parameter for {2} : {3} cannot be converted to uint.",
                        s, _entity_, parameter.planEntity, id), "ApplyParameter");
                }
            }
            else
            {
                Logger.Write(Services.Severity.SeverityError,
                   String.Format("[{0}]:[{1}]: invalid operation. entity_applyparam_clientEntity being called for {2}.",
                   s, _entity_, parameter.planEntity), "ApplyParameter");
            }
            return r;
        }

        /// <summary>
        /// True only for the analytics engine Id when the update has eDiscoveryInfo with a server
        /// whose clientId is non-zero. A null update gives false, but plan and plan.summary must
        /// still be non-null for the log.
        /// </summary>
        public override bool CheckDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan)
        {
            var r = false;

            if (update?.eDiscoveryInfo != null)
            {
                r = (Id == ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine
                    ? (update.eDiscoveryInfo.analyticsIndexServer != null && update.eDiscoveryInfo.analyticsIndexServer.clientId != 0)
                    : false);
            }

            Logger.Write(Services.Severity.SeverityNotify,
                 String.Format("[{0}]:[{1}]: plan update request {2} index server client for {3} to be associated with the plan.",
                 plan.summary.plan.planId, _entity_, r ? "contains" : "does not contain", Id), "CheckDefinition");
            return r;
        }

        /// <summary>
        /// Example: with no eDiscoveryInfo on the plan and doNotReturnNull true, the caller gets a
        /// new empty ClientEntity rather than null.
        /// </summary>
        public override ProcessingInfoBase GetDefintion(ApiMsg.PlanInfo plan, bool doNotReturnNull = true)
        {
            ClientEntity? entity = (plan.eDiscoveryInfo == null ? null
                : (Id == ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine ? plan.eDiscoveryInfo.analyticsIndexServer : null));
            return entity ?? (doNotReturnNull ? new ClientEntity() : null);
        }


        /// <summary>
        /// Unlike GetDefintion, this returns null when eDiscoveryInfo or the server is missing.
        /// </summary>
        public override ProcessingInfoBase? GetDetails(ApiMsg.PlanInfo plan, int userId, int localeId)
        {
            return Id == ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine ? plan.eDiscoveryInfo?.analyticsIndexServer : null;
        }


        public override bool HasDetails(ApiMsg.PlanInfo plan)
        {
            return true;
        }

        /// <summary>
        /// Null update or eDiscoveryInfo logs an error and gives Ignore. The base plan's property,
        /// or a default non-overriding one, decides whether the request is stripped. Otherwise,
        /// with a plan server present and the plan's own property saying definesEntity is false,
        /// the result is Create. In every other case the result is Ignore only when both servers
        /// share the same non-zero clientId, and Update otherwise. Example: plan server 7 defined
        /// on the plan with request 7 gives Ignore, while request 9 or no request server gives
        /// Update.
        /// </summary>
        public override Operation VerifyDefinition(ApiMsg.UpdatePlanReq update, OperationFlag options, ApiMsg.PlanInfo plan, ApiMsg.PlanInfo? basePlan)
        {
            Operation operation = Operation.Ignore;

            if (update != null && update.eDiscoveryInfo != null)
            {
                ApiMsg.EntityProperties entityProperty = ((basePlan != null && basePlan.eDiscoveryInfo != null)
                    ? (Id == ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine ?
                        basePlan.eDiscoveryInfo.GetEntityProperty(basePlan.summary,
                        nameof(ApiMsg.EdiscoveryInfo.definesAnalyticsIndexServer)) : null)
                    : null) ?? new ApiMsg.EntityProperties { definesEntity = false, overrideEntity = ApiMsg.PlanEntityOverride.ePlanEntity_NoOverride };

                // The subtype from the request's summary takes precedence, so a request that
                // changes subtype is checked against the new subtype's forbidden entities.
                ApiMsg.PlanSubtype subType = (update.summary != null) ? update.summary.subtype : plan.summary.subtype;

                if ((Factory.PlanDefinition(subType).ForbiddenEntities != null
                    && Factory.PlanDefinition(subType).ForbiddenEntities.Contains(Id))
                    || entityProperty.overrideEntity == ApiMsg.PlanEntityOverride.ePlanEntity_Override)
                {
                    // Clearing the server in the request itself means later steps see no index
                    // server. The result stays Ignore.
                    if (Id == ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine)
                        update.eDiscoveryInfo.analyticsIndexServer = null;

                    Logger.Write(Services.Severity.SeverityNotify,
                          String.Format("[{0}]:[{1}]: {2} restricted by {3}, request modified to skip processing.",
                          plan.summary.plan.planId, _entity_, Id,
                          (entityProperty.overrideEntity == ApiMsg.PlanEntityOverride.ePlanEntity_Override
                           ? "base plan" : "plan definition")), "VerifyDefinition");
                }
                else
                {

                    ClientEntity? updateClientEntity = (Id == ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine
                        ? update.eDiscoveryInfo.analyticsIndexServer : null);

                    ClientEntity? clientEntity = ((plan != null && plan.eDiscoveryInfo != null)
                        ? (Id == ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine
                        ? plan.eDiscoveryInfo.analyticsIndexServer : null) : null);

                    bool do_create = false;

                    if (plan != null && plan.eDiscoveryInfo != null && clientEntity != null)
                    {
                        if (Id == ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine)
                            do_create = (plan.eDiscoveryInfo.definesAnalyticsIndexServer != null
                                && plan.eDiscoveryInfo.definesAnalyticsIndexServer.definesEntity == false);
                    }

                    if (do_create)
                    {
                        operation = Operation.Create;
                    }
                    else
                    {
                        operation = (clientEntity != null && updateClientEntity != null
                            && clientEntity.clientId == updateClientEntity.clientId
                            && updateClientEntity.clientId != 0) ? Operation.Ignore : Operation.Update;
                    }
                }
            }
            else
            {
                Logger.Write(Services.Severity.SeverityError,
                    String.Format("[{0}]:[{1}]: invalid argument. 'request' or 'request.eDiscoveryInfo' is null.",
                    plan.summary.plan.planId, _entity_), "VerifyDefinition");
            }

            return operation;
        }

        public override bool Create(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, OperationFlag options
            , List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            if (Id == ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine)
            {
                // The lifted comparison is false when any link in the chain is null, so a missing
                // server goes to the else branch. Despite the blank lines, the single Logger.Write
                // is the if body and the else pairs with this if.
                if (update?.eDiscoveryInfo?.analyticsIndexServer?.clientId > 0)

                    Logger.Write(Services.Severity.SeverityNotify,
                      String.Format("[{0}]:[{1}]: analytics index server pseudo client id {2} specified in the request and will be assigned to the plan.",
                      plan.summary.plan.planId, _entity_, update.eDiscoveryInfo.analyticsIndexServer.clientId), "Create");

                else
                {
                    Logger.Write(Services.Severity.SeverityError,
                       String.Format("[{0}]:[{1}]: invalid argument - expected analytics index server pseudo client id is missing ",
                       plan.summary.plan.planId, _entity_), "Create");

                    // A missing server is recorded only in errors; the method still returns true.
                    if (errors != null)
                        errors.Add(new ApiMsg.PlanComponentError().Set(Id,
                            EntityType.OptivanType_client, INVALID_ENTITY_ID, "Analytics index server pseudo client id is missing"));
                }
            }

            return true;
        }

        /// <summary>
        /// Changing an existing index server is not supported. This always logs, records an error
        /// when a list is given, and returns false.
        /// </summary>
        public override bool Update(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, OperationFlag options
            , List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            Logger.Write(Services.Severity.SeverityError, String.Format("[{0}]:[{1}]: updates not supported.",
                plan.summary.plan.planId, _entity_), "Update");

            if (errors != null)
                errors.Add(new ApiMsg.PlanComponentError().Set(ApiMsg.PlanEntities.ePlanEntity_EDisc_AnalyticsEngine,
                    EntityType.OptivanType_client, INVALID_ENTITY_ID, "Update operation is not supported."));
            return false;
        }
    };
    #endregion PlanEntity_PseudoClientEntity_Base
}
