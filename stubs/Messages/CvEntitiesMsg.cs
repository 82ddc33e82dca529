// Stand-in for the product's entity message library CvEntitiesMsg (outside code): the types and
// members the handlers use.
using System.Collections.Generic;

namespace CvEntitiesMsg
{
    public class UserEntity : ProcessingInfoBase
    {
        public int userId { get; set; }
        public string userName { get; set; }
        public string userGUID { get; set; }
    }

    public class LocaleEntity : ProcessingInfoBase
    {
        public int localeId { get; set; }
        public int LCID { get; set; }
        public string locale { get; set; }
        public string localeName { get; set; }
        public string language { get; set; }
        public string country { get; set; }
        public string displayString { get; set; }
    }

    public class GenericEntity : ProcessingInfoBase
    {
        public int instanceId { get; set; }
        public int subclientId { get; set; }
        public string clientName { get; set; }
    }

    public class ClientEntity : ProcessingInfoBase
    {
        public int clientId { get; set; }
        public string clientName { get; set; }
    }

    public class ClientGroupEntity : ProcessingInfoBase
    {
        public int clientGroupId { get; set; }
        public string clientGroupName { get; set; }
    }

    public class AgentTypeEntity : ProcessingInfoBase
    {
        public int appTypeId { get; set; }
    }

    public class DistributedStorageEntity : ProcessingInfoBase
    {
        public int distributedStorageId { get; set; }
        public string distributedStorageName { get; set; }
    }

    public class DataMaskingPolicyEntity : ProcessingInfoBase
    {
        public int policyId { get; set; }
        public string policyName { get; set; }
    }

    public class ConfigurationPolicyEntity : ProcessingInfoBase
    {
        public int policyId { get; set; }
        public string policyName { get; set; }
    }
}
