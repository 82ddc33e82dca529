// Stand-in for the product's virtual server message library VirtualServerMsg (outside code): the
// hypervisor inventory browse the VM management handler sends.
using System.Collections.Generic;

namespace VirtualServerMsg
{
    /// <summary>Kinds of objects in a hypervisor's inventory.</summary>
    public enum VSObjType
    {
        VS_OBJECT_TYPE_NONE = 0,
        VS_OBJECT_TYPE_DATACENTER = 1,
        VS_OBJECT_TYPE_HOST = 2,
        VS_OBJECT_TYPE_CLUSTER = 3,
        VS_OBJECT_TYPE_FOLDER = 4,
        VS_OBJECT_TYPE_VM = 5,
        VS_OBJECT_TYPE_DATASTORE = 6,
        VS_OBJECT_TYPE_ORGANIZATION = 7,
        VS_OBJECT_TYPE_VDC = 8,
        VS_OBJECT_TYPE_VAPP = 9
    }

    /// <summary>Instance types of the virtualization agent.</summary>
    public enum VirtualizationInstanceType
    {
        Hyper_VInstance = 2
    }

    public class AppId : ProcessingInfoBase
    {
        public int clientId { get; set; }
        public int apptypeId { get; set; }
        public int instanceId { get; set; }
    }

    public class VMInventoryInfo : ProcessingInfoBase
    {
        public VSObjType type { get; set; }
        public string name { get; set; }
        public string strGUID { get; set; }
        public List<VMInventoryInfo> inventoryInfo { get; set; }
    }

    public class GetBrowseInventoryReq : ProcessingInfoBase
    {
        public AppId appId { get; set; }
        public VMInventoryInfo InventoryInfo { get; set; }
        public CommonMsg.UserPassword userPassword { get; set; }
        public string browsePath { get; set; }
        public string serverName { get; set; }
    }

    public class BrowseInventory : ProcessingInfoBase
    {
        public List<VMInventoryInfo> inventoryInfo { get; set; }
    }
}
