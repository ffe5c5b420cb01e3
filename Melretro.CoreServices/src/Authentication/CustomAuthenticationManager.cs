/*
 * Authenticates incoming WCF web requests by the scheme prefix of the HTTP Authorization header:
 * Basic credentials, a three-part ICSToken, or NTLM/Negotiate; any other or missing header is
 * handed to the base class. Each successful path builds a UserPrincipal from a repository User and
 * a group-aware principal, and stores it in message.Properties["Principal"] for later stages. The
 * Basic and ICSToken request paths keep built principals in a static dictionary shared by all
 * instances, keyed by lowercased account name and guarded by lock(cache). Entries expire only when
 * looked up, and the static removal methods evict them by account or product. Public methods
 * repeat the Basic and token checks for callers that need an IPrincipal, without touching the
 * cache.
 */
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Helpers;
using PluginCommon;
using PluginCommon.Authentication;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IdentityModel.Policy;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text;
using System.Threading.Tasks;
using TracerX;

namespace Melretro.CoreServices.Authentication
{
    /// <summary>
    /// Entry points are Authenticate for the request pipeline, plus the public
    /// Basic/token/credential methods that other web services call directly.
    /// </summary>
    public class CustomAuthenticationManager : AuthenticationManagerBase
    {
        private static readonly Logger LogX = Logger.GetLogger("CustomAuthenticationManager");
        /// <summary>
        /// Shared by every instance and thread, so each read and write is wrapped in lock(cache);
        /// keys are always lowercased account names, and an expired entry stays until the next
        /// lookup of its key or an explicit removal.
        /// </summary>
        private static Dictionary<string, CachedCredential> cache = new Dictionary<string, CachedCredential>();

