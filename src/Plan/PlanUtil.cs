
/*
 * Builds the description text stored on entities made automatically for a plan, picking a sentence
 * by entity type and, for several types, a numeric kind, then doubling single quotes in it.
 */
namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// Holds only static helpers and no state.
    /// </summary>
    public class PlanUtil
    {
        /// <summary>
        /// Starts from a generic sentence and replaces it with the text of the first matching
        /// branch of the if/else chain; any type and kind pair matching no branch keeps the generic
        /// sentence. The plan name is read from plan.summary.plan.planName.
        /// </summary>
        public static string GetEntityDescription(ApiMsg.PlanInfo plan, CvEntitiesMsg.EntityType entityType, int kind, int localeId)
        {
            var description = $"Created automatically for '{plan.summary.plan.planName}' plan.";

            // The meaning of kind depends on the entity type: subclients compare it with
            // SubclientType, schedules with ScheduleKind, resource pools with ResourcePoolKind,
            // and agents with the literals 0 and 19. For example, TYPE_SUBCLIENT with
            // KINDWINFILESYSTEM gives the Windows subclient sentence, while storage policies,
            // schedule policies and configuration policy schedules ignore kind.
            if (entityType == CvEntitiesMsg.EntityType.TYPE_SUBCLIENT && kind == (int)CvEntitiesMsg.SubclientType.KINDLESETYPE_DB)
                description = $"Subclient policy created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_SUBCLIENT && kind == (int)CvEntitiesMsg.SubclientType.KINDWINFILESYSTEM)
                description = $"Windows subclient policy created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_SUBCLIENT && kind == (int)CvEntitiesMsg.SubclientType.KINDLEUNIXFILESYSTEM)
                description = $"Linux subclient policy created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_SUBCLIENT && kind == (int)CvEntitiesMsg.SubclientType.KINDCLOUDSTORAGESYSTEM)
                description = $"Linux subclient policy created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_STORAGEPOLICY)
                description = $"Storage policy created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_SCHEDULE_POLICY)
                description = $"Schedule policy created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_SCHEDULE && kind == (int)CvEntitiesMsg.ScheduleKind.SKIND_Backup)
                description = $"Schedule created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_SCHEDULE && kind == (int)CvEntitiesMsg.ScheduleKind.SKIND_Backup)
                description = $"Auxiliary copy schedule created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_SCHEDULE && kind == (int)CvEntitiesMsg.ScheduleKind.SKIND_BACKUP_COPY)
                description = $"Backup copy schedule created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_SCHEDULE && kind == (int)CvEntitiesMsg.ScheduleKind.SKIND_SNAP)
                description = $"Replication schedule created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_AGENT && kind == 0)
                description = $"Client created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_AGENT && kind == 19)
                description = $"Edge drive pseudo client created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_RESOURCEPOOL && kind == (int)CvEntitiesMsg.ResourcePoolKind.KINDDISASTERROLE)
                description = $"Role created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_RESOURCEPOOL && kind == (int)CvEntitiesMsg.ResourcePoolKind.kFeaturesRole)
                description = $"Features role created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_RESOURCEPOOL && kind == (int)CvEntitiesMsg.ResourcePoolKind.KINDACCESSPOLICYOBJECT)
                description = $"Access policies role created automatically for '{plan.summary.plan.planName}' plan.";
            else if (entityType == CvEntitiesMsg.EntityType.TYPE_CONFIG_POLICY_SCHEDULE)
                    description = $"Configuration policy created automatically for '{plan.summary.plan.planName}' plan.";

            // Every single quote is doubled, including the two around the plan name: a plan named
            // Gold gives "Created automatically for ''Gold'' plan.", and a name such as Dev's
            // becomes Dev''s. Doubling is how SQL writes a quote inside a single-quoted literal.
            return description.Replace("'", "''"); // escapeSingleQuote 
        }

    }

}
