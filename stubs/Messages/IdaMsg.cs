// Stand-in for the product's agent message library IdaMsg (outside code): the types and members
// the handlers use.
using System;
using System.Collections.Generic;
using CvEntitiesMsg;

namespace IdaMsg
{
    public class GenericResp : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public enum ConfigurationPolicyType
    {
        EMAIL = 1,
        FILESYSTEM = 2
    }

    [Flags]
    public enum ListPropertyLevels
    {
        BRIEF = 1,
        DETAIL = 2,
        VERYDETAIL = 4,
        POLICY_ASSOCIATIONS = 8
    }

    public class ConfigurationPolicyDetail : ProcessingInfoBase
    {
    }

    public class ConfigurationPolicy : ProcessingInfoBase
    {
        public AgentTypeEntity agentType { get; set; }
        public ConfigurationPolicyEntity policyEntity { get; set; }
        public ConfigurationPolicyType policyType { get; set; }
        public ConfigurationPolicyDetail detail { get; set; }
    }

    public class SetConfigurationPolicyReq : ProcessingInfoBase
    {
        public ConfigurationPolicy policy { get; set; }
    }

    public class ConfigurationPolicyResp : ProcessingInfoBase
    {
        public GenericResp resp { get; set; }
        public ConfigurationPolicy policy { get; set; }
    }

    public class GetConfigurationPolicyReq : ProcessingInfoBase
    {
        public ConfigurationPolicy policy { get; set; }
        public ListPropertyLevels propertyLevel { get; set; }
    }

    public class GetConfigurationPolicyResp : ProcessingInfoBase
    {
        public List<ConfigurationPolicy> policies { get; set; }
    }

    public class DeleteConfigurationPolicyReq : ProcessingInfoBase
    {
        public ConfigurationPolicyEntity policyEntity { get; set; }
    }
}
