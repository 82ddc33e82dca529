// Stand-in for the product's edge notification library CVEdgeNotification (outside code): the
// in-memory cache of which users are subscribed to notifications of which shares, per client.
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CVEdgeNotification
{
    public class CVShareSubscriptionCache
    {
        private static readonly ConcurrentDictionary<(int clientId, int shareId), HashSet<int>> subscribers = new ConcurrentDictionary<(int, int), HashSet<int>>();

        private readonly int clientId;

        public CVShareSubscriptionCache(int clientId)
        {
            this.clientId = clientId;
        }

        public void AddShareSubscriptionByShareId(int shareId, int userId)
        {
            var users = subscribers.GetOrAdd((clientId, shareId), _ => new HashSet<int>());
            lock (users)
            {
                users.Add(userId);
            }
        }

        public bool IsSubscribed(int shareId, int userId)
        {
            return subscribers.TryGetValue((clientId, shareId), out var users) && users.Contains(userId);
        }
    }
}
