// Stand-in for the product's entity message library CvEntitiesMsg (outside code): the entities of
// the VM management handler (replication groups, virtual apps, VM content, instances).
using System.Collections.Generic;

namespace CvEntitiesMsg
{
    public class ReplicationGroupEntity : ProcessingInfoBase
    {
        public int replicationGroupId { get; set; }
        public string replicationGroupName { get; set; }
    }

    public class VirtualAppEntity : ProcessingInfoBase
    {
        public int vAppId { get; set; }
        public string vAppName { get; set; }
    }

    public class EntityFlags : ProcessingInfoBase
    {
        public bool isDeconfigured { get; set; }
    }

    public class InstanceEntity : ProcessingInfoBase
    {
        public int clientId { get; set; }
        public int instanceId { get; set; }
        public string instanceName { get; set; }
        public EntityFlags flags { get; set; }
    }

    public class BackupSetEntity : ProcessingInfoBase
    {
        public int clientId { get; set; }
        public int applicationId { get; set; }
        public int instanceId { get; set; }
        public int backupsetId { get; set; }
    }

    public class CredentialEntity : ProcessingInfoBase
    {
        public int credentialId { get; set; }
        public string credentialName { get; set; }
    }

    public class ProcessingInstructionInfo : ProcessingInfoBase
    {
        public UserEntity user { get; set; }
        public LocaleEntity locale { get; set; }
    }

    /// <summary>A node of a VM group's content or filter tree.</summary>
    public class VMSubClientEntity : ProcessingInfoBase
    {
        public string name { get; set; }
        public string displayName { get; set; }
        public VirtualServerMsg.VSObjType type { get; set; }
        public bool allOrAnyChildren { get; set; }
        public bool equalsOrNotEquals { get; set; }
        public List<VMSubClientEntity> children { get; set; }
    }

    /// <summary>Status flags of a plan.</summary>
    public enum PlanStatus
    {
        NONE = 0,
        REPLICATION_GROUP = 8
    }

    /// <summary>Server types of a virtualization pseudo client.</summary>
    public enum VM_SERVER_TYPE
    {
        ESX = 1,
        VSSVC = 2,
        MICRICA = 3,
        OPENSTACK = 4,
        AZURE_ARM = 5,
        AZURE_RM = 6,
        ORACLE_VM = 7,
        AWS = 8
    }

    public enum MACHINE_BROWSE_FILE_TYPE
    {
        FILE_TYPE_FILE = 1,
        FILE_TYPE_DIR = 2
    }
}
