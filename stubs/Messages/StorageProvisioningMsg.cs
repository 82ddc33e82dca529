// Stand-in for the product's storage provisioning message library StorageProvisioningMsg (outside
// code): the vendor and volume lists of the VM management handler.
using System.Collections.Generic;

namespace StorageProvisioningMsg
{
    public class MMSProvLUNInfo : ProcessingInfoBase
    {
        public CvEntitiesMsg.UserEntity user { get; set; }
        public string vendorName { get; set; }
        public int vendorId { get; set; }
    }

    public class MMSProvInfo : ProcessingInfoBase
    {
        public List<MMSProvLUNInfo> lunList { get; set; }
    }

    public class MMSProvReserve : ProcessingInfoBase
    {
        public int reserveInt { get; set; }
    }

    public class MMSProvVolume : ProcessingInfoBase
    {
        public string volumeName { get; set; }
        public long sizeInMB { get; set; }
    }

    public class MMSProvStoragePoolInfo : ProcessingInfoBase
    {
        public MMSProvReserve reserve { get; set; }
        public List<MMSProvVolume> volumes { get; set; }
    }
}
