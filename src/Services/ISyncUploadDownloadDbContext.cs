namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe database's table of file uploads to client machines.
    /// </summary>
    public interface ISyncUploadDownloadDbContext
    {
        /// <summary>Records an upload to a client's file path and gives its request id.</summary>
        int CreateUploadRequest(int destClientId, string destPath);

        bool UpdateLocalFilePathAndFlags(int requestId, string localFilePath, int flags, int status);
    }
}
