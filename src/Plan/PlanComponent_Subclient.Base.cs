/*
 * Base behaviour for plan components that live inside a file-system subclient policy. A definition
 * arrives as an integer policy id, fetched through ProcessMessage, or as HTML-encoded XML, and
 * ResolveDefinition turns either one into a policy response or a SubClientInfo. CopyDefinition
 * then dispatches on the runtime type of that object to one of four _CopyDefinition overloads;
 * subclasses supply three of them. The UpdatePlanReq overload here builds the backupContent
 * container chain and then hands the chosen subclient to the SubClientInfo overload.
 * SetupUpdatePropertiesRequest reduces a source to one SubClientInfo for a subclient update
 * request, and ReflectInheritanceRuleChange uses it to push definitions onto existing subclients.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;
using System.Linq;

namespace GALLANIX.WebServer.Handlers.Plan
{
    ///
    /// Plan subclient component Base
    /// 
    internal abstract class PlanComponent_Subclient_Base : PlanComponentImpl
    {
        /// <summary>
        /// Tag written in the second bracket of each log message in this class, after the plan id.
        /// </summary>
        private const string _entity_ = "subclient";

        /// <summary> called from copy definition functions to define component definition </summary>
        /// definitions must be copied as logically expected if there are any transformation on the way
        /// <param name="dest"> destination object to which source object is being copied </param>
        /// <param name="src"> source </param>
        /// <returns></returns>
        protected abstract bool
            _CopyDefinition(ApiMsg.UpdatePlanReq dest, AppMsg.GetSubClientPolicyInfoResponse src);

        /// <summary> called from copy definition functions to define component definition </summary>
        /// definitions must be copied as logically expected if there are any transformation on the way
        /// <param name="dest"> destination object to which source object is being copied </param>
        /// <param name="src"> source </param>
        /// <returns></returns>
        protected abstract bool _CopyDefinition  (ApiMsg.UpdatePlanReq dest, AppMsg.SubClientInfo    src);

        /// <summary> called from copy definition functions to define component definition </summary>
        /// definitions must be copied as logically expected if there are any transformation on the way
        /// <param name="dest"> destination object to which source object is being copied </param>
        /// <param name="src"> source </param>
        /// <returns></returns>
        protected abstract bool _CopyDefinition  (ApiMsg.UpdatePlanReq dest, ApiMsg.CreatePlanReq      src);

        /// <summary> sets up the subclient properties update request from the subclient definition </summary>
        protected abstract bool
            SetupUpdatePropertiesRequestImpl(AppMsg.UpdateSubClientPropertiesRequest request, AppMsg.SubClientInfo subClient);

        /// <summary> called from copy definition functions to define component definition </summary>
        /// definitions must be copied as logically expected if there are any transformation on the way
        /// <param name="dest"> destination object to which source object is being copied </param>
        /// <param name="src"> source </param>
        /// <returns></returns>
        protected bool
            _CopyDefinition(ApiMsg.UpdatePlanReq dest, ApiMsg.UpdatePlanReq src)
        {
            // Stays false when src is null, when no matching source subclient carries
            // fsSubClientProp, or when the subclass overload reports failure; CopyDefinition logs
            // any false as a bad request.
            bool result = false;
            if (src != null)
            {
                // Created before the switch because every case writes a flag into
                // dest.laptop.content.
                dest.laptop         = dest.laptop         ?? new ApiMsg.UpdatePlanLaptopInfo();
                dest.laptop.content = dest.laptop.content ?? new ApiMsg.UpdatePlanContent();
                int idaType = 0;
                // Each case copies only the definesSubclient flag that matches this component's Id
                // and picks the idatype of the container to read. The retention and archive-rule
                // cases use their platform's content idatype, so they read and write the same
                // container as content. An Id outside the switch leaves idaType at 0 and copies no
                // flag.
                switch (Id)
                {

                // subclient content
                case ApiMsg.PlanEntities.SUBCLIENT_CONTENT_WIN:
                    idaType = SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_WINDOWS;
                    dest.laptop.content.definesSubclientContentWin = src.laptop?.content?.definesSubclientContentWin;
                    break;
                case ApiMsg.PlanEntities.SUBCLIENT_CONTENT_LIN:
                    idaType = SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_LINUX;
                    dest.laptop.content.definesSubclientContentLin = src.laptop?.content?.definesSubclientContentLin;
                    break;
                case ApiMsg.PlanEntities.SUBCLIENT_CONTENT_MAC:
                    idaType = SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_MAC;
                    dest.laptop.content.definesSubclientContentMac = src.laptop?.content?.definesSubclientContentMac;
                    break;

                //subclient Retention
                case ApiMsg.PlanEntities.SUBCLIENT_RETENTION_WIN:
                    idaType = SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_WINDOWS;
                    dest.laptop.content.definesSubclientRetentionWin = src.laptop?.content?.definesSubclientRetentionWin;
                    break;
                case ApiMsg.PlanEntities.SUBCLIENT_RETENTION_LIN:
                    idaType = SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_LINUX;
                    dest.laptop.content.definesSubclientRetentionLin = src.laptop?.content?.definesSubclientRetentionLin;
                    break;
                case ApiMsg.PlanEntities.SUBCLIENT_RETENTION_MAC:
                    idaType = SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_MAC;
                    dest.laptop.content.definesSubclientRetentionMac = src.laptop?.content?.definesSubclientRetentionMac;
                    break;

                // Archive Rules
                case ApiMsg.PlanEntities.SUBCLIENT_ARCRULES_WIN:
                    idaType = SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_WINDOWS;
                    dest.laptop.content.definesSubclientArcRulesWin = src.laptop?.content?.definesSubclientArcRulesWin;
                    break;
                case ApiMsg.PlanEntities.SUBCLIENT_ARCRULES_LIN:
                    idaType = SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_LINUX;
                    dest.laptop.content.definesSubclientArcRulesLin = src.laptop?.content?.definesSubclientArcRulesLin;
                    break;
                }
                // Takes only the first subclient of the first backupContent entry with that
                // idatype; a null anywhere along the chain gives null and leaves result false.
                var subClient = src.laptop?.content?.backupContent?.FirstOrDefault(e => e.idatype == idaType)
                                                ?.subClientPolicy?.subClientList?[0];
                // A source subclient without fsSubClientProp counts as nothing to copy; this check
                // also means the subclass retention branch can read src.fsSubClientProp.
                if (subClient?.fsSubClientProp != null)
                {
                    // Completes the destination chain and reuses any parts that already exist:
                    // backupContent, the entry for idaType, subClientPolicy, subClientList[0] and
                    // its fsSubClientProp. The SubClientInfo overload looks its component up in
                    // dest by idatype, returns false if it is absent, and writes retention through
                    // component.fsSubClientProp.
                    dest.laptop.content.backupContent      = dest.laptop.content.backupContent ?? new List<AppMsg.SubClientPolicy>();
                    var backupContentWin = dest.laptop
                                              ?.content?.backupContent?.FirstOrDefault
                                                 (e => e.idatype == idaType);
                    if(backupContentWin == null)
                    {
                        // A new entry is appended only when dest has none for this idatype, so
                        // repeated copies into one request share a single container.
                        backupContentWin = new AppMsg.SubClientPolicy() {idatype = idaType};
                        dest.laptop.content.backupContent.Add(backupContentWin);
                    }
                    backupContentWin.subClientPolicy = backupContentWin?.subClientPolicy ?? new AppMsg.BackupSetInfo();
                    backupContentWin.subClientPolicy.subClientList = backupContentWin.subClientPolicy.subClientList ?? new List<AppMsg.SubClientInfo>();
                    // An empty list gets one blank SubClientInfo so index 0 is valid for the copy.
                    if(backupContentWin.subClientPolicy.subClientList.Count == 0) backupContentWin.subClientPolicy.subClientList.Add(new AppMsg.SubClientInfo());
                    backupContentWin.subClientPolicy.subClientList[0].fsSubClientProp = backupContentWin.subClientPolicy.subClientList[0].fsSubClientProp ?? new AppMsg.FSSubclientProp();
                    // Delegates the field copy to the subclass overload for SubClientInfo, passing
                    // the source subclient found above.
                    result = _CopyDefinition(dest, subClient);
                }
            }
            return result;
        }

        /// <summary>
        /// Accepts value in two forms. A string that parses as an integer, such as "42", is treated
        /// as a subclient policy id, and the policy is fetched with a GetSubClientPolicyInfoRequest
        /// for id 42. Anything else is HTML-decoded and deserialised as XML. The method returns the
        /// object that CopyDefinition and SetupUpdatePropertiesRequest later dispatch on, or null.
        /// </summary>
        public override ProcessingInfoBase
            ResolveDefinition(CvEntitiesMsg.PlanEntity plan, string value, int userId, int localeId)
        {
            // Used only in log messages; a null plan shows as "*new*".
            string planId = plan?.planId.ToString() ?? "*new*";
            // subclient policy id is specified in the input command line
            ProcessingInfoBase result = null;
            if (Int32.TryParse(value, out var subclientPolicyId))
            {
                Logger.Write
                (Services.Severity.Info,
                    String.Format ("[{0}]:[{1}]: subclient policy id {2} specified for {3} component definition, retrieving...",
                        planId, _entity_, subclientPolicyId, Id),
                "ResolveDefinition");
                result = ProcessMessage<AppMsg.GetSubClientPolicyInfoResponse>
                (
                    new AppMsg.GetSubClientPolicyInfoRequest()
                    {
                        subclientPolicyEntity = new CvEntitiesMsg.SubclientPolicyEntity()
                                                { subclientPolicyId = subclientPolicyId }
                    },
                    false, userId, localeId,
                    "ResolveDefinition"
                );
            }
            else
            {
                result = XMLHelper.ConvertToObject
                    (HttpUtility.HtmlDecode(value), out Type objType,
                    false, "ResolveDefinition");
                // Keeps only the two types that both CopyDefinition and
                // SetupUpdatePropertiesRequest can take. Any other deserialised type, such as a
                // BackupSetInfo, is logged with the raw value and discarded as null.
                if (objType != typeof(AppMsg.GetSubClientPolicyInfoResponse) &&
                    objType != typeof(AppMsg.SubClientInfo) )
                {
                    Logger.Write
                    (Services.Severity.Error,
                        String.Format("[{0}]:[{1}]: unable to resolve {2} component definition. unexpected type {3} : {4}.",
                            planId, _entity_, Id, objType, value),
                        "ResolveDefinition");
                    result = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Routes src by runtime type to the matching _CopyDefinition overload. The policy
        /// response, SubClientInfo and CreatePlanReq overloads come from subclasses; the
        /// UpdatePlanReq one is defined above. A null src or any other type matches no pattern and
        /// yields false. Every false result is logged with the source object, and the plan id reads
        /// "*new*" when dest has no summary plan.
        /// </summary>
        public override bool CopyDefinition(ApiMsg.UpdatePlanReq dest, object src)
        {
            bool
                result = (src is AppMsg.GetSubClientPolicyInfoResponse p)? _CopyDefinition (dest, p)
                        :(src is AppMsg.SubClientInfo                  i)? _CopyDefinition (dest, i)
                        :(src is ApiMsg.CreatePlanReq                 cr)? _CopyDefinition (dest, cr)
                        :(src is ApiMsg.UpdatePlanReq                 ur)? _CopyDefinition (dest, ur)
                        :false;
            if (!result)
            {
                var planId = dest.summary?.plan?.planId.ToString() ?? "*new*";
                Logger.Write
                (Services.Severity.Error,
                    String.Format("[{0}]:[{1}]: unable to set plan {2} component definition. bad request : {3}.",
                        planId, _entity_, Id, src),
                "CopyDefinition");
            }
            return result;
        }
        /// <summary>
        /// call subclient client update request for subclient props
        /// </summary>
        /// <param name="plan"></param>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        /// <returns></returns>
        public bool
            SetupUpdatePropertiesRequest (CvEntitiesMsg.PlanEntity plan, AppMsg.UpdateSubClientPropertiesRequest dest, object src)
        {
            // Reduces src to the first SubClientInfo it holds and lets the subclass fill dest from
            // it. A SubClientInfo is used directly, a policy response goes through
            // subClientPoliciesInfo.subClientPolicy.subClientList, and a BackupSetInfo through its
            // subClientList. A null src, such as a null returned by ResolveDefinition, fails every
            // pattern and returns false with an error log.
            bool
                result = (src is AppMsg.GetSubClientPolicyInfoResponse p)? SetupUpdatePropertiesRequestImpl(dest, p.subClientPoliciesInfo.subClientPolicy.subClientList[0])
                        :(src is AppMsg.SubClientInfo                 sc)? SetupUpdatePropertiesRequestImpl(dest, sc)
                        :(src is AppMsg.BackupSetInfo                sbs)? SetupUpdatePropertiesRequestImpl(dest, sbs.subClientList[0])
                        :false;
            if (!result)
            {
                // A plan id of 0 is logged as "*new*", the same as a missing plan.
                var planId = !(plan != null && plan.planId != 0)? "*new*" : plan.planId.ToString();
                Logger.Write
                (Services.Severity.Error,
                    String.Format("[{0}]:[{1}]: unable to update subclient properties modification request. bad request : {2}.",
                        planId, _entity_, src),
                "SetupUpdatePropertiesRequest");
            }
            return result;
        }

        /// <summary>
        /// Get plan settings of the distributed plan entity from the source server
        /// Plan settings on the distributed servers would have
        /// the exact same settings as the source so copy the settings from it
        /// </summary>
        /// <param name="plan"></param>
        /// <param name="userId"></param>
        /// <param name="localeId"></param>
        public override ProcessingInfoBase
            GetDetails(ApiMsg.PlanInfo plan, int userId, int localeId) => Factory.Entity(ParentEntityId).GetDetails(plan, userId, localeId);

        /// <summary>
        /// Pushes this component's definition onto existing subclients after an inheritance rule
        /// changes. For OVERRIDE_ENFORCED the definition comes from planModified and is sent to
        /// each subclient of the original plan. For any other rule, each derived plan that holds
        /// both the parent entity value and this component's value itself gets its own stored
        /// definition re-resolved and sent to its subclients. oldRule and errors are not read here.
        /// </summary>
        public override bool 
            ReflectInheritanceRuleChange(ApiMsg.PlanInfo planOrig, ApiMsg.PlanEntityOverride oldRule, ApiMsg.PlanInfo planModified, ApiMsg.PlanEntityOverride newRule,
                                     IList<ApiMsg.PlanSummary> derivedPlans, List<ApiMsg.PlanComponentError> errors,  int userId, int localeId)
        {
            var success = false;

            if (newRule == ApiMsg.PlanEntityOverride.OVERRIDE_ENFORCED)
            { // oldRule must be the relaxed, reflect the new value to the dependent plans,
              // with the latest definition already available in planModified,
                // fetch all dependent plans and reflect the updated content definitions
                GetDetails(planModified, userId, localeId);
                // GetDetails above delegates to the parent entity with planModified, and its
                // return value is not kept. The subclients listed here belong to the original plan
                // under the parent entity.
                var planPolicies = CommServDB.GetPlansSubclients(planOrig.summary.plan.planId, ParentEntityId, userId, localeId);
                foreach (var sp in planPolicies)
                {
                    // Each request targets one subclient id and starts with an empty SubClientInfo
                    // for the subclass to fill.
                    var update = new AppMsg.UpdateSubClientPropertiesRequest()
                    {
                        association = new AppMsg.Associations() { entity = new List<CvEntitiesMsg.GenericEntity>() { new CvEntitiesMsg.GenericEntity() { subclientId = sp.subclientId } } },
                        subClientProperties = new AppMsg.SubClientInfo()
                    };

                    // The container idatype follows the parent entity rather than this component's
                    // Id, as the content subclass's SubClientInfo copy does; a parent outside the
                    // three platforms gives 0.
                    int idaType = ParentEntityId == PlanEntity.PLAN_SUB_ID_FS_SUB_CLNT_W     ? SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_WINDOWS
                                :ParentEntityId == PlanEntity.PLAN_SUB_ID_FS_SUB_CLNT_LNX   ? SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_LINUX
                                :ParentEntityId == PlanEntity.PLAN_SUB_ID_FS_SUB_CLNT_MAC   ? SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_MAC
                                : 0;
                    // The container's BackupSetInfo goes to SetupUpdatePropertiesRequest, which
                    // uses its first subclient. A missing container gives null, so no request is
                    // sent for that subclient and only an error is logged.
                    var contents = planModified.laptop.content.backupContent.FirstOrDefault(e => e.idatype == idaType)?.subClientPolicy;
                    if (SetupUpdatePropertiesRequest(planOrig.summary.plan, update, contents))
                    {
                        Logger.Write
                        (Services.Severity.Info,
                            String.Format("[{0}]:[{1}]: updating plan's subclient {2} to reflected enforced {3} component on dependent subclients.",
                                planOrig.summary.plan.planId, _entity_, sp.subclientId, Id),
                        "ReflectInheritanceRuleChange");
                        var response = ProcessMessage<AppMsg.UpdateSubClientPropertiesResponse>(update, true, userId, localeId, "ReflectInheritanceRuleChange");
                    }
                    else
                    {
                        Logger.Write
                        (Services.Severity.Error,
                            String.Format("[{0}]:[{1}]: {2} : unable to create request to update enforced {3} subclient {4} component.",
                                planOrig.summary.plan.planId, _entity_, Id, Id, sp.subclientId),
                        "ReflectInheritanceRuleChange");
                    }
                }
            }
            else
            {
                foreach (var sp in derivedPlans)
                {
                    // Both lookups must return this derived plan's own id in Item1 before anything
                    // is sent; derived plans whose values do not match are left untouched.
                    var szAppTypeInfo = CommServDB.AppPlanGetEntityValueInfo(sp.plan.planId, ParentEntityId);
                    if (szAppTypeInfo.Item1 == sp.plan.planId)
                    { // plan source matched and will be updated 
                        var szTypename   = CommServDB.AppPlanGetEntityValueInfo(sp.plan.planId, Id);
                        if (szTypename.Item1 == sp.plan.planId)
                        { // this component is defined on the plan
                            {
                                var planPolicies = CommServDB.GetPlansSubclients(sp.plan.planId, ParentEntityId, userId, localeId);
                                foreach (var spc in planPolicies)
                                {
                                    var update = new AppMsg.UpdateSubClientPropertiesRequest()
                                    {
                                        association = new AppMsg.Associations() { entity = new List<CvEntitiesMsg.GenericEntity>() { new CvEntitiesMsg.GenericEntity() { subclientId = spc.subclientId } } },
                                        subClientProperties = new AppMsg.SubClientInfo()
                                    };
                                    // Resolves the derived plan's stored definition string in
                                    // Item5 as if it were user input, either a policy id or XML.
                                    // If it resolves to null, setup fails and only an error is
                                    // logged for that subclient.
                                    if (SetupUpdatePropertiesRequest(sp.plan, update, ResolveDefinition(planOrig.summary.plan, szTypename.Item5, userId, localeId) ))
                                    {
                                        Logger.Write
                                        (Services.Severity.Info,
                                            String.Format("[{0}]:[{1}]: updating plan's subclient {2} to reflect {3} component inheritance changes.",
                                                planOrig.summary.plan.planId, _entity_, spc.subclientId, Id),
                                        "ReflectInheritanceRuleChange");
                                        var response = ProcessMessage<AppMsg.UpdateSubClientPropertiesResponse>(update, true, userId, localeId, "ReflectInheritanceRuleChange");
                                    }
                                    else
                                    {
                                        Logger.Write
                                        (Services.Severity.Error,
                                            String.Format("[{0}]:[{1}]: {2} : unable to create request to update {3} subclient {4} component.",
                                                planOrig.summary.plan.planId, _entity_, Id, Id, spc.subclientId),
                                        "ReflectInheritanceRuleChange");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// None of the arguments are consulted.
        /// </summary>
        public override Entity.Operation VerifyDefinition(ApiMsg.UpdatePlanReq update, Entity.OperationFlag options, ApiMsg.PlanInfo plan, ApiMsg.PlanInfo basePlan)
        {
            // always update subclient - so many issues with subclient persistence settings and retention setting side-effects etc, that
            // it will be better to always update subclient without exception.
            return Entity.Operation.Update;
        }
    }
}
