// Stand-in for the native index-cache browse client (AppMgrCppSharp, outside code): it reads the
// browse request's XML and answers, per path, the index cache entries directly under it, from the
// data file's indexCache.
using System;
using System.Collections.Generic;
using System.Linq;
using databrowseMsg;
using GALLANIX.WebServer.CommServe;

namespace AppMgrCppSharp
{
    public class IdxBrowseClientCacheCppSharp
    {
        public int Browse(string req, ref string resp)
        {
            var request = new BrowseRequest();
            try
            {
                XmlManagedMsg.XMLDecoder.ReadXml(req, request);
            }
            catch (Exception)
            {
                return 1;
            }
            var cache = CommServ.Instance.Data<List<string>>("indexCache") ?? new List<string>();
            var answer = new BrowseResponseList { browseResponses = new List<BrowseResponse>() };
            foreach (var path in request.paths ?? new List<BrowsePath>())
            {
                string folder = path.path.TrimEnd('/') + "/";
                answer.browseResponses.Add(new BrowseResponse
                {
                    path = path.path,
                    entries = cache.Where(entry => entry.StartsWith(folder))
                        .Select(entry => folder + entry.Substring(folder.Length).Split('/')[0])
                        .Distinct().Select(entry => new BrowsePath { path = entry }).ToList()
                });
            }
            resp = XmlManagedMsg.XMLEncoder.encode(answer);
            return 0;
        }
    }
}
