// Stand-in for the product's message queue server client (GALLANIX.MQ.Client / GALLANIX.MQ.Base,
// outside code): the MQ server's client id and topic address come from the settings
// "MQServerClientId" and "MQTopicAddress"; pushed messages are kept in this process, in order.
using System.Collections.Generic;
using GALLANIX.WebServer.Handlers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALLANIX.MQ.Client
{
    public static class PushMessageCommunicator
    {
        /// <summary>The messages pushed, in order.</summary>
        public static List<(string address, string topic, string message)> Pushed { get; } = new List<(string, string, string)>();

        public static int GetMQServerClientId()
        {
            return CVWebHandlerBase.HostServices.GetRequiredService<IConfiguration>().GetValue("MQServerClientId", 0);
        }

        public static void SendPushMessage(string address, string topic, string message, bool asyncSend, int timeout)
        {
            lock (Pushed)
            {
                Pushed.Add((address, topic, message));
            }
        }
    }
}

namespace GALLANIX.MQ.Base
{
    public class MQInfo
    {
        public static MQInfo Instance { get; } = new MQInfo();

        /// <summary>The topic address of the MQ server client, or null when none is set up.</summary>
        public string GetQConnectionString(int mqServerClientId)
        {
            return mqServerClientId > 0 ? CVWebHandlerBase.HostServices.GetRequiredService<IConfiguration>()["MQTopicAddress"] : null;
        }
    }
}
