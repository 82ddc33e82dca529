// Stand-in for the web library's cache (DM2WebLib.DM2Cache, outside code): entries held in this
// process by entity and key, or by key alone.
using System.Collections.Generic;

namespace DM2WebLib.DM2Cache
{
    public static partial class CacheImpl
    {
        public enum CacheEntity
        {
            EDGE_CI_LIST
        }

        private static readonly Dictionary<(CacheEntity, string), object> entries = new Dictionary<(CacheEntity, string), object>();
        private static readonly Dictionary<string, object> plainEntries = new Dictionary<string, object>();

        /// <summary>An entry kept under its key alone, or null.</summary>
        public static object Get(string key)
        {
            lock (plainEntries)
            {
                return plainEntries.TryGetValue(key, out var value) ? value : null;
            }
        }

        public static void Add(string key, object value)
        {
            lock (plainEntries)
            {
                plainEntries[key] = value;
            }
        }

        public static object Get(string key, CacheEntity entity)
        {
            lock (entries)
            {
                return entries.TryGetValue((entity, key), out var value) ? value : null;
            }
        }

        public static void Add(string key, object value, CacheEntity entity)
        {
            lock (entries)
            {
                entries[(entity, key)] = value;
            }
        }

        public static void Remove(string key, CacheEntity entity)
        {
            lock (entries)
            {
                entries.Remove((entity, key));
            }
        }
    }
}
