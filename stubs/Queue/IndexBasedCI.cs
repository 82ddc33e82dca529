// Stand-in for the product's content indexer (com.pelvevel.biz.CentralIndex and its engine role
// constants, outside code): an indexing engine, kept plain. It reads each item's file and holds
// its text under the item's guid in this process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace Pelvevel.InfoRetrieval.Constants
{
    public enum CIEngineRole
    {
        EdgeRole
    }
}

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    using Pelvevel.InfoRetrieval.Constants;

    public class IndexBasedCI
    {
        /// <summary>The indexed content, by item guid.</summary>
        public static ConcurrentDictionary<string, string> Index { get; } = new ConcurrentDictionary<string, string>();

        public IndexBasedCI(CIEngineRole role)
        {
        }

        public AppMsg.IndexBasedCIResp IndexContentFromFile(AppMsg.CVCentralIndexItemReq request, object options)
        {
            var error = new AppMsg.Error();
            foreach (var item in request.indexItems ?? new List<AppMsg.CVCentralIndexItem>())
            {
                try
                {
                    string content = File.ReadAllText(item.filePath);
                    Index[item.guid] = content;
                }
                catch (Exception e)
                {
                    error = new AppMsg.Error { errorCode = 2, errorMessage = $"Could not index [{item.filePath}]: {e.Message}" };
                }
            }
            return new AppMsg.IndexBasedCIResp { error = error };
        }
    }
}
