// Stand-in for the product's web cache library DM2WebLib.DM2Cache (outside code): an in-memory
// cache of the web server's process, shared, per custom entity (a user's GUID) or per cache
// entity, with expiry.
using System;
using System.Collections.Concurrent;

namespace DM2WebLib.DM2Cache
{
    public static class CacheImpl
    {
        public enum CacheEntity
        {
            EDGE_CI_LIST
        }

        private static readonly TimeSpan DefaultExpiry = TimeSpan.FromMinutes(20);
        private static readonly ConcurrentDictionary<string, (object value, DateTime expires)> entries = new ConcurrentDictionary<string, (object, DateTime)>();

        private static string FullKey(string key, string customEntity)
        {
            return (customEntity ?? string.Empty) + "|" + key;
        }

        private static void Set(string key, object value, string customEntity, DateTime expires)
        {
            entries[FullKey(key, customEntity)] = (value, expires);
        }

        /// <summary>The value cached under key, or null when there is none or it has expired.</summary>
        public static object Get(string key, string customEntity = null)
        {
            string fullKey = FullKey(key, customEntity);
            if (entries.TryGetValue(fullKey, out var entry))
            {
                if (entry.expires > DateTime.UtcNow)
                {
                    return entry.value;
                }
                entries.TryRemove(fullKey, out _);
            }
            return null;
        }

        public static object Get(string key, CacheEntity entity)
        {
            return Get(key, entity.ToString());
        }

        public static void Add(string key, object value)
        {
            Set(key, value, null, DateTime.UtcNow + DefaultExpiry);
        }

        public static void Add(string key, object value, CacheEntity entity)
        {
            Set(key, value, entity.ToString(), DateTime.MaxValue);
        }

        public static void AddToCustomEntity(string key, object value, string customEntity)
        {
            Set(key, value, customEntity, DateTime.UtcNow + DefaultExpiry);
        }

        public static void AddWithNoExpiration(string key, object value)
        {
            Set(key, value, null, DateTime.MaxValue);
        }

        public static void Remove(string key, CacheEntity entity)
        {
            entries.TryRemove(FullKey(key, entity.ToString()), out _);
        }
    }
}
