// Stand-in for the cloud director service (outside cloud service, plain stand-in): the metadata
// call signs in with the given credentials and sets a key on an object's metadata URL; the values
// set are kept in this process by URL.
using System;
using System.Collections.Concurrent;

namespace GALLANIX.WebServer.Handlers.Authentication
{
    public class VCloudExternalAuthentication
    {
        /// <summary>The metadata set: object URL and key to value.</summary>
        public static ConcurrentDictionary<(string url, string key), string> Metadata { get; } = new ConcurrentDictionary<(string, string), string>();

        private string objectUrl;

        public void InitializeVCloudExternalURLs(string host, string objectPath, string objectGuid)
        {
            objectUrl = $"https://{host}/api/{objectPath}/{objectGuid}";
        }

        public void VCloudDirectorMetadata(ApiMsg.VCDMetadata request, DM2ContentIndexingMsg.CheckCredentialReq credentials)
        {
            if (objectUrl == null)
            {
                throw new InvalidOperationException("The cloud director URLs are not initialized.");
            }
            if (string.IsNullOrWhiteSpace(credentials?.username) || string.IsNullOrEmpty(credentials.password))
            {
                throw new UnauthorizedAccessException("Cloud director sign-in refused: no credentials.");
            }
            Metadata[(objectUrl + "/metadata", request.keyName)] = request.keyValue;
        }
    }
}
