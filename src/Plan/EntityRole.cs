namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// Role of the entity is selected by the user for mandatory or optional.
    /// An entity defined as component can also be selected by an entity as a requirement.  
    /// </summary>
    public enum EntityRole
    {
        /// <summary>
        /// Entity needs to be linked with an entity
        /// </summary>
        Component = 0,

        /// <summary>
        /// Entity is a root level entity
        /// </summary>
        Entity = 1
    }
}
