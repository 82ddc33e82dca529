/*
 * Builds configuration-policy request messages for creating, setting, listing and deleting
 * policies, and sends each one through CommServRef.HandleMessageAppManager. A nonzero task id from
 * that call is turned into a HandlerException with FAILURE. Set and Get translate a
 * caller-supplied policy type string into a policy type and an application type id before sending.
 * Create forwards a request the caller has already built. On success each method returns the
 * response cast to its expected message type, and the methods share no state beyond the inherited
 * CommServRef.
 */
using System.Data.SqlClient;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public class CVConfigurationPolicies : CVWebHandlerBase
    {
        /// <summary>
        /// Sends the caller's request unchanged. Every call in this class passes false and the
        /// method's own name in the same way, and that name is also used as the HandlerException
        /// source.
        /// </summary>
        public IdaMsg.ConfigurationPolicyResp CreateConfigurationPolicies(int authorId, int localeId, IdaMsg.SetConfigurationPolicyReq request)
        {
            (int taskId, ProcessingInfoBase resp) = CommServRef.HandleMessageAppManager(request,
                                                         false,
                                                         authorId, localeId,
                                                         "CreateConfigurationPolicies");

            IdaMsg.ConfigurationPolicyResp policyResp = resp as IdaMsg.ConfigurationPolicyResp;

            // A nonzero task id means failure. The code and message come from the response's resp
            // block when it exists; otherwise the code stays 0 and a fixed message is used.
            if (taskId != 0)
            {
                int  errorCode    = 0;
                string errorMessage = string.Empty;

                if (policyResp.resp != null)
                {
                    errorMessage = policyResp.resp.errorMessage;
                    errorCode    = policyResp.resp.errorCode;
                }
                else
                    errorMessage = "Set configuration policy request processing failed";

                throw new HandlerException(HandlerError.FAILURE,
                                           errorCode,
                                           errorMessage,
                                           null,
                                           "CreateConfigurationPolicies");
            }

            return policyResp;
        }

        /// <summary>
        /// Wraps the given detail in a new set request that targets the existing policy
        /// configurationId. policyType is compared case-insensitively: "email" gives EMAIL with app
        /// type 137, "windows" gives FILESYSTEM with 33, and "linux" gives FILESYSTEM with 29.
        /// </summary>
        public IdaMsg.ConfigurationPolicyResp SetConfigurationPolicy(int authorId, int localeId, IdaMsg.ConfigurationPolicyDetail request, int configurationId, string policyType = "email")
        {
            IdaMsg.SetConfigurationPolicyReq policyReq = new IdaMsg.SetConfigurationPolicyReq();
            policyReq.policy = new IdaMsg.ConfigurationPolicy();
            policyReq.policy.agentType           = new CvEntitiesMsg.AgentTypeEntity();
            policyReq.policy.agentType.appTypeId = 137;
            policyReq.policy.policyEntity        = new CvEntitiesMsg.ConfigurationPolicyEntity();
            policyReq.policy.policyEntity.policyId = configurationId;
            // These defaults let any unrecognised policyType string still produce a complete
            // request as EMAIL with app type 137. For example, "Linux" matches "linux" ignoring
            // case, so the request becomes FILESYSTEM with 29.
            policyReq.policy.policyType          = IdaMsg.ConfigurationPolicyType.EMAIL;
            
            if (string.Compare(policyType, "email", true) == 0)
            {
                policyReq.policy.policyType           = IdaMsg.ConfigurationPolicyType.EMAIL;
                policyReq.policy.agentType.appTypeId  = 137;
            }
            else if (string.Compare(policyType, "windows", true) == 0)
            {
                policyReq.policy.policyType    = IdaMsg.ConfigurationPolicyType.FILESYSTEM;
                policyReq.policy.agentType.appTypeId = 33;
            }
            else if (string.Compare(policyType, "linux", true) == 0)
            {
                policyReq.policy.policyType    = IdaMsg.ConfigurationPolicyType.FILESYSTEM;
                policyReq.policy.agentType.appTypeId = 29;
            }

            policyReq.policy.detail    = new IdaMsg.ConfigurationPolicyDetail();
            // The caller's detail object becomes the request's detail, replacing the instance
            // created on the line above.
            policyReq.policy.detail    = request;

            (int taskId, ProcessingInfoBase resp) = CommServRef.HandleMessageAppManager(policyReq,
                                                         false,
                                                         authorId, localeId,
                                                         "SetConfigurationPolicy");

            IdaMsg.ConfigurationPolicyResp policyResp = resp as IdaMsg.ConfigurationPolicyResp;

            // Failure handling mirrors CreateConfigurationPolicies, differing only in the source
            // name passed to the exception.
            if (taskId != 0)
            {
                int errorCode = 0;
                string errorMessage = string.Empty;

                if (policyResp.resp != null)
                {
                    errorMessage = policyResp.resp.errorMessage;
                    errorCode = policyResp.resp.errorCode;
                }
                else
                    errorMessage = "Set configuration policy request processing failed";

                throw new HandlerException(HandlerError.FAILURE,
                                           errorCode,
                                           errorMessage,
                                           null,
                                           "SetConfigurationPolicy");
            }

            return policyResp;
        }


        /// <summary>
        /// Fetches one policy or lists many. When configurationId is above 0, the request targets
        /// that id as EMAIL regardless of policyType. When it is 0 or less, it lists at DETAIL
        /// level filtered by "email" or "filesystem"; this method does not recognise "windows" or
        /// "linux".
        /// </summary>
        public IdaMsg.GetConfigurationPolicyResp GetConfigurationPolicies(int authorId, int localeId, int configurationId = 0, string policyType = "email")
        {
            IdaMsg.GetConfigurationPolicyReq policyReq = new IdaMsg.GetConfigurationPolicyReq();
            policyReq.policy = new IdaMsg.ConfigurationPolicy();
            policyReq.policy.agentType           = new CvEntitiesMsg.AgentTypeEntity();
            policyReq.policy.agentType.appTypeId = 137;
            policyReq.propertyLevel               = IdaMsg.ListPropertyLevels.BRIEF;

            if (configurationId > 0)
            {
                policyReq.policy.policyEntity        = new CvEntitiesMsg.ConfigurationPolicyEntity();
                policyReq.policy.policyType          = IdaMsg.ConfigurationPolicyType.EMAIL;
                policyReq.policy.policyEntity.policyId = configurationId;
                // Property levels are combined with a bitwise OR, so the request asks for very
                // detailed properties together with the policy's associations.
                policyReq.propertyLevel               = IdaMsg.ListPropertyLevels.VERYDETAIL | IdaMsg.ListPropertyLevels.POLICY_ASSOCIATIONS;
            }
            else
            {
                policyReq.propertyLevel = IdaMsg.ListPropertyLevels.DETAIL;

                // A policyType other than "email" or "filesystem" leaves policy.policyType
                // unassigned for the list request.
                if (string.Compare(policyType, "email", true) == 0)
                    policyReq.policy.policyType = IdaMsg.ConfigurationPolicyType.EMAIL;
                else if (string.Compare(policyType, "filesystem", true) == 0)
                    policyReq.policy.policyType = IdaMsg.ConfigurationPolicyType.FILESYSTEM;
            }

            (int taskId, ProcessingInfoBase resp) = CommServRef.HandleMessageAppManager(policyReq,
                                                         false,
                                                         authorId, localeId,
                                                         "GetConfigurationPolicies");

            IdaMsg.GetConfigurationPolicyResp policyResp = resp as IdaMsg.GetConfigurationPolicyResp;

            // This method reports the task id itself as the error code with a fixed message, and
            // does not read the response.
            if (taskId != 0)
            {
                  throw new HandlerException(HandlerError.FAILURE,
                                           taskId,
                                           "Get configuration policy request processing failed",
                                           null,
                                           "GetConfigurationPolicies");
            }

            return policyResp;
        }

        /// <summary>
        /// Identifies the policy only by id, with no agent or policy type set, and returns the
        /// untyped response.
        /// </summary>
        public ProcessingInfoBase DeleteConfigurationPolicy(int authorId, int localeId, int configurationId)
        {
            IdaMsg.DeleteConfigurationPolicyReq policyReq = new IdaMsg.DeleteConfigurationPolicyReq();
            policyReq.policyEntity                     = new CvEntitiesMsg.ConfigurationPolicyEntity();
            policyReq.policyEntity.policyId = configurationId;

            (int taskId, ProcessingInfoBase resp) = CommServRef.HandleMessageAppManager(policyReq, 
                                                         false,
                                                         authorId, localeId,
                                                         "DeleteConfigurationPolicy");
            if (taskId != 0)
            {
                // Failure responses here are read as GenericResp. Its errorMessage is used when it
                // is not null, and, as in GetConfigurationPolicies, the task id is reported as the
                // error code.
                IdaMsg.GenericResp genResp = resp as IdaMsg.GenericResp;
                string errorMessage      = string.Empty;

                if (genResp.errorMessage != null)
                {
                    errorMessage = genResp.errorMessage;
                }
                else
                    errorMessage = "Delete configuration policy request processing failed";

                throw new HandlerException(HandlerError.FAILURE,
                                           taskId,
                                           errorMessage,
                                           null,
                                           "DeleteConfigurationPolicy");
            }

            // Reached only when taskId is 0; callers receive the base ProcessingInfoBase and must
            // cast it themselves to read specific fields.
            return resp;
        }
    }
}
