using System.Collections.Generic;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Storage policies and their copies, as the CommServe holds them.
    /// </summary>
    public partial class CVWebHandlerStorage : CVWebHandlerBase
    {
        /// <summary>The source and destination regions a copy's snapshots are copied between.</summary>
        public List<AppMsg.CopyAppRegionMap> getAWSRegionMapForCopy(int userId, int localeId, int copyId)
        {
            return ProcessMessage<AppMsg.GetCopyRegionMapResp>(new AppMsg.GetCopyRegionMapReq { copyId = copyId }, false, userId, localeId, nameof(getAWSRegionMapForCopy))?.regionMap;
        }

        /// <summary>The source and target arrays a copy's snapshots are replicated between.</summary>
        public List<AppMsg.MMSMArrayReplicaPair> getReplicaPairForCopy(int userId, int localeId, int copyId)
        {
            return ProcessMessage<AppMsg.GetArrayReplicaPairsResp>(new AppMsg.GetArrayReplicaPairsReq { copyId = copyId }, false, userId, localeId, nameof(getReplicaPairForCopy))?.replPairList;
        }

        /// <summary>The copies of a storage policy that a snap replica copy may take its data from.</summary>
        public AppMsg.GetSnapReplicaSourceCopiesResp GetSourceCopiesForSnapReplicaCopy(int userId, int localeId, int storagePolicyId)
        {
            var resp = ProcessMessage<AppMsg.GetSnapReplicaSourceCopiesResp>(new AppMsg.GetSnapReplicaSourceCopiesReq { storagePolicyId = storagePolicyId }, false, userId, localeId, nameof(GetSourceCopiesForSnapReplicaCopy));
            if (resp.copy == null)
            {
                resp.copy = new List<AppMsg.StoragePolicyCopyInfo>();
            }
            return resp;
        }
    }
}
