namespace GALLANIX.WebServer.Handlers
{
    public static class CommonConstants
    {
        /// <summary>
        /// Error codes of the CommServe's database procedures.
        /// </summary>
        public enum CommonErrorCodes
        {
            NONE = 0
        }
    }
}
