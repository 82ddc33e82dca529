/*
 * Sends one create or delete request for a plan's storage policy to the CommServe through
 * ProcessMessage and reports the outcome as a bool. A failure is logged with the plan id in
 * brackets. It is also appended to the caller's errors list as a PlanComponentError: always for
 * creation, and for deletion only when reportError is set. Creation writes the new id and the
 * final name back into the caller's sp, so those fields hold the created policy only after a true
 * return.
 */
using System.Collections.Generic;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// Makes and removes the storage policies a plan creates for itself on the CommServe.
    /// </summary>
    internal class StoragePolicyHelper : CVWebHandlerBase
    {
        /// <summary>
        /// Creates the storage policy sp describes, with its copies; its new id is written into
        /// sp.storagePolicy. A refusal is added to errors.
        /// </summary>
        public bool CreateStoragePolicy(ApiMsg.PlanInfo plan, AppMsg.StoragePolicyInfoResp sp, Entity.OperationFlag options, List<ApiMsg.PlanComponentError> errors, ApiMsg.PlanEntities planEntity, int userId, int localeId)
        {
            int planId = plan.summary.plan.planId;
            // Null when sp or its storagePolicy is null; such a missing or empty name stops here
            // with INVALID_ENTITY_ID before any request is sent.
            string name = sp?.storagePolicy?.storagePolicyName;
            if (string.IsNullOrEmpty(name))
            {
                errors.Add(new ApiMsg.PlanComponentError().Set(planEntity, CvEntitiesMsg.EntityType.TYPE_STORAGEPOLICY, PlanEntityImpl.INVALID_ENTITY_ID, "Storage policy name is missing."));
                return false;
            }
            if ((options & Entity.OperationFlag.PrependEntityNamesWithPlanName) != 0)
            {
                // Plain concatenation with no separator: plan "Gold" and name "_SP" give
                // "Gold_SP", which is also the name written back into sp on success.
                name = $"{plan.summary.plan.planName}{name}";
            }
            var request = new AppMsg.CreateStoragePolicyReq
            {
                storagePolicyName = name,
                copy = sp.copy,
                description = PlanUtil.GetEntityDescription(plan, CvEntitiesMsg.EntityType.TYPE_STORAGEPOLICY, 0, localeId)
            };
            var response = ProcessMessage<AppMsg.CreateStoragePolicyResp>(request, false, userId, localeId, nameof(CreateStoragePolicy));
            // Three ways to fail: no response, a nonzero error code, or no positive id, so a
            // response without an error but with id 0 still counts as a refusal.
            if (response == null || (response.error?.errorCode ?? 0) != 0 || (response.storagePolicy?.storagePolicyId ?? 0) <= 0)
            {
                Logger.Write(Severity.Error, $"[{planId}]: storage policy {name} creation failed: [{response?.error?.errorCode}:{response?.error?.errorMessage}].", nameof(CreateStoragePolicy));
                // With no response, the error carries INVALID_ENTITY_ID and the generic plan
                // message in place of the CommServe's code and text.
                errors.Add(new ApiMsg.PlanComponentError().Set(planEntity, CvEntitiesMsg.EntityType.TYPE_STORAGEPOLICY, response?.error?.errorCode ?? PlanEntityImpl.INVALID_ENTITY_ID, response?.error?.errorMessage ?? PlanEntityImpl.PLAN_ERROR_GENERIC));
                return false;
            }
            // sp.storagePolicy is known non-null here, since the name check above read its name
            // through it.
            sp.storagePolicy.storagePolicyId = response.storagePolicy.storagePolicyId;
            sp.storagePolicy.storagePolicyName = name;
            Logger.Write(Severity.Info, $"[{planId}]: storage policy {name} created with id {sp.storagePolicy.storagePolicyId}.", nameof(CreateStoragePolicy));
            return true;
        }

        /// <summary>
        /// Deletes a storage policy the plan made. With reportError, a refusal is added to errors.
        /// </summary>
        public bool DeleteStoragePolicy(ApiMsg.PlanInfo plan, int storagePolicyId, List<ApiMsg.PlanComponentError> errors, bool reportError, int userId, int localeId)
        {
            var response = ProcessMessage<AppMsg.DeleteStoragePolicyResp>(new AppMsg.DeleteStoragePolicyReq
            {
                storagePolicy = new CvEntitiesMsg.StoragePolicyEntity { storagePolicyId = storagePolicyId }
            }, false, userId, localeId, nameof(DeleteStoragePolicy));
            // A missing response counts as INVALID_ENTITY_ID, while a response without an error
            // element counts as success.
            int errorCode = response == null ? PlanEntityImpl.INVALID_ENTITY_ID : response.error?.errorCode ?? 0;
            if (errorCode != 0)
            {
                Logger.Write(Severity.Error, $"[{plan.summary.plan.planId}]: storage policy {storagePolicyId} deletion failed: [{errorCode}:{response?.error?.errorMessage}].", nameof(DeleteStoragePolicy));
                if (reportError)
                {
                    // Filed under StorageRules with whatever code was found above, so a null
                    // response reports INVALID_ENTITY_ID.
                    errors.Add(new ApiMsg.PlanComponentError().Set(ApiMsg.PlanEntities.StorageRules, CvEntitiesMsg.EntityType.TYPE_STORAGEPOLICY, errorCode, response?.error?.errorMessage ?? PlanEntityImpl.PLAN_ERROR_GENERIC));
                }
                return false;
            }
            return true;
        }
    }
}
