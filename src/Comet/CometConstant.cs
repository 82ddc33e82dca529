namespace GALLANIX.WebServer.Handlers.Comet
{
    /// <summary>
    /// The headers of multi-commcell calls.
    /// </summary>
    public static class CometConstant
    {
        /// <summary>Marks a call to the identity provider commcell that goes on to the service commcells.</summary>
        public const string CometIDPInfo = "CometIDPInfo";

        /// <summary>The ids or names of the service commcells to call, comma separated.</summary>
        public const string CometCommcells = "CometCommcells";

        /// <summary>The answer's header listing the service commcells that failed.</summary>
        public const string CometResponse = "CometResponse";
    }
}
