/*
 * Issues signed tokens for authenticated callers, and turns a product's authentication header into
 * an encrypted user and principal. The two GetUserToken overloads find the user in different ways.
 * The first reads it from the WCF claim sets. The second looks the user up by name in the
 * repository and combines that with the caller's native groups. Both then set an expiry through
 * getExpiryTime(User) and sign the claims with the decrypted setting key. They attach the
 * serialized header only when asked to. GetPrincipal checks the request, builds a key from the
 * product record, picks the authentication path from the header prefix, and encrypts both results
 * with that key.
 */
using Melretro.CoreServices.Common.Authentication;
using Melretro.CoreServices.Services.Security;
using System;
using System.Security;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IdentityModel.Policy;
using PluginCommon;
using PluginCommon.Authentication;
using System.Security.Policy;
using System.Net;
using TracerX;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Common.Extensions;
using Melretro.CoreServices.Helpers;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Text;
using Melretro.CoreServices.Properties;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Melretro.CoreServices.Common.Helpers;
using System.Diagnostics;

namespace Melretro.CoreServices.Authentication
{
    /// <summary>
    /// Stateless apart from the shared logger, so each call reads the current operation context and
    /// settings anew.
    /// </summary>
    internal class Authenticate : IAuthenticate
    {
        private static readonly Logger LogX = Logger.GetLogger("Authenticate");

        public AuthenticatedUser GetUserToken(string emit_token)
        {
            using (LogX.InfoCall("GetUserToken"))
            {
                // The flag only decides whether the serialized authorization header is attached at
                // the end; the signature is computed either way.
                bool isTokenEmitted = emit_token.ToBool();
                LogX.DebugFormat("Parameters - emit_token:{0}", isTokenEmitted.ToString());

                // OperationContext.Current is only set inside a WCF service operation, so this
                // overload must be called from one.
                System.IdentityModel.Policy.AuthorizationContext authContext = OperationContext.Current.ServiceSecurityContext.AuthorizationContext;
                UserClaimSet authorizationSet = null;

                // Extract authorization set with user information from list of authorization sets in the authorization context
                foreach (System.IdentityModel.Claims.ClaimSet claimSet in authContext.ClaimSets)
                {
                    // The first claim set of type UserClaimSet wins; any later ones are ignored.
                    authorizationSet = claimSet as UserClaimSet;
                    if (authorizationSet != null)
                        break;  // Authorization set with user information found
                }
                // No UserClaimSet among the claim sets means no user can be taken from the
                // context, so the request is refused with 400.
                if (authorizationSet == null)
                {
                    LogX.ErrorFormat("Authorization failed. Set of user claims associated with current authorization context with id: {0} is null", authContext.Id);
                    throw new CoreWebFaultException(HttpStatusCode.BadRequest, "Authorization failed. Set of user claims is null for current authorization context with id: " + authContext.Id);
                }

                UserPrincipal principal = authorizationSet.Principal;

                AuthenticatedUser authenticatedUser = new AuthenticatedUser();
                authenticatedUser.User = principal.User;
                authenticatedUser.ExpiryTime = getExpiryTime(authenticatedUser.User);
                // The signing key is stored encrypted in settings and decrypted on every call.
                // Encoding.ASCII turns any non-ASCII character into '?', so such characters cannot
                // affect the key bytes.
                string signingKey = EncryptionHelper.QuickDecrypt(Settings.Default.TokenSigningKey);
                authenticatedUser.HeaderSignature = authenticatedUser.GetSerializedClaimsSignature(Encoding.ASCII.GetBytes(signingKey));
                LogX.DebugFormat("Token generated for user: {0}. Token ExpiryTime : {1}, CurrentTime: {2}", authenticatedUser.User, authenticatedUser.ExpiryTime, DateTime.UtcNow);
                if (isTokenEmitted)
                    authenticatedUser.AuthorizationHeader = authenticatedUser.GetAuthorizationHeaderWithDateSerialized();

                return authenticatedUser;
            }
        }

        /// <summary>
        /// Uses the configured validity with no user-type exception, e.g. a TokenValidity of 30
        /// gives the current UTC time plus 30 minutes.
        /// </summary>
        public DateTime getExpiryTime()
        {
            return DateTime.UtcNow.Add(new System.TimeSpan(0, Settings.Default.TokenValidity, 0));
        }

