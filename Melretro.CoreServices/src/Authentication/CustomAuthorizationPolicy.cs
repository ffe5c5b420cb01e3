/*
 * Supplies a WCF authorization policy that turns the UserPrincipal found in the incoming message
 * properties under "Principal" into claims. If no principal is found, Evaluate rejects the call
 * with 403. Otherwise it copies the principal and a one-item identity list into the evaluation
 * context properties and adds one claim set issued by ClaimSet.System. The state object carried
 * between Evaluate calls keeps that claim set from being added twice. CustomAuthorizationManager
 * later reads the "Principal" property and looks for role claims in System-issued claim sets, so
 * it depends on the keys and issuer used here.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IdentityModel.Claims;
using System.IdentityModel.Policy;
using PluginCommon.Authentication;
using TracerX;

namespace Melretro.CoreServices.Authentication
{
    public class CustomAuthorizationPolicy : IAuthorizationPolicy
    {
        public const string CLAIMTYPE_GROUP = "http://schemas.xmlsoap.org/claims/Group";
        /// <summary>
        /// Role claim type URI; CustomAuthorizationManager searches for this same literal URI.
        /// </summary>
        public const string CLAIMTYPE_ROLE = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";
        private readonly string _id;

        private static readonly Logger LogX = Logger.GetLogger("CustomAuthorizationPolicy");

        public CustomAuthorizationPolicy()
        {
            // A fresh GUID gives each policy instance a distinct Id.
            _id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Returns null when the property is absent or is not a UserPrincipal. It also returns null
        /// when reading it throws, for example when OperationContext.Current is null; that
        /// exception is logged and swallowed.
        /// </summary>
        public static UserPrincipal GetCurrentUser()
        {
            try
            {
                object propertyValue = null;
                if (OperationContext.Current.IncomingMessageProperties.TryGetValue("Principal", out propertyValue))
                    return propertyValue as UserPrincipal;
            }
            catch (Exception exception)
            {
                LogX.WarnFormat("Error while getting UserPrincipal from Context. Exception: {0}", exception.Message);
                LogX.Debug(exception);
            }
            return null;
        }
        public bool Evaluate(EvaluationContext evaluationContext, ref object state)
        {
            CustomAuthState authState = null;
            // WCF may call Evaluate more than once for one evaluation, passing back the state
            // object created here on the first call.
            if (state == null)
            {
                state = new CustomAuthState();
            }
            authState = (CustomAuthState)state;

            // A later pass returns true at once, so the claim set and context properties are not
            // added again.
            if (authState.ClaimsAdded)
                return true;
 
            UserPrincipal principal = GetCurrentUser();
            if (principal == null)
            {
                // UserNotAuthorized always throws, so the lines below never run with a null
                // principal.
                UserNotAuthorized();
            }

            evaluationContext.Properties["Principal"] = principal;
            evaluationContext.Properties["Identities"] = new List<IIdentity>() { principal.Identity };

            List<Claim> roleClaims = GetRoleClaims(principal);

            // The flag is set before the claim set is added, so later passes stop at the check
            // above.
            authState.ClaimsAdded = true;

            if (roleClaims != null && roleClaims.Count > 0)
                evaluationContext.AddClaimSet(this, new UserClaimSet(principal, Issuer, roleClaims));

            return true;
        }

        private static void UserNotAuthorized()
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Forbidden;
            WebOperationContext.Current.OutgoingResponse.StatusDescription = "User is not authorized.";
            throw new Common.CoreWebFaultException(HttpStatusCode.Forbidden, "User is not authorized.");
        }

        private List<Claim> GetRoleClaims(UserPrincipal principal)
        {
            List<Claim> roleClaims = new List<Claim>();
            var user = principal.User;

            // With an empty SID and no admin role the list holds three claims: NameIdentifier from
            // Account, PPID from Id, and the 'user' role.
            roleClaims.Add(new Claim(ClaimTypes.NameIdentifier, user.Account, Rights.Identity));
            roleClaims.Add(new Claim(ClaimTypes.PPID, user.Id, Rights.PossessProperty));

            if (!string.IsNullOrEmpty(user.SID))
                roleClaims.Add(new Claim(ClaimTypes.Email, user.SID, Rights.PossessProperty));

            // All authenticated users are considered to be in the 'user' role.
            roleClaims.Add(new Claim(CLAIMTYPE_ROLE, "user", Rights.PossessProperty));

            // Users in the 'admin' role of the principal additionally get the 'admin' role claim.
            if (principal.IsInRole("admin"))
                roleClaims.Add(new Claim(CLAIMTYPE_ROLE, "admin", Rights.PossessProperty));

            return roleClaims;
        }

        #region IAuthorizationComponent Members

        public ClaimSet Issuer
        {
            // CustomAuthorizationManager only accepts role claims from claim sets whose issuer is
            // ClaimSet.System, which matches this issuer.
            get { return ClaimSet.System; }
        }

        public string Id
        {
            get { return _id; }
        }
        #endregion

        private class CustomAuthState
        {
            public bool ClaimsAdded { get; set; }
        }
    }
}
