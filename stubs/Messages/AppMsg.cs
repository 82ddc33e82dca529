// Stand-in for the product's application message library AppMsg (outside code): the types and
// members the handlers use.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace AppMsg
{
    public class GenericResp : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public class Error : ProcessingInfoBase
    {
        public const int errNone = 0;

        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public class DistributedSystemClientGroupInfo : ProcessingInfoBase
    {
        public ClientGroupEntity clientGroup { get; set; }
        public List<ClientEntity> accessNodes { get; set; }
    }

    public class GetDistributedSystemClientGroupInfoResp : ProcessingInfoBase
    {
        public DistributedSystemClientGroupInfo clientGroupInfo { get; set; }
    }

    public class SetDistributedSystemClientGroupInfoReq : ProcessingInfoBase
    {
        public DistributedSystemClientGroupInfo clientGroupInfo { get; set; }
    }

    public class SetDistributedSystemClientGroupInfoResp : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public class GetDistributedSystemClientGroupInfoListResp : ProcessingInfoBase
    {
        public List<DistributedSystemClientGroupInfo> clientGroupInfoList { get; set; }
    }

    public class GetDistributedSystemAccessNodesResp : ProcessingInfoBase
    {
        public List<ClientEntity> accessNodes { get; set; }
    }

    public enum GetDistributedStoragePermissionType
    {
        GetAlloweduserAndUsergroups = 1
    }

    public class RegisterDistributedStorageRequest : ProcessingInfoBase
    {
        public DistributedStorageEntity distributedStorage { get; set; }
    }

    public class RegisterDistributedStorageResponse : ProcessingInfoBase
    {
        public Error error { get; set; }
        public DistributedStorageEntity distributedStorage { get; set; }
    }

    public class GetDistributedStorageRequest : ProcessingInfoBase
    {
        public bool listAllDistributedStorages { get; set; }
        public GetDistributedStoragePermissionType getPermissionType { get; set; }
        public DistributedStorageEntity distributedStorage { get; set; }
    }

    public class GetDistributedStorageResponse : ProcessingInfoBase
    {
        public Error error { get; set; }
        public List<DistributedStorageEntity> distributedStorages { get; set; }
    }

    public class DistributedStorageInfo : ProcessingInfoBase
    {
        public DistributedStorageEntity distributedStorage { get; set; }
    }

    public class UpdateDistributedStorageRequest : ProcessingInfoBase
    {
        public DistributedStorageInfo distributedStorageInfo { get; set; }
    }

    public class UpdateDistributedStorageResponse : ProcessingInfoBase
    {
        public Error error { get; set; }
    }

    public class DeleteDistributedStorageRequest : ProcessingInfoBase
    {
        public DistributedStorageEntity distributedStorage { get; set; }
    }

    public class DeleteDistributedStorageResponse : ProcessingInfoBase
    {
        public Error error { get; set; }
    }

    public class SyncDistributedStorageRequest : ProcessingInfoBase
    {
        public bool syncAllDistributedStorages { get; set; }
        public List<DistributedStorageEntity> distributedStorage { get; set; }
    }

    public class SyncDistributedStorageResponse : ProcessingInfoBase
    {
        public Error error { get; set; }
    }

    public class DataMaskingPolicyOpReq : ProcessingInfoBase
    {
        public DataMaskingPolicyEntity policy { get; set; }
    }

    public class GetDataMaskingPoliciesReq : ProcessingInfoBase
    {
        public GenericEntity association { get; set; }
        public DataMaskingPolicyEntity policy { get; set; }
    }

    public class GetDataMaskingPoliciesResponse : ProcessingInfoBase
    {
        public List<DataMaskingPolicyEntity> policies { get; set; }
    }
}
