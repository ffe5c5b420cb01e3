/*
 * Serves user, role, product and permission operations, mostly by parsing string ids and
 * forwarding to RepositoryHelper. Whenever a user's account, rights or existence changes, the
 * cached logon is dropped through CustomAuthenticationManager so the next request is authenticated
 * afresh. Deleting users also tells every product's add-in and, when SSRS is enabled, revokes
 * report folder rights. Permission changes can carry report lists, which SetReportPermission turns
 * into a reporting-service grant whose level comes from the user's role name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using Melretro.CoreServices.Authentication;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Helpers;
using Melretro.CoreServices.SSRS;
using PluginCommon;

namespace Melretro.CoreServices.Bus
{
    public partial class BusService
    {
        #region Users
        public Users GetUsers()
        {
            return RepositoryHelper.GetUsers();
        }

        public User GetUserForName(string username)
        {
            return Found(RepositoryHelper.GetUser(username), "User", username);
        }

        public User GetUser(string userid)
        {
            return Found(RepositoryHelper.GetUser(ToInt(userid, "userid")), "User", userid);
        }

        public User CreateUser(CreateUser user)
        {
            return RepositoryHelper.CreateUser(user);
        }

        public void DeleteUser(string userid)
        {
            // The user is loaded before deletion because UserDeleted needs its Account for cache
            // removal and report revocation.
            var user = GetUser(userid);
            RepositoryHelper.DeleteUser(user.Id);
            UserDeleted(user);
        }

        public void DeleteUsers(IntIds userids)
        {
            DeleteUsers(userids, WebHelper.GetUserFromContext());
        }

        public void DeleteUsers(IntIds userids, IPrincipal principal)
        {
            LogCaller("DeleteUsers", principal);
            // Users are read before the bulk delete, since afterwards they could not be loaded;
            // ids with no user are dropped, so only existing users get the clean-up.
            var users = userids.Select(id => RepositoryHelper.GetUser(id)).Where(u => u != null).ToList();
            RepositoryHelper.DeleteUsers(userids);
            users.ForEach(UserDeleted);
        }

        /// <summary>
        /// After a user is gone: drop its cached logon, tell the add-ins and revoke its reports.
        /// </summary>
        private static void UserDeleted(User user)
        {
            // GetProducts is called with loadable set to false, and each listed product's add-in
            // is told of the deletion in turn.
            CustomAuthenticationManager.removeCachedCredential(user.Account);
            foreach (var product in RepositoryHelper.GetProducts(false))
            {
                Productplugins.Instance.DeleteUser(product, user);
            }
            if (Constants.SSRSEnabled)
            {
                ReportingService.Instance.RevokeAllFolderPermissionOfUser(user.Account);
            }
        }

        /// <summary>
        /// Values left out keep the user's current ones. email has no column and is not stored.
        /// </summary>
        public void UpdateUser(string userid, string newname, string isactive, string email, string sid, string displayname)
        {
            var user = GetUser(userid);
            // Only null keeps the current value: an empty newname replaces the account name with
            // "", while isactive falls back to the current enabled flag through ToBool's default.
            RepositoryHelper.UpdateUser(user.Id, newname ?? user.Account, ToBool(isactive, "isactive", user.IsEnabled),
                sid ?? user.SID, displayname ?? user.DisplayName);
            // The cache entry is removed under the account name read before the update, so a
            // renamed user's old entry is the one dropped.
            CustomAuthenticationManager.removeCachedCredential(user.Account);
        }

        public void EditPermissions(EditUser user, string userid, bool hasReportPermissions, bool wipeExistingPermissions)
        {
            EditPermissions(user, userid, WebHelper.GetUserFromContext(), hasReportPermissions, wipeExistingPermissions);
        }

        public void EditPermissions(EditUser user, string userid, IPrincipal principal, bool hasReportPermissions, bool wipeExistingPermissions)
        {
            LogCaller("EditPermissions", principal);
            var existing = GetUser(userid);
            // Wiping runs before assignment, so with wipeExistingPermissions true the user ends up
            // with exactly the listed roles.
            if (wipeExistingPermissions)
                RepositoryHelper.ClearPermissionsForUser(existing.Id);
            // Null Roles assign nothing, yet the cached logon is still dropped afterwards.
            foreach (var permission in user.Roles ?? new EditPermissions())
            {
                RepositoryHelper.AssignPermission(new Permission { UserID = existing.Id, ProductID = permission.ProductID, RoleID = permission.RoleID });
                if (hasReportPermissions && Constants.SSRSEnabled)
                    SetReportPermission(existing.Id, permission.ProductID, permission.RoleID, permission.Reports);
            }
            // Dropping the cached logon makes the new permissions apply on the user's next
            // request.
            CustomAuthenticationManager.removeCachedCredential(existing.Account);
        }

        /// <summary>
        /// Answers 200 for a dashboard administrator, else 403.
        /// </summary>
        public void CheckIfUserIsDashboardAdministrator()
        {
            if (!CurrentUser.isAdminForCWF(WebHelper.GetCWFProduct()))
                throw new CoreWebFaultException(HttpStatusCode.Forbidden, "The user is not a dashboard administrator");
        }

        public Users AddUsersToProduct(string productId, MigrateUsers users, string dryRun)
        {
            return RepositoryHelper.AddUsersToProduct(ToInt(productId, "productId"), users, ToBool(dryRun, "dryRun", false));
        }

        /// <summary>
        /// The refresh token is the caller's account encrypted with EncryptionHelper.QuickEncrypt.
        /// The caller (a loosely registered product's user, whose token may have expired) gets a
        /// new token.
        /// </summary>
        public string RefreshAuthToken(RefreshToken refreshToken)
        {
            string account = null;
            try
            {
                account = EncryptionHelper.QuickDecrypt(refreshToken.EncryptedToken);
            }
            catch (Exception ex)
            {
                LogX.Error("Invalid refresh token", ex);
            }
            var caller = WebHelper.GetUserFromContext();
            // A decrypt failure is only logged, leaving account null, so it ends in the same 401
            // as a token for another account; the account comparison ignores case.
            if (string.IsNullOrEmpty(account) || caller == null || !account.Equals(caller.User.Account, StringComparison.OrdinalIgnoreCase))
                throw new CoreWebFaultException(HttpStatusCode.Unauthorized, "Invalid refresh token");
            // The new token is built for the user found by the decrypted account name.
            return AuthTokenGenerator.GenerateTokenForUser(RepositoryHelper.GetUser(account));
        }

        public Users GetUsersForGroup(string group)
        {
            return RepositoryHelper.GetUsersForGroup(Found(RepositoryHelper.GetUser(group), "Group", group).Id);
        }

        /// <summary>
        /// userIds "3,7" go as &lt;Users&gt;&lt;ID&gt;3&lt;/ID&gt;&lt;ID&gt;7&lt;/ID&gt;&lt;/Users&gt;,
        /// userNames "a,b" as &lt;Users&gt;&lt;Name&gt;a&lt;/Name&gt;&lt;Name&gt;b&lt;/Name&gt;&lt;/Users&gt;;
        /// a list left out is sent as NULL.
        /// </summary>
        public List<UserGroups> GetGroupsForUsers(string userIds, string userNames)
        {
            // getXMLWithID builds the ids document; a null or empty list leaves the builder null.
            StringBuilder idsXml = string.IsNullOrEmpty(userIds) ? null : new StringBuilder(RepositoryHelper.getXMLWithID(userIds, "Users"));
            StringBuilder namesXml = null;
            if (!string.IsNullOrEmpty(userNames))
            {
                namesXml = new StringBuilder("<Users>");
                // Each name is trimmed and XML-escaped, so " a , b" gives a and b; "a,,b" yields
                // an empty Name element between them.
                foreach (var name in userNames.Split(','))
                {
                    namesXml.Append("<Name>").Append(RepositoryHelper.EscapeXMLString(name.Trim())).Append("</Name>");
                }
                namesXml.Append("</Users>");
            }
            return RepositoryHelper.GetUserGroupsMap(idsXml, namesXml);
        }
        #endregion

        #region Roles
        public Roles GetRoles()
        {
            return RepositoryHelper.GetRoles();
        }

        public Roles GetRolesByProduct(string productid)
        {
            return RepositoryHelper.GetRoles(ToInt(productid, "productid"));
        }

        public Roles CreateRole(Roles role, string productid)
        {
            return RepositoryHelper.CreateRole(role, ToInt(productid, "productid"));
        }
        #endregion

        #region Products
        public Products GetProducts(bool loadable = true, string shortname = null)
        {
            return RepositoryHelper.GetProducts(loadable, shortname);
        }

        /// <summary>
        /// Removes the product (repository, add-in, files), notifying it unless notify is false.
        /// </summary>
        public void UnRegisterProduct(string productId, string notify = "true")
        {
            var product = GetProduct(productId);
            // notify defaults to "true", and ToBool falls back to true, so the product is notified
            // unless the request says otherwise.
            new ProductCleanupHelper(Repository, LogX, new WebAppServiceController(LogX)).Remove(product, ToBool(notify, "notify", true));
            // Cached logons tied to the product are dropped after removal, using the id of the
            // product just loaded.
            CustomAuthenticationManager.RemoveCachedCredentialProductSpecific(product.Id);
        }

        public void UnregisterAllProductsFromDashboard()
        {
            RepositoryHelper.DeleteAllProducts(CwfId);
        }

        public Product UpdateProduct(string productId, UpdateProduct product)
        {
            return Found(RepositoryHelper.UpdateProduct(ToInt(productId, "productId"), product), "Product", productId);
        }

        /// <summary>
        /// Gives each account the named role of the product (users are created when missing).
        /// </summary>
        public void AddSecurityConfigurations(string productid, Configurations configurations)
        {
            // Each configuration becomes a user holding only its account, tagged with the role
            // name; the call passes false for the dry-run flag so the changes are applied.
            var users = new MigrateUsers(configurations.Select(c => new MigrateUser(new User { Account = c.Account }) { RoleName = c.RoleName }));
            RepositoryHelper.AddUsersToProduct(ToInt(productid, "productid"), users, false);
        }

        public Product GetProduct(string productId)
        {
            return Found(GetProductById(productId), "Product", productId);
        }

        /// <summary>
        /// Add-in path: null when there is no such product.
        /// </summary>
        public Product GetProductById(string productId)
        {
            return RepositoryHelper.GetProduct(ToInt(productId, "productId"));
        }
        #endregion

        #region Permissions
        public void AssignPermission(PermissionWithReports permission, bool hasReportPermissions)
        {
            // The repository grant happens first; report rights follow only when requested and
            // SSRS is enabled.
            AssignPermission(permission);
            if (hasReportPermissions && Constants.SSRSEnabled)
                SetReportPermission(permission.UserID, permission.ProductID, permission.RoleID, permission.Reports);
        }

        public void AssignPermission(Permission permission)
        {
            RepositoryHelper.AssignPermission(permission);
        }

        public void UpdatePermission(Permission permission, string permission_id)
        {
            RepositoryHelper.UpdatePermission(permission, ToInt(permission_id, "permission_id"));
        }

        public void RevokePermission(string permission_id)
        {
            RepositoryHelper.RevokePermission(ToInt(permission_id, "permission_id"));
        }

        public void AssignInstancePermissions(string productId, string permission_id, Instance instance)
        {
            AssignInstancePermissions(productId, permission_id, instance, WebHelper.GetUserFromContext());
        }

        public void AssignInstancePermissions(string productId, string permission_id, Instance instance, IPrincipal principal)
        {
            LogCaller("AssignInstancePermissions", principal);
            // Granting and revoking share AssignInstancePermission, told apart by "add" or
            // "delete"; the permission id is parsed under the name "permissionId".
            RepositoryHelper.AssignInstancePermission(ToInt(productId, "productId"), ToInt(permission_id, "permissionId"), instance.Id, "add");
        }

        public void RevokeInstancePermissions(string productId, string permission_id, Instance instance)
        {
            RevokeInstancePermissions(productId, permission_id, instance, WebHelper.GetUserFromContext());
        }

        public void RevokeInstancePermissions(string productId, string permission_id, Instance instance, IPrincipal principal)
        {
            LogCaller("RevokeInstancePermissions", principal);
            RepositoryHelper.AssignInstancePermission(ToInt(productId, "productId"), ToInt(permission_id, "permissionId"), instance.Id, "delete");
        }

        /// <summary>
        /// Grants the user the given reports of the product; administrators of the dashboard or
        /// product get report admin rights, other roles read rights.
        /// </summary>
        private static void SetReportPermission(int userId, int productId, int roleId, Reports reports)
        {
            // Without reports nothing is granted, and no user or product is loaded.
            if (reports == null || reports.Count == 0)
                return;
            var user = RepositoryHelper.GetUser(userId);
            // The role name is taken from the user's stored permission for this product and role;
            // when none matches, null is passed to ToUserRole.
            var permission = user.Permissions.FirstOrDefault(p => p.ProductID == productId && p.RoleID == roleId);
            ReportingService.Instance.SetReportPermission(new AddReportPermission
            {
                User = user,
                Reports = reports,
                Product = RepositoryHelper.GetProduct(productId),
                UserProductRole = ToUserRole(permission == null ? null : permission.RoleName)
            });
        }

        private static UserRolesEnum ToUserRole(string roleName)
        {
            // The two dashboard role names map to the dashboard roles; any other name is parsed as
            // an enum member name, case-sensitively, and a null or unmatched name becomes
            // ProductGuest.
            if (roleName == Constants.CWF_ADMIN_ROLE)
                return UserRolesEnum.CWFAdministrator;
            if (roleName == Constants.CWF_GUEST_ROLE)
                return UserRolesEnum.CWFGuest;
            UserRolesEnum role;
            return Enum.TryParse(roleName, out role) ? role : UserRolesEnum.ProductGuest;
        }
        #endregion
    }
}
