/*
 * Content component of a file-system subclient plan, which also carries the retention fields for
 * the sibling retention and archive-rule Ids. Its two subclient copy overloads only fill a
 * container that already exists in dest.laptop.content.backupContent, selected by idatype; the
 * base UpdatePlanReq copy builds that container first. CheckDefinition requires content to be
 * present when a derived plan defines this component. GetDefintion extracts content from the
 * parent entity's policy, and SetupUpdatePropertiesRequestImpl turns a SubClientInfo into an
 * update-properties request.
 */
using System.Linq;

namespace GALLANIX.WebServer.Handlers.Plan
{
    ///
    /// Plan subclient content component
    /// 
    internal abstract class PlanComponent_SubclientContent : PlanComponent_Subclient_Base
    {
        /// <summary>
        /// Chooses the container by this component's Id and copies just the content of the fetched
        /// policy's first subclient. Result is false when the source has no subclient or dest has
        /// no matching container.
        /// </summary>
        protected override bool
            _CopyDefinition(ApiMsg.UpdatePlanReq dest, AppMsg.GetSubClientPolicyInfoResponse src)
        {
            bool result = false;
            var subClient = src?.subClientPoliciesInfo?.subClientPolicy?.subClientList?[0];
            if (subClient != null)
            {
                int idaType =   (Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_WIN)? SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_WINDOWS
                            :   (Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_LIN)? SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_LINUX
                            :   (Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_MAC)? SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_MAC
                            :   0;
                var component = dest.laptop
                                      ?.content?.backupContent?.FirstOrDefault
                                         (e => e.idatype == idaType)
                                      ?.subClientPolicy?.subClientList?[0];
                if (result = component != null) component.content = subClient.content;
            }
            return result;
        }
        /// <summary>
        /// Unlike the overload above, this one chooses the container by ParentEntityId, so a
        /// retention or archive-rule component lands in its platform's container. Content Ids copy
        /// content. Every other Id copies the twelve retention and version-keeping fields one by
        /// one and leaves the rest of dest's fsSubClientProp unchanged. That branch reads
        /// fsSubClientProp on both sides; the base UpdatePlanReq copy ensures both exist before it
        /// calls here.
        /// </summary>
        protected override bool
            _CopyDefinition(ApiMsg.UpdatePlanReq dest, AppMsg.SubClientInfo src)
        {
            bool result = false;
            if (src != null)
            {
                int idaType = ParentEntityId == PlanEntity.PLAN_SUB_ID_FS_SUB_CLNT_W ? SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_WINDOWS
                             : ParentEntityId == PlanEntity.PLAN_SUB_ID_FS_SUB_CLNT_LNX ? SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_LINUX
                             : ParentEntityId == PlanEntity.PLAN_SUB_ID_FS_SUB_CLNT_MAC ? SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_MAC
                             : 0;
                var component = dest.laptop
                                      ?.content?.backupContent?.FirstOrDefault
                                         (e => e.idatype == idaType)
                                      ?.subClientPolicy?.subClientList?[0]; 

                if (result = component != null)
                {
                    if (Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_WIN ||
                        Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_LIN ||
                        Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_MAC)
                        component.content = src.content;
                    else // if retention/rules
                    { // copy retention rules
                        component.fsSubClientProp.archiverRetention           = src.fsSubClientProp.archiverRetention          ;
                        component.fsSubClientProp.archiverRetentionMode       = src.fsSubClientProp.archiverRetentionMode      ;
                        component.fsSubClientProp.extendRetentionForNDays     = src.fsSubClientProp.extendRetentionForNDays    ;
                        component.fsSubClientProp.backupRetention             = src.fsSubClientProp.backupRetention            ;
                        component.fsSubClientProp.backupRetentionMode         = src.fsSubClientProp.backupRetentionMode        ;
                        component.fsSubClientProp.afterDeletionKeepItemsForNDays
                                                                              = src.fsSubClientProp.afterDeletionKeepItemsForNDays;
                        component.fsSubClientProp.olderFileVersionsMode       = src.fsSubClientProp.olderFileVersionsMode      ;
                        component.fsSubClientProp.keepOlderVersionsForNDays   = src.fsSubClientProp.keepOlderVersionsForNDays  ;
                        component.fsSubClientProp.keepVersions                = src.fsSubClientProp.keepVersions               ;
                        component.fsSubClientProp.retainPerDayPeriod          = src.fsSubClientProp.retainPerDayPeriod         ;
                        component.fsSubClientProp.retainPerWeekPeriod         = src.fsSubClientProp.retainPerWeekPeriod        ;
                        component.fsSubClientProp.retainPerMonthPeriod        = src.fsSubClientProp.retainPerMonthPeriod       ;
                    }                                            
                }    
            }
            return result;

        }
        /// <summary>
        /// Acts only for a content Id whose matching isdefinesSubclientWinSet, Lin or Mac flag on
        /// dest is true, and result becomes that flag. False therefore means the flag was unset or
        /// the Id is not a content Id. The defines value is taken from the create request through
        /// GetEntityProperty, keyed by the property name.
        /// </summary>
        protected override bool
          _CopyDefinition(ApiMsg.UpdatePlanReq dest, ApiMsg.CreatePlanReq src)
        {
            bool result = false;
            if (Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_WIN && (result = dest.laptop?.content?.isdefinesSubclientWinSet == true))
            {
                dest.laptop.content.definesSubclientContentWin = src.plan.laptop.content.GetEntityProperty(src.plan.summary, "definesSubclientContentWin");
            }
            else if (Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_LIN && (result = dest.laptop?.content?.isdefinesSubclientLinSet == true))
            {
                dest.laptop.content.definesSubclientContentLin = src.plan.laptop.content.GetEntityProperty(src.plan.summary, "definesSubclientContentLin");
            }
            else if (Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_MAC && (result = dest.laptop?.content?.isdefinesSubclientMacSet == true))
            {
                dest.laptop.content.definesSubclientContentMac = src.plan.laptop.content.GetEntityProperty(src.plan.summary, "definesSubclientContentMac");
            }
            return result;
        }
        /// <summary>
        /// if enforced, user cannot modify this on the fly, so optional component in request
        /// will not be set, and component must be checked against values already available on the plan
        /// </summary>
        public override bool CheckDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan)
        {
            // A plan with no parent, or a parent id of 0, yields null definitions and returns
            // false. Otherwise the definesSubclientContent flag for this Id is read from the
            // update. When that flag defines the entity, the check passes only if the first
            // subclient in the same platform's container carries content. For example,
            // SUBCLIENT_CONTENT_LIN with parent plan 7 and definesEntity true looks in the Linux
            // container.
            var result = false;
            /// 536 will return content defined on the backup plan in case update plan is not defined, 
            /// requiring subclient content to be always available in update subclient properties call.
            var definitions = (plan.summary?.parent?.planId ?? 0) == 0? null
                            : Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_WIN ? update.laptop.content.definesSubclientContentWin
                            : Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_LIN ? update.laptop.content.definesSubclientContentLin
                            : Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_MAC ? update.laptop.content.definesSubclientContentMac
                            : null;
            if (definitions?.definesEntity == true)
            { 
                int idaType = Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_WIN ? SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_WINDOWS
                            : Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_LIN ? SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_LINUX :
                            Id == ApiMsg.PlanEntities.SUBCLIENT_CONTENT_MAC ? SubclientPolicyIds.SUBCLIENT_POLICY_ID_CONTENT_MAC
                            : 0;

                // in case of subclients, either linux, windows, macintosh policy container is used to pass content.
                // since only one of them contain content properties(windows/linux) and rest will be blank.
                // for retention, retention properties are going to be set in every container for all 3 platforms
                var backupContent = update.laptop.content.backupContent.FirstOrDefault(e => e.idatype == idaType);
                // A missing container or null content gives false.
                result = backupContent?.subClientPolicy?.subClientList?[0]?.content != null;
            }
            return result;
        }

