/*
 * Queues content-indexing request messages on a message queue and runs one background task that
 * reads them, indexes each one's content and deletes the messages it indexed. Add starts that task
 * through Initialize on first use, queues the message, re-queues bodies held in the edge client
 * cache list, and then signals the worker through the shared AutoResetEvent. The worker drains the
 * queue, then blocks on that event until the next Add or Dispose. A body that could not be queued
 * goes to the cache list, so a later successful Add queues it again. Dispose sets the quit flag
 * and wakes the worker so its loop ends.
 */
using com.pelvevel.biz.queue;
using Pelvevel.InfoRetrieval.Constants;
using GALLANIX.WebServer.Services;
using DM2WebLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DM2WebLib.DM2Cache;
using com.pelvevel.biz.com.pelvevel.biz.CentralIndex;
using AppMsg;
using XmlManagedMsg;
using System.Threading;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// CVCIQueueProcessor
    /// </summary>
    class CVCIQueueProcessor : CVWebHandlerBase
    {
        /// static variables
        private static Task QueueProcessor;
        /// <summary>
        /// Set once the worker task has been started; Initialize reads and sets it under the lock
        /// on eventAdd.
        /// </summary>
        private static bool initialized = false;
        /// <summary>
        /// Shared by Add and Dispose to wake the worker, and also the lock object in Initialize;
        /// several Sets while the worker is busy leave one pending signal, so it makes one more
        /// drain pass.
        /// </summary>
        private static AutoResetEvent eventAdd = new AutoResetEvent(false);
        /// <summary>
        /// Checked only at the top of each worker loop pass, so a pass already under way finishes
        /// first.
        /// </summary>
        private static bool canQuit = false;
        private const string DEFAULT_QUEUE_NAME = "CONTENTINDEXINGQUEUE_FOR_All";
        private bool disposed = false;        
        
        /// <summary>
        /// Method called to dispose the resources when the class is unhooked
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposed)
                {
                    return;
                }

                // If disposing equals true, signal the processing loop to stop.
                if (disposing)
                {
                    // The flag is set before the event so the woken worker sees it and leaves its
                    // loop instead of draining again.
                    canQuit = true;
                    initialized = false;
                    eventAdd.Set();
                }

                disposed = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// GetQueueName
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public static string GetQueueName(string role)
        {
            string queueName = DEFAULT_QUEUE_NAME;

            try
            {
                if (!string.IsNullOrWhiteSpace(role))
                {
                    // Only spaces are replaced, for example "Edge Role" becomes "Edge_Role"; a
                    // null or blank role gives the default queue name.
                    queueName = role.Replace(' ', '_');
                }
            }
            catch (Exception)
            {
            }

            return queueName;
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool Initialize(string type)
        {
            try
            {
                // The lock makes the check and start one step, so concurrent Adds start at most
                // one task.
                lock (eventAdd)
                {
                    if (!initialized)
                    {
                        // Once a task exists no other is started, and the queue type seen by the
                        // worker stays the one from the first call.
                        if (QueueProcessor == null)
                        {
                            QueueProcessor = Task.Factory.StartNew(() => DoProcessing(type));
                            initialized = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return initialized;
        }

        /// <summary>
        /// ProcessMessageInQueue
        /// </summary>
        /// <param name="queueType"></param>
        private static void ProcessMessageInQueue(string queueType)
        {
            try
            {
                ActiveMQHandler handler = new ActiveMQHandler();
                List<string> msgBodyList = handler.GetMessages(GetQueueName(queueType));
                // One indexer is built per drain pass and reused for every message in it.
                IndexBasedCI indexCI = new IndexBasedCI(CIEngineRole.EdgeRole);

                if (msgBodyList != null)
                {
                    foreach (string msgBody in msgBodyList)
                    {
                        // Each message has its own try, so a body that fails to decode or index
                        // does not stop the rest of the batch.
                        try
                        {
                            AppMsg.CVCentralIndexItemReq itemReq = new AppMsg.CVCentralIndexItemReq();
                            XMLDecoder.ReadXml(msgBody, itemReq);

                            if (itemReq != null)
                            {
                                AppMsg.IndexBasedCIResp contentIndex = indexCI.IndexContentFromFile(itemReq, null);

                                // A message is deleted only when the response carries an error
                                // object with code 0; otherwise it stays on the queue and is read
                                // again on a later pass.
                                if (contentIndex.error != null && contentIndex.error.errorCode == 0)
                                {
                                    // The guid of the first index item serves as the id of the
                                    // message to delete; with no items or a blank guid nothing is
                                    // deleted.
                                    string messageId = itemReq.indexItems?.FirstOrDefault()?.guid;
                                    if (itemReq.indexItems != null && !string.IsNullOrWhiteSpace(messageId))
                                    {
                                        AppMsg.GenericResp genericResp = (new ActiveMQHandler()).DeleteMessage(GetQueueName(queueType), messageId);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// DoProcessing
        /// </summary>
        /// <param name="type"></param>
        private static void DoProcessing(string type)
        {
            try
            {
                while (!canQuit)
                {
                    // The queue is drained before the first wait, so messages already queued when
                    // the task starts are handled without waiting for an Add.
                    ProcessMessageInQueue(type);
                    eventAdd.WaitOne();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Add
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <param name="msgBody"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        
        public static bool Add(string uniqueId, string msgBody, string type)
        {
            // True only when AddMessage returns error code 0; the finally block relies on it to
            // decide whether to cache the body.
            bool result = false;
            bool cachenotdeleted = false;
            // Any exception is swallowed inside, and the finally block still caches the body when
            // Initialize failed, AddMessage threw or it returned a non-zero code.
            try
            {
                try
                {
                    if (Initialize(type))
                    {
                        AppMsg.GenericResp resp = new ActiveMQHandler().AddMessage(GetQueueName(type), uniqueId, msgBody);
                        if (resp.errorCode == 0)
                        {
                            result = true;
                        }
                        if (result)
                        {
                            // process the messages from the Queue list cache
                            List<string> lstMsgBody = dmConf.GetEdgeClientMessageList();
                            // Collects the cached bodies that were queued, so they can be taken
                            // out of the list below.
                            List<string> lstRequeued = new List<string>();
                            if (lstMsgBody != null && lstMsgBody.Count > 0)
                            {
                                int i = 0;
                                foreach (string strMsgBody in lstMsgBody)
                                {
                                    // With uniqueId "abc" the cached bodies get "abc_0", "abc_1"
                                    // and so on; the index grows even when an add fails.
                                    string strUniqueId = $"{uniqueId}_{i++}";
                                    resp = new ActiveMQHandler().AddMessage(GetQueueName(type), strUniqueId, strMsgBody);
                                    if (resp.errorCode == 0)
                                    {
                                        cachenotdeleted = true;
                                        lstRequeued.Add(strMsgBody);
                                    }
                                }
                            }
                            // Once any cached message was queued, the list is cleared and filled
                            // again with what is left of it now: the messages that failed to queue
                            // and those cached meanwhile.
                            if (cachenotdeleted)
                            {
                                List<string> lstLeft = dmConf.GetEdgeClientMessageList();
                                // List.Remove takes out one matching entry per queued body, so
                                // duplicate bodies are removed once for each time they were
                                // queued.
                                lstRequeued.ForEach(strMsgBody => lstLeft.Remove(strMsgBody));
                                CacheImpl.Remove("EdgeClientCIMessageList", CacheImpl.CacheEntity.EDGE_CI_LIST);  // If Message added and Cache list flushed successfully then clear cache.
                                // After the cache entry is cleared, the bodies still left are
                                // added back one by one.
                                lstLeft.ForEach(dmConf.AddMessageToEdgeClientList);
                            }
                            // The worker is woken after every successful add, whether or not any
                            // cached bodies were queued.
                            eventAdd.Set();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // Since message was not added to Queue, Add it to Cache to be processed later
                if (!result)                
                    dmConf.AddMessageToEdgeClientList(msgBody);
            }
            return result;
        }
    }
}
