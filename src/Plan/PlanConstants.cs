namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// Backup content containers of a plan, by the idatype of their operating system.
    /// </summary>
    internal static class SubclientPolicyIds
    {
        public const int SUBCLIENT_POLICY_ID_CONTENT_WINDOWS = 2;
        public const int SUBCLIENT_POLICY_ID_CONTENT_LINUX = 3;
        public const int SUBCLIENT_POLICY_ID_CONTENT_MAC = 4;
    }

    /// <summary>
    /// A plan entity message, with the ids of the plan's file system subclient policy entities.
    /// </summary>
    public class PlanEntity : CvEntitiesMsg.PlanEntity
    {
        public const ApiMsg.PlanEntities PLAN_SUB_ID_FS_SUB_CLNT_W = ApiMsg.PlanEntities.Subclient3;
        public const ApiMsg.PlanEntities PLAN_SUB_ID_FS_SUB_CLNT_LNX = ApiMsg.PlanEntities.Subclient4;
        public const ApiMsg.PlanEntities PLAN_SUB_ID_FS_SUB_CLNT_MAC = ApiMsg.PlanEntities.Subclient5;
    }

    /// <summary>
    /// Errors an entity reports when it cannot carry out a request.
    /// </summary>
    public enum PlanErrorCode
    {
        endUpdationNotSupportedForEntity = 4001
    }

    /// <summary>
    /// Errors found when a request is verified against the plan.
    /// </summary>
    public enum PlanVerificationErrorCode
    {
        ChangeNotSupported = 4101
    }
}

namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// Fills plan component errors from the plan error codes.
    /// </summary>
    public static class PlanErrorCodeExtension
    {
        public static ApiMsg.PlanComponentError Set(this ApiMsg.PlanComponentError message, ApiMsg.PlanEntities planEntity, CvEntitiesMsg.EntityType entityType, PlanErrorCode errorCode, string errorMessage)
        {
            return message.Set(planEntity, entityType, (int)errorCode, errorMessage);
        }

        public static ApiMsg.PlanComponentError Set(this ApiMsg.PlanComponentError message, ApiMsg.PlanEntities planEntity, CvEntitiesMsg.EntityType entityType, PlanVerificationErrorCode errorCode, string errorMessage)
        {
            return message.Set(planEntity, entityType, (int)errorCode, errorMessage);
        }
    }
}
