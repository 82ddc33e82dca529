/*
 * Decides whether the web session user may reach a shared Edge drive folder, and resolves the
 * items they ask for inside it. GetShareInfoForShareId loads the share row from the share DB
 * context. ValidateShare then applies the token, expiry, share-permission and share-owner
 * drive-rights checks to that row. ValidateEdgeDriveShare runs ValidateShare first, checks that
 * the owner can still browse, and looks up the share's display and parent paths in the index. It
 * then searches for the requested GUIDs or paths as the owner and drops results the requester may
 * not see or that lie outside the share. Failures for single items go into an ErrorList and make
 * the response Partial or Error. The other methods read share info through the app manager, group
 * shares by client and update notification subscriptions through a per-client cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;



// Services
using CVInfoRetrivalService;
using DM2WebDB;
using GALLANIX.WebServer.Handlers.Utils;
using System.Xml.Linq;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.Http;

namespace GALLANIX.WebServer.Handlers.Edge.Helpers
{
    /// <summary>
    /// One share as filled by GetShareInfoForShareId or AppMgr_GetShareInfoForShareId. status is a
    /// bit field tested against ShareHelper's flag constants. password and isPswdSet are only set
    /// when the DB call succeeds or the app manager response carries a password.
    /// </summary>
    public class ShareInfo
    {
        public int shareId { get; set; }
        public string shareName { get; set; }
        // Guest Share folder location path
        public string shareDisplayPath { get; set; }
        // Actual share path (same as guest share location for owned shares
        // Underlying or actual share path in case of guest share
        public string sharePath { get; set; }
        /// <summary>
        /// Neither share-info loader in this class assigns this property; ValidateEdgeDriveShare
        /// keeps the parent folder path in a local variable instead.
        /// </summary>
        public string parentFolderPath { get; set; }
        public int clientId { get; set; }
        public string clientName { get; set; }
        public int apptypeId { get; set; }
        public int subclientId { get; set; }
        /// <summary>
        /// Id of the share owner. ValidateShare compares it with the session user to decide whether
        /// the token and expiry checks apply.
        /// </summary>
        public int userId { get; set; }
        public string userName { get; set; }
        public string userGUID { get; set; }
        /// <summary>
        /// Bit field tested with &amp;. For example, 136 has both the 8 and 128 bits set, so it
        /// counts as public and read-write; 72 has the 8 and 64 bits set, so it is public view-only
        /// and expired.
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// Holds 1 or 0 when it comes from the app manager, which maps its bool this way.
        /// </summary>
        public int ciEnabled { get; set; }
        public int cloudId { get; set; }
        /// <summary>
        /// True when the share points at a folder. ValidateEdgeDriveShare uses it to decide whether
        /// request paths are resolved under the parent folder or collapse to the share itself.
        /// </summary>
        public bool directory { get; set; }
        public XElement xmlConfig { get; set; }
        public bool isPswdSet { get; set; }
        /// <summary>
        /// Compared with ordinal rules against the Authsharetoken request header, but only for
        /// requesters who are not the owner.
        /// </summary>
        public string password { get; set; }
        public int sharedBy { get; set; }
    }

    /// <summary>
    /// Input to the full share validation. When itemGuidList is non-empty it wins and itemPathList
    /// is ignored; paths are used only when no GUIDs are given.
    /// </summary>
    public class ValidateEdgeDriveShareRequest
    {
        // Mandatory Fields
        public int shareId { get; set; }

        // filePathList or fileGUIDList is needed.
        public List<string> itemGuidList { get; set; }
        /// <summary>
        /// Each path must start with a backslash and is read relative to the share. Any other path
        /// gets a 400 entry in the error list and is not searched.
        /// </summary>
        public List<string> itemPathList { get; set; }

        // Operation type flags
        public bool isEditOperation { get; set; }

        public bool isDownloadOperation { get; set; }

        // Optional Fields
        public string customMetaDataFilter { get; set; }

        /// <summary>
        /// A field rather than a property, passed unchanged to the index search.
        /// </summary>
        public EdgeSearchOptions searchOptions;

        /// <summary>
        /// Like isDownloadOperation, lets a disk-store share whose permission check failed still
        /// pass when CanEditShare holds.
        /// </summary>
        public bool isPreviewOperation { get; set; }

        /// <summary>
        /// When true, ValidateShare skips the share-level view/edit permission check. The token,
        /// expiry and owner drive-rights checks still run.
        /// </summary>
        public bool isGetShareInfo { get; set; }
    }

    /// <summary>
    /// status is set only on failure or when item errors occur. On full success it keeps its
    /// default value and error carries an OK code.
    /// </summary>
    public class ValidateEdgeDriveShareResponse
    {
        public RetStatus status { get; set; }
        public AppMsg.GenericResp error { get; set; }
        /// <summary>
        /// Filled only when the share passes validation. Early failures return a response with just
        /// status and error.
        /// </summary>
        public ShareInfo shareInfo { get; set; }
        public EdgeUserContext edgeUserContext { get; set; }
        public CvEntitiesMsg.UserEntity shareOwner { get; set; }
        public EdgeSearchResponse edgeSearchResponse { get; set; }
        /// <summary>
        /// Every item-level failure, in order. The first one is also copied into error.
        /// </summary>
        public ErrorList shareErrorList { get; set; }
    }

    public class ErrorList
    {
        public List<Error> error { get; set; }
    }

    /// <summary>
    /// itemId is the request GUID or resolved path that matched the failing item. For a malformed
    /// path it is the raw path.
    /// </summary>
    public class Error
    {
        public string itemId { get; set; }
        public AppMsg.GenericResp error { get; set; }
    }

    /// <summary>
    /// Share validation helper that works on the current web session user (WebSessionUser) and its
    /// services.
    /// </summary>
    public class ShareHelper : CVWebHandlerBase
    {
        // Share status flags
        private const int SharePublicViewOnlyStatus = 8;
        /// <summary>
        /// Set on shares that have expired. Only requesters who are not the owner are refused for
        /// it.
        /// </summary>
        private const int ShareExpiredStatus = 64;
        /// <summary>
        /// When both public bits are set, GetSharePermission treats the share as read-write because
        /// this bit is tested first.
        /// </summary>
        private const int SharePublicReadWriteStatus = 128;

        /// <summary>
        /// Index lookups and searches used to resolve share paths and items.
        /// </summary>
        private EdgeIndexHelper indexHelper = new EdgeIndexHelper();
        /// <summary>
        /// Permission checks on the share owner's drive, plus the path and ACL helpers.
        /// </summary>
        private Helper edgeHelper = new Helper();
        
        #region Basic Validation

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure; each later stage runs
        /// only while errorCode is still 200. The order is: a non-zero id, a share row with a path
        /// (404), the token and expiry for non-owners (403), the share-level view/edit permission
        /// for the requester, and finally whether the owner still holds download, edit or view
        /// rights on the drive. shareInfo is filled whenever the id is non-zero, even when a later
        /// check fails.
        /// </summary>
        public AppMsg.GenericResp ValidateShare(int shareId, out ShareInfo shareInfo, bool isEditOperation = false, bool isDownloadOperation = false, bool isPreviewOperation = false, bool isGetShareInfo = false)
        {
            // The session user is taken once here; its userId decides whether the owner-only
            // shortcuts apply.
            var th = WebSessionUser;
            var webSessionInfoService = GetService<GALLANIX.WebServer.Services.IWebSessionInfoService>();

            shareInfo = null;
            // Init the default success response
            var resp = new AppMsg.GenericResp() { errorCode = (int)Constants.Common.HttpStatusCode.OK };

            // An id of 0 fails with 400 before any lookup, and shareInfo stays null.
            if (shareId == 0)
            {
                resp.errorCode = (int)Constants.Common.HttpStatusCode.BadRequest;
                resp.errorMessage = "ShareId is not specified correctly.";
            }
            else
            {
                // GetShareInfoForShareId always hands back an instance (defaults if the share is
                // unknown), so the property access below does not see a null object.
                GetShareInfoForShareId(shareId, ref shareInfo);

                // An empty sharePath is how a missing or unreadable share row shows up, so it maps
                // to 404.
                if (string.IsNullOrEmpty(shareInfo.sharePath))
                {
                    resp.errorCode = (int)Constants.Common.HttpStatusCode.NotFound;
                    resp.errorMessage = "Failed to get share folder details. Share may no longer exist.";
                }
                else
                {
                    // A share is public if either public bit is set. For example, status 8 or 136
                    // is public, and status 64 alone is not.
                    bool isPublicShare = (shareInfo.status & SharePublicViewOnlyStatus) == SharePublicViewOnlyStatus ||
                        (shareInfo.status & SharePublicReadWriteStatus) == SharePublicReadWriteStatus;
                    Logger.Write(GALLANIX.WebServer.Services.Severity.eInfo, string.Format("Is Public share: {0}", isPublicShare), nameof(ValidateShare));
                    // Check if still valid token
                    // First check if the requesting user is not an owner
                    // if owner skip this tokenshare check
                    if (th.userId != shareInfo.userId)
                    {
                        // Check for token based accessing shares
                        if (shareInfo.isPswdSet) // Token based shares validation
                        {
                            // logged-in user is not share owner
                            // Asking for Item or Meta Data content
                            // return error
                            if (String.Compare(shareInfo.password, webSessionInfoService.GetWebRequestHeaderValue("Authsharetoken"), StringComparison.Ordinal) != 0)
                            {
                                // 403 when the Authsharetoken header differs from the stored
                                // password. Owners never reach this check.
                                resp.errorCode = (int)Constants.Common.HttpStatusCode.Forbidden;
                                resp.errorMessage = "Input token does not match.";
                            }
                        }
                        // Check for share expiry
                        if (resp.errorCode == (int)Constants.Common.HttpStatusCode.OK)
                        {
                            // Expiry is tested only after the token passed and only for requesters
                            // who are not the owner, so an owner can still open an expired share.
                            if ((shareInfo.status & ShareExpiredStatus) == ShareExpiredStatus)
                            {
                                resp.errorCode = (int)Constants.Common.HttpStatusCode.Forbidden;
                                resp.errorMessage = "Share has expired.";
                            }
                        }
                    }

                    // User has access/token to view the share. Check for view/edit permissions
                    if (resp.errorCode == (int)Constants.Common.HttpStatusCode.OK && (!isPublicShare || isEditOperation) && !isGetShareInfo)
                    {
                        // Reached for private shares, or for any edit request, unless
                        // isGetShareInfo is set. Public shares opened for viewing skip it because
                        // their flags already grant view. Edit requests use CanEditShare and all
                        // others use CanViewShare.
                        if (!(isEditOperation ? CanEditShare(shareInfo) : CanViewShare(shareInfo)))
                        {
                            // allow download/preview for cleintowner if object store type is filestore
                            if(isDownloadOperation || isPreviewOperation)
                            {
                                // The object store type of the share's subclient decides whether
                                // the download/preview exception below applies.
                                var storeType = new dmClient().GetObjectStoreType(shareInfo.subclientId);
                                // Download or preview still passes when the store is a disk store
                                // and CanEditShare holds for the share. Otherwise the request gets
                                // the same 403 as any failed permission check.
                                if (storeType == AppMsg.EdgeSystemDriveTypes.eDiskStore && CanEditShare(shareInfo))
                                    Logger.Write(GALLANIX.WebServer.Services.Severity.eInfo, (isDownloadOperation ? "Download" : "Preview") + " allowed for FileStore objectstore.", nameof(ValidateShare));
                                else
                                {
                                    resp.errorCode = (int)Constants.Common.HttpStatusCode.Forbidden;
                                    resp.errorMessage = "User does not have " + (isEditOperation ? "edit" : "view") + " access to this share.";
                                }
                            }
                            else
                            {
                                resp.errorCode = (int)Constants.Common.HttpStatusCode.Forbidden;
                                resp.errorMessage = "User does not have " + (isEditOperation ? "edit" : "view") + " access to this share.";
                            }
                        }
                    }
                    // Checks the share owner's rights on the drive, not the requester's. If the
                    // owner has lost a right, the share stops working for everyone using it. Only
                    // one right is checked: download when isDownloadOperation is set (even if
                    // isEditOperation is also set), otherwise edit or view.
                    if (resp.errorCode == (int)Constants.Common.HttpStatusCode.OK)
                    {
                        // Hotfix: As part of this hotfix, editable shares are intentionally constrained to be 
                        // limited to being owned only by a user having edit rights on drive instead of relaxing the check
                        // to allow shares owned by users having say read/restore access. Rule for read shares remains same.
                        int errorCode = 0;
                        string errorString = string.Empty;
                        if (isDownloadOperation)
                        {
                            // errorCode and errorString come back by ref from the helper and are
                            // only used in the log line.
                            if (!edgeHelper.canUserDownload(shareInfo.userId, shareInfo.subclientId, 0, ref errorCode, ref errorString))
                            {
                                resp.errorCode = (int)Constants.Common.HttpStatusCode.Forbidden;
                                resp.errorMessage = "Share owner does not have download permission on share client.";
                                Logger.Write(GALLANIX.WebServer.Services.Severity.eError, string.Format("Security check failed with error [{0}-{1}] for share owner.", errorCode, errorString), nameof(ValidateShare));
                            }
                        }
                        else
                        {
                            if (isEditOperation)
                            {
                                if (!edgeHelper.CanUserEditDrive(shareInfo.userId, shareInfo.subclientId, shareInfo.clientId, 0, ref errorCode, ref errorString))
                                {
                                    resp.errorCode = (int)Constants.Common.HttpStatusCode.Forbidden;
                                    resp.errorMessage = "Share owner does not have editable rights to the share.";
                                    Logger.Write(GALLANIX.WebServer.Services.Severity.eError, string.Format("Security check failed with error [{0}-{1}] for share owner.", errorCode, errorString), nameof(ValidateShare));
                                }
                            }
                            else
                            {
                                if (!edgeHelper.CanUserView(shareInfo.userId, shareInfo.subclientId, 0, ref errorCode, ref errorString))
                                {
                                    resp.errorCode = (int)Constants.Common.HttpStatusCode.Forbidden;
                                    resp.errorMessage = "Share owner does not have view rights to the share.";
                                    Logger.Write(GALLANIX.WebServer.Services.Severity.eError, string.Format("Security check failed with error [{0}-{1}] for share owner.", errorCode, errorString), nameof(ValidateShare));
                                }
                            }
                        }
                    }
                }
            }
            
            // On success errorCode stays 200 and errorMessage is unset.
            return resp;
        }

        // Helper function to check if the share has editable permission
        public bool CanEditShare(ShareInfo shareInfo)
        {
            // True only for the read-write level. For a public share the flags decide, except when
            // the owner asks to edit a view-only public share, which goes to the native check.
            return (GetSharePermission(shareInfo, true) == AppMsg.SharePermission.eSharePublicReadWrite);
        }

        // Helper function to check if the share has view permission
        public bool CanViewShare(ShareInfo shareInfo)
        {
            // Any level other than eNoPermission counts as view access, so a read-write share also
            // passes.
            return (GetSharePermission(shareInfo) != AppMsg.SharePermission.eNoPermission);
        }

        /// <summary>
        /// For public shares the answer comes straight from the status bits, with no native call.
        /// The one exception is an edit check by the owner on a view-only public share, which falls
        /// through. Private shares always use the native security check on the session user.
        /// Example: status 8, canEdit true, owner requesting leads to canEditShare; status 8,
        /// canEdit false returns eSharePublicViewOnly at once.
        /// </summary>
        private AppMsg.SharePermission GetSharePermission(ShareInfo shareInfo, bool canEdit = false)
        {
            AppMsg.SharePermission permission = AppMsg.SharePermission.eNoPermission;
            bool isPublicShare = (shareInfo.status & SharePublicViewOnlyStatus) == SharePublicViewOnlyStatus ||
                (shareInfo.status & SharePublicReadWriteStatus) == SharePublicReadWriteStatus;
            if (isPublicShare)
            {
                // The read-write bit is tested first, so status 136 gives eSharePublicReadWrite.
                permission = ((shareInfo.status & SharePublicReadWriteStatus) > 0 ? AppMsg.SharePermission.eSharePublicReadWrite : AppMsg.SharePermission.eSharePublicViewOnly);
                // If the logged-in user is the owner allow him to check for edit permissions (only in cases where the shares are public view only).
                if (canEdit && (permission != AppMsg.SharePermission.eSharePublicReadWrite) && shareInfo.userId == WebSessionUser.userId)
                    Logger.Write(GALLANIX.WebServer.Services.Severity.eInfo, "Checking if the owner has edit permission on view only public share.", nameof(GetSharePermission));
                else
                    return permission;
            }
            // The native security manager is disposable, and the using block releases it once the
            // single check returns.
            using (var securityCheck = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(0))
            {
                // Both native calls pass the read-write level as the requested permission. The
                // edit branch maps success to read-write and the view branch maps it to view-only.
                if (canEdit)
                    permission = securityCheck.canEditShare(WebSessionUser.userId, (int)AppMsg.SharePermission.eSharePublicReadWrite, shareInfo.shareId) ? AppMsg.SharePermission.eSharePublicReadWrite : AppMsg.SharePermission.eNoPermission;
                else
                    permission = securityCheck.canViewShare(WebSessionUser.userId, (int)AppMsg.SharePermission.eSharePublicReadWrite, shareInfo.shareId) ? AppMsg.SharePermission.eSharePublicViewOnly : AppMsg.SharePermission.eNoPermission;
            }
            return permission;
        }

        // Validate share
        public AppMsg.GenericResp ValidateEdgeDriveShare(int shareId, out ShareInfo shareInfo, out DM2ContentIndexingMsg.GResultItem resultItem,
            string itemGUID = "", string itemPath = "",
            bool isEditOperation = false, bool isDownloadOperation = false, string customMetaDataFilter = "", EdgeSearchOptions searchOptions = default(EdgeSearchOptions))
        {
            // Shorter overload: discards the user context and the owner, and passes false for
            // preview and isGetShareInfo.
            return ValidateEdgeDriveShare(shareId, out shareInfo, out resultItem, out _, out _,
                itemGUID, itemPath, isEditOperation, isDownloadOperation, customMetaDataFilter, searchOptions, false, false);
        }

        /// <summary>
        /// Wraps the request/response form for callers that handle a single item. It returns only
        /// the first result item and the top-level error, and the per-item error list is dropped.
        /// </summary>
        public AppMsg.GenericResp ValidateEdgeDriveShare(int shareId, out ShareInfo shareInfo, out DM2ContentIndexingMsg.GResultItem resultItem, out EdgeUserContext edgeUserContext, out CvEntitiesMsg.UserEntity shareOwner,
            string itemGUID = "", string itemPath = "",
            bool isEditOperation = false, bool isDownloadOperation = false, string customMetaDataFilter = "", 
            EdgeSearchOptions searchOptions = default(EdgeSearchOptions),
            bool isPreviewOperation = false, bool isGetShareInfo = false
            )
        {
            var request = new ValidateEdgeDriveShareRequest
            {
                shareId = shareId,
                customMetaDataFilter = customMetaDataFilter,
                isDownloadOperation = isDownloadOperation,
                isEditOperation = isEditOperation,
                searchOptions = searchOptions,
                isPreviewOperation = isPreviewOperation,
                isGetShareInfo = isGetShareInfo
            };

            // Empty strings are left out, so with neither a GUID nor a path the call validates
            // only the share and returns no result item.
            if (!string.IsNullOrEmpty(itemGUID))
                request.itemGuidList = (new List<string>() { itemGUID });

            if (!string.IsNullOrEmpty(itemPath))
                request.itemPathList = new List<string>() { itemPath };


            // The request form never returns null, so the ?. chains below only guard the nested
            // search fields.
            var ret = ValidateEdgeDriveShare(request);
            shareInfo = ret?.shareInfo;
            // Null when there was no item to search, when every item was filtered out, or when the
            // share failed validation.
            resultItem = ret?.edgeSearchResponse?.resultItemList?.FirstOrDefault();
            edgeUserContext = ret?.edgeUserContext;
            shareOwner = ret?.shareOwner;
            // A GenericResp with errorCode 200 on success. When items failed, it is the first item
            // error instead.
            return ret?.error;
        }

        /// <summary>
        /// After ValidateShare passes, the owner must still have browse rights, and the index must
        /// resolve the share's display path and parent folder path. Requested items are then
        /// searched as the owner, with the permission response list added to the metadata filter.
        /// Each result must pass the requester's ACL and lie inside the share. Anything that fails
        /// is moved from the results into the error list.
        /// </summary>
        public ValidateEdgeDriveShareResponse ValidateEdgeDriveShare(ValidateEdgeDriveShareRequest request)
        {
            var resp = new ValidateEdgeDriveShareResponse();

            var errorCode = 0;
            var errorString = string.Empty;
            var evServerError = 0;
            var shareDisplayPath = string.Empty;
            var parentFolderPath = string.Empty;
            var evServerErrString = string.Empty;
            // All share-level access rules come from ValidateShare; this method adds only owner
            // browse, path resolution and item checks.
            var genericResp = ValidateShare(request.shareId, out ShareInfo shareInfo, request.isEditOperation, request.isDownloadOperation, request.isPreviewOperation, request.isGetShareInfo);
            if (genericResp.errorCode != (int)Constants.Common.HttpStatusCode.OK)
            {
                Logger.Write(GALLANIX.WebServer.Services.Severity.eError, string.Format("Validate Share failed with [{0}-{1}]", genericResp.errorCode, genericResp.errorMessage), nameof(ValidateEdgeDriveShare));
                // An early failure returns without shareInfo, user context or owner.
                return new ValidateEdgeDriveShareResponse { status = RetStatus.Error, error = genericResp };
            }

            var requesterUser = WebSessionUser;
            // Later security checks, the drive info and the index searches all run as this owner,
            // not as the requester.
            var shareOwner = new CvEntitiesMsg.UserEntity { userGUID = shareInfo.userGUID, userId = shareInfo.userId, userName = shareInfo.userName };

            // Hotfix: As part of this hotfix, editable shares are intentionally constrained to be 
            // limited to being owned only by a user having edit rights on drive instead of relaxing the check
            // to allow shares owned by users having say read/restore access. Rule for read shares remains same.

            // Populate the edge drive context mostly needed to return the drive client and agent Id
            var edgeUserContext = edgeHelper.GetEdgeDriveInfo(shareOwner.userId, shareInfo.subclientId, 0);

            // share with the display path
            var sharePath = shareInfo.sharePath;  // use share path to make calls to underlying service layer.

            // Check if share owner has browse rights on the share
            if (!edgeHelper.canUserBrowse(shareOwner.userId, shareInfo.subclientId, 0, ref errorCode, ref errorString))
            {
                Logger.Write(GALLANIX.WebServer.Services.Severity.eError, string.Format("Security check failed with error [{0}-{1}] for share owner.", errorCode, errorString), nameof(ValidateEdgeDriveShare));
                // 403 if the owner can no longer browse the drive, even though ValidateShare
                // passed.
                return new ValidateEdgeDriveShareResponse { status = RetStatus.Error, error = new AppMsg.GenericResp { errorCode = (int)Constants.Common.HttpStatusCode.Forbidden , errorMessage = "Share owner has lost access to the share."} };
            }

            // Getting share path, parent folder path information
            if (!indexHelper.GetEdgeItemInfo(shareInfo.subclientId, sharePath, shareOwner.userId, shareOwner.userName, ref shareDisplayPath, ref parentFolderPath, ref evServerError, true))
            {
                // Fills shareDisplayPath and parentFolderPath by ref. Both are needed below to map
                // request paths and to test whether results sit inside the share.
                Logger.Write(GALLANIX.WebServer.Services.Severity.eError, "Failed to get sharepath information from the index.", nameof(ValidateEdgeDriveShare));
                return new ValidateEdgeDriveShareResponse { status = RetStatus.Error, error = new AppMsg.GenericResp { errorCode = (int)Constants.Common.HttpStatusCode.InternalServerError, errorMessage = "Failed to get share information." } };
            }

            // If we reach here it means share exists for the sharePath.
            // Security validation for the user needs to be performed here.

            // At this point the user still does not have a handle to view items larger than the share like
            // a parent folder, sibling folder etc. So return back the shareInfo with share Path populated with the share folder path.
            resp.error = new AppMsg.GenericResp { errorCode = (int)Constants.Common.HttpStatusCode.OK };
            shareInfo.shareDisplayPath = shareDisplayPath;
            // Path mode applies only when no GUIDs are given. For example, one GUID and two paths
            // searches by GUID; zero GUIDs and one path searches by path.
            var isSearchByPath = !(request.itemGuidList?.Count > 0) && request.itemPathList?.Count > 0;
            // With no items requested, the response carries just the share info, with no search
            // response.
            if (request.itemGuidList?.Count > 0 || request.itemPathList?.Count > 0)
            {
                ErrorList errorList = new ErrorList { 
                    error = new List<Error>()
                };

                List<DM2ContentIndexingMsg.GResultItem> resultItemList = new List<DM2ContentIndexingMsg.GResultItem>();

                List<string> searchByPathList = new List<string>();
                if (isSearchByPath)
                {
                    foreach (var path in request.itemPathList)
                    {
                        // Request paths must be rooted with a backslash. For example, "docs\a.txt"
                        // is rejected while "\a.txt" is accepted.
                        if (!path.StartsWith("\\"))
                        {
                            errorList.error.Add(new Error
                            {
                                itemId = path,
                                error = new AppMsg.GenericResp
                                {
                                    errorCode = (int)Constants.Common.HttpStatusCode.BadRequest,
                                    errorMessage = "Invalid item path specified in request."
                                }
                            });
                        }
                        else
                        {
                            // For folder shares the path is joined onto the parent folder: parent
                            // "\Docs\" and path "\Shared\a.txt" give "\Docs\Shared\a.txt", and
                            // path "\" gives "\Docs". For a file share every valid path resolves
                            // to the share's own display path.
                            if (shareInfo.directory)
                                searchByPathList.Add((parentFolderPath.TrimEnd('\\') + path).TrimEnd('\\'));
                            else
                                searchByPathList.Add(shareDisplayPath.TrimEnd('\\'));
                        }
                    }
                }
                EdgeSearchResponse edgeSearchResponse = null;
                // No search runs when all paths were invalid. edgeSearchResponse then stays null,
                // and the response has an empty list plus the path errors.
                if ((isSearchByPath && searchByPathList.Count > 0) || (request.itemGuidList?.Count > 0))
                {
                    // Call search backend call with itemIdList returned from the request and the user context
                    var searchListToUse = isSearchByPath ? searchByPathList : request.itemGuidList;
                    // The permission response list is always appended, because the per-item ACL
                    // test below reads it. For example, a filter "a,b" becomes "a,b," followed by
                    // that field.
                    string customMdFilter = !string.IsNullOrWhiteSpace(request.customMetaDataFilter) ? $"{request.customMetaDataFilter},{Constants.IProfileFields.permissionResponseList}" : Constants.IProfileFields.permissionResponseList;
                    if (isSearchByPath)
                        edgeSearchResponse = indexHelper.SearchByPath(shareInfo.subclientId, searchByPathList, null, request.searchOptions, shareOwner, customMetaDataFilter: customMdFilter);
                    else
                        edgeSearchResponse = indexHelper.SearchById(shareInfo.subclientId, request.itemGuidList, null, request.searchOptions, shareOwner, customMetaDataFilter: customMdFilter);
                    // Errors the search reports (for example, items not found) are merged ahead of
                    // the errors found by the checks below.
                    if (edgeSearchResponse?.searchErrorList?.error?.Count > 0)
                        errorList.error.AddRange(edgeSearchResponse.searchErrorList.error);
                    // Results are only kept for a complete or partial search; any other status
                    // leaves resultItemList empty.
                    if (edgeSearchResponse.status == RetStatus.Complete || edgeSearchResponse.status == RetStatus.Partial)
                    {
                        resultItemList = edgeSearchResponse.resultItemList; // It is safe to do it here as there are no exceptions thrown during the iteration.
                        var userNoPermission = new List<DM2ContentIndexingMsg.GResultItem>();
                        // Items are not removed while looping; each rejected item is collected and
                        // removed with Except after the loop.
                        foreach (var parsedItem in edgeSearchResponse.resultItemList)
                        {
                            // This check will be redundant as we are always doing a search with permission check.
                            if (parsedItem.shareDetails != null && parsedItem.shareDetails.isPermissionSet && edgeHelper.GetACLPermissionForLoggedInUserOnItem(parsedItem) == 0)
                            {
                                Logger.Write(GALLANIX.WebServer.Services.Severity.eError, string.Format("User [{0}] does not have permission to view/search [{1}] in the shared folder.", requesterUser.userId, parsedItem.documentId), nameof(ValidateEdgeDriveShare));
                                userNoPermission.Add(parsedItem);
                                // Records a 403 against the request GUID or path that matches this
                                // item.
                                AddToError((int)Constants.Common.HttpStatusCode.Forbidden, "User does not have permission to view / search in the shared folder.", parsedItem, searchListToUse, isSearchByPath, ref resultItemList, ref errorList);
                                continue;
                            }
                            // For editable share - Validate the items to be a child path of share or the item being share itself
                            if (!edgeHelper.isChildPath(shareDisplayPath, parsedItem.filePath) 
                                && !sharePath.Equals(parsedItem.documentId, StringComparison.CurrentCultureIgnoreCase)
                                )
                            {
                                Logger.Write(GALLANIX.WebServer.Services.Severity.eError, "Invalid path inside share.", nameof(ValidateEdgeDriveShare));
                                userNoPermission.Add(parsedItem);
                                AddToError((int)Constants.Common.HttpStatusCode.Forbidden, "Invalid path inside share.", parsedItem, searchListToUse, isSearchByPath, ref resultItemList, ref errorList);
                                continue;
                            }
                        }
                        // Removes rejected items by equality against the collected list, leaving
                        // only items that passed both checks.
                        resultItemList = resultItemList.Except(userNoPermission).ToList();
                    }
                    
                }
                
                if (errorList?.error?.Count > 0)
                {
                    // Partial when some items survived and Error when none did. Either way, error
                    // holds the first recorded item error.
                    resp.status = (resultItemList?.Count > 0) ? RetStatus.Partial : RetStatus.Error;
                    resp.error = errorList.error.First().error;
                    resp.shareErrorList = errorList;
                }
                // Always a new response holding the filtered list. Facets are copied from the
                // search, or null when no search ran.
                resp.edgeSearchResponse = new EdgeSearchResponse
                {
                    resultItemList = resultItemList,
                    facetResults = edgeSearchResponse?.facetResults
                };
            }
            resp.shareInfo = shareInfo;
            resp.edgeUserContext = edgeUserContext;
            resp.shareOwner = shareOwner;
            return resp;
        }

        /// <summary>
        /// Runs the same id, existence, token and expiry checks as ValidateShare, but takes the
        /// token from PasswordShareToken and does no permission checks. An existing shareInfo
        /// instance is filled in place rather than replaced.
        /// </summary>
        public AppMsg.GenericResp ValidateShareExistAndNotExpired(int shareId, ref ShareInfo shareInfo)
        {
            int userId = WebSessionUser.userId;
            // Overall response
            var resp = new AppMsg.GenericResp();
            resp.errorCode = (int)Constants.Common.HttpStatusCode.OK;
            
            if (shareId == 0)
            {
                resp.errorCode = (int)Constants.Common.HttpStatusCode.BadRequest;
                resp.errorMessage = "ShareId is not specified correctly.";
            }
            else
            {
                GetShareInfoForShareId(shareId, ref shareInfo);

                if (string.IsNullOrEmpty(shareInfo.sharePath))
                {
                    resp.errorCode = (int)Constants.Common.HttpStatusCode.NotFound;
                    resp.errorMessage = "Failed to get share folder details. Share may no longer exist.";
                }
                else
                {
                    // Check if still valid token
                    // First check if the requesting user is not an owner
                    // if owner skip this tokenshare check
                    if (userId != shareInfo.userId)
                    {
                        // Only non-owners with a token-protected share are compared. Any
                        // difference gives 403 and skips the expiry test.
                        if (shareInfo.isPswdSet && shareInfo.password.CompareTo(PasswordShareToken) != 0)
                        {
                            resp.errorCode = (int)Constants.Common.HttpStatusCode.Forbidden;
                            resp.errorMessage = "Input token does not match.";
                        }
                        if (resp.errorCode == (int)Constants.Common.HttpStatusCode.OK)
                        {
                            if ((shareInfo.status & ShareExpiredStatus) == ShareExpiredStatus)
                            {
                                resp.errorCode = (int)Constants.Common.HttpStatusCode.Forbidden;
                                resp.errorMessage = "Share has expired.";
                            }
                        }
                    }
                }
            }
            return resp;
        }

        /// <summary>
        /// Reads the share row by ref outputs. The locals start empty or zero, so a failed lookup
        /// leaves a ShareInfo with empty path and zero ids. Returns true only for a positive id
        /// with a non-empty path. Callers in this class test sharePath rather than the return
        /// value.
        /// </summary>
        public bool GetShareInfoForShareId(int shareId, ref ShareInfo shareInfo)
        {
            string shareName = string.Empty;
            string sharePath = string.Empty;
            string clientName = string.Empty;
            string userName = string.Empty;
            string userGuid = string.Empty;
            int clientId = 0, status = 0, userId = 0, subclientId = 0, apptypeId = 0, ciEnabled = 0, cloudId = 0, directory = 0, sharedBy = 0;
            XElement xmlConfig = null;
            string password = string.Empty;
            var isPasswordSet = false;
            var success = false;

            var shareContext = GetService<GALLANIX.WebServer.Services.IShareDBContext>();
            // The bool result controls only whether the password fields are copied.
            success = shareContext.GetShareInfoForShareId(shareId
                , ref sharePath, ref shareName, ref clientId, ref clientName, ref apptypeId, ref subclientId
                , ref userId, ref userName, ref userGuid, ref status, ref ciEnabled, ref cloudId, ref directory
                , ref xmlConfig, ref sharedBy, ref password, ref isPasswordSet);

            // Share not found just return empty shareinfo and error
            shareInfo = shareInfo ?? new ShareInfo();
            // A caller's existing instance is reused and overwritten; a new one is made only when
            // null is passed.
            shareInfo.shareId = shareId;
            shareInfo.shareName = shareName;
            shareInfo.sharePath = sharePath;
            shareInfo.clientId = clientId;
            shareInfo.clientName = clientName;
            shareInfo.apptypeId = apptypeId;
            shareInfo.subclientId = subclientId;
            shareInfo.userId = userId;
            shareInfo.userName = userName;
            shareInfo.userGUID = userGuid;
            shareInfo.status = status;
            shareInfo.ciEnabled = ciEnabled;
            shareInfo.cloudId = cloudId;
            // The DB returns the flag as an int; only 1 maps to true.
            shareInfo.directory = directory == 1 ? true : false;
            shareInfo.xmlConfig = xmlConfig;
            shareInfo.sharedBy = sharedBy;
            // On failure the password fields keep whatever the instance already held, which for a
            // new instance is null and false.
            if (success)
            {
                shareInfo.password = password;
                shareInfo.isPswdSet = isPasswordSet;
            }
            return shareId > 0 && !string.IsNullOrEmpty(sharePath);
        }

        /// <summary>
        /// Alternative loader through the app manager. It returns false with both outputs null on a
        /// transport error, and false with only the response set on an error code inside the
        /// response. On success it maps the first returned share into a new ShareInfo.
        /// </summary>
        public bool AppMgr_GetShareInfoForShareId(int shareId, out ShareInfo shareInfo, out AppMsg.GetSharedFoldersResp shareFolderResponse)
        {
            var th = WebSessionUser;
            shareInfo = null;
            shareFolderResponse = null;

            var shareFolderReq = new AppMsg.GetSharedFoldersReq()
            {
                shareInfo = new AppMsg.ShareInfo()
                {
                    shareFolder = new CvEntitiesMsg.SyncWebFolderEntity()
                    {
                        syncWebFolderId = shareId
                    }
                }
            };

            // Item1 is the transport error code and Item2 is the decoded response, sent as the
            // session user with the session locale.
            var hmResp = CommServRef.HandleMessageAppManager(shareFolderReq, typeof(AppMsg.GetSharedFoldersResp), false, th.userId, base.WebSessionLocale.LCID);
            if (hmResp.Item1 != (int)AppMsg.Error.errNone)
            {
                Logger.Write(GALLANIX.WebServer.Services.Severity.eError, string.Format("Error : Failed to get share info with Xml request [{0}] with error [{1}].", Utils.XmlExtensions.SerializedObjectToString(shareFolderReq), hmResp.Item1), nameof(AppMgr_GetShareInfoForShareId));
                return false;
            }
            shareFolderResponse = hmResp.Item2 as AppMsg.GetSharedFoldersResp;
            // A null resp block is treated as success.
            if (shareFolderResponse.resp != null
                && shareFolderResponse.resp.errorCode != (int)AppMsg.Error.errNone)
            {
                Logger.Write(GALLANIX.WebServer.Services.Severity.eError, string.Format("Error : GetSharedFolders folder failed for Xml request[{0}] with errorcode [{1}] ,errorMessage [{2}].", Utils.XmlExtensions.SerializedObjectToString(shareFolderReq), shareFolderResponse.resp.errorCode, shareFolderResponse.resp.errorMessage), nameof(AppMgr_GetShareInfoForShareId));

                return false;
            }
            shareInfo = new ShareInfo();
            // Only the first share in the response is used.
            var shareCheck = shareFolderResponse?.shares?.FirstOrDefault();

            shareInfo.shareId = shareId;
            shareInfo.shareName = shareCheck.shareFolder?.syncWebFolderName;
            // The share path and the directory flag both come from the first browse path.
            shareInfo.sharePath = shareCheck.browseInfo?.paths[0].path;
            shareInfo.clientId = shareCheck.client.clientId;
            shareInfo.clientName = shareCheck.client.clientName;
            shareInfo.apptypeId = shareCheck.client.applicationId;
            shareInfo.subclientId = shareCheck.client.subclientId;
            shareInfo.userId = shareCheck.owner.userId;
            shareInfo.userName = shareCheck.owner.userName;
            shareInfo.userGUID = shareCheck.owner.userGUID;
            shareInfo.status = (int)shareCheck.status;
            shareInfo.ciEnabled = shareCheck.ciEnabled ? 1 : 0;
            shareInfo.cloudId = shareCheck.browseInfo.cloudId;
            shareInfo.directory = shareCheck.browseInfo.paths[0].directory;
            // The whole browseInfo object is serialized and parsed back into an XElement.
            shareInfo.xmlConfig = XElement.Parse(shareCheck.browseInfo.SerializedObjectToString());
            if (shareCheck.browseInfo?.password != null && shareCheck.browseInfo.password.password != null)
            {
                // The password bytes are decoded as ASCII, and isPswdSet is taken from the
                // response rather than inferred from the bytes.
                shareInfo.password = Encoding.ASCII.GetString(shareCheck.browseInfo.password.password);
                shareInfo.isPswdSet = shareCheck.browseInfo.password.isSet;
                Logger.Write(GALLANIX.WebServer.Services.Severity.eInfo, "Share has a token", nameof(AppMgr_GetShareInfoForShareId));
            }

            return true;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Appends one 403-style entry for a rejected result. The entry is keyed by the first
        /// request entry matching the item: by filePath or folderPath in path mode, by documentId
        /// or turboGuid otherwise. itemId is null when nothing matches.
        /// </summary>
        private void AddToError(int errorCode, string errorMessage, DM2ContentIndexingMsg.GResultItem parsedItem, List<string> searchList, bool searchByPath, ref List<DM2ContentIndexingMsg.GResultItem> resultItemList, ref ErrorList errorList)
        {
            // Find the guid or searchByPath string corresponding to unique item we are processing now.
            var itemId = searchList.FirstOrDefault(searchItem => searchByPath ? (searchItem == parsedItem.filePath || searchItem == parsedItem.folderPath) : (searchItem == parsedItem.documentId || searchItem == parsedItem.turboGuid));
            errorList.error.Add(new Error
            {
                itemId = itemId,
                error = new AppMsg.GenericResp
                {
                    errorCode = errorCode,
                    errorMessage = errorMessage
                }
            });
        }

        #endregion

        #region Call to v13 apis

        internal Dictionary<int, List<int>> GetClientIdByShareIds(List<int> shareIds)
        {
            // Maps client ids to their share ids, which the subscription update uses to group its
            // cache writes.
            return GetService<GALLANIX.WebServer.Services.IShareDBContext>().GetClientIdByShareIds(shareIds);
        }

        /// <summary>
        /// Returns null when the GUID is blank or the session user owns the subclient. Otherwise it
        /// returns ids of shares that contain the item and are available to the session user.
        /// </summary>
        public List<int> GetShareIdsForTheUserByFileGuids(string itemGuid, int subClientId, bool isLoggedInUserOwnerofSubClient)
        {
            List<int> shareIdsOfUserSession = null;
            if (!string.IsNullOrWhiteSpace(itemGuid) && !isLoggedInUserOwnerofSubClient)
            {
                List<AppMsg.CVCentralIndexItem> itemHierarchy;
                // Collects the item's ancestors in the index; the item itself is added next.
                // Together they let a share on the item or on any parent folder match.
                indexHelper.GetAllParents(string.Empty, itemGuid, subClientId, out itemHierarchy);
                itemHierarchy.Add(new AppMsg.CVCentralIndexItem() { guid = itemGuid });
                shareIdsOfUserSession = GetService<GALLANIX.WebServer.Services.IShareDBContext>().GetShareIdsForTheUserByFileGuids(
                        itemHierarchy.Select(a => a.guid).ToList(), WebSessionUser.userId);
            }
            return shareIdsOfUserSession;

        }

        internal void AddUpdateNotificationAndAlertSubscriptionsForShares(ApiMsg.AddShareNotificationSubscriptionReq req, out ApiMsg.GenericResp resp)
        {
            // The request is encoded to XML once, then logged and passed to the DB context in that
            // form.
            var xml = XmlManagedMsg.XMLEncoder.encode(req);
            Logger.Write(GALLANIX.WebServer.Services.Severity.eInfo, "request xml [" + xml + "]", nameof(AddUpdateNotificationAndAlertSubscriptionsForShares));
            resp = GetService<GALLANIX.WebServer.Services.IShareDBContext>().ToggleNotificationAndAlertSubscriptionsForUserOnShare(xml, WebSessionUser.userId, base.WebSessionLocale.localeId);
            // The cache is updated only when the DB reports no error.
            if (resp != null && resp.errorCode == (int)CommonConstants.CommonErrorCodes.NONE)
            {
                if (req != null && req.shares != null && req.shares.Count() > 0)
                {
                    List<int> shareIds = req.shares.Select(x => x.shareId).ToList();
                    if (shareIds != null && shareIds.Count() > 0)
                    {
                        // need to get sorted shares by clientId in order to set cache
                        Dictionary<int, List<int>> dictShareSorted = GetClientIdByShareIds(shareIds);
                        // Shares are grouped by client because each subscription cache is built
                        // for one client id.
                        foreach (var dshareSorted in dictShareSorted)
                        {
                            CVEdgeNotification.CVShareSubscriptionCache cache = new CVEdgeNotification.CVShareSubscriptionCache(dshareSorted.Key);
                            foreach (var shareId in dshareSorted.Value)
                            {
                                // Records the session user's subscription to each share in that
                                // client's cache.
                                cache.AddShareSubscriptionByShareId(shareId, WebSessionUser.userId);
                            }
                            cache = null;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
