/*
 * Declares the CommServe database calls that read a virtualization instance's properties as name
 * and value pairs, and read or update the boot information used by continuous replication
 * monitoring.
 */
using System.Collections.Generic;

namespace GALLANIX.WebServer.Services
{
    /// <summary>A property of a virtualization instance.</summary>
    public class VSInstanceProperty
    {
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
    }

    /// <summary>The CommServe database's virtualization procedures.</summary>
    public interface IVirtualizationDbContext
    {
        /// <summary>
        /// Name and value are both strings, so callers convert typed values themselves.
        /// </summary>
        List<VSInstanceProperty> GetVSInstanceProperties(int instanceId);
        BlockReplicationMsg.GetBlockReplicationBootInfoResp GetContinuousReplicationMonitorBootInfo(BlockReplicationMsg.GetBlockReplicationBootInfoReq req);
        AppMsg.GenericResp UpdateContinuousReplicationMonitorBootInfo(BlockReplicationMsg.SetBlockReplicationBootInfoReq req);
    }
}
