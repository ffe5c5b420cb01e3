using System.Collections.Generic;
using System.IdentityModel.Claims;

namespace PluginCommon.Authentication
{
    /// <summary>
    /// The claims issued for a request's user, carrying that user's principal along.
    /// </summary>
    public class UserClaimSet : DefaultClaimSet
    {
        public UserClaimSet(UserPrincipal principal, ClaimSet issuer, IList<Claim> claims)
            : base(issuer, claims)
        {
            Principal = principal;
        }

        public UserPrincipal Principal { get; private set; }
    }
}
