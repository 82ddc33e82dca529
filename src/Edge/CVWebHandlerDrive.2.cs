/*
 * Nested helpers that test whether one share entry belongs to a given user or group. Each class
 * holds a UserGroupDetails in its item field, which must be assigned before its method is called.
 * The method then compares item.id with the user, user-group or external-group id in the entry's
 * userInfo, and userType decides which of those ids is read.
 */
using System.Web;
using System.Xml.Schema;
using System.Xml.Serialization;

using CVWebService;
using GALLANIX.WebServer.Services;


namespace GALLANIX.WebServer.Handlers.Edge
{
    public partial class CVWebHandlerDrive : CVWebHandlerBase
    {
        private sealed class GroupShareMatcher
        {
            public UserGroupDetails item;
            internal bool IsGroupShare(ApiMsg.ShareControl g)
            {
                // When userType is USER_GROUP or EXTERNAL_GROUP and userGroup is set, the
                // userGroup id decides; in every other case, including non-group types, the result
                // is true only if externalGroup is non-null and its groupId equals item.id.
                return (!(g.userInfo.userType != AppMsg.ShareUserType.USER_GROUP && g.userInfo.userType != AppMsg.ShareUserType.EXTERNAL_GROUP || g.userInfo.userGroup == null)) ? (g.userInfo.userGroup.userGroupId == item.id) : (g.userInfo.externalGroup != null && g.userInfo.externalGroup.groupId == item.id);
            }
        }
        private sealed class UserShareMatcher
        {
            public UserGroupDetails item;
            internal bool IsUserShare(ApiMsg.ShareControl g)
            {
                // Only USER entries can match; an EXTERNAL_USER entry returns false even when its
                // id is equal.
                return g.userInfo.userType == AppMsg.ShareUserType.USER && g.userInfo.user.userId == item.id;
            }
        }
        private sealed class GroupShareFinder
        {
            public UserGroupDetails item;
            internal bool IsGroupShare(ApiMsg.ShareControl g)
            {
                // Non-group types return false at once; for group types userGroup is preferred,
                // and externalGroup is read only when userGroup is null.
                return (g.userInfo.userType == AppMsg.ShareUserType.USER_GROUP || g.userInfo.userType == AppMsg.ShareUserType.EXTERNAL_GROUP) && ((g.userInfo.userGroup != null) ? (g.userInfo.userGroup.userGroupId == item.id) : (g.userInfo.externalGroup.groupId == item.id));
            }
        }
        private sealed class UserShareFinder
        {
            public UserGroupDetails item;
            internal bool IsUserShare(ApiMsg.ShareControl g)
            {
                return g.userInfo.userType == AppMsg.ShareUserType.USER && g.userInfo.user.userId == item.id;
            }
        }
        private sealed class GroupShareLocator
        {
            public UserGroupDetails item;
            internal bool IsGroupShare(ApiMsg.ShareControl g)
            {
                return (g.userInfo.userType == AppMsg.ShareUserType.USER_GROUP || g.userInfo.userType == AppMsg.ShareUserType.EXTERNAL_GROUP) && ((g.userInfo.userGroup != null) ? (g.userInfo.userGroup.userGroupId == item.id) : (g.userInfo.externalGroup.groupId == item.id));
            }
        }
        private sealed class UserShareLocator
        {
            public UserGroupDetails item;
            internal bool IsUserShare(ApiMsg.ShareControl g)
            {
                return g.userInfo.userType == AppMsg.ShareUserType.USER && g.userInfo.user.userId == item.id;
            }
        }
        private sealed class PrincipalShareMatcher
        {
            public UserGroupDetails item;
            internal bool IsPrincipalShare(ApiMsg.ShareControl user)
            {
                // True for a USER or EXTERNAL_USER entry whose user id equals item.id; otherwise
                // it falls back to a USER_GROUP match on the userGroup id or an EXTERNAL_GROUP
                // match on the externalGroup groupId.
                return (user.userInfo.userType != AppMsg.ShareUserType.USER && user.userInfo.userType != AppMsg.ShareUserType.EXTERNAL_USER || user.userInfo.user.userId != item.id) ? ((user.userInfo.userType == AppMsg.ShareUserType.USER_GROUP && user.userInfo.userGroup.userGroupId == item.id) || (user.userInfo.userType == AppMsg.ShareUserType.EXTERNAL_GROUP && user.userInfo.externalGroup.groupId == item.id)) : true;
            }
        }
    }
}
