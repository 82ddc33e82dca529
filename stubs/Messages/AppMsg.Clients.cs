// Stand-in for the product's application message library AppMsg (outside code): the client,
// pseudo client, credential validation, software install and machine browse messages the client
// handler uses.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace AppMsg
{
    public class RetireClientRequest : ProcessingInfoBase
    {
        public ClientEntity client { get; set; }
        public List<ClientEntity> clients { get; set; }
    }

    public class RetireClientResponse : ProcessingInfoBase
    {
        public GenericEntityResponse response { get; set; }
    }

    public enum ClientAppType
    {
        ClientAppType_Unknown = 0,
        ClientAppType_PseudoClient = 3
    }

    public class ClientCustomAttribute : ProcessingInfoBase
    {
        public int clientCustomAttributeType { get; set; }
        public string attributeValue { get; set; }
    }

    public class NonNDMPClientProperties : ProcessingInfoBase
    {
        public int osType { get; set; }
    }

    public class TurboNasProperties : ProcessingInfoBase
    {
        private ClientEntity primaryClientValue;
        private int nasHttpPortValue;
        private string httpCifsAddrValue;
        public int osType { get; set; }
        public ClientEntity primaryClient { get => primaryClientValue; set { primaryClientValue = value; isprimaryClientSet = true; } }
        public bool isprimaryClientSet { get; private set; }
        public int nas_http_port { get => nasHttpPortValue; set { nasHttpPortValue = value; isnas_http_portSet = true; } }
        public bool isnas_http_portSet { get; private set; }
        public string http_cifs_addr { get => httpCifsAddrValue; set { httpCifsAddrValue = value; ishttp_cifs_addrSet = true; } }
        public bool ishttp_cifs_addrSet { get; private set; }
    }

    public class IdaInfo : ProcessingInfoBase
    {
        private TurboNasProperties turboNasPropertiesValue;
        public TurboNasProperties turboNasProperties { get => turboNasPropertiesValue; set { turboNasPropertiesValue = value; isturboNasPropertiesSet = true; } }
        public bool isturboNasPropertiesSet { get; private set; }
    }

    public class BackupConfiguration : ProcessingInfoBase
    {
        public List<ClientEntity> backupDataAccessNodes { get; set; }
    }

    public class VirtualServerClientProperties : ProcessingInfoBase
    {
        public VirtualServerInstance virtualServerInstanceInfo { get; set; }
        public List<GenericEntity> appTypes { get; set; }
    }

    public class MemberServer : ProcessingInfoBase
    {
        public GenericEntity client { get; set; }
    }

    public class MemberServers : ProcessingInfoBase
    {
        public List<MemberServer> memberServers { get; set; }
    }

    public class AmazonInstanceInfo : ProcessingInfoBase
    {
        public bool enableAdminAccount { get; set; }
        public int adminInstanceId { get; set; }
        public string accessKey { get; set; }
        public byte[] secretkey { get; set; }
    }

    public class AdminInstanceInfo : ProcessingInfoBase
    {
        public bool enableAdminAccount { get; set; }
        public int adminInstanceId { get; set; }
    }

    public class VirtualServerCredentialInfo : ProcessingInfoBase
    {
        public int credentialId { get; set; }
    }

    public class VMwareVendor : ProcessingInfoBase
    {
        public string vcenterHostName { get; set; }
        public CommonMsg.UserPassword virtualCenter { get; set; }
    }

    public class HyperV : ProcessingInfoBase
    {
        public string serverName { get; set; }
        public CommonMsg.UserPassword credentials { get; set; }
    }

    /// <summary>A vendor block that carries credentials only (OpenStack, Azure, Oracle VM, RHEV).</summary>
    public class VendorCredentials : ProcessingInfoBase
    {
        public CommonMsg.UserPassword credentials { get; set; }
    }

    public class AzureResourceManager : ProcessingInfoBase
    {
        public string subscriptionId { get; set; }
        public string tenantId { get; set; }
        public string serverName { get; set; }
        public CommonMsg.UserPassword credentials { get; set; }
    }

    public class OracleCloud : ProcessingInfoBase
    {
        public string serverName { get; set; }
        public CommonMsg.UserPassword credentials { get; set; }
    }

    public class GoogleCloud : ProcessingInfoBase
    {
        public string serverName { get; set; }
        public string serviceAccountId { get; set; }
        public CommonMsg.UserPassword credentials { get; set; }
    }

    public class OracleCloudInfrastructure : ProcessingInfoBase
    {
        public string tenancyOCId { get; set; }
        public string userOCId { get; set; }
        public string regionName { get; set; }
        public string fingerPrint { get; set; }
        public string privateKeyFileName { get; set; }
        public byte[] privateKeyPassword { get; set; }
    }

    public class AlibabaCloud : ProcessingInfoBase
    {
        public string accessKey { get; set; }
        public byte[] secretkey { get; set; }
    }

    public class RedHatOpenShift : ProcessingInfoBase
    {
        public string serverName { get; set; }
        public CommonMsg.UserPassword credentials { get; set; }
    }

    public class K8s : ProcessingInfoBase
    {
        public string endpointurl { get; set; }
        public string secretName { get; set; }
        public string secretType { get; set; }
        public string secretKey { get; set; }
    }

    public class VirtualServerInstance : ProcessingInfoBase
    {
        public string hypervisorGuid { get; set; }
        public string instancePath { get; set; }
        public int instancePropertiesFlag { get; set; }
        private VirtualServerCredentialInfo virtualServerCredentialinfoValue;
        public CommonMsg.VSVendor vsInstanceType { get; set; }
        public bool skipCredentialValidation { get; set; }
        public MemberServers associatedClients { get; set; }
        public AmazonInstanceInfo amazonInstanceInfo { get; set; }
        public AdminInstanceInfo adminInstanceInfo { get; set; }
        public VirtualServerCredentialInfo virtualServerCredentialinfo { get => virtualServerCredentialinfoValue; set { virtualServerCredentialinfoValue = value; isvirtualServerCredentialinfoSet = true; } }
        public bool isvirtualServerCredentialinfoSet { get; private set; }
        public VMwareVendor vmwareVendor { get; set; }
        public HyperV hyperV { get; set; }
        public VendorCredentials openStack { get; set; }
        public VendorCredentials azure { get; set; }
        public AzureResourceManager azureResourceManager { get; set; }
        public OracleCloud oracleCloud { get; set; }
        public VendorCredentials oracleVMInfo { get; set; }
        public GoogleCloud googleCloud { get; set; }
        public OracleCloudInfrastructure oracleCloudInfrastructure { get; set; }
        public AlibabaCloud alibabaCloud { get; set; }
        public VendorCredentials rhevInfo { get; set; }
        public RedHatOpenShift redHatOpenShift { get; set; }
        public K8s k8s { get; set; }
    }

    public class ValidateVSCredentialsReq : ProcessingInfoBase
    {
        public CommonMsg.VSVendor vsInstanceType { get; set; }
        public string serverName { get; set; }
        public CommonMsg.UserPassword userPassword { get; set; }
        public ClientEntity proxyClientEntity { get; set; }
    }

    public class ValidateSQLCloudCredentialsReq : ProcessingInfoBase
    {
        public CommonMsg.VSVendor vsInstanceType { get; set; }
        public string serverName { get; set; }
        public CommonMsg.UserPassword userPassword { get; set; }
        public ClientEntity proxyClientEntity { get; set; }
    }

    public class AmazonStorageCredInfo : ProcessingInfoBase
    {
        private string roleARNValue;
        public string roleARN { get => roleARNValue; set { roleARNValue = value; isroleARNSet = true; } }
        public bool isroleARNSet { get; private set; }
    }

    public class CloudCredentialInfo : ProcessingInfoBase
    {
        public AmazonStorageCredInfo amazonStorageCredInfo { get; set; }
    }

    public class AdditionalCredInfo : ProcessingInfoBase
    {
        public CloudCredentialInfo cloudCredentialInfo { get; set; }
    }

    public class InstanceInformation : ProcessingInfoBase
    {
        public VirtualServerInstance virtualServerInstance { get; set; }
        public int appType { get; set; }
    }

    public class GetInstancePropertiesRequest : ProcessingInfoBase
    {
        public Associations association { get; set; }
        public ListOptions filterOptions { get; set; }
    }

    public class GetInstancePropertiesResponse : ProcessingInfoBase
    {
        public List<GenericEntityResponse> errors { get; set; }
        public List<InstanceInformation> instanceProperties { get; set; }
    }

    // Client lists

    public enum InfrastructureMachineFilter
    {
        none = 0,
        true_filter = 1,
        false_filter = 2
    }

    public enum InstallOperationType
    {
        INSTALL_UNKNOWN = 0,
        vsi = 1,
        spLaptop = 2
    }

    public enum EpicClientFilter
    {
        allClients = 0,
        epicClients = 1
    }

    public class IdaListEntry : ProcessingInfoBase
    {
        public IDAEntity idaEntity { get; set; }
    }

    public class ClientProps : ProcessingInfoBase
    {
        public bool isInfrastructure { get; set; }
        public string supportedInstallType { get; set; }
    }

    public class GetClientPropertiesRequest : ProcessingInfoBase
    {
        public Associations association { get; set; }
        public ListOptions filterOptions { get; set; }
    }

    public class GetServerListReq : ProcessingInfoBase
    {
    }

    public class GetServerListResp : ProcessingInfoBase
    {
        public List<ClientGroupEntity> groups { get; set; }
    }

    public class GetClientGroupQuotaResp : ProcessingInfoBase
    {
        public long ConsumedQuota { get; set; }
    }

    public class AppGetADClientsResp : ProcessingInfoBase
    {
        public List<ClientEntity> clients { get; set; }
    }

    public class GetAzureADMemberServersResponse : ProcessingInfoBase
    {
        public List<ClientEntity> memberServers { get; set; }
    }

    public class ArchViewCloudSnapsReq : ProcessingInfoBase
    {
        public ClientEntity client { get; set; }
        public int instanceId { get; set; }
    }

    public class CloudSnap : ProcessingInfoBase
    {
        public string snapName { get; set; }
        public long creationTime { get; set; }
    }

    public class ArchViewCloudSnapsResp : ProcessingInfoBase
    {
        public List<CloudSnap> snapshots { get; set; }
    }

    // Software install

    public class Package : ProcessingInfoBase
    {
        public int packageId { get; set; }
        public string packageName { get; set; }
    }

    public class AddSoftwarePackageRequest : ProcessingInfoBase
    {
        private uint sshPortNumberValue;
        private bool rebootClientValue;
        public List<ClientEntity> clients { get; set; }
        public PseudoClientsInfo clientInfo { get; set; }
        public List<Package> packages { get; set; }
        public uint sshPortNumber { get => sshPortNumberValue; set { sshPortNumberValue = value; issshPortNumberSet = true; } }
        public bool issshPortNumberSet { get; private set; }
        public bool rebootClient { get => rebootClientValue; set { rebootClientValue = value; isrebootClientSet = true; } }
        public bool isrebootClientSet { get; private set; }
        public string installDirectory { get; set; }
        public bool notifyUserOnJobCompletion { get; set; }
        public CommonMsg.UserPassword userPassword { get; set; }
    }

    public class AddSoftwarePackageResponse : ProcessingInfoBase
    {
        public GenericEntityResponse response { get; set; }
        public long jobId { get; set; }
        public int taskId { get; set; }
    }

    public class Client : ProcessingInfoBase
    {
        public int cvdPort { get; set; }
        public string installDirectory { get; set; }
    }

    public class ClientInfo : ProcessingInfoBase
    {
        public Client client { get; set; }
    }

    // Machine browse

    public class CassandraNode : ProcessingInfoBase
    {
        private string ipAddressValue;
        public string ipAddress { get => ipAddressValue; set { ipAddressValue = value; isipAddressSet = true; } }
        public bool isipAddressSet { get; private set; }
        public ClientEntity clientNode { get; set; }
    }

    public class CassandraItem : ProcessingInfoBase
    {
        public List<CassandraNode> nodes { get; set; }
    }

    public class MachineBrowseItem : ProcessingInfoBase
    {
        public string name { get; set; }
        public CassandraItem cassandraItem { get; set; }
    }

    public class MachineBrowseReq : ProcessingInfoBase
    {
        public ClientEntity clientEntity { get; set; }
        public string path { get; set; }
    }

    public class MachineBrowseResp : ProcessingInfoBase
    {
        public List<MachineBrowseItem> browseItems { get; set; }
    }

    public class GetClientsForIPAddressRequest : ProcessingInfoBase
    {
        public List<string> ipAddress { get; set; }
    }

    public class GetClientsForIPAddressResponse : ProcessingInfoBase
    {
        public List<ClientEntity> clients { get; set; }
    }

    /// <summary>Sets or removes the plan of subclients after a snap array mapping.</summary>
    public class UpdateSubclientsPlanAssociationReq : ProcessingInfoBase
    {
        public int planId { get; set; }
        public bool removePlan { get; set; }
        public List<SubClientEntity> subclients { get; set; }
    }

    public class UpdatePseudoClientRequest : ProcessingInfoBase
    {
        public ClientEntity entity { get; set; }
        public PseudoClientsInfo clientInfo { get; set; }
    }
}
