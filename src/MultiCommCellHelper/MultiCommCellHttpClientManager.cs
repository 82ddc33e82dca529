/*
 * Hands out one shared HttpClient per key string, so repeated calls for the same key reuse the
 * same client and its connection pool. Callers first get the single instance through GetInstance,
 * then call GetHttpClient. That call reads the static map without locking, and on a miss hands off
 * to createHttpClient. createHttpClient builds the client under a lock held for that key only.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using GALLANIX.WebServer.Services;
using System.Net.Http;

namespace GALLANIX.WebServer.Handlers.MultiCommCellHelper
{
    // Singleton pattern used here to reuse this object hence reusing the httpclient
    public class MultiCommCellHttpClientManager: CVWebHandlerBase
    {
		private static object singleTonLock = new Object();
        private static MultiCommCellHttpClientManager instance = null;
        /// <summary>
        /// Static, so every caller shares the cached clients, and clients stay cached for the life
        /// of the process.
        /// </summary>
        private static ConcurrentDictionary<string, HttpClient> httpClientMap = new ConcurrentDictionary<string, HttpClient>();
        /// <summary>
        /// One lock object per key, so clients for different keys can be built at the same time.
        /// </summary>
        private static ConcurrentDictionary<string, object> GlobalLockMap = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Converted with TimeSpan.FromMinutes, so 10 becomes a 10-minute limit after which pooled
        /// connections are replaced.
        /// </summary>
        private static int PooledConnectionLifetime = 10; //mins
        private static int PooledConnectionIdleTimeout = 5; //mins
        private static int MaxConnectionsPerServer = 10;
        protected ICVManagedLoggerService SLogger = null;

        /// <summary>
        /// The logger is set here because both GetHttpClient and createHttpClient write to it.
        /// </summary>
        MultiCommCellHttpClientManager()
        {
            SLogger = GetService<ICVManagedLoggerService>();
        }

        public static MultiCommCellHttpClientManager GetInstance()
        {
            if (instance == null)
            {
                lock (singleTonLock)
                {
                    // it could have changed by now
                    if (instance == null)
                    {
                        instance = new MultiCommCellHttpClientManager();
                    }
                }
            }
            return instance;
        }

        private HttpClient createHttpClient(string cs)
        {
            var lockObject = GlobalLockMap.GetOrAdd(cs, x => new object());
            if (lockObject == null)
            {
                SLogger.Write(Severity.Warning, $"Could not get GlobalLockMap for [{cs}]", nameof(createHttpClient));
                return null;
            }
            lock (lockObject)
            {
                // Checked again inside the lock, because another thread may have added a client
                // for this key after the unlocked lookup missed.
                HttpClient httpClient = httpClientMap.GetValueOrDefault(cs);
                if (httpClient == null)
                {
                    SocketsHttpHandler handler = new SocketsHttpHandler()
                    {
                        PooledConnectionLifetime = TimeSpan.FromMinutes(PooledConnectionLifetime),
                        PooledConnectionIdleTimeout = TimeSpan.FromMinutes(PooledConnectionIdleTimeout),
                        MaxConnectionsPerServer = MaxConnectionsPerServer
                    };
                    httpClient = new HttpClient(handler);
                    httpClientMap.TryAdd(cs, httpClient);
                }
                return httpClient;
            }
        }

        public HttpClient GetHttpClient(string cs)
        {
            // This lock-free read serves every call after the first for a key.
            var httpClient = httpClientMap.GetValueOrDefault(cs);
            if (httpClient != null) return httpClient;
            
            SLogger.Write(Severity.Information, $"Could not find token in map. Creating a new httpClient for cs: [{cs}]", nameof(GetHttpClient));
            return createHttpClient(cs);
        }
    }
}
