using System.Collections.Generic;

namespace GALLANIX.WebServer.Handlers.Report
{
    /// <summary>
    /// Specifies how tasks are viewed.
    /// </summary>
    public enum TaskViewType
    {
        /// <summary>
        /// Represent the list view
        /// </summary>
        List = 1,

        /// <summary>
        /// Represent the detail view
        /// </summary>
        Detail = 2
    }
}
