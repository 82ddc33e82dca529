// Stand-in for the product's common message library CommonMsg (outside code): credentials and
// hypervisor vendors.
namespace CommonMsg
{
    public class UserPassword : ProcessingInfoBase
    {
        public string userName { get; set; }
        public byte[] password { get; set; }
        public string domainName { get; set; }
        public int passwordEncryptionType { get; set; }
    }

    /// <summary>Values of a password's encryption type.</summary>
    public static class PasswordEncryptionTypes
    {
        public const int PELVEVEL_ENCRYPTION = 5;
    }

    /// <summary>Hypervisor and cloud vendors; the names used for one vendor share its value.</summary>
    public enum VSVendor
    {
        NONE = 0,
        VCENTER = 1, VS_VMWare = 1, VMWARE = 1,
        MSVS = 2, VS_HyperV = 2, HYPERV = 2,
        Amazon = 4, VS_AMAZON = 4,
        Azure = 7, VSAzure = 7,
        Redhat = 8,
        Nutanix = 9,
        OracleVM = 10, ORACLE_VM = 10,
        Openstack = 12,
        AzureResourceManager = 13,
        OracleCloud = 15,
        GOOGLECLOUD = 16, VS_GOOGLE_CLOUD = 16,
        AzureStack = 17, VS_AZURE_STACK_PROXY = 17,
        vSphere = 19,
        OracleCloudInfrastructure = 20,
        AlibabaCloud = 21,
        RedHatOpenShift = 22,
        K8S = 23
    }
}
