using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Principal;

namespace PluginCommon.Authentication
{
    /// <summary>
    /// A signed-in account with its machine groups as roles and the dashboard group accounts
    /// among those groups.
    /// </summary>
    [Serializable]
    public class SimplePrincipal : GenericPrincipal
    {
        public SimplePrincipal(IIdentity identity, string[] roles, IList<User> groupUsers)
            : base(identity, roles)
        {
            this.groupUsers = new ReadOnlyCollection<User>(groupUsers);
        }

        public ReadOnlyCollection<User> groupUsers { get; private set; }
    }
}
