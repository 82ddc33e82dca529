// Stand-in for the product's message queue client (com.pelvevel.biz.queue, outside code): named
// queues held in this process. Messages stay queued, in order, until deleted by their id.
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.queue
{
    public class ActiveMQHandler
    {
        private static readonly Dictionary<string, List<(string id, string body)>> queues = new Dictionary<string, List<(string, string)>>();

        /// <summary>Queues the body under its id; a message needs an id to be deleted later.</summary>
        public AppMsg.GenericResp AddMessage(string queueName, string messageId, string messageBody)
        {
            if (string.IsNullOrWhiteSpace(messageId))
            {
                return new AppMsg.GenericResp { errorCode = 1, errorMessage = "A message needs an id." };
            }
            lock (queues)
            {
                if (!queues.TryGetValue(queueName, out var queue))
                {
                    queues[queueName] = queue = new List<(string, string)>();
                }
                queue.Add((messageId, messageBody));
            }
            return new AppMsg.GenericResp();
        }

        /// <summary>The bodies of the queue's messages, oldest first; reading leaves them queued.</summary>
        public List<string> GetMessages(string queueName)
        {
            lock (queues)
            {
                return queues.TryGetValue(queueName, out var queue) ? queue.Select(m => m.body).ToList() : new List<string>();
            }
        }

        public AppMsg.GenericResp DeleteMessage(string queueName, string messageId)
        {
            lock (queues)
            {
                if (queues.TryGetValue(queueName, out var queue) && queue.RemoveAll(m => m.id == messageId) > 0)
                {
                    return new AppMsg.GenericResp();
                }
            }
            return new AppMsg.GenericResp { errorCode = 2, errorMessage = $"No message [{messageId}] in queue [{queueName}]." };
        }
    }
}
