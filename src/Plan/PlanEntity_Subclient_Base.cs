/*
 * Handles one operating system's entry in a plan's laptop backup content and pushes changes made
 * in a request to the subclient that the entry's policy holds. IdaType picks the entry: it maps
 * the Windows and Linux ids to their content ids and any other Id to the Mac one. Create and
 * Update both run Apply. Apply reads the subclient id from the plan's stored entry, lets each
 * component add its part to one UpdateSubClientPropertiesRequest, and sends that request only when
 * some component added something. GetDetails fills the stored entry's subClientPolicy in place,
 * and that is where Apply and HasDetails look for the subclient list.
 */
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// A plan's file system subclient policy for one operating system: its backup content entry
    /// in the plan's laptop content, made of the content, retention and archive rule components.
    /// </summary>
    internal abstract class PlanEntity_Subclient_Base : PlanEntityImpl
    {
        private const string _entity_ = "subclient";

        /// <summary>
        /// Any of these may return null; Components drops the null ones.
        /// </summary>
        protected abstract PlanComponent_SubclientContent GetComponentContent { get; }
        protected abstract PlanComponent_SubclientRetention GetComponentRetention { get; }
        protected abstract PlanComponent_SubclientArcRules GetComponentArcRules { get; }

        public override CvEntitiesMsg.EntityType EntityType => CvEntitiesMsg.EntityType.ENTITY_SUBCLIENT;

        /// <summary>The idatype of this operating system's backup content entry.</summary>
        protected int IdaType => Id == PlanEntity.PLAN_SUB_ID_FS_SUB_CLNT_W ? SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_WINDOWS
                               : Id == PlanEntity.PLAN_SUB_ID_FS_SUB_CLNT_LNX ? SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_LINUX
                               : SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_MAC;

        /// <summary>
        /// The property name handed to GetEntityProperty in CopyDefinition; as with IdaType, any Id
        /// other than Windows or Linux falls to Mac.
        /// </summary>
        private string DefinesName => Id == PlanEntity.PLAN_SUB_ID_FS_SUB_CLNT_W ? "definesSubclientWin"
                                    : Id == PlanEntity.PLAN_SUB_ID_FS_SUB_CLNT_LNX ? "definesSubclientLin"
                                    : "definesSubclientMac";

        /// <summary>
        /// This order (content, retention, arc rules) is the order in which Apply asks the
        /// components.
        /// </summary>
        private IEnumerable<PlanComponent_Subclient_Base> Components =>
            new PlanComponent_Subclient_Base[] { GetComponentContent, GetComponentRetention, GetComponentArcRules }.Where(c => c != null);

        /// <summary>
        /// Returns the first entry with that idatype; a null list or no match gives null, and later
        /// duplicates are ignored.
        /// </summary>
        private static AppMsg.SubClientPolicy Entry(List<AppMsg.SubClientPolicy> backupContent, int idaType) => backupContent?.FirstOrDefault(e => e.idatype == idaType);

        /// <summary>
        /// Takes this system's backup content entry and its defines flag from a create request,
        /// or from another update request; the components then copy their parts.
        /// </summary>
        public override bool CopyDefinition(ApiMsg.UpdatePlanReq dest, object src)
        {
            // Content is typed as ProcessingInfoBase so one variable can hold either the create
            // request's PlanContent or the update request's UpdatePlanContent. Any other source
            // gives null, and the copy then ends with no entry found.
            var content = src is ApiMsg.CreatePlanReq create ? (ProcessingInfoBase)create.plan?.laptop?.content
                        : src is ApiMsg.UpdatePlanReq update ? update.laptop?.content
                        : null;
            var summary = src is ApiMsg.CreatePlanReq c ? c.plan?.summary : (src as ApiMsg.UpdatePlanReq)?.summary;
            var entry = Entry(content is ApiMsg.PlanContent pc ? pc.backupContent : (content as ApiMsg.UpdatePlanContent)?.backupContent, IdaType);
            if (entry == null)
            {
                return false;
            }
            // Builds the path on dest as needed, then removes every entry of this idatype before
            // adding, so dest keeps one entry per system.
            dest.laptop = dest.laptop ?? new ApiMsg.UpdatePlanLaptopInfo();
            dest.laptop.content = dest.laptop.content ?? new ApiMsg.UpdatePlanContent();
            dest.laptop.content.backupContent = dest.laptop.content.backupContent ?? new List<AppMsg.SubClientPolicy>();
            dest.laptop.content.backupContent.RemoveAll(e => e.idatype == IdaType);
            dest.laptop.content.backupContent.Add(entry);
            // The defines flag is read by name from the source content, with an empty summary when
            // the source has none, and written to the matching defines property below.
            var defines = content.GetEntityProperty(summary ?? new ApiMsg.PlanSummary(), DefinesName);
            if (Id == PlanEntity.PLAN_SUB_ID_FS_SUB_CLNT_W) dest.laptop.content.definesSubclientWin = defines;
            else if (Id == PlanEntity.PLAN_SUB_ID_FS_SUB_CLNT_LNX) dest.laptop.content.definesSubclientLin = defines;
            else dest.laptop.content.definesSubclientMac = defines;
            return true;
        }

        /// <summary>A subclient policy is chosen by id or made by the plan, not given as a parameter.</summary>
        public override bool ApplyParameter(ApiMsg.CreatePlanReq create, ApiMsg.PlanTemplateParameter parameter) => false;

        /// <summary>True when any component finds its part defined in the request.</summary>
        public override bool CheckDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan) => Components.Any(c => c.CheckDefinition(update, plan));

        public override ProcessingInfoBase GetDefintion(ApiMsg.PlanInfo plan, bool doNotReturnNull = true)
        {
            // With doNotReturnNull set, a missing entry becomes a new one that carries only this
            // idatype.
            return Entry(plan?.laptop?.content?.backupContent, IdaType) ?? (doNotReturnNull ? new AppMsg.SubClientPolicy { idatype = IdaType } : null);
        }

        /// <summary>
        /// Fills this system's entry of the plan's backup content with its subclient policy as the
        /// CommServe holds it.
        /// </summary>
        public override ProcessingInfoBase GetDetails(ApiMsg.PlanInfo plan, int userId, int localeId)
        {
            var entry = Entry(plan?.laptop?.content?.backupContent, IdaType);
            // The CommServe is asked only when the entry has a subclient policy id above zero;
            // otherwise the stored entry, possibly null, is returned unchanged.
            int subclientPolicyId = entry?.subclientPolicyEntity?.subclientPolicyId ?? 0;
            if (subclientPolicyId > 0)
            {
                var response = ProcessMessage<AppMsg.GetSubClientPolicyInfoResponse>(new AppMsg.GetSubClientPolicyInfoRequest
                {
                    subclientPolicyEntity = new CvEntitiesMsg.SubclientPolicyEntity { subclientPolicyId = subclientPolicyId }
                }, false, userId, localeId, nameof(GetDetails));
                if (response?.subClientPoliciesInfo?.subClientPolicy != null)
                {
                    // Overwrites the entry inside the plan itself, so later reads of the plan see
                    // the fetched policy; a response without a policy leaves the stored one in
                    // place.
                    entry.subClientPolicy = response.subClientPoliciesInfo.subClientPolicy;
                }
            }
            return entry;
        }

        public override bool HasDetails(ApiMsg.PlanInfo plan) => Entry(plan?.laptop?.content?.backupContent, IdaType)?.subClientPolicy?.subClientList?.Count > 0;

        /// <summary>
        /// Update when the request carries this system's content, else nothing to do.
        /// </summary>
        public override Operation VerifyDefinition(ApiMsg.UpdatePlanReq update, OperationFlag options, ApiMsg.PlanInfo plan, ApiMsg.PlanInfo basePlan)
        {
            // Only a request carrying at least one subclient in this system's entry counts as an
            // Update; this entity never answers Create.
            return Entry(update?.laptop?.content?.backupContent, IdaType)?.subClientPolicy?.subClientList?.Count > 0 ? Operation.Update : Operation.Ignore;
        }

        public override bool Create(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            return Apply(update, plan, errors, userId, localeId);
        }

        public override bool Update(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, OperationFlag options, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            return Apply(update, plan, errors, userId, localeId);
        }

        /// <summary>
        /// Sends the request's content, retention and archive rules, as the components set them up,
        /// to the plan's subclient policy for this system.
        /// </summary>
        private bool Apply(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan, List<ApiMsg.PlanComponentError> errors, int userId, int localeId)
        {
            int planId = plan.summary.plan.planId;
            // The target is the first subclient listed in the plan's stored entry, or 0 when any
            // step of that path is missing.
            int subclientId = Entry(plan.laptop?.content?.backupContent, IdaType)?.subClientPolicy?.subClientList?.FirstOrDefault()?.subClientEntity?.subclientId ?? 0;
            // The first subclient of the request's entry may be null, and it is passed to the
            // components as is.
            var source = Entry(update.laptop?.content?.backupContent, IdaType)?.subClientPolicy?.subClientList?.FirstOrDefault();
            // A plan with no subclient is an error for Create and Update alike, reported with
            // INVALID_ENTITY_ID as its code.
            if (subclientId == 0)
            {
                Logger.Write(Severity.Error, $"[{planId}]:[{_entity_}]: the plan has no {Id} subclient policy.", nameof(Apply));
                errors.Add(new ApiMsg.PlanComponentError().Set(Id, EntityType, INVALID_ENTITY_ID, $"The plan has no {AttributeName}."));
                return false;
            }
            var request = new AppMsg.UpdateSubClientPropertiesRequest
            {
                association = new AppMsg.Associations { entity = new List<CvEntitiesMsg.GenericEntity> { new CvEntitiesMsg.GenericEntity { subclientId = subclientId } } },
                subClientProperties = new AppMsg.SubClientInfo()
            };
            bool prepared = false;
            foreach (var component in Components)
            {
                // Using |= rather than || makes every component run even after an earlier one
                // returns true, so each can add its part.
                prepared |= component.SetupUpdatePropertiesRequest(plan.summary.plan, request, source);
            }
            // When no component had anything to change, the result is success and no message is
            // sent.
            if (!prepared)
            {
                return true;
            }
            var response = ProcessMessage<AppMsg.UpdateSubClientPropertiesResponse>(request, false, userId, localeId, nameof(Apply));
            // A non-zero code from GetError fails the entity and goes into errors with the
            // CommServe's own code and message.
            var (errorCode, errorMessage) = CommServe.CommServ.GetError(response);
            if (errorCode != 0)
            {
                Logger.Write(Severity.Error, $"[{planId}]:[{_entity_}]: subclient {subclientId} update failed: [{errorCode}:{errorMessage}].", nameof(Apply));
                errors.Add(new ApiMsg.PlanComponentError().Set(Id, EntityType, errorCode, errorMessage));
                return false;
            }
            return true;
        }
    }
}
