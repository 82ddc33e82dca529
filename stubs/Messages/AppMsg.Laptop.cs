// Stand-in for the product's application message library AppMsg (outside code): the laptop and
// device list requests and responses.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace AppMsg
{
    public class LapTopClientFilter : ProcessingInfoBase
    {
        public bool refreshCloudBackupInfo { get; set; }
        public bool getMailBoxClients { get; set; }
        public bool getAllProperties { get; set; }
    }

    public class LapTopClientListReq : ProcessingInfoBase
    {
        public UserEntity user { get; set; }
        public ClientEntity client { get; set; }
        public LapTopClientFilter filter { get; set; }
        public string mailBoxGuid { get; set; }
    }

    /// <summary>A laptop: its owners (users or user groups), who activated it, its cloud backup.</summary>
    public class LapTopClientInfo : ProcessingInfoBase
    {
        public ClientEntity client { get; set; }
        public List<UserEntity> owners { get; set; }
        public UserEntity activatedByUser { get; set; }
        public UserGroupEntity activatedByUserGroup { get; set; }
        public long lastCloudBackupTime { get; set; }
        public long cloudBackupSize { get; set; }
    }

    public class LapTopClientLstResp : ProcessingInfoBase
    {
        public List<LapTopClientInfo> clientsFileSystem { get; set; }
        public int filterQueryCount { get; set; }
    }

    public class LaptopActivatedByUserOrUserGroupReq : ProcessingInfoBase
    {
        public UserEntity user { get; set; }
        public UserGroupEntity userGroup { get; set; }
    }

    public class LaptopActivatedByUserOrUserGroupResp : ProcessingInfoBase
    {
        public List<LapTopClientInfo> laptops { get; set; }
    }
}
