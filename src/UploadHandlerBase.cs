using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using DM2ContentIndexingMsg;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Base of the file upload handlers: the request XML names the destination, the user is checked,
    /// the file's bytes are cached on this server, and the handler's post-upload action takes them
    /// to the destination. A refused or failed upload is answered as an error.
    /// </summary>
    public abstract class UploadHandlerBase : CVWebHandlerBase
    {
        /// <summary>The error code of an upload refused for its request or its user.</summary>
        protected int CanceledReasonCode { get; } = 2006;

        /// <summary>The upload's id in the CommServe's table of uploads.</summary>
        protected int RequestId { get; private set; }

        /// <summary>The file's copy in this server's upload cache.</summary>
        protected string LocalFilePath { get; private set; }

        /// <summary>The file's path on the destination client.</summary>
        protected string DestPath { get; private set; }

        /// <summary>The destination client's path delimiter.</summary>
        protected char destPathDelimiter { get; set; } = Path.DirectorySeparatorChar;

        protected abstract UploadFileReq GetUploadReq(string xmlStr, [CallerMemberName] string __lM = "", [CallerLineNumber] int __lN = 0);

        protected abstract bool CanUserUpload();

        protected abstract bool doPostUploadAction();

        /// <summary>
        /// Uploads a file: uploadXml is the handler's upload request, fileBytes the file's content.
        /// </summary>
        public AppMsg.GenericResp Upload(string uploadXml, byte[] fileBytes)
        {
            UploadFileReq req;
            try
            {
                req = GetUploadReq(uploadXml);
            }
            catch (Exception e) when (!(e is HandlerException))
            {
                throw new HandlerException(HttpStatusCode.BadRequest, CanceledReasonCode, e.Message, null, "UploadHandlerBase.Upload");
            }

            if (!CanUserUpload())
            {
                throw new HandlerException(HttpStatusCode.Forbidden, CanceledReasonCode, "The user may not upload this file.", null, "UploadHandlerBase.Upload");
            }

            DestPath = req.destFilePath + destPathDelimiter + req.fileContent.fileName;
            RequestId = GetService<ISyncUploadDownloadDbContext>().CreateUploadRequest(req.destEntity.clientId, DestPath);
            LocalFilePath = Path.Combine(Path.GetTempPath(), "upload-cache", RequestId.ToString(), req.fileContent.fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(LocalFilePath));
            File.WriteAllBytes(LocalFilePath, fileBytes);
            Logger.Write(Severity.Debug, $"Cached [{fileBytes.Length}] bytes for request [{RequestId}] to [{DestPath}].");

            try
            {
                if (!doPostUploadAction())
                {
                    throw new Exception($"The upload to [{DestPath}] was not completed.");
                }
            }
            catch (Exception e) when (!(e is HandlerException))
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, e.Message, null, "UploadHandlerBase.Upload");
            }
            return new AppMsg.GenericResp();
        }
    }
}
