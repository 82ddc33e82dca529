/*
 * Copies and checks the retention settings in a plan's file-system subclient properties, for
 * subclasses whose Id is 65549, 65550 or 65551. Those Ids map to idatype 2, 3 and 4, and any other
 * Id maps to 0. Update requests are patched by finding the backupContent entry with that idatype
 * and taking its first subclient. Both fsSubClientProp objects then go to a private copier that
 * moves twelve retention fields. GetDefintion reads the properties through the parent entity's
 * definition, CheckDefinition confirms that an update carries them for a child plan, and
 * SetupUpdatePropertiesRequestImpl builds a request from only the fields flagged as set.
 */
using System.Linq;


namespace GALLANIX.WebServer.Handlers.Plan
{
    #region Retention
    /// <summary>
    /// Every method branches on Id, so a new subclass needs a new arm in each Id chain. Without it,
    /// the code falls through to idatype 0, a null defines entry, or false.
    /// </summary>
    abstract class PlanComponent_SubclientRetention : PlanComponent_Subclient_Base
    {
        #region Protected Methods
        /// <summary>
        /// Copies the retention fields from the first subclient of a fetched policy into the dest
        /// subclient that matches this Id's idatype. It returns false if either fsSubClientProp is
        /// unreachable.
        /// </summary>
        protected override bool _CopyDefinition(ApiMsg.UpdatePlanReq dest, AppMsg.GetSubClientPolicyInfoResponse src)
        {
            // Example: Id 65551 fails the first two arms and selects idatype 4.
            var idaType = Id == (ApiMsg.PlanEntities)(65549) ? 2 :
                          Id == (ApiMsg.PlanEntities)(65550) ? 3 :
                          Id == (ApiMsg.PlanEntities)(65551) ? 4 :
                          0;

            // If laptop, content, backupContent, the matching entry or the policy is missing, the
            // chain yields null and the copier reports false. Only subClientList[0] is ever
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
        /// <summary>
        /// Uses the same target lookup as above, with a single SubClientInfo as the source.
        /// </summary>
        protected override bool _CopyDefinition(ApiMsg.UpdatePlanReq dest, AppMsg.SubClientInfo src)
        {
            var idaType = Id == (ApiMsg.PlanEntities)(65549) ? 2 :
                          Id == (ApiMsg.PlanEntities)(65550) ? 3 :
                          Id == (ApiMsg.PlanEntities)(65551) ? 4 :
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
        /// Copies this Id's definesSubclientRetention entry from the create request into dest. Each
        /// copy is gated by dest's isdefinesSubclientWinSet, LinSet or MacSet flag, which are the
        /// same flags the archival-rules component checks. At most one branch runs.
        /// </summary>
        protected override bool _CopyDefinition(ApiMsg.UpdatePlanReq dest, ApiMsg.CreatePlanReq src)
        {
            bool r = false;

            if (Id == (ApiMsg.PlanEntities)(65549))
            {
                var isSet = dest.laptop
                               ?.content
                                ?.isdefinesSubclientWinSet;

                // GetValueOrDefault turns a null flag, or a null path to it, into false, so
                // nothing is copied.
                if (isSet.GetValueOrDefault())
                {
                    dest.laptop.content.definesSubclientRetentionWin = src.plan.laptop.content.GetEntityProperty(src.plan.summary, "definesSubclientRetentionWin");
                    r = true;
                }
            }
            else if (Id == (ApiMsg.PlanEntities)(65550))
            {
                var isSet = dest.laptop
                               ?.content
                                ?.isdefinesSubclientLinSet;

                if (isSet.GetValueOrDefault())
                {
                    dest.laptop.content.definesSubclientRetentionLin = src.plan.laptop.content.GetEntityProperty(src.plan.summary, "definesSubclientRetentionLin");
                    r = true;
                }
            }
            else if (Id == (ApiMsg.PlanEntities)(65551))
            {
                var isSet = dest.laptop
                               ?.content
                                ?.isdefinesSubclientMacSet;

                if (isSet.GetValueOrDefault())
                {
                    dest.laptop.content.definesSubclientRetentionMac = src.plan.laptop.content.GetEntityProperty(src.plan.summary, "definesSubclientRetentionMac");
                    r = true;
                }
            }

            return r;
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Assigns all twelve fields unconditionally, whereas SetupUpdatePropertiesRequestImpl
        /// checks each is-set flag. If either side is null, nothing is touched and the result is
        /// false.
        /// </summary>
        bool _CopyDefinition(AppMsg.FSSubclientProp dest, AppMsg.FSSubclientProp src)
        {
            bool r = false;

            if (src is not null && dest is not null)
            {
                dest.archiverRetention = src.archiverRetention;
                dest.archiverRetentionMode = src.archiverRetentionMode;
                dest.extendRetentionForNDays = src.extendRetentionForNDays;
                dest.backupRetention = src.backupRetention;
                dest.backupRetentionMode = src.backupRetentionMode;
                dest.afterDeletionKeepItemsForNDays = src.afterDeletionKeepItemsForNDays;
                dest.olderFileVersionsMode = src.olderFileVersionsMode;
                dest.keepOlderVersionsForNDays = src.keepOlderVersionsForNDays;
                dest.keepVersions = src.keepVersions;
                dest.retainPerDayPeriod = src.retainPerDayPeriod;
                dest.retainPerWeekPeriod = src.retainPerWeekPeriod;
                dest.retainPerMonthPeriod = src.retainPerMonthPeriod;

                r = true;
            }

            return r;
        }

        #endregion
        #region PlanComponent_Base
        /// <summary>
        /// Wraps the first subclient's fsSubClientProp from the parent entity's definition.
        /// Example: if the parent has no subclient, emptyContainer true returns null, while false
        /// returns a SubClientInfo with null fsSubClientProp.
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

            // A null or 0 parent planId means there is no parent, so p is null and the check fails
            // before backupContent is read.
            ApiMsg.EntityProperties p = plan.summary?.parent?.planId is null or 0 ? null :
                                        Id == (ApiMsg.PlanEntities)(65549) ? update.laptop.content.definesSubclientRetentionWin :
                                        Id == (ApiMsg.PlanEntities)(65550) ? update.laptop.content.definesSubclientRetentionLin :
                                        Id == (ApiMsg.PlanEntities)(65551) ? update.laptop.content.definesSubclientRetentionMac :
                                        null;

            if (p?.definesEntity == true)
            {
                var idaType = Id == (ApiMsg.PlanEntities)(65549) ? 2 :
                              Id == (ApiMsg.PlanEntities)(65550) ? 3 :
                              Id == (ApiMsg.PlanEntities)(65551) ? 4 :
                              0;

                // FirstOrDefault gives null when no entry has this idatype, and the chain below
                // turns that into false.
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
        /// Copies only the fields whose is-set flag is true and leaves the other request fields as
        /// they were. It returns true whenever request and fsSubClientProp are both non-null.
        /// </summary>
        protected override bool SetupUpdatePropertiesRequestImpl(AppMsg.UpdateSubClientPropertiesRequest request, AppMsg.SubClientInfo subClient)
        {
            bool r = false;

            var properties = subClient?.fsSubClientProp;

            if (request is not null && properties is not null)
            {
                // Each container is created only when it is null, so an already populated request
                // keeps its existing values.
                _ = request.subClientProperties ?? (request.subClientProperties = new AppMsg.SubClientInfo());
                _ = request.subClientProperties.fsSubClientProp ?? (request.subClientProperties.fsSubClientProp = new AppMsg.FSSubclientProp());

                if (properties.isarchiverRetentionSet)
                {
                    request.subClientProperties.fsSubClientProp.archiverRetention = properties.archiverRetention;
                }
                if (properties.isarchiverRetentionModeSet)
                {
                    request.subClientProperties.fsSubClientProp.archiverRetentionMode = properties.archiverRetentionMode;
                }
                if (properties.isextendRetentionForNDaysSet)
                {
                    request.subClientProperties.fsSubClientProp.extendRetentionForNDays = properties.extendRetentionForNDays;
                }
                if (properties.isbackupRetentionSet)
                {
                    request.subClientProperties.fsSubClientProp.backupRetention = properties.backupRetention;
                }
                if (properties.isbackupRetentionModeSet)
                {
                    request.subClientProperties.fsSubClientProp.backupRetentionMode = properties.backupRetentionMode;
                }
                if (properties.isafterDeletionKeepItemsForNDaysSet)
                {
                    request.subClientProperties.fsSubClientProp.afterDeletionKeepItemsForNDays = properties.afterDeletionKeepItemsForNDays;
                }
                if (properties.isolderFileVersionsModeSet)
                {
                    request.subClientProperties.fsSubClientProp.olderFileVersionsMode = properties.olderFileVersionsMode;
                }
                if (properties.iskeepOlderVersionsForNDaysSet)
                {
                    request.subClientProperties.fsSubClientProp.keepOlderVersionsForNDays = properties.keepOlderVersionsForNDays;
                }
                if (properties.iskeepVersionsSet)
                {
                    request.subClientProperties.fsSubClientProp.keepVersions = properties.keepVersions;
                }
                if (properties.isretainPerDayPeriodSet)
                {
                    request.subClientProperties.fsSubClientProp.retainPerDayPeriod = properties.retainPerDayPeriod;
                }
                if (properties.isretainPerWeekPeriodSet)
                {
                    request.subClientProperties.fsSubClientProp.retainPerWeekPeriod = properties.retainPerWeekPeriod;
                }
                if (properties.isretainPerMonthPeriodSet)
                {
                    request.subClientProperties.fsSubClientProp.retainPerMonthPeriod = properties.retainPerMonthPeriod;
                }

                // True means the request was prepared, even if no flag was set and nothing was
                // copied.
                r = true;
            }

            return r;
        }
        #endregion
    }
    #endregion
}
