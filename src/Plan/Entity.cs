using System;

namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// Base of the plan entities: what an entity is asked to do with a plan, and the options of a
    /// plan create or update.
    /// </summary>
    public abstract class Entity : CVWebHandlerBase
    {
        /// <summary>
        /// What VerifyDefinition finds the request asks of an entity.
        /// </summary>
        public enum Operation
        {
            Ignore = 0,
            Create = 1,
            Update = 2
        }

        /// <summary>
        /// Options of a plan create or update.
        /// </summary>
        [Flags]
        public enum OperationFlag
        {
            None = 0,
            /// <summary>Names of the entities the plan creates start with the plan's name.</summary>
            PrependEntityNamesWithPlanName = 1
        }
    }
}
