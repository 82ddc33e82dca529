namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// The plan's primary storage: the storage policy the plan backs up to.
    /// </summary>
    internal class PlanEntity_Storage_Primary
    {
        /// <summary>
        /// True when the request names the primary storage policy, by id or by the name of one to
        /// be made.
        /// </summary>
        public bool CheckDefinition(ApiMsg.UpdatePlanReq update, ApiMsg.PlanInfo plan)
        {
            var storagePolicy = update?.storage?.storagePolicy;
            return storagePolicy != null && (storagePolicy.storagePolicyId > 0 || !string.IsNullOrEmpty(storagePolicy.storagePolicyName));
        }
    }
}
