// Stand-in for the CommServe database's browse procedures (host): a shared-folder request is
// turned into a browse of the folder's own path, from the data file's sharedFolders.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    public class SharedFolderRecord
    {
        public uint sharedFolderId { get; set; }
        public string path { get; set; }
        public List<int> userIds { get; set; }
    }

    public class BrowseDBContext : IBrowseDBContext
    {
        public databrowseMsg.BrowseRequest CreateBrowseRequest(int userId, XElement requestXml)
        {
            var request = new databrowseMsg.BrowseRequest();
            XmlManagedMsg.XMLDecoder.ReadXml(requestXml.ToString(), request);
            uint folderId = request.advOptions.advConfig.sharedFolderInfo.sharedFolderId;
            var folder = CommServ.Instance.Data<List<SharedFolderRecord>>("sharedFolders")
                .FirstOrDefault(f => f.sharedFolderId == folderId && f.userIds.Contains(userId));
            if (folder == null)
            {
                throw new HandlerException(HandlerError.AccessDenied, 403, $"User [{userId}] has no shared folder [{folderId}].");
            }
            foreach (var path in request.paths)
            {
                path.path = folder.path + path.path;
            }
            return request;
        }
    }
}
