/*
 * Keeps one SAML token per multi-CommCell username in a process-wide singleton. A token is reused
 * until shortly before it expires; otherwise a new one is made through the native
 * SAMLTokenManagedCppSharp wrapper. GetSamlToken first reads the cache without locking. On a miss
 * it takes a lock for that username, checks again, and only then creates and stores a token with
 * its creation time. Tokens for different usernames can be created at the same time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Web;
using EvExternalCppSharp;

namespace GALLANIX.WebServer.Handlers.Authentication
{
    public class MultiCommCellSamlTokenManager : CVWebHandlerBase
    {
        private static object singleTonLock = new object();
        private static MultiCommCellSamlTokenManager instance = null;

        // <multiCommcellUsername, tokenData>
        private ConcurrentDictionary<string, Tuple<string, long>> samlTokenMap = new ConcurrentDictionary<string, Tuple<string, long>>();
        /// <summary>
        /// One lock object per username, created on first use and never removed.
        /// </summary>
        private ConcurrentDictionary<string, object> GlobalLockMap = new ConcurrentDictionary<string, object>();

        SAMLTokenManagedCppSharp samlTokenManagedCppSharp = new SAMLTokenManagedCppSharp();

        protected GALLANIX.WebServer.Services.ICVManagedLoggerService SLogger = null;

        /// <summary>
        /// Tokens are requested with 60 minutes validity (3600 s) but served only while younger
        /// than 3600 - 300 = 3300 s, so each is replaced five minutes before it expires.
        /// </summary>
        private static int cacheValidityInMinutes = 60;
        private static long cacheValidity = cacheValidityInMinutes * 60;
        private static long keyGenerationTime = 300;

        private MultiCommCellSamlTokenManager()
        {
            SLogger = base.GetService<GALLANIX.WebServer.Services.ICVManagedLoggerService>();
        }

        /// <summary>
        /// Double-checked locking: the second null test inside the lock stops two threads that both
        /// saw null from each building an instance.
        /// </summary>
        public static MultiCommCellSamlTokenManager GetInstance()
        {
            if (instance == null)
            {
                lock (singleTonLock)
                {
                    if (instance == null)
                    {
                        instance = new MultiCommCellSamlTokenManager();
                    }
                }
            }

            return instance;
        }

        private string GetSamlTokenOrDefault(string multiCommcellUsername)
        {
            long currentTime = GetEpoch();
            Tuple<string, long> value = samlTokenMap.GetValueOrDefault(multiCommcellUsername);

            if (value != null)
            {
                SLogger.Write(GALLANIX.WebServer.Services.Severity.Info, string.Format("Token stats- currentTime: [{0}] map time: [{1}] cacheValidity: [{2}] keyGenerationTime: [{3}]", currentTime, value.Item2, cacheValidity, keyGenerationTime));
                // Example: a token stored at 1000 is returned at 4299, since its age of 3299 is
                // below 3300. At 4300 null is returned and the caller creates a new token.
                if (currentTime - value.Item2 < cacheValidity - keyGenerationTime)
                {
                    return value.Item1;
                }
            }

            return null;
        }

        private string createSamelToken(string multiCommCellUserName)
        {
            object lockObject = GlobalLockMap.GetOrAdd(multiCommCellUserName, x => new object());
            if (lockObject == null)
            {
                SLogger.Write(GALLANIX.WebServer.Services.Severity.Error, "Could not get GlobalLockMap for [" + multiCommCellUserName + "]");
                return string.Empty;
            }

            string token = string.Empty;
            lock (lockObject)
            {
                // Checking again under the lock lets threads that waited take the token stored by
                // the first thread instead of creating another.
                token = GetSamlTokenOrDefault(multiCommCellUserName);

                if (token == null)
                {
                    string errorMessage = string.Empty;
                    string password = string.Empty;
                    // A non-zero result means failure: an empty string is returned and the map is
                    // left unchanged, so the next call tries again.
                    if (samlTokenManagedCppSharp.CreateSAMLToken(out token, multiCommCellUserName, password, 0, out errorMessage, false, cacheValidityInMinutes) != 0)
                    {
                        SLogger.Write(GALLANIX.WebServer.Services.Severity.Error, "Error while creating SAML token : [" + errorMessage + "] for username [" + multiCommCellUserName + "]");
                        return string.Empty;
                    }

                    samlTokenMap[multiCommCellUserName] = new Tuple<string, long>(token, GetEpoch());
                }
            }

            return token;
        }

        /// <summary>
        /// Whole seconds elapsed since a fixed UTC reference instant. Only differences between two
        /// such values are used.
        /// </summary>
        private static long GetEpoch()
        {
            return (long)(DateTime.UtcNow - new DateTime(2018, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// Returns a cached or newly created token, or an empty string (never null) when creation
        /// fails.
        /// </summary>
        public string GetSamlToken(string multiCommcellUsername)
        {
            string token = GetSamlTokenOrDefault(multiCommcellUsername);

            if (token != null)
                return token;

            SLogger.Write(GALLANIX.WebServer.Services.Severity.Info, "Could not find token in map. Creating a new token for user [" + multiCommcellUsername + "]");

            // Take write lock
            return createSamelToken(multiCommcellUsername);
        }
    }
}
