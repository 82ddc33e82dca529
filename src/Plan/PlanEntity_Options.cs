/*
 * Handles the plan's options entity when plans are created or updated. CopyDefinition puts the
 * source options object into the update request by reference, whether the source is a create
 * request, an update request or a bare PlanOptions value. For the two request types it also copies
 * the summary RPO and SLA fields and the database RPO, but only when the source reports them as
 * set. VerifyDefinition returns Update only when the options carry encryption info. Update then
 * sends a set-encryption-info request through ProcessMessage and adds any failure to the errors
 * list. Create does nothing and reports success.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CvEntitiesMsg;
using GALLANIX.WebServer.Services;
#nullable enable
namespace GALLANIX.WebServer.Handlers.Plan
{
    #region PlanEntity_Options :
    internal class PlanEntity_Options : PlanEntityImpl
    {
        /// <summary>
        /// The padded text is the second bracketed tag in every log line written by this class.
        /// </summary>
        private const String _entity_ = "options  ";
        public override ApiMsg.PlanEntities Id
        {
            get { return ApiMsg.PlanEntities.ePlanEntity_Options; }
        }

        public override string AttributeName => String.Empty;

        public override EntityType EntityType
        {
            get { return EntityType.OptivanType_optaWorkDone; }
        }

        /// <summary>
        /// Precondition: update.summary and create.plan.summary must be non-null, because both are
        /// used without checks. A summary field is copied only when getFieldValue reports it as
        /// present in the source, so an unset source value never overwrites the destination. The
        /// result is always true.
        /// </summary>
        private bool _CopyDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.CreatePlanReq create)
        {
            var r = true;
            // The out value is discarded; only the boolean result of getFieldValue matters.
            dynamic dummy = null;

            update.options = create.plan.options;

            if (create.plan.summary.getFieldValue(create.plan.summary.getNameToFieldId("rpoInMinutes"), out dummy))
                update.summary.rpoInMinutes = create.plan.summary.rpoInMinutes;
            if (create.plan.summary.getFieldValue(create.plan.summary.getNameToFieldId("slaInterval"), out dummy))
                update.summary.slaInterval = create.plan.summary.slaInterval;

            // If the create request has no database block, the update's database block is set to
            // null, which drops any earlier value. Otherwise a block is created when missing, and
            // its rpoInMinutes is copied only if the source set it.
            if (create.plan.database != null)
            {
                if (update.database == null) update.database = new ApiMsg.UpdatePlanDBInfo();
                if (create.plan.database.getFieldValue(create.plan.database.getNameToFieldId("rpoInMinutes"),
                    out dummy))
                    update.database.rpoInMinutes = create.plan.database.rpoInMinutes;
            }
            else
                update.database = null;

            return r;
        }

        /// <summary>
        /// Same rules as the create-request overload, with another update request as the source.
        /// dest.summary and source.summary must be non-null. A source without a database block
        /// clears dest.database. The result is always true.
        /// </summary>
        private bool _CopyDefinition(ApiMsg.UpdatePlanReq dest, ApiMsg.UpdatePlanReq source)
        {
            var r = true;
            dynamic dummy = null;

            if (source.summary.getFieldValue(source.summary.getNameToFieldId("rpoInMinutes"), out dummy))
                dest.summary.rpoInMinutes = source.summary.rpoInMinutes;
            if (source.summary.getFieldValue(source.summary.getNameToFieldId("slaInterval"), out dummy))
                dest.summary.slaInterval = source.summary.slaInterval;

            dest.options = source.options;

            if (source.database != null)
            {
                if (dest.database == null) dest.database = new ApiMsg.UpdatePlanDBInfo();
                if (source.database.getFieldValue(source.database.getNameToFieldId("rpoInMinutes"), out dummy))
                    dest.database.rpoInMinutes = source.database.rpoInMinutes;
            }
            else
                dest.database = null;

            return r;
        }

        /// <summary>
        /// Id returns ePlanEntity_Options in this class, so the check passes. The whole PlanOptions
        /// object then replaces dest.options, including a null one.
        /// </summary>
        private bool _CopyDefinition(ApiMsg.UpdatePlanReq dest, ApiMsg.PlanOptions source)
        {
            var r = false;

            if (Id == ApiMsg.PlanEntities.ePlanEntity_Options)
            {
                dest.options = source;
                r = true;
            }

            return r;
        }

        /// <summary>
        /// Dispatches on the runtime type of src. Any other type, including null (for which every
        /// is-test is false), gives false and an error log. The log label is the plan id when
        /// non-zero, otherwise the plan name, or "*new*" when summary or plan is missing. For
        /// example, planId 0 with planName "Gold" logs as "[Gold]".
        /// </summary>
        public override bool CopyDefinition(ApiMsg.UpdatePlanReq dest, Object src)
        {
            var r = (src is ApiMsg.CreatePlanReq ? _CopyDefinition(dest, src as ApiMsg.CreatePlanReq) :
                src is ApiMsg.UpdatePlanReq ? _CopyDefinition(dest, src as ApiMsg.UpdatePlanReq) :
                src is ApiMsg.PlanOptions ? _CopyDefinition(dest, src as ApiMsg.PlanOptions) :
                false);

            if (!r)
            {
                String s = ((dest.summary != null && dest.summary.plan != null) ?
                    (dest.summary.plan.planId != 0 ? dest.summary.plan.planId.ToString() : dest.summary.plan.planName) :
                    "*new*");

                Logger.Write(Services.Severity.SeverityError,
                    String.Format("[{0}]:[{1}]: unable to set plan options. bad request type {2}.",
                    s, _entity_, src?.GetType()), "CopyDefinition");
            }

            return r;
        }
        /// <summary>
        /// Template parameters are never applied to this entity; the result is always false.
        /// </summary>
        public override bool ApplyParameter(ApiMsg.CreatePlanReq create, ApiMsg.PlanTemplateParameter parameter)
        {
            return false;
        }

        /// <summary>
        /// True only when the update carries an options object. The log reads
        /// plan.summary.plan.planId, so plan and its summary must be non-null even when update is
        /// null.
        /// </summary>
        public override bool CheckDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan)
        {
            var r = (update != null && update.options != null);

            Logger.Write(Services.Severity.SeverityNotify,
                String.Format("[{0}]:[{1}]: plan update request {2} list of options to be applied to the plan entities.",
                    plan.summary.plan.planId, _entity_, r ? "contains" : "does not contain"), "CheckDefinition");

            return r;
        }

        /// <summary>
        /// Returns the stored options unchanged, which may be null.
        /// </summary>
        public override ProcessingInfoBase GetDetails(ApiMsg.PlanInfo plan, int userId, int localeId)
        {
            return plan.options;
        }

        public override bool HasDetails(ApiMsg.PlanInfo plan)
        {
            return true;
        }

        /// <summary>
        /// Example: with plan.options null and doNotReturnNull left true, the caller gets a new
        /// empty PlanOptions; with false it gets null.
        /// </summary>
        public override ProcessingInfoBase GetDefintion(ApiMsg.PlanInfo plan, bool doNotReturnNull = true)
        {
            return plan.options ?? (doNotReturnNull ? new ApiMsg.PlanOptions() : null);
        }

        /// <summary>
        /// Only an options object whose isencryptionInfoSet is true produces Update. A null options
        /// object or any other option change gives Ignore.
        /// </summary>
        public override Operation VerifyDefinition(ApiMsg.UpdatePlanReq update, OperationFlag options, ApiMsg.PlanInfo plan, ApiMsg.PlanInfo? basePlan)
        {
            if(update.options?.isencryptionInfoSet == true)
            {
                return Operation.Update;
            }
            else
            {
                return Operation.Ignore;
            }            
        }
        
        public override bool Create(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, OperationFlag options
            , List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            return true;
        }

        /// <summary>
        /// Without encryption info this returns true and does nothing. With it, success depends on
        /// the response to the encryption request.
        /// </summary>
        public override bool Update(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, OperationFlag options
            , List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {

            bool processed = true;

            if(update.options?.isencryptionInfoSet == true)
            {
                processed = false;

                Logger.Write(Services.Severity.SeverityNotify, $"[{plan.summary.plan.planId}]:" +
                    $"[{_entity_}]: setting encryption info.");

                var encryptionReq = new ApiMsg.SetEncryptionInfoReq()
                {
                    planEntity = new PlanEntity { planId = plan.summary.plan.planId },
                    encryptionInfo = update?.options?.encryptionInfo,
                };

                // status starts as a generic error. If ProcessMessage returns anything other than
                // a GenericResp, the request therefore counts as failed, is logged and is added to
                // errors, while processed stays false.
                ApiMsg.GenericResp? status = new ApiMsg.GenericResp()
                {
                    errorCode = INVALID_ENTITY_ID,
                    errorMessage = PLAN_ERROR_GENERIC,
                };

                var processingResp = ProcessMessage(encryptionReq, false, userId, localeId);

                if(processingResp is ApiMsg.GenericResp genericResp)
                {
                    // errorCode 0 sets processed to true and clears status. Any other code keeps
                    // the response as status, and the errors entry carries its code and message.
                    status = (processed = (genericResp.errorCode == 0)) ? null : genericResp;
                }

                if (status == null)
                {
                    Logger.Write(Services.Severity.SeverityNotify, $"[{plan.summary.plan.planId}]:" +
                        $"[{_entity_}]: encryption info updated successfully.");
                }
                else
                {
                    Logger.Write(Services.Severity.SeverityError, $"[{plan.summary.plan.planId}]:" +
                        $"[{_entity_}]: encryption info update failed : [{status.errorCode}:{status.errorMessage}]");

                    errors.Add(new ApiMsg.PlanComponentError().Set(ApiMsg.PlanEntities.ePlanEntity_Options,
                        EntityType.OptivanType_optaWorkDone, status));
                }
            }

            return processed;
        }

        /// <summary>
        /// Attribute name constants for plan options, exposed as public strings.
        /// </summary>
        public static class Attributes
        {
            public const String attribute_QuotaOption = "Quota";
            public const String attribute_EdgeDriveQuotaOption = "Edge Drive Quota Size";
            public const String attribute_ThrottleOption = "Network Throttle";
            public const String attribute_SubclientRetention = "Subclient retention period";
            public const String attribute_SubclientVersions = "Number of Synth Full Versions";

            public const String attribute_SnapAddon = "Snap Addon";
        };
    };
    #endregion PlanEntity_Options
 }
