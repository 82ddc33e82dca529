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
        public EntityType _type_ { get; set; }
        public string newName { get; set; }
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

    public enum EntityType
    {
        CLIENT_ENTITY__ = 3, CLIENT_ENTITY = 3, ENT_CLIENT = 3, OptivanType_client = 3, ENTITY_CLIENT = 3, Client = 3, CLIENT = 3, CLIENTNAME = 3, HypervisorType = 3,
        ENTITY_INSTANCE = 5,
        agentEntity = 4, TYPE_AGENT = 4,
        ENTITY_SUBCLIENT = 7, TYPE_SUBCLIENT = 7,
        TYPE_SCHEDULE = 9,
        ENTITY_USER = 13, USER = 13,
        TYPE_STORAGEPOLICY = 17,
        ClientGroup = 28, CLIENTGROUPNAME = 28,
        TYPE_SCHEDULE_POLICY = 35,
        TYPE_RESOURCEPOOL = 90,
        TYPE_CONFIG_POLICY_SCHEDULE = 104,
        COMMCELL = 124,
        StorageRules = 158, StoreRule = 158,
        OptivanType_optaWorkDone = 159,
        COMPANY_ENTITY__ = 189
    }

    public class GenericEntity : ProcessingInfoBase
    {
        public int clientGroupId { get; set; }
        public string hostName { get; set; }
        public string instanceName { get; set; }
        public string subclientName { get; set; }
        public int srmReportSet { get; set; }
        public int srmReportType { get; set; }
        public bool clientSidePackage { get; set; }
        public bool consumeLicense { get; set; }
        public int instanceId { get; set; }
        public int clientId { get; set; }
        public EntityType _type_ { get; set; }
        public int subclientId { get; set; }
        public int userId { get; set; }
        public uint entityType { get; set; }
        public int entityId { get; set; }
        public string clientName { get; set; }
        public string displayName { get; set; }
        public int appGroupId { get; set; }
        public int applicationId { get; set; }
        public int commCellId { get; set; }
    }

    public class ProviderEntity : ProcessingInfoBase
    {
        public int providerId { get; set; }
    }

    public class CommCellEntity : ProcessingInfoBase
    {
        public int commCellId { get; set; }
        public string commCellName { get; set; }
        public EntityType _type_ { get; set; }
    }

    public class ClientEntity : ProcessingInfoBase
    {
        private string hostNameValue;
        private int clientIdValue;
        private string clientNameValue;
        public int clientId { get => clientIdValue; set { clientIdValue = value; isclientIdSet = true; } }
        public bool isclientIdSet { get; private set; }
        public string clientName { get => clientNameValue; set { clientNameValue = value; isclientNameSet = true; } }
        public bool isclientNameSet { get; private set; }
        public string displayName { get; set; }
        public string hostName { get => hostNameValue; set { hostNameValue = value; ishostNameSet = true; } }
        public bool ishostNameSet { get; private set; }
        /// <summary>The client's agents, as client lists carry them.</summary>
        public List<AppMsg.IdaListEntry> idaList { get; set; }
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
