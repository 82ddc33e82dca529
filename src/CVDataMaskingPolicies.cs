#region

using System.Data.Common;
using GALLANIX.WebServer.Services;

#endregion

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Each method forwards a data masking request through ProcessMessage and casts the reply with
    /// as, so a reply of another type comes back as null rather than throwing.
    /// </summary>
    public class CVDataMaskingPolicies : CVWebHandlerBase
    {
        /// <summary>
        /// Performs the data masking policy operation request
        /// </summary>
        /// <param name="request">Data masking policy operation request</param>
        /// <param name="userId">Logged in user id</param>
        /// <param name="localeId">Local Id</param>
        /// <returns>Generic response message</returns>
        public AppMsg.GenericResp DataMaskingPolicyOp(AppMsg.DataMaskingPolicyOpReq request, int userId, int localeId)
        {
            return ProcessMessage(request, true, userId, localeId, "DataMaskingPolicyOp", 9) as AppMsg.GenericResp;
        }

        /// <summary>
        /// Gets all the data masking policies for all the instances in CommServe
        /// </summary>
        /// <param name="userId">Logged in user id</param>
        /// <param name="localeId">Local Id</param>
        /// <returns>Response containing all the data masking policies in the CommServe</returns>
        public AppMsg.GetDataMaskingPoliciesResponse GetDataMaskingPolicies(int userId, int localeId)
        {
            // Zero is passed for every id the caller does not filter on; here both the instance id
            // and the policy id are zero.
            return GetDataMaskingPolicyDetails(0, 0, userId, localeId);
        }

        /// <summary>
        /// Gets all data masking policies for the specific instance in CommServe
        /// </summary>
        /// <param name="instanceId">Instance id</param>
        /// <param name="userId">Logged in user id</param>
        /// <param name="localeId">Local Id</param>
        /// <returns>Response containing data masking policies for the specific instance in CommServe</returns>
        public AppMsg.GetDataMaskingPoliciesResponse GetDataMaskingPoliciesByInstance(int instanceId, int userId, int localeId)
        {
            return GetDataMaskingPolicyDetails(instanceId, 0, userId, localeId);
        }

        /// <summary>
        /// Gets the details of a specific policy
        /// </summary>
        /// <param name="policyId">Policy id</param>
        /// <param name="userId">Logged in user id</param>
        /// <param name="localeId">Local Id</param>
        /// <returns>Response containing the details of a specific policy</returns>
        public AppMsg.GetDataMaskingPoliciesResponse GetDataMaskingPolicyDetails(int policyId, int userId, int localeId)
        {
            // This three-int overload takes the policy id first, while
            // GetDataMaskingPoliciesByInstance takes the instance id first, so mixing up the two
            // calls puts the id in the wrong field.
            return GetDataMaskingPolicyDetails(0, policyId, userId, localeId);
        }

        /// <summary>
        /// Gets the details of the specific policy for the specific instance
        /// </summary>
        /// <param name="instanceId">Instance id</param>
        /// <param name="policyId">Policy id</param>
        /// <param name="userId">Logged in user id</param>
        /// <param name="localeId">Local Id</param>
        /// <returns>Response containing the details of the specific policy for the specific instance</returns>
        public AppMsg.GetDataMaskingPoliciesResponse GetDataMaskingPolicyDetails(int instanceId, int policyId, int userId, int localeId)
        {
            // The association and the policy objects are always created, so the request carries
            // both ids even when one or both are zero.
            var request = new AppMsg.GetDataMaskingPoliciesReq();
            request.association = new CvEntitiesMsg.GenericEntity();
            request.association.instanceId = instanceId;
            request.policy = new CvEntitiesMsg.DataMaskingPolicyEntity();
            request.policy.policyId = policyId;
            return ProcessMessage(request, true, userId, localeId, "GetDataMaskingPolicyDetails", 34) as AppMsg.GetDataMaskingPoliciesResponse;
        }
    }
}
