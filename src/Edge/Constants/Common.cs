namespace GALLANIX.WebServer.Handlers.Edge.Constants
{
    public static class Common
    {
        /// <summary>
        /// The HTTP statuses the share checks answer with, as error codes.
        /// </summary>
        public enum HttpStatusCode
        {
            OK = 200,
            BadRequest = 400,
            Forbidden = 403,
            NotFound = 404,
            InternalServerError = 500
        }
    }

    /// <summary>
    /// Names of the index's profile fields that a search can be asked to return.
    /// </summary>
    public static class IProfileFields
    {
        /// <summary>The item's share permissions (allow and deny, edit and view).</summary>
        public const string permissionResponseList = "PERMISSIONS";
    }
}
