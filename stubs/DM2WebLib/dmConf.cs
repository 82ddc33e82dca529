// Stand-in for the web library's configuration (DM2WebLib.dmConf, outside code): the edge
// clients' content-indexing messages that could not be queued, kept in the web cache until queued.
using System.Collections.Generic;
using DM2WebLib.DM2Cache;

namespace DM2WebLib
{
    public static partial class dmConf
    {
        private const string EdgeClientMessageListKey = "EdgeClientCIMessageList";

        public static List<string> GetEdgeClientMessageList()
        {
            lock (typeof(dmConf))
            {
                var list = CacheImpl.Get(EdgeClientMessageListKey, CacheImpl.CacheEntity.EDGE_CI_LIST) as List<string>;
                return list == null ? new List<string>() : new List<string>(list);
            }
        }

        public static void AddMessageToEdgeClientList(string messageBody)
        {
            lock (typeof(dmConf))
            {
                var list = GetEdgeClientMessageList();
                list.Add(messageBody);
                CacheImpl.Add(EdgeClientMessageListKey, list, CacheImpl.CacheEntity.EDGE_CI_LIST);
            }
        }
    }
}
