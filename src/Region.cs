namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Regions of the CommServe.
    /// </summary>
    public partial class Region : CVWebHandlerBase
    {
        /// <summary>The region of that id, as the CommServe holds it.</summary>
        public ApiMsg.RegionResp GetRegions(int regionId)
        {
            return ProcessMessage<ApiMsg.RegionResp>(new ApiMsg.GetRegionsReq { regionId = regionId }, true, -1, -1, nameof(GetRegions));
        }
    }
}
