namespace GALLANIX.WebServer.Services
{
    /// <summary>Capabilities a user holds on an entity.</summary>
    public enum Capabilities
    {
        ClientView = 1
    }

    /// <summary>
    /// The CommServe database's security procedures: stored credentials and users' capabilities.
    /// </summary>
    public interface ICVAuthDbContext
    {
        bool GetAssocToCMCredentials(int credentialId, int userId, int sessionUserId, out string userName, out string password, out string credInfoXML);
        bool UserHasCapabilitiesOnEntity(int userId, CvEntitiesMsg.EntityType entityType, int entityId, Capabilities[] capabilities, bool all);
    }
}
