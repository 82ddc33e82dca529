// Stand-in for the CommServe database's table of file uploads to client machines (host): the
// uploads are held in this process.
using System.Collections.Generic;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    /// <summary>
    /// Keeps upload requests in a static, locked dictionary shared by all instances, numbering each
    /// Count + 1, then sets a request's file path, flags and status.
    /// </summary>
    public class UploadRecord
    {
        public int destClientId { get; set; }
        public string destPath { get; set; }
        public string localFilePath { get; set; }
        public int flags { get; set; }
        public int status { get; set; }
    }

    public class SyncUploadDownloadDbContext : ISyncUploadDownloadDbContext
    {
        /// <summary>The uploads, by request id.</summary>
        public static Dictionary<int, UploadRecord> Uploads { get; } = new Dictionary<int, UploadRecord>();

        public int CreateUploadRequest(int destClientId, string destPath)
        {
            lock (Uploads)
            {
                int requestId = Uploads.Count + 1;
                Uploads[requestId] = new UploadRecord { destClientId = destClientId, destPath = destPath };
                return requestId;
            }
        }

        public bool UpdateLocalFilePathAndFlags(int requestId, string localFilePath, int flags, int status)
        {
            lock (Uploads)
            {
                if (!Uploads.TryGetValue(requestId, out var upload))
                {
                    return false;
                }
                upload.localFilePath = localFilePath;
                upload.flags = flags;
                upload.status = status;
                return true;
            }
        }
    }
}
