// Stand-in for the native client library (AppMgrCppSharp.CVClientCppSharp, outside code), which
// sends files to client machines. The client machines of the stand-in data are this machine: an
// upload's cached file is moved to its destination path once its end of file is recorded.
using System;
using System.IO;
using GALLANIX.WebServer.CommServe;

namespace AppMgrCppSharp
{
    public static partial class CVClientCppSharp
    {
        private const int EndOfFileFlag = 1;

        public static int CacheUploadHelperManaged(int requestId)
        {
            UploadRecord upload;
            lock (SyncUploadDownloadDbContext.Uploads)
            {
                SyncUploadDownloadDbContext.Uploads.TryGetValue(requestId, out upload);
            }
            if (upload == null || upload.localFilePath == null || (upload.flags & EndOfFileFlag) == 0)
            {
                return 1;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(upload.destPath));
                File.Move(upload.localFilePath, upload.destPath, true);
                return 0;
            }
            catch (Exception)
            {
                return 2;
            }
        }
    }
}
