using System;
using System.Linq;
using System.Security.Principal;

namespace PluginCommon.Authentication
{
    /// <summary>
    /// The dashboard user behind a request, together with the principal that authenticated it.
    /// </summary>
    public class UserPrincipal : IPrincipal
    {
        private readonly string[] _roles;

        /// <summary>
        /// roles may be null (no extra roles).
        /// </summary>
        public UserPrincipal(User user, IPrincipal principal, string[] roles)
        {
            User = user;
            WrappedPrincipal = principal;
            _roles = roles;
        }

        public User User { get; private set; }

        public IPrincipal WrappedPrincipal { get; private set; }

        public IIdentity Identity
        {
            get { return WrappedPrincipal.Identity; }
        }

        /// <summary>
        /// True for one of the given roles (such as "admin") or for a role the user holds on any
        /// product (such as PluginConstants.CWF_ADMIN_ROLE); both compare without case.
        /// </summary>
        public bool IsInRole(string role)
        {
            if (_roles != null && _roles.Contains(role, StringComparer.OrdinalIgnoreCase))
                return true;
            return User.isRoleInPermissions(role);
        }
    }
}
