/*
 * Resolves a user's edge drive details and stores them on this context object: the sync web
 * folder, client, subclient, root GUID and drive type. The special user id -40 is resolved by
 * subclient or sync web folder instead. The constructor takes the logged-in user's id and GUID
 * from the web session service. initEdgeDriveInfo and GetEdgeDriveInfoForUser pick a lookup mode
 * and call GetEdgeDriveInfo, which reads the cache first and otherwise queries the backend; for
 * user lookups with create set, it can also configure a new drive through ConfigureEdgeDrive.
 * Results are cached and copied into the public properties, which are valid only after a true
 * result.
 */
using System;
using System.Net;
using DM2WebLib.DM2Cache;
using GALLANIX.WebServer.Services;
using System.Security.Cryptography;

namespace GALLANIX.WebServer.Handlers.Edge.Helpers
{
  public class EdgeUserContext : CVWebHandlerBase
  {
    /// <summary>
    /// Logged-in user's GUID, passed as the extra argument on user-scoped cache reads and writes.
    /// </summary>
    private string userGUID;
    /// <summary>
    /// Chooses the request field and the cache key prefix that GetEdgeDriveInfo uses.
    /// </summary>
    enum GetEdgeDriveInfoType
    {
      SUBCLIENT,
      SYNCWEBFOLDER,
      USER
    }

    /// <summary>
    /// clientId, rootGUID and driveType are filled only by a successful lookup; subclientId and
    /// syncWebFolderId are also read as inputs by initEdgeDriveInfo when userId is -40.
    /// </summary>
    public int clientId { get; set; }

    public int subclientId { get; set; }

    public int userId { get; set; }

    public int localeId { get; set; }

    public int syncWebFolderId { get; set; }

    public string rootGUID { get; set; }
    public AppMsg.EdgeSystemDriveTypes driveType { get; set; }
    protected IServiceProvider Provider { get; }
    protected IBackendProcessorService BackendProcessor { get; }
    protected IWebSessionInfoService WebSessionInfo { get; }

    /// <summary>
    /// WebSessionInfo must be resolved before the session query, which then sets userId and
    /// userGUID for the later lookups.
    /// </summary>
    public EdgeUserContext()
    {
      BackendProcessor = this.GetService<IBackendProcessorService>();
      WebSessionInfo = this.GetService<IWebSessionInfoService>();
      WebSessionInfo.GetLoggedInUserInfo(out string userGUID, out int userId, out string tempParam);
      this.userId = userId;
      this.userGUID = userGUID;


    }

