// Stand-in for the native client library (AppMgrCppSharp.CVClientCppSharp, outside code): the
// directory content discovery a client runs, answered from commserve.json's "clientDb" "adContent"
// (the entries of the client under the path asked for).
using System;
using System.Linq;
using GALLANIX.WebServer.CommServe;

namespace AppMgrCppSharp
{
    public static partial class CVClientCppSharp
    {
        public static string SendADContentDiscoveryMessage(uint clientId, string path, out uint sleepTimeSecs)
        {
            sleepTimeSecs = 0;
            var contents = ClientDbData.Instance.adContent
                .Where(c => c.clientId == clientId && (string.IsNullOrEmpty(path) || c.path.StartsWith(path, StringComparison.OrdinalIgnoreCase)))
                .Select(c => new IdaMsg.AdContent { path = c.path, name = c.name }).ToList();
            return XmlManagedMsg.XMLEncoder.encode(new IdaMsg.AdContentBrowse { contents = contents });
        }
    }
}
