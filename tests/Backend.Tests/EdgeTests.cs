/*
 * Exercises Edge share and drive handling, partly through HTTP routes and partly by calling
 * ShareHelper, EdgeUserContext and a non-public CVWebHandlerDrive method directly. Direct calls
 * need a sign-in first, plus the Authsharetoken header on the current HTTP context when a share
 * token is wanted. ValidateShare is checked step by step: id, existence, share token, expiry, then
 * edit and download rights. The administrator passes several of those checks in the cases shown.
 * Further tests cover item resolution by GUID or path, share record mapping, notification
 * subscriptions, drive lookup and one-time creation, and merging of allow and deny permission
 * sets.
 */
using System.Net;
using System.Reflection;
using DM2WebLib.DM2Cache;
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Handlers.Edge;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Backend.Tests
{
    public class EdgeTests
    {
        /// <summary>Signs in for a direct call, with the share token header when one is given.</summary>
        private static void SignIn(string token, string shareToken = null)
        {
            Server.SignIn(token);
            if (shareToken != null)
            {
                // The header goes onto the accessor's current context, so code reading request
                // headers through IHttpContextAccessor sees it; with no share token it stays
                // unset.
                Server.Services.GetRequiredService<IHttpContextAccessor>().HttpContext.Request.Headers["Authsharetoken"] = shareToken;
            }
        }

        [Fact]
        public async Task UpdatePendingEditRecordsTheEditThatGetPendingFileInfoAnswers()
        {
            // Stores a pending edit for user 5; the next call must return the same GUID and share
            // id with flag 0, showing both routes use the same stored row.
            var answer = await Server.Ok("EdgeWebEditHandler/UpdatePendingEdit", new { fileGUID = "D-PLAN", strShareId = "110", fIsPublicShare = false, fileName = "\\Projects\\Specs\\plan.docx", passCode = "", userId = 5 }, Server.TenantToken);
            Assert.Equal(0, (int)answer["errorCode"]);

            var pending = await Server.Ok("EdgeWebEditHandler/GetPendingFileInfo", new { userId = 5 }, Server.TenantToken);
            Assert.Equal("D-PLAN", (string)pending["fileGUID"]);
            Assert.Equal("110", (string)pending["shareId"]);
            Assert.Equal(0, (int)pending["flag"]);
        }

        [Fact]
        public async Task UpdatePendingEditPassesTheProcedureFailureOn()
        {
            // Empty GUID and share id make the procedure refuse, and its code 1 and text come back
            // as the HTTP 500 body.
            var (status, answer) = await Server.Call("EdgeWebEditHandler/UpdatePendingEdit", new { fileGUID = "", strShareId = "", fIsPublicShare = false, fileName = "x", passCode = "", userId = 5 });
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal(1, (int)answer["errorCode"]);
            Assert.Equal("A user and a file GUID are required.", (string)answer["errorMessage"]);
        }

        /// <summary>
        /// Rows follow the check order. Id 0 is a bad request, and an unknown id is 404. Share 107
        /// reports a token mismatch without a token but expiry with one, so the token check runs
        /// first. The administrator skips expiry on 102, and the edit and download rights are
        /// checked last.
        /// </summary>
        [Theory]
        [InlineData(Server.TenantToken, null, 0, false, false, 400, "ShareId is not specified correctly.")]
        [InlineData(Server.TenantToken, null, 999, false, false, 404, "Failed to get share folder details. Share may no longer exist.")]
        [InlineData(Server.TenantToken, "wrong", 101, false, false, 403, "Input token does not match.")]
        [InlineData(Server.TenantToken, "share-pass-1", 101, false, false, 200, null)]
        [InlineData(Server.TenantToken, null, 107, false, false, 403, "Input token does not match.")]
        [InlineData(Server.TenantToken, "other-pass", 107, false, false, 403, "Share has expired.")]
        [InlineData(Server.TenantToken, null, 102, false, false, 403, "Share has expired.")]
        [InlineData(Server.AdminToken, null, 102, false, false, 200, null)]
        [InlineData(Server.TenantToken, "share-pass-1", 101, true, false, 403, "User does not have edit access to this share.")]
        [InlineData(Server.TenantToken, null, 105, true, false, 200, null)]
        [InlineData(Server.TenantToken, null, 103, false, false, 200, null)]
        [InlineData(Server.TenantToken, null, 103, true, false, 403, "User does not have edit access to this share.")]
        [InlineData(Server.AdminToken, null, 103, true, false, 200, null)]
        [InlineData(Server.TenantToken, null, 106, false, false, 403, "Share owner does not have view rights to the share.")]
        [InlineData(Server.TenantToken, null, 104, false, true, 403, "Share owner does not have download permission on share client.")]
        [InlineData(Server.TenantToken, null, 104, true, false, 403, "User does not have edit access to this share.")]
        public void ValidateShareChecksInOrder(string token, string shareToken, int shareId, bool isEdit, bool isDownload, int code, string message)
        {
            SignIn(token, shareToken);
            // shareInfo is filled as soon as the id is usable, even when a later check fails (999
            // still gets it), so only id 0 leaves it null.
            var resp = new ShareHelper().ValidateShare(shareId, out ShareInfo shareInfo, isEdit, isDownload);
            Assert.Equal(code, resp.errorCode);
            Assert.Equal(message, resp.errorMessage);
            Assert.Equal(shareId == 0 ? null : shareId, shareInfo?.shareId);
        }

        [Theory]
        [InlineData(Server.TenantToken, 101, 200, null)]
        [InlineData(Server.TenantToken, 107, 403, "Input token does not match.")]
        [InlineData(Server.TenantToken, 102, 403, "Share has expired.")]
        [InlineData(Server.AdminToken, 107, 200, null)]
        public void ValidateShareExistAndNotExpiredTakesTheSessionToken(string token, int shareId, int code, string message)
        {
            // The header holds a meaningless value, yet 101 passes and 107 still mismatches, so
            // this check compares against the session's token rather than the header.
            SignIn(token, "ignored");
            ShareInfo shareInfo = null;
            var resp = new ShareHelper().ValidateShareExistAndNotExpired(shareId, ref shareInfo);
            Assert.Equal(code, resp.errorCode);
            Assert.Equal(message, resp.errorMessage);
        }

        /// <summary>
        /// Every listed share is viewable; the tenant user may edit only 105 and 108, and the
        /// administrator may also edit 103.
        /// </summary>
        [Theory]
        [InlineData(Server.TenantToken, 101, true, false)]
        [InlineData(Server.TenantToken, 105, true, true)]
        [InlineData(Server.TenantToken, 106, true, false)]
        [InlineData(Server.TenantToken, 103, true, false)]
        [InlineData(Server.TenantToken, 108, true, true)]
        [InlineData(Server.AdminToken, 103, true, true)]
        public void CanViewAndCanEditShareFollowPublicStatusAndGrants(string token, int shareId, bool canView, bool canEdit)
        {
            SignIn(token);
            var helper = new ShareHelper();
            ShareInfo shareInfo = null;
            // The record must be loaded first, because both permission checks work only on the
            // ShareInfo passed to them.
            helper.GetShareInfoForShareId(shareId, ref shareInfo);
            Assert.Equal(canView, helper.CanViewShare(shareInfo));
            Assert.Equal(canEdit, helper.CanEditShare(shareInfo));
        }

        [Fact]
        public void ValidateEdgeDriveShareResolvesItemsAndRejectsThoseOutsideOrDenied()
        {
            SignIn(Server.TenantToken, "share-pass-1");
            // The GUIDs cover an item in the share, the share's own folder, a denied item, an item
            // outside the share path and an unknown id.
            var resp = new ShareHelper().ValidateEdgeDriveShare(new ValidateEdgeDriveShareRequest
            {
                shareId = 101,
                itemGuidList = new List<string> { "D-NOTES", "F-PROJECTS", "D-SECRET", "D-DIARY", "NO-SUCH" }
            });
            // Partial means some items resolved; resolved items keep request order, each failure
            // is keyed by item id with its own code, and the top-level error holds 404.
            Assert.Equal(RetStatus.Partial, resp.status);
            Assert.Equal(new[] { "D-NOTES", "F-PROJECTS" }, resp.edgeSearchResponse.resultItemList.Select(i => i.documentId));
            var errors = resp.shareErrorList.error.ToDictionary(e => e.itemId, e => (e.error.errorCode, e.error.errorMessage));
            Assert.Equal((404, "Item not found."), errors["NO-SUCH"]);
            Assert.Equal((403, "User does not have permission to view / search in the shared folder."), errors["D-SECRET"]);
            Assert.Equal((403, "Invalid path inside share."), errors["D-DIARY"]);
            Assert.Equal(404, resp.error.errorCode);
            Assert.Equal("\\Projects", resp.shareInfo.shareDisplayPath);
            Assert.Equal(1, resp.shareOwner.userId);
            Assert.Equal(12, resp.edgeUserContext.subclientId);
        }

        [Fact]
        public async Task ValidateEdgeDriveShareAcceptsTheSharedFolderItselfButNoPathOutsideIt()
        {
            // The folder's own path resolves to F-SPECS while the other path is rejected as
            // invalid, giving one result and one error.
            var answer = await Server.Ok("ShareHelper/ValidateEdgeDriveShare", new { request = new { shareId = 105, itemPathList = new[] { "\\Specs", "\\notes.txt" } } }, Server.TenantToken);
            Assert.Equal((int)RetStatus.Partial, (int)answer["status"]);
            Assert.Equal("F-SPECS", (string)answer["edgeSearchResponse"]["resultItemList"].Single()["documentId"]);
            Assert.Equal("Invalid path inside share.", (string)answer["shareErrorList"]["error"].Single()["error"]["errorMessage"]);
        }

        [Fact]
        public async Task ValidateEdgeDriveShareGivesTheOwnerHisItemsWhateverTheirPermissionSets()
        {
            // Called without a token argument, as the caller the test name calls the owner;
            // D-SECRET, denied to the tenant above, is returned too, so the result is complete.
            var answer = await Server.Ok("ShareHelper/ValidateEdgeDriveShare", new { request = new { shareId = 101, itemGuidList = new[] { "D-PLAN", "D-SECRET" } } });
            Assert.Equal((int)RetStatus.Complete, (int)answer["status"]);
            Assert.Equal(new[] { "D-PLAN", "D-SECRET" }, answer["edgeSearchResponse"]["resultItemList"].Select(i => (string)i["documentId"]));
        }

        [Fact]
        public void ValidateEdgeDriveShareByPathJoinsTheShareFolderAndChecksTheBackslash()
        {
            SignIn(Server.TenantToken, "share-pass-1");
            var helper = new ShareHelper();
            // The item path is joined to the share's folder to find the document; sharePath holds
            // the folder GUID, not a display path.
            var resp = helper.ValidateEdgeDriveShare(101, out ShareInfo shareInfo, out DM2ContentIndexingMsg.GResultItem item, itemPath: "\\Projects\\Specs\\plan.docx");
            Assert.Equal(200, resp.errorCode);
            Assert.Equal("D-PLAN", item.documentId);
            Assert.Equal("F-PROJECTS", shareInfo.sharePath);

            // A path without a leading backslash fails with 400 and leaves item null.
            resp = helper.ValidateEdgeDriveShare(101, out _, out item, itemPath: "Projects\\notes.txt");
            Assert.Equal(400, resp.errorCode);
            Assert.Equal("Invalid item path specified in request.", resp.errorMessage);
            Assert.Null(item);
        }

        [Fact]
        public void ValidateEdgeDriveShareOfAFileFindsTheFileItself()
        {
            SignIn(Server.TenantToken);
            // Share 110 is a single file, and its own GUID resolves; the overload also returns the
            // owner and the drive context of client 30.
            var resp = new ShareHelper().ValidateEdgeDriveShare(110, out _, out _, out EdgeUserContext context, out CvEntitiesMsg.UserEntity owner, itemGUID: "D-PLAN");
            Assert.Equal(200, resp.errorCode);
            Assert.Equal(1, owner.userId);
            Assert.Equal(30, context.clientId);
        }

        /// <summary>
        /// Id 0 fails the id check, 104 because the owner lost access, and 109 because share
        /// information cannot be read; shareInfo stays null in each case.
        /// </summary>
        [Theory]
        [InlineData(0, 400, "ShareId is not specified correctly.")]
        [InlineData(104, 403, "Share owner has lost access to the share.")]
        [InlineData(109, 500, "Failed to get share information.")]
        public void ValidateEdgeDriveShareFailsWithTheShareOrIndexError(int shareId, int code, string message)
        {
            SignIn(Server.TenantToken);
            var resp = new ShareHelper().ValidateEdgeDriveShare(shareId, out ShareInfo shareInfo, out _, itemGUID: "D-NOTES");
            Assert.Equal(code, resp.errorCode);
            Assert.Equal(message, resp.errorMessage);
            Assert.Null(shareInfo);
        }

        [Fact]
        public void GetShareInfoForShareIdMapsTheShareRecord()
        {
            SignIn(Server.TenantToken);
            ShareInfo shareInfo = null;
            Assert.True(new ShareHelper().GetShareInfoForShareId(101, ref shareInfo));
            // The mapping keeps folder GUID, subclient, owner, directory flag and password, and
            // parses the XML config whose root element is share.
            Assert.Equal(("F-PROJECTS", 12, 1, true, "share-pass-1", true), (shareInfo.sharePath, shareInfo.subclientId, shareInfo.userId, shareInfo.directory, shareInfo.password, shareInfo.isPswdSet));
            Assert.Equal("share", shareInfo.xmlConfig.Name.LocalName);

            // An unknown id returns false but still sets shareInfo with that id and an empty path,
            // so callers must test the result, not null.
            Assert.False(new ShareHelper().GetShareInfoForShareId(999, ref shareInfo));
            Assert.Equal(999, shareInfo.shareId);
            Assert.Equal("", shareInfo.sharePath);
        }

        [Theory]
        [InlineData(101, "Projects", "\\Projects", "share-pass-1", true)]
        [InlineData(105, "Specs", "\\Projects\\Specs", null, false)]
        public void AppMgrGetShareInfoForShareIdAsksForTheShareAndMapsItsRecord(int shareId, string name, string path, string password, bool isPswdSet)
        {
            SignIn(Server.TenantToken);
            // This variant asks CommServ. The last message must be a GetSharedFoldersReq carrying
            // the id as syncWebFolderId, sent as user 5 of the tenant session. The mapping gives
            // display path, app type 33 and a ShareBrowseInfo root; a share without a password
            // gets null and isPswdSet false.
            Assert.True(new ShareHelper().AppMgr_GetShareInfoForShareId(shareId, out ShareInfo shareInfo, out AppMsg.GetSharedFoldersResp resp));
            var (req, userId) = CommServ.Instance.Received.Last();
            Assert.Equal(shareId, ((AppMsg.GetSharedFoldersReq)req).shareInfo.shareFolder.syncWebFolderId);
            Assert.Equal(5, userId);
            Assert.Equal((name, path, 33, true, password, isPswdSet), (shareInfo.shareName, shareInfo.sharePath, shareInfo.apptypeId, shareInfo.directory, shareInfo.password, shareInfo.isPswdSet));
            Assert.Equal("ShareBrowseInfo", shareInfo.xmlConfig.Name.LocalName);
        }

        [Fact]
        public async Task AppMgrGetShareInfoForShareIdFailsOnTheResponseErrorOfAnUnknownShare()
        {
            // Over HTTP only the boolean comes back; the out parameters are sent as null and not
            // examined.
            Assert.True((bool)await Server.Ok("ShareHelper/AppMgr_GetShareInfoForShareId", new { shareId = 105, shareInfo = (object)null, shareFolderResponse = (object)null }, Server.TenantToken));
            Assert.False((bool)await Server.Ok("ShareHelper/AppMgr_GetShareInfoForShareId", new { shareId = 999, shareInfo = (object)null, shareFolderResponse = (object)null }, Server.TenantToken));

            SignIn(Server.TenantToken);
            // Called directly, the failure leaves shareInfo null and puts the response's error
            // text into resp.
            Assert.False(new ShareHelper().AppMgr_GetShareInfoForShareId(999, out ShareInfo shareInfo, out AppMsg.GetSharedFoldersResp resp));
            Assert.Null(shareInfo);
            Assert.Equal("Share does not exist.", resp.resp.errorMessage);
        }

        /// <summary>
        /// Shares on the item and on folders above it both count: D-PLAN is in five shares and
        /// D-NOTES in three. The owner flag and a blank GUID both give null, not an empty list.
        /// </summary>
        [Theory]
        [InlineData("D-PLAN", false, new[] { 101, 102, 105, 107, 110 })]
        [InlineData("D-NOTES", false, new[] { 101, 102, 107 })]
        [InlineData("D-PLAN", true, null)]
        [InlineData(" ", false, null)]
        public void GetShareIdsForTheUserByFileGuidsCoversTheItemAndItsFolders(string guid, bool isOwner, int[] shareIds)
        {
            SignIn(Server.TenantToken);
            var found = new ShareHelper().GetShareIdsForTheUserByFileGuids(guid, 12, isOwner);
            // Sorting removes any dependence on return order, and the null-conditional lets the
            // null rows compare to null.
            Assert.Equal(shareIds, found?.OrderBy(id => id).ToArray());
        }

        [Fact]
        public void NotificationSubscriptionsAreSetAndCachedPerClient()
        {
            SignIn(Server.TenantToken);
            var helper = new ShareHelper();
            // Subscribing to 104 must add a (user 5, share 104) row to the share database and a
            // cache entry for client 30 that IsSubscribed finds.
            helper.AddUpdateNotificationAndAlertSubscriptionsForShares(new ApiMsg.AddShareNotificationSubscriptionReq { shares = new List<ApiMsg.ShareNotificationSubscription> { new() { shareId = 104 } } }, out ApiMsg.GenericResp resp);
            Assert.Equal(0, resp.errorCode);
            Assert.Contains((5, 104), ((ShareDBContext)Server.Services.GetRequiredService<IShareDBContext>()).Subscriptions);
            Assert.True(new CVEdgeNotification.CVShareSubscriptionCache(30).IsSubscribed(104, 5));

            // A batch with 106 and 998 fails with code 1, and 106 must not appear as subscribed in
            // the client cache.
            helper.AddUpdateNotificationAndAlertSubscriptionsForShares(new ApiMsg.AddShareNotificationSubscriptionReq { shares = new List<ApiMsg.ShareNotificationSubscription> { new() { shareId = 106 }, new() { shareId = 998 } } }, out resp);
            Assert.Equal(1, resp.errorCode);
            Assert.False(new CVEdgeNotification.CVShareSubscriptionCache(30).IsSubscribed(106, 5));
        }

        [Fact]
        public void EdgeUserContextResolvesTheSignedInUsersDrive()
        {
            SignIn(Server.AdminToken);
            var context = new EdgeUserContext();
            // The administrator's drive already exists, so init only reads its client, subclient,
            // sync folder and root GUID.
            Assert.True(context.initEdgeDriveInfo());
            Assert.Equal((30, 12, 40, "6F1C0D2A9B3E4F5A8C7D6E5F4A3B2C1D"), (context.clientId, context.subclientId, context.syncWebFolderId, context.rootGUID));
        }

        [Fact]
        public void EdgeUserContextCreatesAMissingDriveOnceAndThenServesItFromTheCache()
        {
            // The tenant user has no drive, so the first init must send a
            // ConfigureEdgeDriveRequest and set a root GUID.
            SignIn(Server.TenantToken);
            var context = new EdgeUserContext();
            Assert.True(context.initEdgeDriveInfo());
            Assert.IsType<AppMsg.ConfigureEdgeDriveRequest>(CommServ.Instance.Received.Last().request);
            Assert.False(string.IsNullOrEmpty(context.rootGUID));
            int received = CommServ.Instance.Received.Count;

            // A fresh context must find the same drive without any new CommServ message, so the
            // second lookup is served from the cache.
            var again = new EdgeUserContext();
            Assert.True(again.initEdgeDriveInfo());
            Assert.Equal(received, CommServ.Instance.Received.Count);
            Assert.Equal((context.subclientId, context.syncWebFolderId, context.rootGUID), (again.subclientId, again.syncWebFolderId, again.rootGUID));
        }

        [Theory]
        [InlineData(13, 0, true, 41)]
        [InlineData(0, 43, true, 43)]
        [InlineData(777, 0, false, 0)]
        [InlineData(0, 0, false, 0)]
        public void GetEdgeDriveInfoForUserLooksDrivesUpBySubclientOrSyncWebFolder(int subclientId, int syncWebFolderId, bool found, int resolvedFolder)
        {
            SignIn(Server.AdminToken);
            var context = new EdgeUserContext();
            int clientId = 0;
            string rootGUID = "";
            // The drive is found by subclient 13 or by sync folder 43, and on success the ref
            // arguments are refilled from the context. Unknown or all-zero inputs return false,
            // leaving clientId at 0 and rootGUID empty.
            Assert.Equal(found, context.GetEdgeDriveInfoForUser(-40, ref syncWebFolderId, ref clientId, ref subclientId, ref rootGUID, false));
            Assert.Equal(resolvedFolder, found ? context.syncWebFolderId : 0);
            Assert.Equal(found ? (resolvedFolder, 30, context.subclientId, context.rootGUID) : (syncWebFolderId, 0, subclientId, ""), (syncWebFolderId, clientId, subclientId, rootGUID));
        }

        [Fact]
        public void ASyncRestoredDriveMarksItsOwnerSubclientAsObjectStore()
        {
            SignIn(Server.AdminToken);
            int subclientId = 14, folderId = 0, clientId = 0;
            // Looking up subclient 14 must cache true under ObjectStoreOwnerSubclient_9_14 as a
            // side effect.
            Assert.True(new EdgeUserContext().GetEdgeDriveInfoForUser(-40, ref folderId, ref clientId, ref subclientId, false));
            Assert.Equal(true, CacheImpl.Get("ObjectStoreOwnerSubclient_9_14"));
        }

        [Fact]
        public void ConfigureEdgeDriveWithoutAnIndexServerFailsWithAReadableError()
        {
            SignIn(Server.AdminToken);
            var log = new LogCapture();
            // The capture provider joins the app's logger factory so the test can read what
            // ConfigureEdgeDrive logs.
            Server.Services.GetRequiredService<ILoggerFactory>().AddProvider(log);
            // The client record is cleared so configuration finds no index server, and it is
            // restored in finally because the record lives on the CommServ singleton.
            var client = CommServ.Instance.Record<CvEntitiesMsg.ClientEntity>("edgeDriveClient");
            CommServ.Instance.SetRecord("edgeDriveClient", null);
            try
            {
                // The caller sees a general HandlerException with status 400, while the specific
                // reason appears only in the log.
                var error = Assert.Throws<HandlerException>(() => new EdgeUserContext().ConfigureEdgeDrive(77));
                Assert.Equal(HttpStatusCode.BadRequest, error.StatusCode);
                Assert.Equal("Failed to configure edge drive.", error.Message);
                Assert.Contains(log.Lines, line => line.Contains("with error [No Index server is configured for client]"));
            }
            finally
            {
                CommServ.Instance.SetRecord("edgeDriveClient", client);
            }
        }

        /// <summary>
        /// Acts as provider and logger at once: every category gets this instance, every level is
        /// enabled, and each formatted message is appended under a lock.
        /// </summary>
        private sealed class LogCapture : ILoggerProvider, ILogger
        {
            public List<string> Lines { get; } = new List<string>();
            public ILogger CreateLogger(string categoryName) => this;
            public IDisposable BeginScope<TState>(TState state) => null;
            public bool IsEnabled(LogLevel logLevel) => true;
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                lock (Lines)
                {
                    Lines.Add(formatter(state, exception));
                }
            }
            public void Dispose()
            {
            }
        }

        /// <summary>
        /// The method is non-public, so it is invoked by reflection; its third parameter is out,
        /// and Invoke writes it back into args, so args[2] holds the response afterwards.
        /// </summary>
        private static ApiMsg.GetPermissionsResp CreateGetPermissionsResp(DM2ContentIndexingMsg.GResultItem item, params UserGroupDetails[] users)
        {
            var args = new object[] { item, users, null };
            typeof(CVWebHandlerDrive).GetMethod("CreateGetPermissionsResp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new CVWebHandlerDrive(), args);
            return (ApiMsg.GetPermissionsResp)args[2];
        }

        /// <summary>
        /// Ids 5, 6, 20 and 21 match principals named in the permission sets below; group 99 there
        /// has no matching entry.
        /// </summary>
        private static readonly UserGroupDetails Ann = new UserGroupDetails { id = 5, userType = AppMsg.ShareUserType.User, loginName = "ann" };
        private static readonly UserGroupDetails Bob = new UserGroupDetails { id = 6, userType = AppMsg.ShareUserType.User, loginName = "bob" };
        private static readonly UserGroupDetails Staff = new UserGroupDetails { id = 20, userType = AppMsg.ShareUserType.UserGroup, loginName = "staff" };
        private static readonly UserGroupDetails Partners = new UserGroupDetails { id = 21, userType = AppMsg.ShareUserType.ExternalGroup, loginName = "partners", providerName = "example.org" };

        private static List<string> Ids(params string[] ids) => ids.ToList();

        [Fact]
        public void CreateGetPermissionsRespMergesTheSetsWithDenyOverAllow()
        {
            SignIn(Server.AdminToken);
            var item = new DM2ContentIndexingMsg.GResultItem
            {
                shareDetails = new DM2ContentIndexingMsg.ShareDetails
                {
                    permissions = new DM2ContentIndexingMsg.SharePermissions
                    {
                        allow = new DM2ContentIndexingMsg.ShareRights
                        {
                            edit = new DM2ContentIndexingMsg.SharePrincipals { users = Ids("5", "6"), groups = Ids("21") },
                            view = new DM2ContentIndexingMsg.SharePrincipals { users = Ids("5"), groups = Ids("20", "21", "99") }
                        },
                        deny = new DM2ContentIndexingMsg.ShareRights
                        {
                            edit = new DM2ContentIndexingMsg.SharePrincipals { users = Ids("6"), groups = Ids("21") },
                            view = new DM2ContentIndexingMsg.SharePrincipals { users = Ids("5") }
                        }
                    }
                }
            };
            // User 5 has edit and view allowed but view denied, and ends with no allow and a view
            // deny. User 6 and group 21 have edit allowed and denied, and end with view allowed.
            // Group 99 yields no row, giving four.
            var resp = CreateGetPermissionsResp(item, Ann, Bob, Staff, Partners);
            Assert.Equal(4, resp.permissions.Count);
            var ann = resp.permissions.Single(p => p.userInfo.user?.userId == 5);
            Assert.Empty(ann.allowPermissions);
            Assert.Equal(new[] { AppMsg.SharePermission.ViewPermission }, ann.denyPermissions);
            var bob = resp.permissions.Single(p => p.userInfo.user?.userId == 6);
            Assert.Equal(new[] { AppMsg.SharePermission.ViewPermission }, bob.allowPermissions);
            Assert.Empty(bob.denyPermissions);
            var staff = resp.permissions.Single(p => p.userInfo.userGroup?.userGroupId == 20);
            Assert.Equal(new[] { AppMsg.SharePermission.ViewPermission }, staff.allowPermissions);
            var partners = resp.permissions.Single(p => p.userInfo.externalGroup?.groupId == 21);
            Assert.Equal("example.org", partners.userInfo.externalGroup.providerDomainName);
            Assert.Equal(new[] { AppMsg.SharePermission.ViewPermission }, partners.allowPermissions);
        }

        [Fact]
        public void CreateGetPermissionsRespWithoutASetMapsEachRowByItsFlags()
        {
            SignIn(Server.AdminToken);
            // Without permission sets each row's own flags apply. The two user-5 rows become one
            // allowing edit, and the external user's edit-plus-view becomes edit with the email as
            // user name. The None row is dropped, and group 5 stays apart from user 5, giving
            // three rows.
            var resp = CreateGetPermissionsResp(new DM2ContentIndexingMsg.GResultItem { shareDetails = new DM2ContentIndexingMsg.ShareDetails() },
                new UserGroupDetails { id = 5, userType = AppMsg.ShareUserType.User, permission = AppMsg.SharePermission.ViewPermission },
                new UserGroupDetails { id = 5, userType = AppMsg.ShareUserType.User, permission = AppMsg.SharePermission.EditPermission },
                new UserGroupDetails { id = 8, userType = AppMsg.ShareUserType.ExternalUser, email = "eve@example.org", permission = AppMsg.SharePermission.EditPermission | AppMsg.SharePermission.ViewPermission },
                new UserGroupDetails { id = 20, userType = AppMsg.ShareUserType.UserGroup, permission = AppMsg.SharePermission.None },
                new UserGroupDetails { id = 5, userType = AppMsg.ShareUserType.UserGroup, permission = AppMsg.SharePermission.ViewPermission });
            Assert.Equal(3, resp.permissions.Count);
            Assert.Equal(new[] { AppMsg.SharePermission.ViewPermission }, resp.permissions[2].allowPermissions);
            Assert.Equal(new[] { AppMsg.SharePermission.EditPermission }, resp.permissions[0].allowPermissions);
            Assert.Equal("eve@example.org", resp.permissions[1].userInfo.user.userName);
            Assert.Equal(new[] { AppMsg.SharePermission.EditPermission }, resp.permissions[1].allowPermissions);
            Assert.Equal(0, resp.error.errorCode);
        }
    }
}
