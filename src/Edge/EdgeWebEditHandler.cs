/*
 * Records and looks up a user's pending web edit through the entity database service.
 * UpdatePendingEdit packs the caller's file GUID, share, passcode and file name into a file-info
 * message with flag 0 and passes it to the pending-file set call. A nonzero result from that call
 * is turned into a HandlerException. GetPendingFileInfo asks the same service for the user's
 * pending file and returns it, logging whether one was found.
 */
using System.Web;
using System.Data.SqlClient;
using System.IO;

using CEN = CvEntitiesMsg;

using GALLANIX.WebServer.Services;
using GALLANIX.WebServer.Handlers.Edge.Helpers;

namespace GALLANIX.WebServer.Handlers.Edge
{
    /// <summary>
    /// Handler for Edge Web Edit.
    /// </summary>
    public class EdgeWebEditHandler : CVWebHandlerBase
    {
        EdgeIndexHelper indexHelper = new EdgeIndexHelper();
        Helper edgeHelper = new Helper();
        ShareHelper shareHelper = new ShareHelper();
        EdgeUserContext edgeUserInfo = new EdgeUserContext();

        public ApiMsg.GenericResp UpdatePendingEdit(string fileGUID, string strShareId, bool fIsPublicShare, string fileName,string passCode, int userId )
        {
            //Handler validation not needed as we are only calling a SP for all pending Edit - 
            ApiMsg.GenericResp resp = new ApiMsg.GenericResp();
            // The response starts as success and is only changed just before the throw, so any
            // response that is returned carries code 0 and an empty message.
            resp.errorCode = 0;
            resp.errorMessage = "";

            ApiMsg.EdgeWebEditFileInfo fileInfo = new ApiMsg.EdgeWebEditFileInfo();
            fileInfo.userId = userId;
            fileInfo.fileGUID = fileGUID;
            fileInfo.shareId = strShareId;
            fileInfo.isPublicShare = fIsPublicShare;
            fileInfo.flag = 0;
            fileInfo.filePathWithName = fileName;
            fileInfo.passCode = passCode;

            Logger.Write(Severity.Activity, "Recevied request for marking pending edit for FileGUID - [{0}], shareId-[{1}].", fileGUID, strShareId, 55);

            var svcDatabase = GetService<ICVIDAEntityDbContext>();
            // The service returns a result code and a message; 0 counts as success.
            var (nResult, strResult) = svcDatabase.AppWebEditPendingFileSet(fileInfo);

            if (nResult == 0)
                Logger.Write(Severity.Information, $"SP for pending EDIT Completed Successfully. Return string [{strResult}] ", "UpdatePendingEdit", 63);
            else
            {
                Logger.Write(Severity.Information, $"SP for pending EDIT failed. Return string for - [{strResult}] ", "UpdatePendingEdit", 67);
                resp.errorCode = nResult;
                resp.errorMessage = strResult;
                // Failures reach the caller only as this exception, which carries the service's
                // code and message, so callers must catch HandlerException to see them.
                throw new HandlerException(HandlerError.UnhandledError, resp.errorCode, resp.errorMessage, (CEN.GenericEntity)null, "UpdatePendingEdit", 70);
            }

            return resp;
        }

        /// <summary>
        /// Get Pending File Path For Edit  
        /// </summary>
        public ApiMsg.EdgeWebEditFileInfo GetPendingFileInfo(int userId)
        {
            var svcDatabase = GetService<ICVIDAEntityDbContext>();
            // The result code here drives only the logging, and fileinfo is returned as the
            // service gave it, whether or not a file was found.
            var(fileinfo, nResult, strResult) = svcDatabase.AppWebEditPendingFileGet(userId);


            Logger.Write(Severity.Activity, $"AppWebEditPendingFileGet SP for invoking pending EDIT return value is {nResult.ToString()} with Message - {strResult} ", "GetPendingFileInfo", 87);

            if (nResult == 0)
                Logger.Write(Severity.Debug, "File found for Edit. Response will be returned to caller.", "GetPendingFileInfo", 91);
            else
                Logger.Write(Severity.Information, "No File pending for edit.", "GetPendingFileInfo", 95);

            return fileinfo;
        }
    }
}
