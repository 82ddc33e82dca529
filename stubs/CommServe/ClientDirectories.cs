// Stand-in for the CommServe's client path information (host): each client's path delimiter and
// job result directory, from the data file's clientDirectories. The directories are kept under the
// machine's temporary folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    public class ClientDirectoryRecord
    {
        public int clientId { get; set; }
        public char pathDelimiter { get; set; }
        public string jobResultDir { get; set; }

        public static ClientDirectoryRecord Of(int clientId)
        {
            return CommServ.Instance.Data<List<ClientDirectoryRecord>>("clientDirectories").FirstOrDefault(c => c.clientId == clientId);
        }
    }

    public partial class EdgePlanDbContext : ICVEdgePlanDbContext
    {
        public string GetClientJobResultDir(int commCellId, int clientId)
        {
            var client = ClientDirectoryRecord.Of(clientId);
            return client == null ? null : Path.Combine(Path.GetTempPath(), client.jobResultDir);
        }
    }
}

namespace GALLANIX.WebServer.Handlers.Common
{
    public class ClientHelper
    {
        public char GetClientPathDelimiter(int clientId)
        {
            return ClientDirectoryRecord.Of(clientId)?.pathDelimiter ?? '\\';
        }
    }
}
