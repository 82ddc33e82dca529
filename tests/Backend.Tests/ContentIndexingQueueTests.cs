/*
 * Tests the content-indexing queue. CVCIQueueProcessor.Add puts an encoded index request on the
 * role's queue, and a background loop indexes each message into IndexBasedCI.Index and then
 * deletes it. A message that fails to index stays queued. A message that Add refuses is kept in
 * dmConf's edge client list, and a later successful Add sends it on. The tests read the queue
 * directly through ActiveMQHandler and share the single loop, which is why they run in name order.
 */
using AppMsg;
using com.pelvevel.biz.com.pelvevel.biz.CentralIndex;
using com.pelvevel.biz.queue;
using DM2WebLib;
using GALLANIX.WebServer.Handlers;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Backend.Tests
{
    /// <summary>Runs a class's tests in the order of their names.</summary>
    public class ByName : ITestCaseOrderer
    {
        /// <summary>
        /// Ordinal order puts AMessage... before Add... (capital M sorts before lowercase d) and
        /// Dispose... last.
        /// </summary>
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
            => testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
    }

    /// <summary>The queue's loop is one per process and Dispose stops it for good, so it comes last.</summary>
    [TestCaseOrderer("Backend.Tests.ByName", "Backend.Tests")]
    public class ContentIndexingQueueTests
    {
        private const string Role = "Edge Role";
        private static readonly ActiveMQHandler Queue = new ActiveMQHandler();

        private static string Message(string guid, string filePath)
            => XmlManagedMsg.XMLEncoder.encode(new CVCentralIndexItemReq { indexItems = new List<CVCentralIndexItem> { new CVCentralIndexItem { guid = guid, filePath = filePath } } });

        private static string FileWith(string text)
        {
            // GetTempFileName creates an empty file, and the text is written so that indexing has
            // some content.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        private static bool Eventually(Func<bool> condition)
        {
            // This polls up to 200 times, 50 ms apart (about 10 seconds), and then returns the
            // condition's final value.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        [Fact]
        public void AddQueuesTheMessageAndTheLoopIndexesAndDeletesIt()
        {
            string cached = Message("ci-cached", FileWith("cached text"));
            // With an empty guid, Add returns false and keeps the message in the edge client list.
            Assert.False(CVCIQueueProcessor.Add("", cached, Role));
            Assert.Contains(cached, dmConf.GetEdgeClientMessageList());

            string added = Message("ci-1", FileWith("quarterly report"));
            Assert.True(CVCIQueueProcessor.Add("ci-1", added, Role));
            // A successful Add also empties the cached list, and the cached message is indexed
            // later.
            Assert.Empty(dmConf.GetEdgeClientMessageList());

            // Messages for the role "Edge Role" are read from the queue "Edge_Role".
            Assert.True(Eventually(() => !Queue.GetMessages("Edge_Role").Contains(added)));
            Assert.Equal("quarterly report", IndexBasedCI.Index["ci-1"]);
            Assert.True(Eventually(() => IndexBasedCI.Index.ContainsKey("ci-cached")));
            Assert.Equal("cached text", IndexBasedCI.Index["ci-cached"]);
        }

        [Fact]
        public void AMessageThatFailsToIndexStaysQueued()
        {
            // The file sits in a directory that does not exist, so indexing this message fails.
            string failing = Message("ci-missing", Path.Combine(Path.GetTempPath(), "no-such-dir", "gone.txt"));
            string indexed = Message("ci-2", FileWith("minutes"));
            Assert.True(CVCIQueueProcessor.Add("ci-missing", failing, Role));
            Assert.True(CVCIQueueProcessor.Add("ci-2", indexed, Role));

            Assert.True(Eventually(() => !Queue.GetMessages("Edge_Role").Contains(indexed)));
            Assert.Contains(failing, Queue.GetMessages("Edge_Role"));
            Assert.False(IndexBasedCI.Index.ContainsKey("ci-missing"));
        }

        [Fact]
        public void DisposeStopsTheLoopAndLaterMessagesAreKeptInTheEdgeClientList()
        {
            CVCIQueueProcessor.Initialize(Role);
            // Dispose(bool) is reached through a subclass. Once the loop is stopped, Add returns
            // false and the message goes to the edge client list instead of the queue.
            new Stoppable().Stop();

            string late = Message("ci-late", FileWith("late"));
            Assert.False(CVCIQueueProcessor.Add("ci-late", late, Role));
            Assert.Contains(late, dmConf.GetEdgeClientMessageList());
            Assert.DoesNotContain(late, Queue.GetMessages("Edge_Role"));
        }

        private class Stoppable : CVCIQueueProcessor
        {
            public void Stop() => Dispose(true);
        }
    }
}
