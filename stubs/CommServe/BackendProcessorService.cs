// Stand-in for the CommServe's database and app manager requests (host): the edge drive look-up
// answers from the drives of commserve.json ("edgeDrives"), and configuring a user's edge drive
// makes one on the edge drive client (record "edgeDriveClient"; without it error 10005). Other
// requests go to CommServ.
using System;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    public class BackendProcessorService : IBackendProcessorService
    {
        public (int, ProcessingInfoBase) HandleMessageDB(ProcessingInfoBase req, Type responseType, bool useCurrentSessionUserInfo, int userId, int appId, string callingMethodName = "")
        {
            if (req is ApiMsg.GetEdgeDriveUserInfoRequest driveReq)
            {
                lock (CommServ.Instance.Received)
                {
                    CommServ.Instance.Received.Add((req, userId));
                }
                return (0, FindDrive(driveReq));
            }
            return CommServ.Instance.HandleMessage(req, responseType, null, userId, 0, callingMethodName);
        }

        public (int, ProcessingInfoBase) HandleMessageAppManager(ProcessingInfoBase req, Type responseType, bool useCurrentSessionUserInfo, int userId, int appId, string callingMethodName = "")
        {
            if (req is AppMsg.ConfigureEdgeDriveRequest)
            {
                lock (CommServ.Instance.Received)
                {
                    CommServ.Instance.Received.Add((req, userId));
                }
                return (0, ConfigureEdgeDrive(userId));
            }
            return CommServ.Instance.HandleMessage(req, responseType, null, userId, 0, callingMethodName);
        }

        /// <summary>
        /// The drive of the user, subclient or sync web folder asked for. A user without a drive
        /// gets an answer without one; an unknown subclient or folder an error.
        /// </summary>
        private static ApiMsg.GetEdgeDriveUserInfoResponse FindDrive(ApiMsg.GetEdgeDriveUserInfoRequest req)
        {
            ApiMsg.GetEdgeDriveUserInfoResponse drive;
            lock (EdgeData.Drives)
            {
                drive = EdgeData.Drives.FirstOrDefault(d => req.user != null ? d.entity.userId == req.user.userId
                    : req.subclient != null ? d.entity.subclientId == req.subclient.subclientId
                    : req.syncwebfolder != null && d.syncwebfolder.syncWebFolderId == req.syncwebfolder.syncWebFolderId);
            }
            if (drive == null && req.user == null)
            {
                return new ApiMsg.GetEdgeDriveUserInfoResponse { error = new AppMsg.Error { errorCode = 2, errorMessage = "No edge drive has this subclient or sync web folder." } };
            }
            return drive ?? new ApiMsg.GetEdgeDriveUserInfoResponse();
        }

        private static AppMsg.CreateSyncWebFolderResp ConfigureEdgeDrive(int userId)
        {
            var client = CommServ.Instance.Record<CvEntitiesMsg.ClientEntity>("edgeDriveClient");
            if (client == null)
            {
                return new AppMsg.CreateSyncWebFolderResp { response = new AppMsg.SyncWebFolderResponse { errorCode = 10005 } };
            }
            lock (EdgeData.Drives)
            {
                var drive = new ApiMsg.GetEdgeDriveUserInfoResponse
                {
                    entity = new CvEntitiesMsg.GenericEntity { clientId = client.clientId, subclientId = EdgeData.Drives.Select(d => d.entity.subclientId).DefaultIfEmpty(0).Max() + 1, userId = userId },
                    syncwebfolder = new CvEntitiesMsg.SyncWebFolderEntity { syncWebFolderId = EdgeData.Drives.Select(d => d.syncwebfolder.syncWebFolderId).DefaultIfEmpty(0).Max() + 1 },
                    rootGUID = Guid.NewGuid().ToString("N").ToUpperInvariant()
                };
                EdgeData.Drives.Add(drive);
                return new AppMsg.CreateSyncWebFolderResp
                {
                    response = new AppMsg.SyncWebFolderResponse { errorCode = 0, entity = drive.entity },
                    syncWebFolder = drive.syncwebfolder,
                    edgeDriveInfo = new AppMsg.EdgeDriveInfo { rootGUID = drive.rootGUID, driveType = drive.driveType }
                };
            }
        }
    }
}
