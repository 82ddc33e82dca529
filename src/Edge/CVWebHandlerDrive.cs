/*
 * Turns an item's share settings into a permissions response that lists each user or group with
 * the permissions allowed or denied to it. When the item carries explicit permissions, the allow
 * and deny lists for edit and view are walked in a fixed order. The id strings in each list are
 * resolved against the supplied user and group details, so a principal named in several lists
 * gathers every permission into one entry. Otherwise each detail row's own permission flags become
 * a single allowed permission, and a repeat row for the same principal can only raise view to
 * edit. A last pass reconciles entries that hold both allowed and denied permissions, and the
 * class keeps one HTTP client shared by every instance.
 */
using ApiMsg;
using AppMsg;
using GALLANIX.WebServer.Services;
using DM2ContentIndexingMsg;
using CvEntitiesMsg;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using GenericResp = ApiMsg.GenericResp;
namespace GALLANIX.WebServer.Handlers.Edge
{
    public partial class CVWebHandlerDrive: CVWebHandlerBase
    {

        /// <summary>
        /// Fills permissionsResp from one of two sources: the explicit allow and deny lists on
        /// resultItem, or the permission flags on each row of userDetails. The response is always a
        /// fresh object with its own empty list and error object. In both paths userDetails
        /// supplies the names and types. On the explicit path, an id listed on resultItem with no
        /// detail row of the matching type produces no entry. Entries are appended in the order
        /// they are first met, so on the explicit path principals allowed edit come before those
        /// only allowed view, and deny-only principals come last.
        /// </summary>
        private void CreateGetPermissionsResp(DM2ContentIndexingMsg.GResultItem resultItem, IEnumerable<GALLANIX.WebServer.Services.UserGroupDetails> userDetails, out GetPermissionsResp permissionsResp) 
        {
            permissionsResp = new GetPermissionsResp();
            // The list starts empty rather than null, so a result with no matching principals
            // still returns an empty permission list.
            permissionsResp.permissions = new List<ShareControl>();
            permissionsResp.error = new GenericResp();

            // The explicit path is taken only when there is a result item and its share details
            // say permissions were set. A null item or an unset flag falls to the flag-based path,
            // which uses userDetails alone.
            if (resultItem != null && resultItem.shareDetails.isPermissionSet)
            {
                // Allow lists are processed before deny lists. When a deny step then finds an
                // entry an allow step already created, it adds to that entry's deny list instead
                // of creating a second entry for the same principal.
                if (resultItem.shareDetails.permissions.allow != null)
                {
                    if (resultItem.shareDetails.permissions.allow.edit != null)
                    {
                        // A missing or empty group list skips only the group step; the users step
                        // below still runs.
                        if (resultItem.shareDetails.permissions.allow.edit.groups != null && resultItem.shareDetails.permissions.allow.edit.groups.Count() > 0)
                        {
                            // Listed ids are strings compared with the detail's id turned to text.
                            // Id 42 matches only the exact string "42", so a padded form such as
                            // "042" resolves to nothing.
                            foreach (var item in userDetails.Where(a => (a.userType == ShareUserType.UserGroup || a.userType == ShareUserType.ExternalGroup) && resultItem.shareDetails.permissions.allow.edit.groups.Any(groupId => groupId == a.id.ToString())))
                            {
                                // Group entries are found by id alone. The lookup reads
                                // userGroupId when the entry has a userGroup and otherwise
                                // externalGroup.groupId, without comparing the entry's type to the
                                // detail's. A user entry therefore never matches, while an
                                // internal and an external group with the same id land on one
                                // entry.
                                var present = permissionsResp.permissions.FirstOrDefault(g => (g.userInfo.userType == ShareUserType.UserGroup || g.userInfo.userType == ShareUserType.ExternalGroup) && ((g.userInfo.userGroup != null ? g.userInfo.userGroup.userGroupId == item.id : (g.userInfo.externalGroup != null ? g.userInfo.externalGroup.groupId == item.id : false))));
                                // In this first step an entry already exists only if userDetails
                                // repeats an id. The found-entry branch matters mostly in the
                                // later steps, where it appends to the lists of a principal that
                                // is already present.
                                if (present != null)
                                {
                                    present.allowPermissions = present.allowPermissions == null ? new List<SharePermission>() : present.allowPermissions;
                                    present.allowPermissions.Add(SharePermission.EditPermission);
                                }
                                else
                                {
                                    present = present == null ? new ShareControl() : present;
                                    present.userInfo = new PermissionUserInfo();
                                    // New group entries copy the detail's type, so the response
                                    // keeps internal user groups and external groups apart.
                                    present.userInfo.userType = item.userType;
                                    // Both kinds use loginName as the group name, but external
                                    // groups add the provider name while internal groups add the
                                    // display name as newName.
                                    if (item.userType == ShareUserType.ExternalGroup)
                                    {
                                        present.userInfo.externalGroup = new ExternalGroupEntity();
                                        present.userInfo.externalGroup.groupId = item.id;
                                        present.userInfo.externalGroup.externalGroupName = item.loginName;
                                        present.userInfo.externalGroup.providerDomainName = item.providerName;
                                    }
                                    else
                                    {
                                        present.userInfo.userGroup = new UserGroupEntity();
                                        present.userInfo.userGroup.userGroupId = item.id;
                                        present.userInfo.userGroup.userGroupName = item.loginName;
                                        present.userInfo.userGroup.newName = item.displayName;
                                    }
                                    // A new entry starts its allow list with just this permission.
                                    // Its deny list stays null until a deny step reaches the same
                                    // principal.
                                    present.allowPermissions = new List<SharePermission>();
                                    present.allowPermissions.Add(SharePermission.EditPermission);
                                    permissionsResp.permissions.Add(present);
                                }
                            }
                        }
                        if (resultItem.shareDetails.permissions.allow.edit.users != null && resultItem.shareDetails.permissions.allow.edit.users.Count > 0)
                        {
                            // Only rows typed as User are matched here, so an id belonging to an
                            // external user in userDetails is not resolved on this path.
                            foreach (var item in userDetails.Where(a => a.userType == ShareUserType.User && resultItem.shareDetails.permissions.allow.edit.users.Any(userId => userId == a.id.ToString())))
                            {
                                // An existing entry for this user is looked up through the
                                // IsUserShare predicate of a matcher that holds the current
                                // detail.
                                var present = permissionsResp.permissions.FirstOrDefault(new UserShareMatcher { item = item }.IsUserShare);
                                if (present != null)
                                {
                                    present.allowPermissions = present.allowPermissions == null ? new List<SharePermission>() : present.allowPermissions;
                                    present.allowPermissions.Add(SharePermission.EditPermission);
                                }
                                else
                                {
                                    present = present == null ? new ShareControl() : present;

                                    present.userInfo = new PermissionUserInfo();
                                    present.userInfo = new PermissionUserInfo();
                                    present.userInfo.user = new UserEntity();
                                    present.userInfo.userType = item.userType;
                                    present.userInfo.user.userId = item.id;
                                    present.userInfo.user.userName = item.loginName;
                                    // User entries take loginName as userName and displayName as
                                    // newName, the same naming used by the user steps for the
                                    // other lists.
                                    present.userInfo.user.newName = item.displayName;
                                    present.allowPermissions = new List<SharePermission>();
                                    present.allowPermissions.Add(SharePermission.EditPermission);
                                    permissionsResp.permissions.Add(present);
                                }

                            }
                        }
                    }
                    // View is handled after edit. A principal listed under both allow edit and
                    // allow view ends with allow [Edit, View] in that order, and the final pass
                    // leaves that list alone unless a deny is also present.
                    if (resultItem.shareDetails.permissions.allow.view != null)
                    {
                        if (resultItem.shareDetails.permissions.allow.view.groups != null && resultItem.shareDetails.permissions.allow.view.groups.Count() > 0)
                        {
                            // Allow view groups resolve the same way as allow edit groups. A group
                            // already given edit gets View appended to its existing entry rather
                            // than a new one.
                            foreach (var item in userDetails.Where(a => (a.userType == ShareUserType.UserGroup || a.userType == ShareUserType.ExternalGroup) && resultItem.shareDetails.permissions.allow.view.groups.Any(groupId => groupId == a.id.ToString())))
                            {
                                var present = permissionsResp.permissions.FirstOrDefault(g => (g.userInfo.userType == ShareUserType.UserGroup || g.userInfo.userType == ShareUserType.ExternalGroup) && ((g.userInfo.userGroup != null ? g.userInfo.userGroup.userGroupId == item.id : (g.userInfo.externalGroup != null ? g.userInfo.externalGroup.groupId == item.id : false))));
                                if (present != null)
                                {
                                    present.allowPermissions = present.allowPermissions == null ? new List<SharePermission>() : present.allowPermissions;
                                    present.allowPermissions.Add(SharePermission.ViewPermission);
                                }
                                else
                                {
                                    present = present == null ? new ShareControl() : present;
                                    present.userInfo = new PermissionUserInfo();
                                    present.userInfo.userType = item.userType;
                                    if (item.userType == ShareUserType.ExternalGroup)
                                    {
                                        present.userInfo.externalGroup = new ExternalGroupEntity();
                                        present.userInfo.externalGroup.groupId = item.id;
                                        present.userInfo.externalGroup.externalGroupName = item.loginName;
                                        present.userInfo.externalGroup.providerDomainName = item.providerName;
                                    }
                                    else
                                    {
                                        present.userInfo.userGroup = new UserGroupEntity();
                                        present.userInfo.userGroup.userGroupId = item.id;
                                        present.userInfo.userGroup.userGroupName = item.loginName;
                                        present.userInfo.userGroup.newName = item.displayName;
                                    }
                                    present.allowPermissions = new List<SharePermission>();
                                    present.allowPermissions.Add(SharePermission.ViewPermission);
                                    permissionsResp.permissions.Add(present);
                                }
                            }
                        }
                        if (resultItem.shareDetails.permissions.allow.view.users != null && resultItem.shareDetails.permissions.allow.view.users.Count > 0)
                        {
                            foreach (var item in userDetails.Where(a => a.userType == ShareUserType.User && resultItem.shareDetails.permissions.allow.view.users.Any(userId => userId == a.id.ToString())))
                            {
                                // Same lookup as the allow edit users step, made through a matcher
                                // of a different type.
                                var present = permissionsResp.permissions.FirstOrDefault(new UserShareFinder { item = item }.IsUserShare);
                                if (present != null)
                                {
                                    present.allowPermissions = present.allowPermissions == null ? new List<SharePermission>() : present.allowPermissions;
                                    present.allowPermissions.Add(SharePermission.ViewPermission);
                                }
                                else
                                {
                                    present = present == null ? new ShareControl() : present;

                                    present.userInfo = new PermissionUserInfo();
                                    present.userInfo = new PermissionUserInfo();
                                    present.userInfo.user = new UserEntity();
                                    present.userInfo.userType = item.userType;
                                    present.userInfo.user.userId = item.id;
                                    present.userInfo.user.userName = item.loginName;
                                    present.userInfo.user.newName = item.displayName;
                                    present.allowPermissions = new List<SharePermission>();
                                    present.allowPermissions.Add(SharePermission.ViewPermission);
                                    permissionsResp.permissions.Add(present);
                                }

                            }
                        }
                    }
                }
                // The deny steps mirror the allow steps but write to denyPermissions, reusing any
                // entry an allow step made for the same principal.
                if (resultItem.shareDetails.permissions.deny != null)
                {
                    if (resultItem.shareDetails.permissions.deny.edit != null)
                    {
                        // Deny edit groups match detail rows and existing entries exactly as the
                        // allow group steps do.
                        if (resultItem.shareDetails.permissions.deny.edit.groups != null && resultItem.shareDetails.permissions.deny.edit.groups.Count() > 0)
                        {
                            foreach (var item in userDetails.Where(a => (a.userType == ShareUserType.UserGroup || a.userType == ShareUserType.ExternalGroup) && resultItem.shareDetails.permissions.deny.edit.groups.Any(groupId => groupId == a.id.ToString())))
                            {
                                var present = permissionsResp.permissions.FirstOrDefault(g => (g.userInfo.userType == ShareUserType.UserGroup || g.userInfo.userType == ShareUserType.ExternalGroup) && ((g.userInfo.userGroup != null ? g.userInfo.userGroup.userGroupId == item.id : (g.userInfo.externalGroup != null ? g.userInfo.externalGroup.groupId == item.id : false))));
                                if (present != null)
                                {
                                    // An entry made by an allow step has no deny list yet, so one
                                    // is created here before the append. For example, a group in
                                    // allow view and deny edit ends with allow [View] and deny
                                    // [Edit] before the final pass.
                                    present.denyPermissions = present.denyPermissions == null ? new List<SharePermission>() : present.denyPermissions;
                                    present.denyPermissions.Add(SharePermission.EditPermission);
                                }
                                else
                                {
                                    present = present == null ? new ShareControl() : present;
                                    present.userInfo = new PermissionUserInfo();
                                    present.userInfo.userType = item.userType;
                                    if (item.userType == ShareUserType.ExternalGroup)
                                    {
                                        present.userInfo.externalGroup = new ExternalGroupEntity();
                                        present.userInfo.externalGroup.groupId = item.id;
                                        present.userInfo.externalGroup.externalGroupName = item.loginName;
                                        present.userInfo.externalGroup.providerDomainName = item.providerName;
                                    }
                                    else
                                    {
                                        present.userInfo.userGroup = new UserGroupEntity();
                                        present.userInfo.userGroup.userGroupId = item.id;
                                        present.userInfo.userGroup.userGroupName = item.loginName;
                                        present.userInfo.userGroup.newName = item.displayName;
                                    }
                                    present.denyPermissions = new List<SharePermission>();
                                    present.denyPermissions.Add(SharePermission.EditPermission);
                                    permissionsResp.permissions.Add(present);
                                }
                            }
                        }
                        if (resultItem.shareDetails.permissions.deny.edit.users != null && resultItem.shareDetails.permissions.deny.edit.users.Count > 0)
                        {
                            foreach (var item in userDetails.Where(a => a.userType == ShareUserType.User && resultItem.shareDetails.permissions.deny.edit.users.Any(userId => userId == a.id.ToString())))
                            {
                                // Existing deny targets are found through yet another matcher's
                                // IsUserShare predicate holding the current detail.
                                var present = permissionsResp.permissions.FirstOrDefault(new UserShareLocator { item = item }.IsUserShare);
                                if (present != null)
                                {
                                    // A user first added by an allow step reaches this point with
                                    // a null deny list, which is created before Edit is added.
                                    present.denyPermissions = present.denyPermissions == null ? new List<SharePermission>() : present.denyPermissions;
                                    present.denyPermissions.Add(SharePermission.EditPermission);
                                }
                                else
                                {
                                    present = present == null ? new ShareControl() : present;

                                    present.userInfo = new PermissionUserInfo();
                                    present.userInfo = new PermissionUserInfo();
                                    present.userInfo.user = new UserEntity();
                                    present.userInfo.userType = item.userType;
                                    present.userInfo.user.userId = item.id;
                                    present.userInfo.user.userName = item.loginName;
                                    present.userInfo.user.newName = item.displayName;
                                    present.denyPermissions = new List<SharePermission>();
                                    present.denyPermissions.Add(SharePermission.EditPermission);
                                    permissionsResp.permissions.Add(present);
                                }

                            }
                        }
                    }
                    if (resultItem.shareDetails.permissions.deny.view != null)
                    {
                        // A group in allow edit and deny view ends this step with deny [View]
                        // beside allow [Edit], and the final pass then clears its allow list.
                        if (resultItem.shareDetails.permissions.deny.view.groups != null && resultItem.shareDetails.permissions.deny.view.groups.Count() > 0)
                        {
                            foreach (var item in userDetails.Where(a => (a.userType == ShareUserType.UserGroup || a.userType == ShareUserType.ExternalGroup) && resultItem.shareDetails.permissions.deny.view.groups.Any(groupId => groupId == a.id.ToString())))
                            {
                                var present = permissionsResp.permissions.FirstOrDefault(g => (g.userInfo.userType == ShareUserType.UserGroup || g.userInfo.userType == ShareUserType.ExternalGroup) && ((g.userInfo.userGroup != null ? g.userInfo.userGroup.userGroupId == item.id : (g.userInfo.externalGroup != null ? g.userInfo.externalGroup.groupId == item.id : false))));
                                if (present != null)
                                {
                                    present.denyPermissions = present.denyPermissions == null ? new List<SharePermission>() : present.denyPermissions;
                                    present.denyPermissions.Add(SharePermission.ViewPermission);
                                }
                                else
                                {
                                    present = present == null ? new ShareControl() : present;
                                    present.userInfo = new PermissionUserInfo();
                                    present.userInfo.userType = item.userType;
                                    if (item.userType == ShareUserType.ExternalGroup)
                                    {
                                        present.userInfo.externalGroup = new ExternalGroupEntity();
                                        present.userInfo.externalGroup.groupId = item.id;
                                        present.userInfo.externalGroup.externalGroupName = item.loginName;
                                        present.userInfo.externalGroup.providerDomainName = item.providerName;
                                    }
                                    else
                                    {
                                        present.userInfo.userGroup = new UserGroupEntity();
                                        present.userInfo.userGroup.userGroupId = item.id;
                                        present.userInfo.userGroup.userGroupName = item.loginName;
                                        present.userInfo.userGroup.newName = item.displayName;
                                    }
                                    present.denyPermissions = new List<SharePermission>();
                                    present.denyPermissions.Add(SharePermission.ViewPermission);
                                    permissionsResp.permissions.Add(present);
                                }
                            }
                        }
                        if (resultItem.shareDetails.permissions.deny.view.users != null && resultItem.shareDetails.permissions.deny.view.users.Count > 0)
                        {
                            foreach (var item in userDetails.Where(a => a.userType == ShareUserType.User && resultItem.shareDetails.permissions.deny.view.users.Any(userId => userId == a.id.ToString())))
                            {
                                // Here the existing entry is found inline: it must be a User entry
                                // whose user.userId equals the detail's id.
                                var present = permissionsResp.permissions.FirstOrDefault(g => g.userInfo.userType == ShareUserType.User && g.userInfo.user.userId == item.id);
                                if (present != null)
                                {
                                    present.denyPermissions = present.denyPermissions == null ? new List<SharePermission>() : present.denyPermissions;
                                    present.denyPermissions.Add(SharePermission.ViewPermission);
                                }
                                else
                                {
                                    present = present == null ? new ShareControl() : present;

                                    present.userInfo = new PermissionUserInfo();
                                    present.userInfo = new PermissionUserInfo();
                                    present.userInfo.user = new UserEntity();
                                    present.userInfo.userType = item.userType;
                                    present.userInfo.user.userId = item.id;
                                    present.userInfo.user.userName = item.loginName;
                                    present.userInfo.user.newName = item.displayName;
                                    present.denyPermissions = new List<SharePermission>();
                                    present.denyPermissions.Add(SharePermission.ViewPermission);
                                    permissionsResp.permissions.Add(present);
                                }

                            }
                        }
                    }
                }
            }
            else
            {
                // The count is read with a null-conditional, so when userDetails is null the log
                // line prints an empty value instead of failing on the count itself.
                Logger.Write(Services.Severity.Verbose, string.Format("shared to users list have [{0}].", userDetails?.Count()), "CreateGetPermissionsResp", 4576);
                // Rows are taken in the given order, so the first row for a principal decides that
                // entry's user info and its starting permission.
                foreach (var item in userDetails)
                {
                    // Rows with no permission at all produce no entry.
                    if (item.permission == SharePermission.None)
                    {
                        // do Nothing.
                    }
                    else
                    {
                        // The allow list is created up front on every entry of this path, which
                        // lets the duplicate check below read it without a null test.
                        ShareControl shareDetails = new ShareControl();
                        shareDetails.allowPermissions = new List<SharePermission>();
                        PermissionUserInfo permissionUserInfo = new PermissionUserInfo();
                        permissionUserInfo.userType = item.userType;
                        // Each of the four principal types fills a different part of the user
                        // info. A row of any other type still gets an entry, but with only its
                        // type set.
                        if (item.userType == ShareUserType.User)
                        {
                            permissionUserInfo.user = new UserEntity();
                            permissionUserInfo.user.userId = item.id;
                            permissionUserInfo.user.userName = item.loginName;
                            permissionUserInfo.user.newName = item.displayName;
                        }
                        else if (item.userType == ShareUserType.ExternalUser)
                        {
                            permissionUserInfo.user = new UserEntity();
                            permissionUserInfo.user.userId = item.id;
                            // External users are named by email rather than by loginName.
                            permissionUserInfo.user.userName = item.email;
                            permissionUserInfo.user.newName = item.displayName;
                        }
                        else if (item.userType == ShareUserType.UserGroup)
                        {
                            permissionUserInfo.userGroup = new UserGroupEntity();
                            permissionUserInfo.userGroup.userGroupId = item.id;
                            permissionUserInfo.userGroup.userGroupName = item.loginName;
                            permissionUserInfo.userGroup.newName = item.displayName;
                        }
                        else if (item.userType == ShareUserType.ExternalGroup)
                        {
                            // Unlike the explicit path, external groups here get displayName as
                            // newName and no provider domain.
                            permissionUserInfo.externalGroup = new ExternalGroupEntity();
                            permissionUserInfo.externalGroup.groupId = item.id;
                            permissionUserInfo.externalGroup.externalGroupName = item.loginName;
                            permissionUserInfo.externalGroup.newName = item.displayName;
                        }
                        shareDetails.userInfo = permissionUserInfo;
                        // Permission is tested as flags, edit first, so at most one permission is
                        // added. Edit|View gives [Edit], View alone gives [View], and a value with
                        // neither bit leaves the allow list empty.
                        if ((item.permission & SharePermission.EditPermission) == SharePermission.EditPermission)
                        {
                            shareDetails.allowPermissions.Add(SharePermission.EditPermission);
                        }
                        else if ((item.permission & SharePermission.ViewPermission) == SharePermission.ViewPermission)
                        {
                            shareDetails.allowPermissions.Add(SharePermission.ViewPermission);
                        }

                        // A user or external user row matches users on user.userId, and a group row
                        // groups on their group id. Since && binds tighter than ||, the user test and
                        // the group test are alternatives.
                        bool isUserRow = item.userType == ShareUserType.User || item.userType == ShareUserType.ExternalUser;
                        var dupList = permissionsResp.permissions.Find(d => isUserRow && (d.userInfo.userType == ShareUserType.User || d.userInfo.userType == ShareUserType.ExternalUser) && d.userInfo.user.userId == item.id || !isUserRow && (d.userInfo.userType == ShareUserType.UserGroup || d.userInfo.userType == ShareUserType.ExternalGroup) && ((d.userInfo.userGroup != null ? d.userInfo.userGroup.userGroupId == item.id : (d.userInfo.externalGroup != null ? d.userInfo.externalGroup.groupId == item.id : false))));
                        // A repeat row for a principal already listed never adds a second entry;
                        // it can only raise that entry to edit.
                        if (dupList != null)
                        {
                            // The raise needs the row's permission to be exactly Edit. An earlier
                            // View row followed by an Edit row leaves the entry as [Edit], but a
                            // later row carrying Edit|View fails the equality and the entry stays
                            // [View].
                            if (item.permission == SharePermission.EditPermission && !dupList.allowPermissions.Contains(SharePermission.EditPermission))
                            {
                                dupList.allowPermissions.Clear();
                                dupList.allowPermissions.Add(SharePermission.EditPermission);
                            }
                        }
                        else
                            permissionsResp.permissions.Add(shareDetails);
                    }
                }
            }
            // Only entries whose deny and allow lists are both non-empty are reconciled; deny-only
            // or allow-only entries pass through unchanged. The flag-based path never sets deny
            // lists, so this pass changes only explicit-path entries.
            foreach (var item in permissionsResp.permissions)
            {
                if (item.denyPermissions != null && item.denyPermissions.Count() > 0 && item.allowPermissions != null && item.allowPermissions.Count() > 0)
                {
                    // A denied view outweighs any allow. Allow [Edit, View] with deny [View] ends
                    // as allow [] and deny [View], so the deny list is kept.
                    if (item.denyPermissions.Any(x => x == SharePermission.ViewPermission))
                    {
                        item.allowPermissions.Clear();
                    }
                    else if (item.denyPermissions.Any(x => x == SharePermission.EditPermission))
                    {
                        // A denied edit without a denied view lowers the principal to view only
                        // and drops the deny. Allow [Edit] with deny [Edit] ends as allow [View]
                        // and deny [], and so does allow [View] with deny [Edit].
                        item.denyPermissions.Clear();
                        item.allowPermissions.Clear();
                        item.allowPermissions.Add(SharePermission.ViewPermission);
                    }
                }
            }
        }
        /// <summary>
        /// Being static, one client is created with the type and reused by every handler instance,
        /// subclasses included, rather than a new client per instance.
        /// </summary>
        protected static HttpClient httpClient = new HttpClient();
    }
}