    /// <summary>
    /// Check and initialize edge drive information in the user context
    /// </summary>
    /// <returns>true if the edge content store information is retrieved successfully</returns>
    public bool initEdgeDriveInfo()
    {
      var success = false;

      // A zero userId means no logged-in user was found, so no lookup is attempted.
      if (userId == 0)
      {
        Logger.Write(Severity.Information, "Failed to init edge drive info as userId is 0.", "initEdgeDriveInfo", 55);
        success = false;
      }
      else
      if (userId == -40)
      {
        // For -40, a positive subclientId wins over syncWebFolderId; one of them must be set
        // beforehand, or false is returned after logging.
        if (subclientId > 0)
          success = GetEdgeDriveInfo(subclientId, GetEdgeDriveInfoType.SUBCLIENT);
        else if (syncWebFolderId > 0)
          success = GetEdgeDriveInfo(syncWebFolderId, GetEdgeDriveInfoType.SYNCWEBFOLDER);
        else
          Logger.Write(Severity.Information, $"subclientId/syncWebFolderId should be set. subclientId:{subclientId}, syncWebFolderId:{syncWebFolderId}.", "initEdgeDriveInfo", 67);
      }
      else
      {
        // Any other user is looked up by id with create true, so a missing drive is configured on
        // the spot.
        success = GetEdgeDriveInfo(userId, GetEdgeDriveInfoType.USER, true);
      }
      return success;
    }
    /// <summary>
    /// Returns true only when drive info came from the cache, the backend or a new configuration;
    /// on false the properties keep their earlier values, apart from the id written in the switch
    /// below.
    /// </summary>
    private bool GetEdgeDriveInfo(int inputParam, GetEdgeDriveInfoType type, bool create = false)
    {
      var ret = false;
      ApiMsg.GetEdgeDriveUserInfoResponse edgeDriveUserInfo = null;
      if (inputParam == 0)
      {
        Logger.Write(Severity.Information, $"Error : {type.ToString()} Id should be supplied.", "GetEdgeDriveInfo", 85);
      }
      else
      {
        var key = "";
        var edgeDriveReq = new ApiMsg.GetEdgeDriveUserInfoRequest();
        switch (type)
        {
          case GetEdgeDriveInfoType.SUBCLIENT:
            // Subclient 12, for example, gives the key "EdgeContentStoreInfo_SubClient_12".
            key = $"EdgeContentStoreInfo_SubClient_{inputParam}";
            edgeDriveReq = new ApiMsg.GetEdgeDriveUserInfoRequest() { subclient = new CvEntitiesMsg.SubClientEntity { subclientId = inputParam } };
            // The input id is written back before the lookup, so it stays set even if the lookup
            // fails.
            subclientId = inputParam;
            break;
          case GetEdgeDriveInfoType.SYNCWEBFOLDER:
            key = $"EdgeContentStoreInfo_SyncWebFolder_{inputParam}";
            edgeDriveReq = new ApiMsg.GetEdgeDriveUserInfoRequest() { syncwebfolder = new CvEntitiesMsg.SyncWebFolderEntity { syncWebFolderId = inputParam } };
            syncWebFolderId = inputParam;
            break;
          case GetEdgeDriveInfoType.USER:
            key = $"EdgeContentStoreInfo_User_{inputParam}";
            edgeDriveReq = new ApiMsg.GetEdgeDriveUserInfoRequest() { user = new CvEntitiesMsg.UserEntity { userId = inputParam } };
            userId = inputParam;
            break;
        }

        // User entries are read with userGUID, while subclient and sync web folder entries use the
        // plain key.
        var edgeDriveInfo = type == GetEdgeDriveInfoType.USER ? CacheImpl.Get(key, userGUID) : CacheImpl.Get(key);
        // A cached object of another type counts as a miss; on a hit, the assignment inside the
        // condition already fills edgeDriveUserInfo.
        if (edgeDriveInfo == null || (edgeDriveUserInfo = edgeDriveInfo as ApiMsg.GetEdgeDriveUserInfoResponse) == null)
        {
          // userId here is the property, which the USER case has just set to inputParam.
          var (errorCode, msg) = this.BackendProcessor.HandleMessageDB(edgeDriveReq, typeof(ApiMsg.GetEdgeDriveUserInfoResponse), false, userId, appId: -1, callingMethodName: "GetEdgeDriveInfo");

          if (errorCode != 0)
          {
            Logger.Write(Severity.Information, $"Failed to get edge user info. ErrorCode: {errorCode}.", "GetEdgeDriveInfo", 116);
          }
          else
          {
            var errResp = msg as ApiMsg.GetEdgeDriveUserInfoResponse;

            // A response counts as success when its error is absent or its errorCode is 0.
            if (errResp != null && (errResp.error == null || errResp.error.errorCode == 0))
            {
              if (type == GetEdgeDriveInfoType.USER)
              {
                // A blank root GUID, or one equal to the literal \%EdgeDrive%, is treated as no
                // drive and leads to configuration when create is true.
                if (!String.IsNullOrWhiteSpace(errResp.rootGUID) && !errResp.rootGUID.Equals("\\%EdgeDrive%"))
                  edgeDriveUserInfo = errResp;
                else
                if (create)
                {
                  //try to configure 
                  Logger.Write(Severity.Verbose, $"Configuring edge drive for userId:{userId}.", "GetEdgeDriveInfo", 129);
                  // ConfigureEdgeDrive throws on failure, and the exception leaves this method and
                  // initEdgeDriveInfo uncaught.
                  var configureEdgeRes = ConfigureEdgeDrive(userId);
                  // Every object checked here is dereferenced when the response is built below.
                  if (configureEdgeRes != null
                       && configureEdgeRes.response != null 
                       && configureEdgeRes.response.errorCode == 0 
                       && configureEdgeRes.syncWebFolder != null 
                       && configureEdgeRes.response.entity != null 
                       && configureEdgeRes.edgeDriveInfo != null )
                  {
                    // Rebuilds the configuration result in the same shape as a backend response,
                    // so caching and the property copy treat both alike.
                    edgeDriveUserInfo = new ApiMsg.GetEdgeDriveUserInfoResponse{
                       entity = new CvEntitiesMsg.GenericEntity
                       {
                         clientId = configureEdgeRes.response.entity.clientId,
                         subclientId = configureEdgeRes.response.entity.subclientId,
                         userId = configureEdgeRes.response.entity.userId
                       },
                       syncwebfolder = new CvEntitiesMsg.SyncWebFolderEntity { syncWebFolderId = configureEdgeRes.syncWebFolder.syncWebFolderId },
                       rootGUID = configureEdgeRes.edgeDriveInfo.rootGUID,
                       driveType = configureEdgeRes.edgeDriveInfo.driveType
                    } ;
                  }
                }
              }
              else
              {
                // Subclient and sync web folder responses are accepted without the root GUID
                // check.
                edgeDriveUserInfo = errResp;
              }
              if (edgeDriveUserInfo != null)
              {
                // The write mirrors the read above: user entries are tied to userGUID.
                if (type == GetEdgeDriveInfoType.USER)
                  CacheImpl.AddToCustomEntity(key, edgeDriveUserInfo, userGUID);
                else
                  CacheImpl.Add(key, edgeDriveUserInfo);
                ret = true;

                // Marks SYNC_RESTORED drives with a flag that never expires, keyed by user and
                // subclient; user 5 with subclient 12 gives "ObjectStoreOwnerSubclient_5_12".
                if (edgeDriveUserInfo.driveType == AppMsg.EdgeSystemDriveTypes.SYNC_RESTORED)
                  CacheImpl.AddWithNoExpiration($"ObjectStoreOwnerSubclient_{edgeDriveUserInfo.entity.userId}_{edgeDriveUserInfo.entity.subclientId}", true);
              }
              else
              {
                Logger.Write(Severity.Information, $"Unable to get edge drive user info.inputParam:{inputParam}, type:{type},create:{create}", "GetEdgeDriveInfo", 152);
              }
            }
            else
            {
              Logger.Write(Severity.Information, $"Error occurred retrieving edge user info. ErrorCode: {errResp?.error?.errorCode},  ErrorMessage: {errResp?.error?.errorMessage}.", "GetEdgeDriveInfo", 157);
            }
          }
        }
        else
        {
          ret = true;
        }
      }

      if (ret)
      {
        // Reached with edgeDriveUserInfo set, from either the cache hit or the backend branch.
        syncWebFolderId = edgeDriveUserInfo.syncwebfolder.syncWebFolderId;
        subclientId = edgeDriveUserInfo.entity.subclientId;
        clientId = edgeDriveUserInfo.entity.clientId;
        rootGUID = edgeDriveUserInfo.rootGUID;
        driveType = edgeDriveUserInfo.driveType;
      }
      return ret;
    }
    /// <summary>
    /// Configure edge drive for a user. Used new apis are used for creating SWF. They return with proper errorstring in case of failures.
    /// </summary>
    public AppMsg.CreateSyncWebFolderResp ConfigureEdgeDrive(int userId)
    {
      // This zero is passed as the appId argument.
      var webFolderCreateStatus = 0;
      var configureEdgeDriveReq = new AppMsg.ConfigureEdgeDriveRequest
      {
      };

      // The request carries no fields, so the target user is identified only by the userId
      // argument.
      var resp = BackendProcessor.HandleMessageAppManager(configureEdgeDriveReq, typeof(AppMsg.CreateSyncWebFolderResp), false, userId: userId, appId: webFolderCreateStatus, callingMethodName: "ConfigureEdgeDrive");
      var webFolderResponse = resp.Item2 as AppMsg.CreateSyncWebFolderResp;
      // A missing response also counts as failure, because a null errorCode compares unequal to 0.
      if (resp.Item1 != 0 || webFolderResponse == null || webFolderResponse.response?.errorCode != 0)
      {
        // Error 10005 is given a readable message before it is logged.
        if (webFolderResponse?.response != null && webFolderResponse.response.errorCode == 10005)
        {
          webFolderResponse.response.errorString = "No Index server is configured for client";
        }
        Logger.Write(Severity.Information, $"Error : Failed to configure edge drive for user [{userId}] with Xml request [{XmlManagedMsg.XMLEncoder.encode(configureEdgeDriveReq)}] with error [{webFolderResponse?.response?.errorString}].", "ConfigureEdgeDrive", 191);
        // Every failure throws, so a returned value is always a successful response.
        throw new HandlerException(HttpStatusCode.BadRequest, $"Failed to configure edge drive.", null, "ConfigureEdgeDrive", 192);
      }

      return webFolderResponse;
    }
    /// <summary>
    /// Same lookup as the overload below, with the root GUID discarded.
    /// </summary>
    public bool GetEdgeDriveInfoForUser(int userId, ref int syncWebFolderId, ref int edgeClientId, ref int edgeSubclientId, bool create = true)
    {
      var rootGUID = "";
      return GetEdgeDriveInfoForUser(userId, ref syncWebFolderId, ref edgeClientId, ref edgeSubclientId, ref rootGUID, create);
    }
    /// <summary>
    /// The ref arguments are read as lookup ids in the -40 case. Resolved values land in this
    /// object's properties and in the ref arguments. With -40 and neither id positive, no lookup
    /// runs and false is returned.
    /// </summary>
    public bool GetEdgeDriveInfoForUser(int userId, ref int syncWebFolderId, ref int edgeClientId, ref int edgeSubclientId, ref string rootGUID, bool create = true)
    {
      var ret = false;
      // foundItems is set only after the ref values are copied, so an exception partway through
      // still returns false.
      var foundItems = false;
      try
      {
        if (userId == -40)
        {
          //not all edge drive will have subclient details for e.g. OneDrive. So check syncswebfolder in such cases.
          if (edgeSubclientId > 0)
            ret = GetEdgeDriveInfo(edgeSubclientId, GetEdgeDriveInfoType.SUBCLIENT);
          else if (syncWebFolderId > 0)
            ret = GetEdgeDriveInfo(syncWebFolderId, GetEdgeDriveInfoType.SYNCWEBFOLDER);

        }
        else
        {
          // With create true, a user without a drive gets one configured here.
          ret = GetEdgeDriveInfo(userId, GetEdgeDriveInfoType.USER, create);
        }

        if (ret)
        {
          foundItems = true;
          syncWebFolderId = this.syncWebFolderId;
          edgeClientId = clientId;
          edgeSubclientId = subclientId;
          rootGUID = this.rootGUID;
        }
      }
      catch (Exception excp)
      {
        // Exceptions, including a failed ConfigureEdgeDrive, are logged and swallowed, and the
        // method returns false.
        Logger.Write(Severity.Information, excp, "GetEdgeDriveInfoForUser", 229);

      }

      return foundItems;
    }
  }
}
