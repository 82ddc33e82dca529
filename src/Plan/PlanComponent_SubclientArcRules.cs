/*
 * Copies and checks the diskCleanupRules setting held in a plan's file-system subclient
 * properties. Subclasses supply Id, ParentEntityId and AttributeName. The first two
 * _CopyDefinition overloads map Id to an idatype (65555 to 2, 65556 to 3, anything else to 0).
 * They then find that backupContent entry in the update and pass its first subclient to a private
 * copier. GetDefintion reads the same properties through the parent entity's definition.
 * CheckDefinition tests that an update carries them, and SetupUpdatePropertiesRequestImpl moves
 * them into a subclient-properties request.
 */
using System.Linq;


namespace GALLANIX.WebServer.Handlers.Plan
{
    #region Archival rules
    abstract class PlanComponent_SubclientArcRules : PlanComponent_Subclient_Base
    {
        #region Protected Methods
        /// <summary>
        /// Copies diskCleanupRules from the first subclient of a fetched policy into the matching
        /// subclient of dest. It returns false when either fsSubClientProp cannot be reached.
        /// </summary>
        protected override bool _CopyDefinition(ApiMsg.UpdatePlanReq dest, AppMsg.GetSubClientPolicyInfoResponse src)
        {
            var idaType = Id == (ApiMsg.PlanEntities)(65555) ? 2 :
                          Id == (ApiMsg.PlanEntities)(65556) ? 3 :
                          0;

            // FirstOrDefault gives null when no entry has this idatype, and the rest of the chain
            // then yields null instead of throwing. Only the first subClientList entry is
            // targeted.
            var subClient = dest.laptop
                                ?.content
                                 ?.backupContent
                                  ?.FirstOrDefault(e => e.idatype == idaType)
                                   ?.subClientPolicy
                                    ?.subClientList
                                     ?[0];

            return _CopyDefinition(subClient?.fsSubClientProp,
                                   src?.subClientPoliciesInfo
                                      ?.subClientPolicy
                                       ?.subClientList?[0]
                                        ?.fsSubClientProp);
        }
        protected override bool _CopyDefinition(ApiMsg.UpdatePlanReq dest, AppMsg.SubClientInfo src)
        {
            var idaType = Id == (ApiMsg.PlanEntities)(65555) ? 2 :
                          Id == (ApiMsg.PlanEntities)(65556) ? 3 :
                          0;

            var subClient = dest.laptop
                               ?.content
                                ?.backupContent
                                 ?.FirstOrDefault(e => e.idatype == idaType)
                                  ?.subClientPolicy
                                   ?.subClientList
                                    ?[0];

            return _CopyDefinition(subClient?.fsSubClientProp, src?.fsSubClientProp);
        }
        /// <summary>
        /// Copies this component's defines entry from the create request's plan into dest. Only the
        /// branch for the subclass's Id runs, and it returns true only if that entry was assigned.
        /// </summary>
        protected override bool _CopyDefinition(ApiMsg.UpdatePlanReq dest, ApiMsg.CreatePlanReq src)
        {
            bool r = false;

            if (Id == (ApiMsg.PlanEntities)(65555))
            {
                var isSet = dest.laptop
                               ?.content
                                ?.isdefinesSubclientWinSet;

                if (isSet.GetValueOrDefault())
                {
                    // The value is what GetEntityProperty returns for this property name and the
                    // source plan summary.
                    dest.laptop.content.definesSubclientArcRulesWin = src.plan.laptop.content.GetEntityProperty(src.plan.summary, "definesSubclientArcRulesWin");
                    r = true;
                }
            }
            else if (Id == (ApiMsg.PlanEntities)(65556))
            {
                var isSet = dest.laptop
                               ?.content
                                ?.isdefinesSubclientLinSet;

                if (isSet.GetValueOrDefault())
                {
                    dest.laptop.content.definesSubclientArcRulesLin = src.plan.laptop.content.GetEntityProperty(src.plan.summary, "definesSubclientArcRulesLin");
                    r = true;
                }
            }

            return r;
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Assigns diskCleanupRules only when both sides exist; true means the assignment happened.
        /// </summary>
        bool _CopyDefinition(AppMsg.FSSubclientProp dest, AppMsg.FSSubclientProp src)
        {
            bool r = false;

            if (src is not null && dest is not null)
            {
                dest.diskCleanupRules = src.diskCleanupRules;
                r = true;
            }

            return r;
        }

        #endregion
        #region PlanComponent_Base
        /// <summary>
        /// Asks the parent entity, obtained through Factory.Entity(ParentEntityId), for its
        /// definition and wraps the first subclient's fsSubClientProp. If there are no properties,
        /// emptyContainer true returns null, while false returns a SubClientInfo whose
        /// fsSubClientProp is null.
        /// </summary>
        public override ProcessingInfoBase GetDefintion(ApiMsg.PlanInfo plan, bool emptyContainer = true)
        {
            var p = Factory.Entity(ParentEntityId);
            var o = p.GetDefintion(plan, emptyContainer) as AppMsg.SubClientPolicy;
            var d = o?.subClientPolicy?.subClientList?[0]?.fsSubClientProp;

            return (d is not null || !emptyContainer) ? new AppMsg.SubClientInfo() { fsSubClientProp = d } : null;
        }
        public override bool CheckDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan)
        {
            bool r = false;

            // Example: a parent planId of null or 0 makes p null, so the method returns false
            // without reading backupContent. Otherwise the result needs definesEntity true and an
            // fsSubClientProp on the first matching subclient.
            ApiMsg.EntityProperties p = plan.summary?.parent?.planId is null or 0 ? null :
                                        Id == (ApiMsg.PlanEntities)(65555) ? update.laptop.content.definesSubclientArcRulesWin :
                                        Id == (ApiMsg.PlanEntities)(65556) ? update.laptop.content.definesSubclientArcRulesLin :
                                        null;

            if (p?.definesEntity == true)
            {
                var idaType = Id == (ApiMsg.PlanEntities)(65555) ? 2 :
                              Id == (ApiMsg.PlanEntities)(65556) ? 3 :
                              0;

                AppMsg.SubClientPolicy lst = update.laptop
                                                   .content
                                                    .backupContent
                                                     .FirstOrDefault(e => e.idatype == idaType);

                r = lst?.subClientPolicy?.subClientList?[0]?.fsSubClientProp is not null;
            }

            return r;
        }

        #endregion
        #region PlanComponent_Entity
        /// <summary>
        /// Ensures the request's containers exist, then copies diskCleanupRules only if its is-set
        /// flag is true. It returns true whenever both inputs are non-null, even if nothing was
        /// copied.
        /// </summary>
        protected override bool SetupUpdatePropertiesRequestImpl(AppMsg.UpdateSubClientPropertiesRequest request, AppMsg.SubClientInfo subClient)
        {
            bool r = false;

            var properties = subClient?.fsSubClientProp;
            if (request is not null && properties is not null)
            {
                // A container is assigned only when the existing one is null, so an already
                // populated request keeps its values.
                _ = request.subClientProperties ?? (request.subClientProperties = new AppMsg.SubClientInfo());
                _ = request.subClientProperties.fsSubClientProp ?? (request.subClientProperties.fsSubClientProp = new AppMsg.FSSubclientProp());

                if (properties.isdiskCleanupRulesSet)
                {
                    request.subClientProperties.fsSubClientProp.diskCleanupRules = properties.diskCleanupRules;
                }

                r = true;
            }

            return r;
        }
        #endregion
    }
    #endregion
}
