using System;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.Edge.Helpers
{
    /// <summary>
    /// A user's rights on an edge drive, the drive's context, and the share rights on an item.
    /// </summary>
    public class Helper : CVWebHandlerBase
    {
        /// <summary>The user id with which EdgeUserContext looks a drive up by its subclient or sync web folder.</summary>
        private const int DriveLookupUserId = -40;

        /// <summary>
        /// The edge drive of the subclient or sync web folder when one is given, else of the user;
        /// null when there is none.
        /// </summary>
        public EdgeUserContext GetEdgeDriveInfo(int userId, int subclientId, int syncWebFolderId)
        {
            var context = new EdgeUserContext();
            int clientId = 0;
            bool found = subclientId > 0 || syncWebFolderId > 0
                ? context.GetEdgeDriveInfoForUser(DriveLookupUserId, ref syncWebFolderId, ref clientId, ref subclientId, false)
                : context.GetEdgeDriveInfoForUser(userId, ref syncWebFolderId, ref clientId, ref subclientId, false);
            if (!found)
            {
                Logger.Write(Severity.Information, $"No edge drive for user [{userId}], subclient [{subclientId}], sync web folder [{syncWebFolderId}].", nameof(GetEdgeDriveInfo));
                return null;
            }
            context.userId = userId;
            return context;
        }

        public bool canUserDownload(int userId, int subclientId, int syncWebFolderId, ref int errorCode, ref string errorString)
        {
            return HasDriveRight("Download", userId, subclientId, syncWebFolderId, ref errorCode, ref errorString);
        }

        public bool CanUserView(int userId, int subclientId, int syncWebFolderId, ref int errorCode, ref string errorString)
        {
            return HasDriveRight("View", userId, subclientId, syncWebFolderId, ref errorCode, ref errorString);
        }

        public bool canUserBrowse(int userId, int subclientId, int syncWebFolderId, ref int errorCode, ref string errorString)
        {
            return HasDriveRight("Browse", userId, subclientId, syncWebFolderId, ref errorCode, ref errorString);
        }

        /// <summary>The right to edit the drive; clientId is the drive's client, named in the error.</summary>
        public bool CanUserEditDrive(int userId, int subclientId, int clientId, int syncWebFolderId, ref int errorCode, ref string errorString)
        {
            bool canEdit = HasDriveRight("Edit", userId, subclientId, syncWebFolderId, ref errorCode, ref errorString);
            if (!canEdit)
            {
                errorString += $" Client [{clientId}].";
            }
            return canEdit;
        }

        /// <summary>
        /// Asks the security manager for the user's right on the drive's subclient (found from the
        /// sync web folder when no subclient is given).
        /// </summary>
        private bool HasDriveRight(string right, int userId, int subclientId, int syncWebFolderId, ref int errorCode, ref string errorString)
        {
            if (subclientId == 0 && syncWebFolderId > 0)
            {
                subclientId = GetEdgeDriveInfo(userId, 0, syncWebFolderId)?.subclientId ?? 0;
            }
            using (var securityCheck = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(0))
            {
                if (subclientId > 0 && securityCheck.hasSubclientPermission(userId, subclientId, right))
                {
                    return true;
                }
            }
            errorCode = Constants.EdgeErrorCodeConstants.REST_ERROR_CODES.SECURITY_CHECK_FAILED;
            errorString = $"User [{userId}] does not have {right} right on subclient [{subclientId}].";
            return false;
        }

        /// <summary>
        /// The signed-in user's rights on the item from its share permissions, as SharePermission
        /// flags (0: none). The item's owner has edit and view rights. Otherwise deny overrides
        /// allow: a denied view takes every right, a denied edit leaves view. An edit right lets
        /// one view too.
        /// </summary>
        public int GetACLPermissionForLoggedInUserOnItem(DM2ContentIndexingMsg.GResultItem item)
        {
            if (item?.ownerId == WebSessionUser.userId)
            {
                return (int)(AppMsg.SharePermission.EditPermission | AppMsg.SharePermission.ViewPermission);
            }
            var permissions = item?.shareDetails?.permissions;
            string userId = WebSessionUser.userId.ToString();
            bool Lists(DM2ContentIndexingMsg.SharePrincipals principals) => principals?.users?.Contains(userId) == true;

            var rights = AppMsg.SharePermission.None;
            if (Lists(permissions?.allow?.edit))
            {
                rights = AppMsg.SharePermission.EditPermission | AppMsg.SharePermission.ViewPermission;
            }
            else if (Lists(permissions?.allow?.view))
            {
                rights = AppMsg.SharePermission.ViewPermission;
            }
            if (Lists(permissions?.deny?.view))
            {
                rights = AppMsg.SharePermission.None;
            }
            else if (Lists(permissions?.deny?.edit))
            {
                rights &= ~AppMsg.SharePermission.EditPermission;
            }
            return (int)rights;
        }

        /// <summary>True when childPath lies inside the folder parentPath (paths separated by '\').</summary>
        public bool isChildPath(string parentPath, string childPath)
        {
            if (string.IsNullOrEmpty(parentPath) || string.IsNullOrEmpty(childPath))
            {
                return false;
            }
            return childPath.StartsWith(parentPath.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase);
        }
    }
}