        /// <summary>
        /// Starts from the configured validity. A user type matching either network-monitoring
        /// constant, compared case-insensitively, gets the fixed network-monitoring duration
        /// instead.
        /// </summary>
        public DateTime getExpiryTime(User user)
        {
            var expiryMin = Settings.Default.TokenValidity;
            if (string.Compare(user.UserType, Constants.NetworkMonitoringUserType, true) == 0 ||
                string.Compare(user.UserType, Constants.NetworkMonitoringGroup, true) == 0)
            {
                expiryMin = Constants.NetworkMonitoringUserExpiryDuration;
            }
            return DateTime.UtcNow.Add(new System.TimeSpan(0, expiryMin, 0));
        }

        /// <summary>
        /// Takes the identity from the user name and not from claim sets. A principal must still be
        /// present in the current web context.
        /// </summary>
        public AuthenticatedUser GetUserToken(string emit_token, string userName)
        {
            using (LogX.InfoCall("GetUserToken"))
            {


                var stopWatch = new Stopwatch();
                bool isTokenEmitted = emit_token.ToBool();
                LogX.DebugFormat("Parameters - emit_token: {0}, username: {1}", isTokenEmitted.ToString(), userName);

                // Only the presence of the context principal is checked here; the token itself is
                // built from the repository user and the named groups.
                UserPrincipal userPrincipal = WebHelper.GetUserFromContext();
                if (userPrincipal == null)
                {
                    LogX.ErrorFormat("Failed to get  UserPrincipal for user: {0} from the current context", userName);
                    throw new SecurityTokenValidationException("Failed to get  UserPrincipal from the current context");
                }

                LogX.DebugFormat("Fetching user from CWF repository for: {0}", userName);

                stopWatch.Start();
                // The repository lookup uses the lowercased name, while the group lookup below
                // passes the name as given.
                var user = RepositoryHelper.GetUser(userName.ToLower());
                LogX.DebugFormat("Time taken to get user from CWF : {0}", stopWatch.Elapsed.Milliseconds);

                stopWatch.Restart();
                var groups = WebHelper.getGroups(userName);
                LogX.DebugFormat("Time taken to get user groups : {0}", stopWatch.Elapsed.Milliseconds);

                stopWatch.Restart();
                // Narrows the caller's native groups to those known to the CWF repository; the
                // count of this result drives the branches below.
                var CWFGroups = WebHelper.getCWFGroupsFromNativeGroups(groups.ToArray());
                LogX.DebugFormat("Time taken to get Filtered CWF Groups : {0}", stopWatch.Elapsed.Milliseconds);


                // A missing user with at least one matching group gets a synthetic group-account
                // user. A missing user with no matching group is refused with 400.
                if (user == null && CWFGroups.Count > 0)
                {

                    LogX.InfoFormat("The user {0} does not exist in CWF, but belongs to groups {1} which has been granted permission to CWF.", userName, CWFGroups.ToString());
                    user = new User(userName, Constants.GroupAccountUserType, true);
                }

                else if (user == null)
                {
                    // User was not found in the CWF repository and does not belong to any of the groups associated with CWF too.
                    LogX.ErrorFormat("User {0} does not exist in CWF and does not belong to any group in CWF.", userName);
                    throw new CoreWebFaultException(HttpStatusCode.BadRequest, "User" + userName + " has no permissions in any product.");
                }

                // Carries the name under the "Windows" authentication type, with all native groups
                // and the filtered groups, for the permission update.
                var simplePrincipal = new SimplePrincipal(
                    new GenericIdentity(userName, "Windows"),
                    groups.ToArray(),
                    CWFGroups);

                // With matching groups, permissions are recomputed from them and the user is
                // replaced by the result. Without matching groups, a repository user with an empty
                // permission list is refused, so a group member is never refused at this step.
                if (CWFGroups.Count > 0)
                {
                    // User belongs to a CWF group and so updating its permissions based on the groups it belongs to.

                    stopWatch.Restart();
                    user = WebHelper.checkIfGroupAccountAndUpdatePermissions(user, simplePrincipal);
                    LogX.DebugFormat("Time taken to get update user group permissions : {0}", stopWatch.Elapsed.Milliseconds);
                }
                else if (user.Permissions.Count == 0)
                {
                    // User does not have any permissions on any product.
                    LogX.ErrorFormat("The user {0} has no permissions on any product.", user.Account);

                    throw new CoreWebFaultException(HttpStatusCode.BadRequest, "User has no permissions in any product");
                }

                AuthenticatedUser authenticatedUser = new AuthenticatedUser();
                authenticatedUser.User = user;
                // Expiry is taken from the final user, so a synthetic group-account user gets the
                // normal validity unless its type matches a network-monitoring constant.
                authenticatedUser.ExpiryTime = getExpiryTime(authenticatedUser.User);

                LogX.DebugFormat("Token created for user: {0} with ExpiryTime : {1}, CurrentTime: {2}", authenticatedUser.User.Account, authenticatedUser.ExpiryTime, DateTime.UtcNow);
                string signingKey = EncryptionHelper.QuickDecrypt(Settings.Default.TokenSigningKey);
                stopWatch.Restart();
                authenticatedUser.HeaderSignature = authenticatedUser.GetSerializedClaimsSignature(Encoding.ASCII.GetBytes(signingKey));
                LogX.DebugFormat("Time taken to generate header signature : {0}", stopWatch.Elapsed.Milliseconds);

                if (isTokenEmitted)
                {
                    authenticatedUser.AuthorizationHeader = authenticatedUser.GetAuthorizationHeaderWithDateSerialized();
                }

                return authenticatedUser;

            }

        }

