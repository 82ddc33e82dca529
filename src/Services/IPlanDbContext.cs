/*
 * Declares the CommServe database calls for plans: reading a plan, its derived plans and
 * subclients, reading, creating and deleting storage and entity rules, unique naming, summary
 * lists and storage pool lookup. Some calls return tuples, and the pool lookup returns a nullable
 * tuple, so a caller checks HasValue before reading its fields.
 */
using System.Collections.Generic;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's plan procedures (the plan entities call it CommServDB, the server
    /// plan handler PlanDBCtx).
    /// </summary>
    public interface IPlanDbContext
    {
        ApiMsg.PlanInfo GetPlan(int planId, int userId, int localeId);
        List<ApiMsg.PlanSummary> GetDerivedPlans(int planId, int userId, int localeId);
        (int sourcePlanId, ApiMsg.PlanEntities entity, int planId, int flags, string value) AppPlanGetEntityValueInfo(int planId, ApiMsg.PlanEntities entity);
        List<CvEntitiesMsg.SubClientEntity> GetPlansSubclients(int planId, ApiMsg.PlanEntities entity, int userId, int localeId);
        /// <summary>
        /// withCopies defaults to false, so callers that omit it pass false.
        /// </summary>
        ApiMsg.PlanRulesInfoResp GetPlanStorageRules(int planId, int userId, int localeId, bool withCopies = false);
        AppMsg.StoragePolicyInfoResp GetStoragePolicyDetails(int planId, int storagePolicyId);
        (int ruleId, ApiMsg.GenericResp error) CreatePlanStorageRule(int planId, ApiMsg.CreateUpdatePlanRuleReq request, int userId, int localeId);
        ProcessingInfoBase CreateUpdatePlanEntityRule(int planId, ApiMsg.CreateUpdatePlanEntityRuleReq request, int userId, int localeId);
        ApiMsg.PlanEntityRulesInfoResp GetPlanEntityRules(int planId, int userId, int localeId);
        /// <summary>
        /// errorMessage is an out argument, so every implementation assigns it on each return path;
        /// callers read it together with the int result.
        /// </summary>
        int DeletePlanEntityRules(ApiMsg.PlanEntityRulesInfoResp rules, int planId, int userId, int localeId, out string errorMessage);
        uint GetOEMId();
        int GetEdgeDriveAssociatedSubclientPolicy(int planId, int clientId, int userId, int localeId);
        string GetUniqueNameForEntity(int planId, string name, CvEntitiesMsg.EntityType entityType, int userId, int localeId);
        ApiMsg.GetPlanSummaryResp AppPlanGetSummaryListV2(ApiMsg.PlanType planType, ApiMsg.PlanSubtype planSubtype, int userId, bool ownedOnly, bool withSummary, bool withParent, bool withDeleted, int startIndex, int count, int companyId, int localeId, List<int> planIds);
        (int storagePoolId, string storagePoolName, bool isDeduplicated)? GetStoragePool(int storagePoolId, string storagePoolName);
    }
}
