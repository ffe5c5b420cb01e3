using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using Melretro.CoreServices.Authentication;
using Melretro.CoreServices.Common;
using PluginCommon;
using PluginCommon.Authentication;
using TracerX;
using WindowsAccounts;

namespace Melretro.CoreServices.Helpers
{
    /// <summary>
    /// Request context, HTTP refusals and the Windows groups of dashboard users.
    /// </summary>
    internal static class WebHelper
    {
        private static readonly Logger LogX = Logger.GetLogger("WebHelper");

        private const int MaxTagLength = 50;

        /// <summary>
        /// The dashboard's group accounts (users whose account is a Windows group) with their
        /// permissions, as LoadGroupUsersCache last read them.
        /// </summary>
        private static volatile Users _groupUsers;

        /// <summary>
        /// The user the authentication manager put on the current request; null outside a request
        /// or when nobody was authenticated.
        /// </summary>
        internal static UserPrincipal GetUserFromContext()
        {
            return CustomAuthorizationPolicy.GetCurrentUser();
        }

        /// <summary>
        /// The dashboard's own product record.
        /// </summary>
        internal static Product GetCWFProduct()
        {
            return RepositoryHelper.GetProduct(Constants.MelretroDashboardID);
        }

        internal static void SendForbidden()
        {
            throw new CoreWebFaultException(HttpStatusCode.Forbidden, "User is not authorized.");
        }

        internal static void SendUnauthorized(string message)
        {
            throw new CoreWebFaultException(HttpStatusCode.Unauthorized, message);
        }

        internal static void TokenExpired()
        {
            throw new CoreWebFaultException(HttpStatusCode.Unauthorized, "Authentication token has expired.");
        }

        internal static void ValidateTagLength(string tagName)
        {
            if (tagName != null && tagName.Length > MaxTagLength)
                throw new CoreWebFaultException(HttpStatusCode.BadRequest, string.Format("Tag name exceeds {0} characters: {1}", MaxTagLength, tagName));
        }

        /// <summary>
        /// Re-reads the dashboard's group accounts; CoreServices calls it every CacheExpiryInMinutes.
        /// </summary>
        internal static void LoadGroupUsersCache()
        {
            using (LogX.InfoCall("LoadGroupUsersCache"))
            {
                _groupUsers = RepositoryHelper.GetCWFGroups();
                LogX.DebugFormat("{0} CWF groups cached", _groupUsers.Count);
            }
        }

        /// <summary>
        /// The dashboard group accounts among the given Windows groups (compared without case).
        /// </summary>
        internal static List<User> getCWFGroupsFromNativeGroups(string[] nativeGroups)
        {
            if (_groupUsers == null)
                LoadGroupUsersCache();

            if (nativeGroups == null)
                return new List<User>();
            return _groupUsers.Where(g => nativeGroups.Contains(g.Account, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// The Windows groups (DOMAIN\group, sorted) the account belongs to, from the stand-in account
        /// store that takes the place of Windows accounts here. A failed lookup is logged and gives no groups.
        /// </summary>
        internal static List<string> getGroups(string account)
        {
            using (LogX.InfoCall("getGroups"))
            {
                var groups = new List<string>();
                try
                {
                    groups.AddRange(AccountStore.GetGroups(account));
                }
                catch (Exception ex)
                {
                    LogX.WarnFormat("Unable to get groups for the account: {0}. Exception: {1}", account, ex.Message);
                    LogX.Debug(ex);
                }
                groups.Sort();
                return groups;
            }
        }

        /// <summary>
        /// Gives the user the permissions of the enabled dashboard groups in the principal's
        /// groupUsers (not those of its own account). A user registered in the repository gets them
        /// recorded there with the group each comes from, and is read back; any other user (one known
        /// only through its groups) holds them for this sign-in.
        /// </summary>
        internal static User checkIfGroupAccountAndUpdatePermissions(User user, SimplePrincipal principal)
        {
            using (LogX.InfoCall("checkIfGroupAccountAndUpdatePermissions"))
            {
                if (principal == null || principal.groupUsers.Count == 0)
                    return user;

                var groupPermissions = new List<GroupPermissions>();
                foreach (var group in principal.groupUsers)
                {
                    if (group.IsEnabled && !string.Equals(group.Account, user.Account, StringComparison.OrdinalIgnoreCase))
                        groupPermissions.AddRange(group.Permissions.Select(p => new GroupPermissions { groupId = group.Id, userPermission = p }));
                }
                LogX.DebugFormat("User: {0} gets {1} permissions from its groups", user.Account, groupPermissions.Count);

                if (user.Id > 0)
                {
                    if (groupPermissions.Count > 0)
                        RepositoryHelper.AddGroupPermissionsToUser(user, groupPermissions);
                    return RepositoryHelper.GetUser(user.Id) ?? user;
                }

                foreach (var permission in groupPermissions.Select(gp => gp.userPermission))
                {
                    if (!user.Permissions.Any(p => p.ProductID == permission.ProductID && p.RoleID == permission.RoleID))
                        user.Permissions.Add(permission);
                }
                return user;
            }
        }

        /// <summary>
        /// Tells each registered product that has a services host and port where this dashboard now
        /// listens (its CWF/Properties). A product that cannot be reached is logged and skipped.
        /// </summary>
        internal static void NotifyProductCWFHostedPort()
        {
            using (LogX.InfoCall("NotifyProductCWFHostedPort"))
            {
                try
                {
                    foreach (var product in RepositoryHelper.GetProducts(false))
                    {
                        if (product.Id == Constants.MelretroDashboardID || string.IsNullOrEmpty(product.ProductServicesHost) || product.ProductServicesPort == 0)
                            continue;
                        try
                        {
                            var notify = new NotifyProduct
                            {
                                User = product.ConnectionUser,
                                Password = EncryptionHelper.QuickDecrypt(product.ConnectionPassword),
                                Host = Environment.MachineName,
                                Port = Constants.ServicePort,
                                ProductID = product.Id,
                                DisplayName = product.InstanceName,
                                IsRegistered = true
                            };
                            NotificationHelper.NotifyProductCWFChanges(product, notify);
                        }
                        catch (Exception ex)
                        {
                            LogX.WarnFormat("Unable to notify product: {0} ({1}) of the dashboard port. Exception: {2}", product.Name, product.InstanceName, ex.Message);
                            LogX.Debug(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogX.WarnFormat("Unable to notify the products of the dashboard port. Exception: {0}", ex.Message);
                    LogX.Debug(ex);
                }
            }
        }

        /// <summary>
        /// True when the product's add-in folder (ProductPlugins/AddIns/name-version) exists and no
        /// other registered product (another instance) runs on the same add-in. Called before the
        /// product's own record is deleted, so that one counts.
        /// </summary>
        internal static bool CanAddinsBeDeleted(string name, string version)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProductPlugins", "AddIns", name + "-" + version);
            return Directory.Exists(folder) && RepositoryHelper.GetCountOfProductsByNameAndVersion(name, version) <= 1;
        }
    }
}