        /// <summary>
        /// Validates the request and authenticates the supplied header. It returns the user as
        /// encrypted JSON together with the encrypted, serialized wrapped principal.
        /// </summary>
        public GetPrincipalResponse GetPrincipal(AuthenticationHeaderRequest authenticationHeader)
        {
            using (LogX.InfoCall("GetPrincipal API"))
            {
                // A null request, an empty header or a ProductId of zero or less is refused with
                // 400 before any lookup.
                if (authenticationHeader == null || String.IsNullOrEmpty(authenticationHeader.AuthenticationHeader) || authenticationHeader.ProductId <= 0)
                {
                    LogX.ErrorFormat("Necessary information is not passed");
                    throw new CoreWebFaultException(HttpStatusCode.BadRequest, "Necessary information is not passed");
                }

                // The key is built before the header is parsed, so an unknown product fails before
                // any authentication is tried.
                var key = generateKeyForProduct(authenticationHeader.ProductId);

                LogX.DebugFormat("Authentication header recived for product : {0}", authenticationHeader.ProductId);
                UserPrincipal principal = null;
                var authManager = new CustomAuthenticationManager();

                // The prefix match ignores case and includes the trailing space. "basic xyz" takes
                // the Basic path, while "Basic" with no credentials matches neither prefix.
                if (authenticationHeader.AuthenticationHeader.StartsWith("BASIC ", StringComparison.InvariantCultureIgnoreCase))
                {
                    principal = (UserPrincipal)authManager.BasicAuthentication(authenticationHeader.AuthenticationHeader, true);
                }
                else if (authenticationHeader.AuthenticationHeader.StartsWith("ICSToken ", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Headers starting with "ICSToken " go to the SWT path; any other scheme falls
                    // through to the 400 below.
                    principal = (UserPrincipal)authManager.SwtAuthentication(authenticationHeader.AuthenticationHeader);
                }
                else
                {
                    LogX.Error("Invalid or un-recognizable header sent.");

                    throw new CoreWebFaultException(HttpStatusCode.BadRequest, "Invalid or un-recognizable header.");

                }

                // Both payloads are encrypted with the same product key, so the receiver needs
                // that key to read either one.
                var userJson = principal.User.ToJSON();

                var encryptedUser = EncryptionDecryptionHelper.EncryptData(userJson, key);
                var encryptedPrincipal = EncryptionDecryptionHelper.EncryptData(getBytesFromObject(principal.WrappedPrincipal), key);

                return new GetPrincipalResponse(encryptedUser, encryptedPrincipal);
            }
        }

        /// <summary>
        /// Serializes the object with BinaryFormatter and returns the bytes as a Base64 string, not
        /// as raw bytes. An object whose type is not serializable makes Serialize throw.
        /// </summary>
        private string getBytesFromObject(object obj)
        {
            byte[] Buffer = null;
            BinaryFormatter formatter = new BinaryFormatter();

            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, obj);
                Buffer = stream.ToArray();
            }

            return Convert.ToBase64String(Buffer);
        }

        /// <summary>
        /// Builds the key from the product record, so it changes whenever the product's name,
        /// instance name or version changes.
        /// </summary>
        private string generateKeyForProduct(int productId)
        {

            using (LogX.InfoCall("Generate key for product : " + productId))
            {
                var product = RepositoryHelper.GetProduct(productId);

                // An unknown id is refused with 400, which also stops GetPrincipal before it
                // authenticates.
                if (product == null)
                {
                    LogX.ErrorFormat("Invalid ProductId passed.");

                    throw new CoreWebFaultException(HttpStatusCode.BadRequest, "Invalid ProductId " + productId + " passed.");

                }


                // For example, Id 7, Name "Alpha", InstanceName "Main" and Version "2.0" give
                // "7_Alpha_Main_2.0"; a null field becomes an empty segment.
                return string.Format("{0}_{1}_{2}_{3}", product.Id, product.Name, product.InstanceName, product.Version);
            }
        }
    }
}
