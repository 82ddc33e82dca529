namespace GALLANIX.WebServer.Constants
{
    /// <summary>
    /// Constant values the handlers compare against.
    /// </summary>
    public static class ConstVars
    {
        /// <summary>Application type of a hypervisor (virtual server) instance.</summary>
        public const int HYPERVISOR_HVVM = 106;
    }
}
