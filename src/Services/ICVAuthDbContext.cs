namespace GALLANIX.WebServer.Services
{
    /// <summary>Capabilities a user holds on an entity.</summary>
    public enum Capabilities
    {
        Browse = 2,
        ClientView = 1
    }

    /// <summary>
    /// The CommServe database's security procedures: stored credentials and users' capabilities.
    /// </summary>
    public interface ICVAuthDbContext
    {
        bool GetAssocToCMCredentials(int credentialId, int userId, int sessionUserId, out string userName, out string password, out string credInfoXML);
        bool UserHasCapabilitiesOnEntity(int userId, CvEntitiesMsg.EntityType entityType, int entityId, Capabilities[] capabilities, bool all);
        bool UserHasCapabilityOnClient(int userId, int clientId, Capabilities capability);
        bool UserHasPermissionOnEntity(int userId, CvEntitiesMsg.EntityType entityType, int entityId, RolesMsg.PermissionType permission, int clientId);
        int GetAdminUserId();
    }
}
