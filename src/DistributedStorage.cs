/*
 * Handles registering, reading, updating, deleting and syncing distributed storages by turning an
 * id or request into a request message and sending it through the base ProcessMessage with -1 for
 * both user and locale. Every method follows the same order: validate the id, build or complete
 * the request, send it, and treat any errorCode other than exactly 0 as failure. A failure is
 * logged, then thrown as a HandlerException carrying the response's code and message, or -1 and a
 * default text when they are missing. For reads and syncs an id of 0 means all storages, while
 * update and delete demand a positive id.
 */
using System.Collections.Generic;
using System.Data.Common;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Classes for Distributed Storage Rest APIs
    /// </summary>
    public class DistributedStorage : CVWebHandlerBase
    {
        /// <summary>
        /// Process add distributed storage
        /// </summary>
        public AppMsg.RegisterDistributedStorageResponse RegisterDistributedStorage(AppMsg.RegisterDistributedStorageRequest request)
        {
            // Call the base handler to process the request
            AppMsg.RegisterDistributedStorageResponse response = ProcessMessage<AppMsg.RegisterDistributedStorageResponse>(
                request, true, -1, -1, "RegisterDistributedStorage", 32);

            // These handlers take no user or locale id and pass -1 for both to ProcessMessage.
            // Only an errorCode of exactly 0 counts as success; a null response or null error also
            // enters this branch, because the lifted != operator returns true when comparing 0
            // with a null int?, and is reported with code -1 and the log's message.
            if (0 != response?.error?.errorCode)
            {
                // The failure is logged before the throw so the code and message are recorded even
                // if the caller swallows the exception.
                Logger.Write(Severity.Error,
                    $"Failed to register distributed storages, errorCode: [{response?.error?.errorCode}], errorMessage: [{response?.error?.errorMessage}]",
                    "RegisterDistributedStorage", 36);
                // When the response or its error is null, the code falls back to -1 and the
                // message to the fixed text, so the exception always carries a code and message.
                throw new HandlerException(HandlerError.GeneralError, response?.error?.errorCode ?? -1, response?.error?.errorMessage ?? "Failed to register distributed storages", null, "RegisterDistributedStorage", 37);
            }

            // This point is reached only when errorCode equalled 0, which means response and its
            // error were non-null.
            Logger.Write(Severity.Info, $"Successfully registered distributed storage, name: [{response.distributedStorage.distributedStorageName}], id: [{response.distributedStorage.distributedStorageId}]", "RegisterDistributedStorage", 40);

            return response;
        }

        /// <summary>
        /// Process get distributed storages
        /// </summary>
        public AppMsg.GetDistributedStorageResponse GetDistributedStorages(int distributedStorageId, AppMsg.GetDistributedStoragePermissionType permissionType = AppMsg.GetDistributedStoragePermissionType.GetAlloweduserAndUsergroups)
        {
            // Negative ids are rejected with code 1, for example -3; 0 passes because it asks for
            // every storage.
            if (0 > distributedStorageId)
            {
                Logger.Write(Severity.Error, "Invalid distributed storage id for getting distributed storage", "GetDistributedStorages", 48);
                throw new HandlerException(HandlerError.GeneralError, 1, "Invalid distribute storage id", null, "GetDistributedStorages", 49);
            }

            // Construct the request
            AppMsg.GetDistributedStorageRequest request = new AppMsg.GetDistributedStorageRequest();
            // With id 0 the request lists all storages and carries the permission type; for any
            // positive id it carries only a single storage entity, and permissionType is not sent.
            if (0 == distributedStorageId)
            {
                request.listAllDistributedStorages = true;
                request.getPermissionType = permissionType;
            }
            else
            {
                // Only the id is set on the entity, which serves as the lookup key for the single
                // storage.
                CvEntitiesMsg.DistributedStorageEntity distributedStorage = new CvEntitiesMsg.DistributedStorageEntity {
                    distributedStorageId = distributedStorageId
                };

                request.distributedStorage = distributedStorage;
            }

            // Call the base handler to process the request
            AppMsg.GetDistributedStorageResponse response = ProcessMessage<AppMsg.GetDistributedStorageResponse>(
                request, true, -1, -1, "GetDistributedStorages", 68);

            // Same success test as in RegisterDistributedStorage: only an errorCode of exactly 0
            // avoids the throw.
            if (0 != response?.error?.errorCode)
            {
                Logger.Write(Severity.Error, $"Failed to get distributed storages, errorCode: [{response?.error?.errorCode}], errorMessage: [{response?.error?.errorMessage}]",
                    "GetDistributedStorages", 72);
                throw new HandlerException(HandlerError.GeneralError, response?.error?.errorCode ?? -1, response?.error?.errorMessage ?? "Failed to get distributed storages", null, "GetDistributedStorages", 73);
            }

            // The request flag is true exactly when distributedStorageId was 0, so the success
            // message matches the kind of read that was made.
            if (request.listAllDistributedStorages)
            {
                Logger.Write(Severity.Info, "Successfully retrieved all distributed storages", "GetDistributedStorages", 78);
            }
            else
            {
                Logger.Write(Severity.Info, $"Successfully retrieved distributed storage, id: [{distributedStorageId}]", "GetDistributedStorages", 82);
            }

            return response;
        }

        /// <summary>
        /// Process update distributed storage
        /// </summary>
        public AppMsg.UpdateDistributedStorageResponse UpdateDistributedStorage(int distributedStorageId, AppMsg.UpdateDistributedStorageRequest request)
        {
            // Unlike reads and syncs, 0 is not allowed here, since an update must target one
            // existing storage; 0 and negatives throw code 1.
            if (0 >= distributedStorageId)
            {
                Logger.Write(Severity.Error, "Invalid distributed storage id for updating distributed storage", "UpdateDistributedStorage", 92);
                throw new HandlerException(HandlerError.GeneralError, 1, "Invalid distribute storage id", null, "UpdateDistributedStorage", 93);
            }

            // process distributed storage id set in the request
            if (null == request?.distributedStorageInfo?.distributedStorage)
            {
                // When the body names no storage, a new entity holding the id argument is
                // attached, creating the request and its info object if either is null, so a null
                // request still becomes a valid update by id.
                CvEntitiesMsg.DistributedStorageEntity distributedStorage = new CvEntitiesMsg.DistributedStorageEntity {
                    distributedStorageId = distributedStorageId
                };

                request = request ?? new AppMsg.UpdateDistributedStorageRequest();
                request.distributedStorageInfo = request.distributedStorageInfo ?? new AppMsg.DistributedStorageInfo();
                request.distributedStorageInfo.distributedStorage = distributedStorage;
            }
            else
            {
                // A body id of 0 is treated as unset and filled from the argument, e.g. argument 7
                // with body 0 becomes 7, while body 7 is left as is.
                if (0 == request.distributedStorageInfo.distributedStorage.distributedStorageId)
                {
                    request.distributedStorageInfo.distributedStorage.distributedStorageId = distributedStorageId;
                }
                else if (distributedStorageId != request.distributedStorageInfo.distributedStorage.distributedStorageId)
                {
                    // Reached when the body names a different storage, e.g. argument 7 but body 9;
                    // the request is refused with code 2 before anything is sent.
                    Logger.Write(Severity.Error, "Incorrect distributed storage id for updating distributed storage", "UpdateDistributedStorage", 112);
                    throw new HandlerException(HandlerError.GeneralError, 2, "Incorrect distribute storage id set in update storage request", null, "UpdateDistributedStorage", 113);
                }
            }

            // Call the base handler to process the request
            AppMsg.UpdateDistributedStorageResponse response = ProcessMessage<AppMsg.UpdateDistributedStorageResponse>(
                request, true, -1, -1, "UpdateDistributedStorage", 117);

            // Only an errorCode of exactly 0 counts as success, as in the other methods.
            if (0 != response?.error?.errorCode)
            {
                Logger.Write(Severity.Error,
                    $"Failed to update distributed storage, id: [{distributedStorageId}], errorCode: [{response?.error?.errorCode}], errorMessage: [{response?.error?.errorMessage}]",
                    "UpdateDistributedStorage", 121);
                throw new HandlerException(HandlerError.GeneralError, response?.error?.errorCode ?? -1, response?.error?.errorMessage ?? "Failed to update distributed storage", null, "UpdateDistributedStorage", 122);
            }
          
            // The logged id is the argument, which by now equals the id in the request.
            Logger.Write(Severity.Info, $"Successfully updated distributed storage, id: [{distributedStorageId}]", "UpdateDistributedStorage", 125);
            return response;
        }

        /// <summary>
        /// Process delete distributed storage
        /// </summary>
        public AppMsg.DeleteDistributedStorageResponse DeleteDistributedStorage(int distributedStorageId)
        {
            // Delete refuses 0 as well as negatives, so there is no delete-all path.
            if (0 >= distributedStorageId)
            {
                Logger.Write(Severity.Error, $"Invalid distributed storage id [{distributedStorageId}] for deleting distributed storage", "DeleteDistributedStorage", 134);
                throw new HandlerException(HandlerError.GeneralError, 1, "Invalid distribute storage id", null, "DeleteDistributedStorage", 135);
            }

            // Construct the request
            AppMsg.DeleteDistributedStorageRequest request = new AppMsg.DeleteDistributedStorageRequest {
                distributedStorage = new CvEntitiesMsg.DistributedStorageEntity {
                    distributedStorageId = distributedStorageId
                }
            };

            // Call the base handler to process the request
            AppMsg.DeleteDistributedStorageResponse response = ProcessMessage<AppMsg.DeleteDistributedStorageResponse>(
                request, true, -1, -1, "DeleteDistributedStorage", 146);

            // A missing response or error is handled as failure, in the same way as in the other
            // methods.
            if (0 != response?.error?.errorCode)
            {
                Logger.Write(Severity.Error,
                    $"Failed to delete distributed storage, id: [{distributedStorageId}], errorCode: [{response?.error?.errorCode}], errorMessage: [{response?.error?.errorMessage}]",
                    "DeleteDistributedStorage", 150);
                throw new HandlerException(HandlerError.GeneralError, response?.error?.errorCode ?? -1, response?.error?.errorMessage ?? "Failed to delete distributed storage", null, "DeleteDistributedStorage", 151);
            }

            Logger.Write(Severity.Info, $"Successfully deleted distributed storage, id: [{distributedStorageId}]", "DeleteDistributedStorage", 154);
            return response;
        }

        /// <summary>
        /// Process sync distributed storage
        /// </summary>
        public AppMsg.SyncDistributedStorageResponse SyncDistributedStorage(int distributedStorageId)
        {
            // Only negatives are rejected; 0 is allowed and asks for every storage to be synced.
            if (0 > distributedStorageId)
            {
                Logger.Write(Severity.Error, $"Invalid distributed storage id [{distributedStorageId}] for sync distributed storage", "SyncDistributedStorage", 163);
                throw new HandlerException(HandlerError.GeneralError, 1, "Invalid distribute storage id", null, "SyncDistributedStorage", 164);
            }

            // Construct the request
            AppMsg.SyncDistributedStorageRequest request = new AppMsg.SyncDistributedStorageRequest {
                distributedStorage = new List<CvEntitiesMsg.DistributedStorageEntity>()
            };

            // With id 0 the list stays empty and syncAllDistributedStorages marks the request;
            // otherwise the list holds exactly one entity with the given id.
            if (0 == distributedStorageId)
            {
                request.syncAllDistributedStorages = true;
            }
            else
            {
                CvEntitiesMsg.DistributedStorageEntity distributedStorage = new CvEntitiesMsg.DistributedStorageEntity {
                    distributedStorageId = distributedStorageId
                };

                request.distributedStorage.Add(distributedStorage);
            }

            // Call the base handler to process the request
            AppMsg.SyncDistributedStorageResponse response = ProcessMessage<AppMsg.SyncDistributedStorageResponse>(
                request, true, -1, -1, "SyncDistributedStorage", 185);

            // Failure handling is identical to the other methods: log first, then throw with the
            // response's code or -1.
            if (0 != response?.error?.errorCode)
            {
                Logger.Write(Severity.Error, $"Failed to sync distributed storages, errorCode: [{response?.error?.errorCode}], errorMessage: [{response?.error?.errorMessage}]",
                    "SyncDistributedStorage", 189);
                throw new HandlerException(HandlerError.GeneralError, response?.error?.errorCode ?? -1, response?.error?.errorMessage ?? "Failed to sync distributed storages", null, "SyncDistributedStorage", 190);
            }

            // The flag is set only when the id was 0, so this picks between the all-storages and
            // single-id success messages.
            if (request.syncAllDistributedStorages)
            {
                Logger.Write(Severity.Info, "Successfully sync'd all distributed storages", "SyncDistributedStorage", 195);
            }
            else
            {
                Logger.Write(Severity.Info, $"Successfully sync'd distributed storage, id: [{distributedStorageId}]", "SyncDistributedStorage", 199);
            }

            return response;
        }
    }
}