        /// <summary>
        /// Picks a scheme by header prefix and returns authPolicy on success; failing paths return
        /// null or throw, depending on the scheme.
        /// </summary>
        public override ReadOnlyCollection<IAuthorizationPolicy> Authenticate(ReadOnlyCollection<IAuthorizationPolicy> authPolicy,
                                                                              Uri listenUri,
                                                                              ref Message message)
        {

            using (LogX.InfoCall("Authenticate"))
            {
                // Read from WebOperationContext, so this only works when the call runs inside a
                // web HTTP request context.
                var authorizationHeader = WebOperationContext.Current.IncomingRequest.Headers.Get("Authorization");

                LogX.DebugFormat("Parameters - URI: {0}", listenUri);
                if (authorizationHeader != null)
                {
                    // Prefix checks include the trailing space and ignore case, so "basic xyz"
                    // matches, while "Basicxyz" falls through to the base class like any unknown
                    // scheme.
                    if (authorizationHeader.StartsWith("BASIC ", StringComparison.InvariantCultureIgnoreCase))
                    {
                        LogX.InfoFormat("Authenticating using Basic Authentication method, Parameters - URI: {0} ", listenUri);
                        return BasicAuthentication(authorizationHeader, authPolicy, listenUri, ref message);
                    }
                    else
                        if (authorizationHeader.StartsWith("ICSToken ", StringComparison.InvariantCultureIgnoreCase))
                        {
                            LogX.InfoFormat("Authenticating using ICSToken Based Authentication method, Parameters - URI: {0} ", listenUri);
                            return SwtAuthentication(authorizationHeader, authPolicy, listenUri, ref message);
                        }
                        else
                            if (authorizationHeader.StartsWith("NTLM ", StringComparison.InvariantCultureIgnoreCase) ||
                                authorizationHeader.StartsWith("Negotiate ", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LogX.InfoFormat("Authenticating using NTLM Authentication method, Parameters - URI: {0} ", listenUri);
                                // The base result is discarded; the call runs first so the Windows
                                // security context is in place before NativeAuthentication reads
                                // message.Properties.Security.
                                base.Authenticate(authPolicy, listenUri, ref message);
                                return NativeAuthentication(ref message, authPolicy);

                            }

                }
                LogX.InfoFormat("Authorization Header is null in the request. Using default ServiceAuthenticationManager with parameter -  URI: {0}", listenUri);
                LogX.DebugFormat("Didn't get any authorization header from request. Delegating to super class Authenticate method with parametres - URI: {0}", listenUri);
                // Reached both when the header is absent and when its scheme matches none of the
                // three prefixes.
                return base.Authenticate(authPolicy, listenUri, ref message);
            }


        }


        /// <summary>
        /// Maps the Windows identity already negotiated by the transport to an enabled repository
        /// user; an anonymous or missing identity, or an unknown or disabled user, throws
        /// SecurityTokenValidationException instead of returning null.
        /// </summary>
        private ReadOnlyCollection<IAuthorizationPolicy> NativeAuthentication(ref Message message, ReadOnlyCollection<IAuthorizationPolicy> authPolicy)
        {
            using (LogX.InfoCall("NativeAuthentication"))
            {
                var security = message.Properties.Security;
                var windowsIdentity = security.ServiceSecurityContext.WindowsIdentity;
                if (windowsIdentity == null || windowsIdentity.IsAnonymous)
                {
                    LogX.Error("Windows identity of the current setting is null or cannot be associated with a Windows account");
                    throw new SecurityTokenValidationException("Windows identity of the current setting is null or cannot be associated with a Windows account");
                }

                // Lowercased before lookup, so "DOM\Acct" and "dom\acct" find the same repository
                // user.
                var userName = windowsIdentity.Name.ToLower();

                LogX.DebugFormat("Checking user with account name: {0} is present in CWF Repository or not", userName);
                var user = RepositoryHelper.GetUser(userName);
                if (user == null || !user.IsEnabled)
                {
                    LogX.ErrorFormat("There is no user with name: {0} in CWF Repository or user account has been disabled in CWF.", userName);
                    throw new SecurityTokenValidationException("There is no user with name: " + userName + "in CWF Repository or user account has been disabled in CWF.");
                }
                LogX.DebugFormat("User: {0} exsits in CWF Repository with permissions: {1} ", user.Account, user.Permissions);
                LogX.DebugFormat("Creating Windows Principal Instance for User: {0}", user.Account);

                var winIdentityPrincipal = new WindowsPrincipal(windowsIdentity);
                if (winIdentityPrincipal == null)
                {
                    LogX.ErrorFormat("Failed to create windows Principal using identity: {0}", windowsIdentity);
                    throw new SecurityTokenValidationException("Failed to create windows Principal using identity:" + windowsIdentity);
                }

                // Only user types "M" and "A" get the "admin" role; any other type leaves roles
                // null.
                string[] roles = null;
                switch (user.UserType)
                {
                    case "M":
                    case "A":
                        {
                            roles = new[] { "admin" };
                            break;
                        }
                }

                var userPrincipal = new UserPrincipal(user, winIdentityPrincipal, roles);
                LogX.DebugFormat("Created UserPrincipal with details, userAccount: {0}, permissions: {1}", user.Account, userPrincipal.User.Permissions);
                LogX.InfoFormat("User: {0} authenticated successfully using NTLM Authentication", user.Account);
                // Later stages read the principal from this message property; the returned
                // collection is the unchanged input policy set.
                message.Properties["Principal"] = userPrincipal;
                return authPolicy;
            }
        }


        /// <summary>
        /// Validates a token of the form "ICSToken claims:expiry:signature", resolves the user, and
        /// serves or builds a cached principal; format, expiry, missing or disabled user failures
        /// call a WebHelper response method and return null, while a bad signature or a user with
        /// no permissions throws.
        /// </summary>
        private ReadOnlyCollection<IAuthorizationPolicy> SwtAuthentication(string header, ReadOnlyCollection<IAuthorizationPolicy> authPolicy, Uri listenUri, ref Message message)
        {


            using (LogX.InfoCall("SwtAuthentication"))
            {
                LogX.DebugFormat("Parameters - URI: {0}", listenUri);
                // Splitting at the first space only, with limit 2, keeps everything after the
                // scheme word intact.
                var parts = header.Split(new char[] { ' ' }, 2);
                if (parts.Length != 2)
                {
                    LogX.ErrorFormat("Auth header: {0}, is in incorrect format", header);
                    WebHelper.SendUnauthorized("User id or password not valid ");
                    return null;
                }

                // Limit 3 means colons after the second one stay in the signature: "a:b:c:d" gives
                // claims "a", expiry "b" and signature "c:d".
                parts = parts[1].Split(new char[] { ':' }, 3);
                LogX.DebugFormat("ICS Token part from header is: {0}", parts);

                if (parts.Length != 3)
                {

                    LogX.ErrorFormat("ICS Token: {0}, is in incorrect format", parts);
                    WebHelper.SendUnauthorized("ICS Token is in incorrect format, ICS Token  : " + parts);
                    return null;
                }

                // Claims and expiry are deserialized before the signature is checked, so the
                // expiry test below runs on unverified data and only the later signature check
                // confirms it.
                var authenticatedUser = new AuthenticatedUser(AuthenticatedUser.GetDeserializedClaims(parts[0]), parts[2])
                                            {
                                                ExpiryTime = AuthenticatedUser.GetDeserializedExpiryTime(parts[1])
                                            };

                LogX.DebugFormat("Extracted user  information from token, user: {0}, expiryTime: {1}", authenticatedUser.User.Account, authenticatedUser.ExpiryTime);
                // An expired token is accepted only when both the user type equals
                // RedirectingProductUser and the operation name equals RefreshTokenAPI; if either
                // differs, TokenExpired is sent and null returned.
                if (DateTime.Compare(authenticatedUser.ExpiryTime, DateTime.UtcNow) < 0)
                {
                    var currentRequestUri = OperationContext.Current.IncomingMessageProperties["HttpOperationName"] as string;
                    //bypass's the expired token, if user is redirected through URL.
                    if (!authenticatedUser.User.UserType.Equals(Constants.RedirectingProductUser) || !currentRequestUri.Equals(Constants.RefreshTokenAPI))
                    {
                        LogX.ErrorFormat("ICS token: {0} has been expired for user: {1}. Token ExpiryTime : {2}, CurrentTime: {3}", parts, authenticatedUser.User.Account, authenticatedUser.ExpiryTime, DateTime.UtcNow);
                        WebHelper.TokenExpired();
                        return null;
                    }

                }

                // The configured key is stored encrypted and decrypted on each call; its ASCII
                // bytes are what IsSignatureValid checks against.
                var signingKey = EncryptionHelper.QuickDecrypt(Properties.Settings.Default.TokenSigningKey);
                if (!authenticatedUser.IsSignatureValid(Encoding.ASCII.GetBytes(signingKey)))
                {
                    LogX.ErrorFormat("Signature match failed for token: {0}, userAccount: {1}", parts, authenticatedUser.User.Account);
                    throw new SecurityTokenValidationException("Authentication token is invalid");
                }

                // Id 0 marks a service user whose User object comes straight from the token
                // claims; any other id must resolve in the repository, or the request gets
                // Forbidden.
                var id = authenticatedUser.User.Id;
                User user = null;
                //  For service users we use User object from ICS Token directly
                if (id == 0)
                {
                    user = authenticatedUser.User;
                    LogX.DebugFormat("User: {0} extracted from ICS token is a service user with id: {1}", user.Account, id);
                }
                else
                {
                    LogX.DebugFormat("Checking user with account name: {0} is present in CWF Repository or not", id);

                    user = RepositoryHelper.GetUser(id);

                    if (user == null)
                    {
                        LogX.ErrorFormat("Unable to find user with account name : {0} from CWF Repository. User will be redirected to Login page ", id);
                        WebHelper.SendForbidden();
                        return null;
                    }

                    LogX.DebugFormat("User: {0} exsits in CWF Repository with permissions: {1} ", user.Account, user.Permissions);

                }
                var userName = user.Account;
                var roles = new List<string>();
                var nativeGroups = new List<string>();


                // Checked after resolution, so a service user's IsEnabled comes from its token
                // claims rather than from the repository.
                if (!user.IsEnabled)
                {
                    LogX.ErrorFormat("User Account: {0} has been disabled in CWF", user.Account);
                    WebHelper.SendForbidden();
                    return null;
                }
                CachedCredential cachedCredentials = null;

                // The lock covers only this lookup and expiry removal; building a new entry
                // happens outside it, so two concurrent requests for the same account may both
                // build one.
                lock (cache)
                if (cache.TryGetValue(userName.ToLower(), out cachedCredentials))
                {
                    LogX.DebugFormat("Found credentials for account: {0} in cache. Checking expiry", user.Account);
                    if (cachedCredentials.Expires < DateTime.UtcNow)
                    {
                        LogX.DebugFormat("Cached credential for account: {0} has been expired, removing it from cache. Credenital ExpiryTime: {1}, CurrentTime: {2}", userName, cachedCredentials.Expires, DateTime.UtcNow);
                        cache.Remove(userName.ToLower());
                        cachedCredentials = null;
                    }
                }
                // Cache miss or expired entry: permissions are refreshed and groups resolved,
                // which is the costly part that the cache avoids on later requests.
                if (cachedCredentials == null)
                {
                    LogX.DebugFormat("Unable to found cached credential for account:{0}. ", user.Account);
                    if (string.IsNullOrEmpty(userName))
                    {
                        LogX.Error("Authentication token is invalid (identity). The User from cache is null or empty");
                        WebHelper.SendUnauthorized("Authentication token is invalid (identity). The User from cache is null or empty");
                        return null;
                    }
                    LogX.DebugFormat("Checking user with account name: {0} is present in CWF Repository or not", id);

                    // Looked up by account name here, unlike the id lookup above; when found, only
                    // its Permissions are copied onto the user, so service users also pick up
                    // repository permissions if their account is registered.
                    var userAccount = RepositoryHelper.GetUser(userName);
                    if (userAccount != null)
                    {

                        user.Permissions = userAccount.Permissions;
                        LogX.DebugFormat("User: {0} exsits in CWF Repository with permissions: {1} ", userAccount.Account, userAccount.Permissions);
                    }
                    else
                    {
                        LogX.DebugFormat("Unable to find user with account name : {0} from CWF Repository.", id);
                    }

                    // Machine groups are mapped to repository group accounts; a non-empty mapping
                    // lets checkIfGroupAccountAndUpdatePermissions adjust the user's permissions.
                    nativeGroups = WebHelper.getGroups(user.Account);
                    LogX.DebugFormat(" Groups in current machine avilable for User : {0}", string.Join(", ", nativeGroups.ToArray()));

                    var clientIdentity = new GenericIdentity(userName, "ICSToken");
                    var groupusers = WebHelper.getCWFGroupsFromNativeGroups(nativeGroups.ToArray());
                    LogX.DebugFormat("Validated machine groups against CWF group users. Total {0} CWF groups avilable for user : {1}", groupusers.Count, user.Account);
                    //Adding groups user to list
                    var cardPricipal = new SimplePrincipal(clientIdentity, nativeGroups.ToArray(), groupusers);

                    // A user with no group accounts must already hold at least one permission,
                    // otherwise a BadRequest fault is thrown and nothing is cached.
                    if (cardPricipal.groupUsers.Count > 0)
                    {
                        user = WebHelper.checkIfGroupAccountAndUpdatePermissions(user, cardPricipal);
                    }
                    else if (user.Permissions.Count == 0)
                    {
                        LogX.ErrorFormat("The user {0} has no permissions on any product.", user.Account);
                        throw new CoreWebFaultException(System.Net.HttpStatusCode.BadRequest, "User has no permissions in any product");
                    }

                    
                    //Cached User information
                    var userPrincipal = new UserPrincipal(user, cardPricipal, roles.ToArray());
                    // Expiry is measured from now, so each rebuild gives a fresh window of
                    // CacheExpiryInMinutes.
                    cachedCredentials = new CachedCredential { Expires = DateTime.UtcNow.AddMinutes(Common.Constants.CacheExpiryInMinutes), Principal = userPrincipal };
                    // If another request added the key meanwhile, that entry is kept and this one
                    // is used only for the current request.
                    lock (cache)
                    if (!cache.ContainsKey(userName.ToLower()))
                    {

                        cache.Add(userName.ToLower(), cachedCredentials);
                        LogX.DebugFormat("Created new credentials for Identity Name: {0} and added in to the cache with expiry time: {1}, current time: {2}", cachedCredentials.Principal.Identity.Name, cachedCredentials.Expires, DateTime.UtcNow);
                    }
                }

                // Whether hit or freshly built, cachedCredentials is non-null here, so this
                // request always gets a principal.
                message.Properties["Principal"] = cachedCredentials.Principal;
                var userPrin = cachedCredentials.Principal as UserPrincipal;
                LogX.DebugFormat("User: {0} has these permissions: {1}", user.Account, userPrin.User.Permissions);
                LogX.InfoFormat("User: {0} authenticated successfully using ICS Token Based Authentication", user.Account);
                return authPolicy;
            }

        }

        /// <summary>
        /// Checks the Basic credentials against the domain on every request, then reuses a cached
        /// principal or builds one; the cache saves only the group and permission work, never the
        /// password check.
        /// </summary>
        private ReadOnlyCollection<IAuthorizationPolicy> BasicAuthentication(string header,
                                                                            ReadOnlyCollection<IAuthorizationPolicy> authPolicy,
                                                                            Uri listenUri,
                                                                            ref Message message)
        {

            using (LogX.InfoCall("BasicAuthentication"))
            {
                var stopWatch = new Stopwatch();
                LogX.DebugFormat("BasicAuthentication, Parameters - URI: {0}", listenUri);

                Task<List<String>> task = null;

                stopWatch.Start();
                // The decoded pair is {account, password}, with the account expected as
                // "domain\account" by Validate.
                var usernamePassword = getUsernamePasswordFromHeader(header);
                LogX.DebugFormat("Time taken to get username from header : {0}", stopWatch.Elapsed.Milliseconds);
                LogX.DebugFormat("Extracted  username: {0} from encoded token", usernamePassword[0]);


                //GetUser for checking enabled
                stopWatch.Restart();
                // An unregistered account still yields a User built from the account name, so
                // domain users missing from the repository can log on.
                User user = getUser(usernamePassword[0]);
                LogX.DebugFormat("Time taken to get user from CWF repository : {0}", stopWatch.Elapsed.Milliseconds);

                //Dont run groups if disabled
                if (!user.IsEnabled)
                {
                    LogX.ErrorFormat("User:{0} is disabled in CWF", user.Account);
                    WebHelper.SendForbidden();
                    return null;
                }

                SimplePrincipal principal = null;
                LogX.DebugFormat("Validating header and generating Principal for user: {0}", usernamePassword[0]);

                try
                {
                    stopWatch.Restart();

                    // Validate runs before the cache lookup, so a wrong password fails even while
                    // a cached principal for the account exists; any exception it throws becomes
                    // an Unauthorized response.
                    principal = (SimplePrincipal)Validate(usernamePassword[0], usernamePassword[1], false);
                    LogX.DebugFormat("Time taken to validate user: {0}", stopWatch.Elapsed.Milliseconds);

                }
                catch (Exception e)
                {
                    LogX.ErrorFormat("Failed to validate credentials for user: {0}. Got exception: {1}", usernamePassword[0], e);
                    WebHelper.SendUnauthorized("Invalid Credentials");

                    return null;
                }


                if (principal == null)
                {
                    LogX.ErrorFormat("Auth error : Failed to Validate credentials for user:{0}. The principal generated is null ", usernamePassword[0]);
                    WebHelper.SendUnauthorized("Invalid Credentials");
                    return null;
                }

                // Group lookup starts in the background here and is awaited only on a cache miss;
                // its returned list is not used, only its completion.
                if (principal.groupUsers.Count > 0)
                {
                    LogX.DebugFormat("Creating a background thread to update groups cache for user {0}", user.Account);
                    task = Task.Factory.StartNew(() => WebHelper.getGroups(user.Account));
                }


                CachedCredential cachedCredentials = null;

                var credentialCacheKey = usernamePassword[0].ToLower();
                LogX.DebugFormat("Checking credential in cache using cache key: {0}", credentialCacheKey);
                // A fresh entry sets the principal immediately; an expired one is removed and
                // nulled so the rebuild branch below runs.
                lock (cache)
                if (cache.TryGetValue(credentialCacheKey, out cachedCredentials))
                {
                    if (cachedCredentials.Expires > DateTime.UtcNow)
                    {

                        message.Properties["Principal"] = cachedCredentials.Principal;
                        var userPri = cachedCredentials.Principal as UserPrincipal;
                        LogX.DebugFormat("Cached User:{0} has these permissions: {1}", user.Account, (userPri.User.Permissions).ToString());
                    }
                    else
                    {
                        LogX.DebugFormat("Cached credential  time: {0} is expired.", cachedCredentials.Expires.ToString());
                        cache.Remove(credentialCacheKey);
                        cachedCredentials = null;
                    }
                }
                else
                {
                    LogX.DebugFormat("No credential found in cache for key: {0}", credentialCacheKey);
                }

                // Rebuild branch; roles follow the same "M"/"A" rule as the Windows path.
                if (cachedCredentials == null)
                {
                    string[] roles = null;
                    switch (user.UserType)
                    {
                        case "M":
                        case "A":
                            {
                                roles = new[] { "admin" };
                                break;
                            }
                    }

                    var cardPrincipal = principal;

                    stopWatch.Restart();
                    // Same condition as when the task was started, on the same principal, so task
                    // is non-null whenever it is awaited here.
                    if (cardPrincipal.groupUsers.Count > 0)
                    {
                        LogX.DebugFormat("Waiting for the background thread to complete updating groups cache for user {0}", user.Account);
                        Task.WaitAny(task);
                        user = WebHelper.checkIfGroupAccountAndUpdatePermissions(user, cardPrincipal);

                        LogX.DebugFormat("Time taken to update user group permissions : {0}", stopWatch.Elapsed.Milliseconds);
                    }
                    else if (user.Permissions.Count == 0)
                    {
                        LogX.ErrorFormat("The user {0} has no permissions on any product.", user.Account);
                        throw new CoreWebFaultException(System.Net.HttpStatusCode.BadRequest, "User has no permissions in any product");
                    }


                    var userPrincipal = new UserPrincipal(user, principal, roles);

                    LogX.DebugFormat("User: {0} has these permissions: {1}", user.Account, (userPrincipal.User.Permissions).ToString());

                    // Unlike the token path, the indexer overwrites any entry another request
                    // stored meanwhile.
                    cachedCredentials = new CachedCredential { Expires = DateTime.UtcNow.AddMinutes(Common.Constants.CacheExpiryInMinutes), Principal = userPrincipal };
                    // Just use Name {userName} as cache key
                    lock (cache)
                        cache[credentialCacheKey] = cachedCredentials;
                    LogX.DebugFormat("Updated cache with new Credential and expiry time: {0}", cachedCredentials.Expires);

                }

                // On a cache hit this sets the same property again with the same principal.
                message.Properties["Principal"] = cachedCredentials.Principal;
                LogX.InfoFormat("User: {0} authenticated successfully using Basic Authentication", user.Account);
                return authPolicy;
            }
        }

        /// <summary>
        /// Never returns null: a repository miss yields a new User from the raw account name with
        /// type "U", which gets no admin role.
        /// </summary>
        private User getUser(string account)
        {
            using (LogX.InfoCall("getUser"))
            {
                LogX.DebugFormat("Checking user with account name: {0} present in CWF Repository or not", account);

                var user = RepositoryHelper.GetUser(account.ToLower());
                if (user == null)
                {
                    LogX.DebugFormat("Unable to find any registered user for account name: {0}. Creating a temporary User object with this name", account);
                    user = new User(account, "U", true);
                }
                else
                {
                    LogX.DebugFormat("User: {0} exists in CWF repository with permissions: {1}", user.Account, user.Permissions);
                }


                return user;
            }
        }

        #region Public API

        /// <summary>
        /// Authenticate Basic Method for web services to use
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public IPrincipal BasicAuthentication(string header, bool principalWithDomain = false)
        {
            // Unlike the request-pipeline Basic path, there is no cache and no no-permission
            // check, and checkIfGroupAccountAndUpdatePermissions always runs, even with no group
            // accounts.
            using (LogX.InfoCall("BasicAuthentication"))
            {
                LogX.DebugFormat("Parameters - isPrincipalWithDomain: {0}", principalWithDomain.ToString());

                var usernamePassword = getUsernamePasswordFromHeader(header);
                LogX.DebugFormat("Extracted  username: {0} from encoded token", usernamePassword[0]);

                User user = getUser(usernamePassword[0]);
                //Returns if user is disabled
                if (!user.IsEnabled)
                {
                    LogX.ErrorFormat("User: {0} is not enabled", user.Account);
                    WebHelper.SendForbidden();
                    return null;
                }

                LogX.Info("Validating header and generating Principal");
                // principalWithDomain keeps "domain\account" as the identity name; otherwise only
                // the account part is used.
                var principal = Validate(usernamePassword[0], usernamePassword[1], principalWithDomain);
                string[] roles = null;

                switch (user.UserType)
                {
                    case "M":
                    case "A":
                        {
                            roles = new[] { "admin" };
                            break;
                        }
                }
                // If Validate returned null (no domain in the name), this cast yields null and is
                // passed on as is.
                var cardPrincipal = principal as SimplePrincipal;
                user = WebHelper.checkIfGroupAccountAndUpdatePermissions(user, cardPrincipal);
                var userPrincipal = new UserPrincipal(user, principal, roles);
                LogX.DebugFormat("User: {0} has these permissions: {1}", user.Account, (userPrincipal.User.Permissions).ToString());
                LogX.InfoFormat("User: {0} authenticated successfully using Basic Authentication", user.Account);
                return userPrincipal;
            }
        }

        /// <summary>
        /// Token check for direct callers: same format and signature rules as the pipeline version,
        /// but an expired token always gets Forbidden with no refresh exception, an unknown user id
        /// throws, and no cache is used.
        /// </summary>
        public IPrincipal SwtAuthentication(string header)
        {
            using (LogX.InfoCall("SwtAuthentication"))
            {
                var parts = header.Split(new char[] { ' ' }, 2);
                if (parts.Length != 2)
                {
                    LogX.ErrorFormat("Auth header: {0}, is in incorrect format", header);
                    WebHelper.SendUnauthorized("Auth header: {0}, is in incorrect format" + header);
                    return null;
                }

                parts = parts[1].Split(new char[] { ':' }, 3);
                LogX.DebugFormat("ICS Token part from header is: {0}", parts);
                if (parts.Length != 3)
                {
                    LogX.ErrorFormat("ICS Token: {0}, is in incorrect format", parts);
                    WebHelper.SendUnauthorized("ICS Token: {0}, is in incorrect format" + parts);
                    return null;

                }

                var authenticatedUser = new AuthenticatedUser(AuthenticatedUser.GetDeserializedClaims(parts[0]),
                                                              parts[2]);

                LogX.DebugFormat("ICS token validated as User:  {0}", authenticatedUser.User.Account);
                // Expiry is assigned after construction here; the comparison below uses UTC now,
                // as in the pipeline path.
                authenticatedUser.ExpiryTime = AuthenticatedUser.GetDeserializedExpiryTime(parts[1]);
    


                if (DateTime.Compare(authenticatedUser.ExpiryTime, DateTime.UtcNow) < 0)
                {
                    LogX.ErrorFormat("Auth  User: {0} session time: {1} is expired and current time: {2} ", authenticatedUser.User.Account, authenticatedUser.ExpiryTime, DateTime.UtcNow);
                    WebHelper.SendForbidden();
                    return null;
                }
                var signingKey = EncryptionHelper.QuickDecrypt(Properties.Settings.Default.TokenSigningKey);

                if (!authenticatedUser.IsSignatureValid(Encoding.ASCII.GetBytes(signingKey)))
                {
                    LogX.ErrorFormat("Auth User: {0} signature is invalid", authenticatedUser.User.Account);
                    throw new SecurityTokenValidationException("Authentication token is invalid");
                }
                // Id 0 again selects the service user carried in the token; otherwise the
                // repository must know the id.
                var id = authenticatedUser.User.Id;
                User user = null;
                //  For service users we use User object from ICS Token directly
                if (id == 0)
                {
                    user = authenticatedUser.User;
                }
                else
                {
                    LogX.DebugFormat("Getting registered user with account name: {0}, from CWF Repository", id);

                    user = RepositoryHelper.GetUser(id);
                    if (user == null)
                    {
                        LogX.ErrorFormat("Unable to find any registered user with account: {0}", id);
                        throw new SecurityTokenValidationException("Unable to find any registered user with account:" + id);
                    }
                }


                var userName = user.Account;
                var roles = new List<string>();
                var nativeGroups = new List<string>();

                //Returning null if user is disabled.
                if (!user.IsEnabled)
                {
                    LogX.ErrorFormat("User: {0} is not enabled", user.Account);
                    WebHelper.SendForbidden();
                    return null;
                }

                if (string.IsNullOrEmpty(userName))
                {
                    LogX.Error("Authentication token is invalid (identity). The User name is empty ");
                    WebHelper.SendUnauthorized("Authentication token is invalid (identity)");
                    return null;
                }

                LogX.DebugFormat("Getting registered user with account name: {0}, from CWF Repository", userName);
                // Looked up again by account name so registered permissions replace the ones from
                // the token or id lookup.
                var registeredUser = RepositoryHelper.GetUser(userName);

                if (user == null && registeredUser == null)
                {
                    LogX.ErrorFormat("Authentication token is invalid (user). Unable to find any registered user with account: {0}", userName);
                    throw new SecurityTokenValidationException("Authentication token is invalid (user)");
                }
                if (registeredUser != null)
                {
                    user.Permissions = registeredUser.Permissions;
                }

                // Groups are resolved on every call because nothing is cached on this path.
                nativeGroups = WebHelper.getGroups(user.Account);
                LogX.DebugFormat("Groups in current machine available for user: {0} is : {1}", user.Account, string.Join(",", nativeGroups.ToArray()));

                var clientIdentity = new GenericIdentity(userName, "ICSToken");
                var groupusers = WebHelper.getCWFGroupsFromNativeGroups(nativeGroups.ToArray());
                LogX.DebugFormat("Validated machine groups against CWF group users. Total {0} CWF groups avilable for user : {1}", groupusers.Count, user.Account);

                var cardPricipal = new SimplePrincipal(clientIdentity, nativeGroups.ToArray(), groupusers);
                user = WebHelper.checkIfGroupAccountAndUpdatePermissions(user, cardPricipal);

                // roles stays empty here, so token logons never get the "admin" role, whatever the
                // user type.
                var userPrincipal = new UserPrincipal(user, cardPricipal, roles.ToArray());
                LogX.DebugFormat("User: {0} has these permissions: {1}", user.Account, (userPrincipal.User.Permissions).ToString());
                LogX.InfoFormat("User: {0} authenticated successfully using ICS Token Based Authentication", user.Account);
                return userPrincipal;
            }

        }

        /// <summary>
        /// Collects permissions of the enabled group accounts other than the user's own account; a
        /// null list gives an empty result, and duplicate permissions across groups are kept.
        /// </summary>
        private List<UserPermission> addGroupPermissions(User user, ReadOnlyCollection<User> groupUsers)
        {
            using (LogX.InfoCall("addGroupPermissions"))
            {
                var userPermission = new List<UserPermission>();
                if (groupUsers == null)
                {
                    return userPermission;
                }
                foreach (var groupUser in groupUsers)
                {
                    if (groupUser.IsEnabled && user.Account != groupUser.Account)
                    {
                        userPermission.AddRange(groupUser.Permissions);
                    }
                }
                return userPermission;
            }
        }

        /// <summary>
        /// Logs on with the given domain credentials, reads the user's Windows groups while
        /// impersonating, and wraps them with matching repository group accounts in a
        /// SimplePrincipal whose identity type is "Windows".
        /// </summary>
        public IPrincipal ValidateDomainCredentialsAndObtainPrincipal(string domain, string userName, string password, bool principalWithDomain = false)
        {
            using (LogX.InfoCall("ValidateDomainCredentialsAndObtainPrincipal"))
            {
                LogX.DebugFormat("Parameters - user name: {0}, domain: {1}, isPrincipalWithDomain: {2}", userName, domain, principalWithDomain.ToString());
                string[] nativeGroups = null;
                SimplePrincipal cardPrincipal = null;

                string genericIdentityUserName = null;
                // With principalWithDomain, userName arrives as "DOM\acct": "acct" is used for
                // logon and group lookup, while "DOM\acct" becomes the identity name.
                if (principalWithDomain)
                {
                    var split = userName.Split(new[] { '\\' });
                    genericIdentityUserName = userName;
                    userName = split[1];
                    LogX.DebugFormat("PrincipalWithDomain Flag is true, updating username to {0}", userName);
                }

                using (var impersonationContext = new ImpersonationContext(domain, userName, password))
                {
                    LogX.DebugFormat("Logging in to the local machine for validating password with username: {0}", userName);

                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    // The password is checked by this logon; a failure here is not caught in this
                    // method and propagates to the caller.
                    impersonationContext.LogonUser();

                    LogX.DebugFormat("Time taken to logon the user: {0}", stopWatch.Elapsed.Milliseconds);
                    try
                    {
                        stopWatch.Restart();
                        // Group lookup failures are logged and ignored, leaving nativeGroups null
                        // for the mapping and principal below.
                        impersonationContext.RunAs(() =>
                                                       {
                                                           nativeGroups = WebHelper.getGroups(domain + "\\" + userName).ToArray();
                                                       });

                        LogX.DebugFormat("Time taken to get native groups of the user : {0}", stopWatch.Elapsed.Milliseconds);
                    }
                    catch (Exception ex)
                    {
                        LogX.WarnFormat("Exception occured while getting windows groups for user: {0}. We will continue with the request. Exception: {1} ", userName, ex.Message);
                        LogX.Debug(ex);
                    }
                    // genericIdentityUserName is set only when principalWithDomain is true, so
                    // this picks the full "DOM\acct" form exactly in that case.
                    var clientIdentity = (genericIdentityUserName != null && principalWithDomain != false) ? new GenericIdentity(genericIdentityUserName, "Windows") : new GenericIdentity(userName, "Windows");

                    stopWatch.Restart();
                    var groupusers = WebHelper.getCWFGroupsFromNativeGroups(nativeGroups);
                    LogX.DebugFormat("Time taken to get groups of user from CWF : {0}", stopWatch.Elapsed.Milliseconds);
                    cardPrincipal = new SimplePrincipal(clientIdentity, nativeGroups, groupusers);

                    return cardPrincipal;
                }




            }
        }

        /// <summary>
        /// Splits "domain\account" and passes both parts on to
        /// ValidateDomainCredentialsAndObtainPrincipal; a name without a backslash returns null
        /// after an Unauthorized response.
        /// </summary>
        public IPrincipal Validate(string userName, string password, bool principalWithDomain = false)
        {
            using (LogX.InfoCall("Validate"))
            {
                LogX.DebugFormat("Parameters - username: {0}, isPrincipalWithDomain: {1}", userName, principalWithDomain);
                string domain = null;

                // "DOM\acct" gives two parts; "acct" gives one part (Unauthorized, null); "a\b\c"
                // gives three parts and a BadRequest fault.
                var parts = userName.Split(new[] { '\\' });
                switch (parts.Length)
                {
                    case 1:

                        LogX.Error("Attempt to login without passing the domain name. Username should be in the form 'domain\\account' ");
                        WebHelper.SendUnauthorized("Attempt to login without passing the domain name. Username should be in the form 'domain\\account' ");
                        return null;

                    case 2:
                        // An empty or null password is rejected before any logon attempt.
                        if (string.IsNullOrEmpty(password))
                        {
                            LogX.ErrorFormat("The password was not specified.", userName);
                            throw new CoreWebFaultException(System.Net.HttpStatusCode.BadRequest, "The password was not specified.");
                        }
                        // With principalWithDomain the full name is kept, and
                        // ValidateDomainCredentialsAndObtainPrincipal splits it again itself.
                        if (!principalWithDomain)
                        {
                            userName = parts[1];
                        }

                        domain = parts[0];
                        break;

                    default:
                        LogX.ErrorFormat("The user name {0} is in incorrect format. Format needs to be in domain\\username", userName);
                        throw new CoreWebFaultException(System.Net.HttpStatusCode.BadRequest, "Incorrect user name format");
                }
                return ValidateDomainCredentialsAndObtainPrincipal(domain, userName, password, principalWithDomain);
            }
        }

        /// <summary>
        /// Translates each group SID on the Windows identity for the token into an NTAccount name;
        /// if any step throws, the names gathered so far are still sorted and returned.
        /// </summary>
        private List<string> GetGroups(IntPtr userToken)
        {
            using (LogX.InfoCall("GetGroups"))
            {
                LogX.DebugFormat("Parameters - user token pointer: {0}", userToken);

                var nativeGroups = new List<string>();
                try
                {
                    WindowsIdentity wi = new WindowsIdentity(userToken);
                    foreach (IdentityReference group in wi.Groups)
                    {
                        nativeGroups.Add(group.Translate(typeof(NTAccount)).ToString());
                    }
                }
                catch (Exception ex)
                {
                    LogX.WarnFormat("Unable to get groups for the user with token: {0}. Exception: {1}", userToken, ex.Message);
                    LogX.Debug(ex);
                }
                // Sorted ordinally by string, so the result order does not depend on token order.
                nativeGroups.Sort();
                LogX.DebugFormat("Groups avilable for user: {0}", string.Join(", ", nativeGroups.ToArray()));
                return nativeGroups;
            }
        }

        #endregion


        #region helper methods

        /// <summary>
        /// Returns {account, password} from "Basic &lt;base64&gt;", or null after an Unauthorized
        /// response when either split fails.
        /// </summary>
        private string[] getUsernamePasswordFromHeader(string header)
        {
            LogX.Debug("Parameters - header received");


            // Split at the first space only, so the encoded part is everything after the scheme
            // word.
            var parts = header.Split(new char[] { ' ' }, 2);
            if (parts.Length != 2)
            {

                LogX.Error("Auth header is in incorrect format");
                WebHelper.SendUnauthorized("User id or password not valid for basic authentication");
                return null;
            }

            // Convert.FromBase64String throws FormatException on invalid base64; that is not
            // caught here.
            header = UTF8Encoding.UTF8.GetString(Convert.FromBase64String(parts[1]));
            LogX.Debug("Encoded Token part extracted from header");
            // Limit 2 splits at the first colon only, so passwords may contain colons:
            // "DOM\acct:p:w" gives account "DOM\acct" and password "p:w".
            parts = header.Split(new char[] { ':' }, 2);
            if (parts.Length != 2)
            {
                LogX.Error("Encoded Token is in incorrect format");
                WebHelper.SendUnauthorized("User id or password not valid for basic authentication");
                return null;
            }

            return parts;
        }

        #endregion

        #region products

        /// <summary>
        /// Lowercases the account to match the cache key form; a missing key is ignored.
        /// </summary>
        public static void removeCachedCredential(string account)
        {
            CachedCredential cachedCredentials = null;
            lock (cache)
            if (cache.TryGetValue(account.ToLower(), out cachedCredentials))
            {
                cache.Remove(account.ToLower());
                LogX.DebugFormat("Removed User: {0} from cache", account);
            }
        }

        /// <summary>
        /// Evicts every cached principal whose user holds any permission for the given product, so
        /// the next request rebuilds it with current permissions.
        /// </summary>
        public static void RemoveCachedCredentialProductSpecific(int productId)
        {
            var removeUser = new List<string>();
            CachedCredential cachedCredentials = null;
            UserPrincipal userPrincipal = null;
            // Accounts are only collected while enumerating, because removing from a Dictionary
            // during its own enumeration throws InvalidOperationException.
            lock (cache)
            foreach (var cacheKeyValue in cache)
            {
                cachedCredentials = cacheKeyValue.Value;
                userPrincipal = (UserPrincipal)cachedCredentials.Principal;
                foreach (var permission in userPrincipal.User.Permissions)
                {
                    if (permission.ProductID == productId)
                    {

                        removeUser.Add(userPrincipal.User.Account);
                        break;
                    }
                }
            }

            // Each removal takes the lock again, so an entry added between the scan and this loop
            // is not considered.
            foreach (var account in removeUser)
            {
                removeCachedCredential(account);
            }
        }

        /// <summary>
        /// Evicts each listed account through removeCachedCredential, one lock per account.
        /// </summary>
        internal static void removeCachedCredentials(List<string> users)
        {
            foreach (var user in users)
            {
                removeCachedCredential(user);
            }
        }
        #endregion
    }
}