        /// <summary>
        /// Asks the parent entity for its definition and keeps only the first subclient's content,
        /// wrapped in a new SubClientInfo. A parent result that is not a SubClientPolicy becomes
        /// null through the cast. With emptyContainer true and no content the result is null; with
        /// it false, a SubClientInfo is returned even when its content is null.
        /// </summary>
        public override ProcessingInfoBase
            GetDefintion(ApiMsg.PlanInfo plan, bool emptyContainer = true)
        {
            IPlanEntity cpntEntity = Factory.Entity(ParentEntityId);
            var
            subClientPolicy = cpntEntity.GetDefintion(plan, emptyContainer) as AppMsg.SubClientPolicy;
            // if content is set, return sub client content settings from within
            var
            subClient   = (subClientPolicy?.subClientPolicy?.subClientList?[0]
                            ?.content != null || !emptyContainer)?
                  new AppMsg.SubClientInfo()
                  {
                      content   = subClientPolicy?.subClientPolicy?.subClientList?[0]?.content,

                  }: null;
            return subClient;
        }

 
        /// <summary>
        /// Requires both a request and content. It adds a SubClientInfo if the request has none,
        /// sets the content, exclude-filter and include-filter operation types to LIST_ADD, and
        /// assigns the content. Other request properties are left as they are.
        /// </summary>
        protected override bool
            SetupUpdatePropertiesRequestImpl(AppMsg.UpdateSubClientPropertiesRequest request, AppMsg.SubClientInfo subClientInfo)
        {
            bool result = false;
            var content = subClientInfo?.content;
            if (request != null && content != null)
            {
                if (request.subClientProperties == null) request.subClientProperties = new AppMsg.SubClientInfo();
                request.subClientProperties.fsContentOperationType        = AppMsg.ListOperationType.LIST_ADD;
                request.subClientProperties.fsExcludeFilterOperationType  = AppMsg.ListOperationType.LIST_ADD;
                request.subClientProperties.fsIncludeFilterOperationType  = AppMsg.ListOperationType.LIST_ADD;

                request.subClientProperties.content = content;
                result = true;
            }
            return result;
        }
    }

}
