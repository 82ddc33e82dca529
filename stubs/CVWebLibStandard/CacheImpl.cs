// Stand-in for the web library's standard cache (CVWebLibStandard.CVWebCache, outside code):
// entries held in this process by key.
using System.Collections.Generic;

namespace CVWebLibStandard.CVWebCache
{
    public static class CacheImpl
    {
        internal static readonly Dictionary<string, object> Entries = new Dictionary<string, object>();

        public static void Add(string key, object value)
        {
            lock (Entries)
            {
                Entries[key] = value;
            }
        }
    }
}
