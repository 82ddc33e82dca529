// Stand-in for the product's block-level replication message library BlockReplicationMsg (outside
// code): continuous replication pairs, their monitors, boot information and recovery options.
using System.Collections.Generic;

namespace BlockReplicationMsg
{
    public enum BlockReplicationBootType
    {
        BOOT_TYPE_NONE = 0,
        BOOT_TYPE_TEST = 1,
        BOOT_TYPE_FAILOVER = 2
    }

    public enum BlockReplicationStatus
    {
        MONITOR_STOPPED = 0,
        MONITOR_RUNNING = 1,
        MONITOR_RUNNING_SUSPENED = 2
    }

    public class BlrVmOp : ProcessingInfoBase
    {
        public int blrPairId { get; set; }
    }

    public class BootInfo : ProcessingInfoBase
    {
        public int pairId { get; set; }
        public string vmName { get; set; }
        public long recoveryPointTime { get; set; }
    }

    public class GetBlockReplicationBootInfoReq : ProcessingInfoBase
    {
        public int pairId { get; set; }
        public BlockReplicationBootType bootType { get; set; }
        public bool getLatest { get; set; }
    }

    public class GetBlockReplicationBootInfoResp : ProcessingInfoBase
    {
        public List<BootInfo> bootInfo { get; set; }
    }

    public class SetBlockReplicationBootInfoReq : ProcessingInfoBase
    {
        public int pairId { get; set; }
        public List<BootInfo> bootInfo { get; set; }
    }

    public class BLRSnapRecoveryOptions : ProcessingInfoBase
    {
        public int maxSnapshots { get; set; }
    }

    public class BLRGranularRecoveryOptions : ProcessingInfoBase
    {
        public int rpoMinutes { get; set; }
    }

    public class BLRGranularRecoveryOptionsV2 : ProcessingInfoBase
    {
        public int rpoMinutes { get; set; }
        public int retentionDays { get; set; }
    }

    public class BLRRecoveryOptions : ProcessingInfoBase
    {
        public int recoveryType { get; set; }
        public BLRGranularRecoveryOptions granular { get; set; }
        public BLRGranularRecoveryOptionsV2 granularV2 { get; set; }
        public BLRSnapRecoveryOptions snap { get; set; }
    }

    public class BLRUpdateRecoveryOptionsReq : ProcessingInfoBase
    {
        public int pairId { get; set; }
        public int subClientId { get; set; }
        public BLRRecoveryOptions newOptions { get; set; }
    }

    public class BLRUpdateRecoveryOptionsResp : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorMsg { get; set; }
    }

    public class GetVMScaleReq : ProcessingInfoBase
    {
        public int appId { get; set; }
        public string vmUUId { get; set; }
        public int dstProxyClientId { get; set; }
    }

    public class GetVMScaleResp : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorMsg { get; set; }
        public int cpuCount { get; set; }
        public int memoryMB { get; set; }
    }

    public class BLRDeletePairReq : ProcessingInfoBase
    {
        public int pairId { get; set; }
    }

    public class BLRDeletePairsReq : ProcessingInfoBase
    {
        public List<BLRDeletePairReq> deletePair { get; set; }
    }

    public class BlockReplicationInfo : ProcessingInfoBase
    {
        public int id { get; set; }
        public BlockReplicationStatus status { get; set; }
        public string sourceName { get; set; }
        public string destinationName { get; set; }
    }

    public class GetBlockReplicationInfoResp : ProcessingInfoBase
    {
        private List<BlockReplicationInfo> siteInfoValue;
        public List<BlockReplicationInfo> siteInfo { get => siteInfoValue; set { siteInfoValue = value; issiteInfoSet = true; } }
        public bool issiteInfoSet { get; private set; }
    }

    public class SetBlockReplicationInfoReq : ProcessingInfoBase
    {
        public List<BlockReplicationInfo> siteInfo { get; set; }
    }

    public class BLRVMOpReq : ProcessingInfoBase
    {
        public int appId { get; set; }
        public int opType { get; set; }
        public int dstProxyClientId { get; set; }
        public BlrVmOp vmBootInfo { get; set; }
    }
}
