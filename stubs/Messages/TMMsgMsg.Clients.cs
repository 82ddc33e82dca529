// Stand-in for the product's task message library TMMsgMsg (outside code): the schedule
// operations and the software install task the client handler sends.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace TMMsgMsg
{
    public enum TaskOpType
    {
        DELETE = 2,
        CV_TaskOp_Enable = 3, ENABLE_TASK = 3,
        CV_TaskOp_Disable = 4, DISABLE_TASK = 4
    }

    public class OperationEntity : ProcessingInfoBase
    {
        public List<GenericEntity> associations { get; set; }
    }

    public class TaskOperationReq : ProcessingInfoBase
    {
        private List<CvEntitiesMsg.TaskEntity> taskEntitiesValue;
        public List<CvEntitiesMsg.TaskEntity> taskEntities { get => taskEntitiesValue; set { taskEntitiesValue = value; istaskEntitiesSet = true; } }
        public bool istaskEntitiesSet { get; private set; }
        public List<OperationEntity> operationEntities { get; set; }
        public TaskOpType opType { get; set; }
    }

    public enum TaskType
    {
        RESTORE = 8,
        IMMEDIATE = 1, IMMEDIATE_TASK = 1,
        ADMIN_TASK = 5
    }

    public enum InitFromType
    {
        GUI_CLIENT = 2,
        COMMANDLINE_INITFROM_TYPE = 3,
        OTHERS_INITFROM_TYPE = 4,
        INIT_FROM_COMMSERV = 1
    }

    public enum SubTaskType
    {
        IMMEDIATE_TASK = 1,
        RESTORE = 3,
        ADMIN = 4
    }

    public enum TaskOperationType
    {
        DR_ORCHESTRATION_OPERATION = 4047,
        DATA_REPLICATION_GROUP = 4048,
        BACKUP_OPERATION_TYPE = 2, BACKUP_TASK = 2,
        SNAPSHOT_OPERATION_TYPE = 4,
        eCVModeSetup = 4020
    }

    public enum ClientDiscoveryType
    {
        DISCOVERY_NONE = 0
    }

    public enum RequestType
    {
        AUTO_DOWNLOAD_INSTALL = 4
    }

    public enum SIMOperationType
    {
        OPERATION_ADD_PACKAGE = 2
    }

    public enum PackageDelivery
    {
        Package_Delivery_OPtion_Bits = 0
    }

    public enum GlobalFilter
    {
        CV_GLOBAL_SYSTEM_STATE_ONLY = 0
    }

    public class TaskFlags : ProcessingInfoBase
    {
        public bool disabled { get; set; }
    }

    public class Task : CvEntitiesMsg.TaskEntity
    {
    }

    public class SubTask : ProcessingInfoBase
    {
        public string subTaskName { get; set; }
        private int _subTaskId;

        public int subTaskId { get => _subTaskId; set { _subTaskId = value; issubTaskIdSet = true; } }
        public bool issubTaskIdSet { get; private set; }
        public SubTaskType subTaskType { get; set; }
        public TaskOperationType operationType { get; set; }
    }

    public class CommonOption : ProcessingInfoBase
    {
        public bool notifyUserOnJobCompletion { get; set; }
        public AutomaticSchedulePattern automaticSchedulePattern { get; set; }
    }

    public class UpdateOption : ProcessingInfoBase
    {
        public bool rebootClient { get; set; }
    }

    public class ClientInfo : ProcessingInfoBase
    {
        public GenericEntity clientEntity { get; set; }
    }

    public class PackageInformation : ProcessingInfoBase
    {
        public string osType { get; set; }
        public int ComponentId { get; set; }
    }

    public class CommonInfoForComponents : ProcessingInfoBase
    {
        public GlobalFilter globalFilters { get; set; }
    }

    public class FileSystem : ProcessingInfoBase
    {
        public bool configureForLaptopBackups { get; set; }
    }

    public class Components : ProcessingInfoBase
    {
        public CommonInfoForComponents commonInfo { get; set; }
        public FileSystem fileSystem { get; set; }
        public List<PackageInformation> componentInfo { get; set; }
    }

    public class ClientsComposition : ProcessingInfoBase
    {
        public bool overrideSoftwareCache { get; set; }
        public PackageDelivery packageDeliveryOption { get; set; }
        public AppMsg.ClientInfo clientInfo { get; set; }
        public Components components { get; set; }
    }

    public class FirewallInstall : ProcessingInfoBase
    {
        public bool enableFirewallConfig { get; set; }
        public int firewallConnectionType { get; set; }
        public int portNumber { get; set; }
    }

    public class InstallerFlags : ProcessingInfoBase
    {
        public bool install32Base { get; set; }
        public bool allowMultipleInstances { get; set; }
        public bool disableOSFirewall { get; set; }
        public bool addToFirewallExclusion { get; set; }
        public bool forceReboot { get; set; }
        public bool killBrowserProcesses { get; set; }
        public bool ignoreJobsRunning { get; set; }
        public bool stopOracleServices { get; set; }
        public bool skipClientsOfCS { get; set; }
        public bool restoreOnlyAgents { get; set; }
        public bool overrideClientInfo { get; set; }
        public FirewallInstall firewallInstall { get; set; }
    }

    public class ClientSetup : ProcessingInfoBase
    {
        public bool RemoteClient { get; set; }
        public RequestType requestType { get; set; }
        public SIMOperationType Operationtype { get; set; }
        public UserEntity User { get; set; }
        public List<ClientsComposition> clientComposition { get; set; }
        public InstallerFlags installFlags { get; set; }
    }

    public class ClientInstallOption : ProcessingInfoBase
    {
        public ClientDiscoveryType discoveryType { get; set; }
        public bool reuseADCredentials { get; set; }
        public string sshPortNumber { get; set; }
        public List<ClientInfo> clientDetails { get; set; }
        public ClientSetup installerOption { get; set; }
        public CommonMsg.UserPassword clientAuthForJob { get; set; }
    }

    public class AdminOption : ProcessingInfoBase
    {
        public DROrchestrationOption drOrchestrationOption { get; set; }
        public BlockLevelOperation blockOperation { get; set; }
        public UpdateOption updateOption { get; set; }
        public ClientInstallOption clientInstallOption { get; set; }
    }

    public class JobOption : ProcessingInfoBase
    {
        public RestoreOptions restoreOptions { get; set; }
        public List<VMBrowsePathNode> vmBrowsePathNodes { get; set; }
        public CommonOption commonOpts { get; set; }
        public AdminOption adminOpts { get; set; }
        public BackupOpts backupOpts { get; set; }
    }

    public class SubTaskInfo : ProcessingInfoBase
    {
        public TModifyOperationType subTaskOperation { get; set; }
        public SubTask subTask { get; set; }
        public Pattern pattern { get; set; }
        public JobOption options { get; set; }
    }
}
