using System.Xml.Linq;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's browse procedures.
    /// </summary>
    public interface IBrowseDBContext
    {
        /// <summary>The browse request a user's shared-folder request stands for.</summary>
        databrowseMsg.BrowseRequest CreateBrowseRequest(int userId, XElement requestXml);
    }
}
