// Stand-in for the product's native security manager EvExternalCppSharp (outside code): checks a
// user's rights on a share (the owner has all; others what the share grants them) and on a drive
// (the CommServe's security associations), from commserve.json.
using System;
using System.Linq;
using GALLANIX.WebServer.CommServe;

namespace EvExternalCppSharp
{
    public class EvSecurityCheckManagedCppSharp : IDisposable
    {
        /// <summary>Checks on the local commcell (0).</summary>
        public EvSecurityCheckManagedCppSharp(int commCellId)
        {
        }

        private static AppMsg.SharePermission Granted(int userId, int shareId)
        {
            var share = EdgeData.Share(shareId);
            if (share == null)
            {
                return AppMsg.SharePermission.None;
            }
            if (share.userId == userId)
            {
                return AppMsg.SharePermission.ViewPermission | AppMsg.SharePermission.EditPermission;
            }
            return share.grants.Where(g => g.userId == userId).Aggregate(AppMsg.SharePermission.None, (all, g) => all | g.permission);
        }

        /// <summary>True when the user holds every right of permission on the share.</summary>
        public bool canEditShare(int userId, int permission, int shareId)
        {
            return ((int)Granted(userId, shareId) & permission) == permission;
        }

        /// <summary>True when the user holds any right on the share: an edit right lets one view too.</summary>
        public bool canViewShare(int userId, int permission, int shareId)
        {
            return Granted(userId, shareId) != AppMsg.SharePermission.None;
        }

        /// <summary>True when a security association gives the user that right on the subclient.</summary>
        public bool hasSubclientPermission(int userId, int subclientId, string permission)
        {
            return EdgeData.Associations.Any(a => a.userId == userId && a.subclientId == subclientId && a.permissions.Contains(permission, StringComparer.OrdinalIgnoreCase));
        }

        public void Dispose()
        {
        }
    }
}
