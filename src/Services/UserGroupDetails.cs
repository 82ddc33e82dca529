namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// A user, group, external user or external group an item is shared with, and its rights.
    /// </summary>
    public class UserGroupDetails
    {
        public int id { get; set; }
        public AppMsg.ShareUserType userType { get; set; }
        public string loginName { get; set; }
        public string displayName { get; set; }
        public string providerName { get; set; }
        public string email { get; set; }
        public AppMsg.SharePermission permission { get; set; }
    }
}
