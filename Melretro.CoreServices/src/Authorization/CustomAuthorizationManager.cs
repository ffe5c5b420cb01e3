/*
 * Decides for each WCF operation whether the caller may proceed. CheckAccessCore takes the
 * UserPrincipal that CustomAuthorizationPolicy stored in the authorization context and works out
 * whether the operation is open to read-only users. It passes both to isAuthorized, together with
 * the HTTP request and the claim sets. There, GET requests and GetPrincipal skip the role checks.
 * Any other request must match one of several role and action-name allowances, or it is refused
 * with a Forbidden response. A request that passes must still carry a role claim in a claim set
 * issued by ClaimSet.System.
 */
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Helpers;
using PluginCommon.Attributes;
using System;
using System.Collections.ObjectModel;
using System.IdentityModel.Claims;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using TracerX;
 
namespace Melretro.CoreServices.Authorization
{
    public class CustomAuthorizationManager : ServiceAuthorizationManager
    {
        static readonly Logger LogX = Logger.GetLogger("CustomAuthorizationManager");

        protected override bool CheckAccessCore(OperationContext operationContext)
        {
            using (LogX.InfoCall("CheckAccessCore"))
            {
                OperationContext context = OperationContext.Current;

                // If the policy stored no principal, the cast yields null and the logging call
                // below throws a NullReferenceException.
                PluginCommon.Authentication.UserPrincipal principal = context.ServiceSecurityContext.AuthorizationContext.Properties["Principal"] as PluginCommon.Authentication.UserPrincipal;
                LogX.DebugFormat("Retrived User: {0} from Authorization Context", principal.User.Account);

                HttpRequestMessageProperty requestProperty = context.IncomingMessageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;

                // Claim sets come from the operationContext parameter, while the principal and
                // request come from OperationContext.Current.
                ReadOnlyCollection<ClaimSet> claimSets = operationContext.ServiceSecurityContext.AuthorizationContext.ClaimSets;

                bool allowedForReadOnlyUser = IsMethodAllowedForReadOnlyUsers();

                LogX.DebugFormat("Delegating Auth Decision  to isAuthorized method user: {0}", principal.User.Account);
                return isAuthorized(principal, requestProperty, claimSets, allowedForReadOnlyUser);
            }
        }

        /// <summary>
        /// Returns true for any GET, compared case-insensitively, and false when no
        /// HttpOperationName is present. Otherwise it returns whether the service method with that
        /// name carries AllowReadOnlyUsersAttribute. For example, a POST to UpdateInstance returns
        /// false unless that method has the attribute.
        /// </summary>
        private bool IsMethodAllowedForReadOnlyUsers()
        {
            using (LogX.InfoCall("IsMethodAllowedForReadOnlyUsers"))
            {
                HttpRequestMessageProperty requestProperty = OperationContext.Current.IncomingMessageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;

                if (requestProperty.Method.Equals("GET", StringComparison.CurrentCultureIgnoreCase))
                {
                    LogX.Debug("REST API access method is GET and access allowed");
                    return true;
                }

                var actionName = OperationContext.Current.IncomingMessageProperties["HttpOperationName"] as string;
                LogX.DebugFormat("Received Http Action Name: {0} from request ", actionName);

                if (String.IsNullOrEmpty(actionName))
                {
                    LogX.Debug("Http Operation Name is empty and  access denied");
                    return false;
                }

                try
                {
                    var serviceType = OperationContext.Current.Host.Description.ServiceType;
                    // GetMethod returns null for an unknown name and throws for overloaded names.
                    // Either way the catch below turns this into a denial.
                    var methodInfo = serviceType.GetMethod(actionName);
                    // Inherited attributes are ignored because the second argument is false.
                    return methodInfo.GetCustomAttributes(typeof(AllowReadOnlyUsersAttribute), false).Any();
                }
                catch (Exception exception)
                {
                    LogX.ErrorFormat("Access denied due to Exception: {0}", exception);
                    return false;
                }
            }
        }

        /// <summary>
        /// A request is rejected early only if it is a non-GET call other than GetPrincipal and
        /// every allowance in the nested checks fails. It is then accepted only if a System-issued
        /// claim set holds a role claim.
        /// </summary>
        public bool isAuthorized(PluginCommon.Authentication.UserPrincipal user, HttpRequestMessageProperty requestProperties, ReadOnlyCollection<ClaimSet> claimSets, bool allowedForReadOnlyUsers)
        {
            using (LogX.InfoCall("isAuthorized"))
            {
                LogX.DebugFormat("Parameters- UserPrincipal for user:{0}, HttpRequestMessageProperty: {1}, isAllowedForReadOnlyUser: {2}", user.User.Account, requestProperties.ToString(), allowedForReadOnlyUsers.ToString());

                var isAdminUser = user.IsInRole(Constants.CWF_ADMIN_ROLE);
                var isProductAdminUser = user.IsInRole(Constants.PRODUCT_ADMIN_ROLE);
                var isProductRwUser = user.IsInRole(Constants.PRODUCT_RW_ROLE);
                var isProductReadUser = user.IsInRole(Constants.PRODUCT_READ_ROLE);
                var isGuestUser = user.IsInRole(Constants.CWF_GUEST_ROLE);
                var actionName = OperationContext.Current.IncomingMessageProperties["HttpOperationName"] as string;

                LogX.DebugFormat("User: {0} has these permissions: {1}", user.User.Account, user.User.Permissions.ToString());

                // This GET test is case-sensitive, unlike the one in
                // IsMethodAllowedForReadOnlyUsers, and a non-GET request with no HttpOperationName
                // throws on actionName.Equals here.
                if (!requestProperties.Method.Equals("GET") && !actionName.Equals("GetPrincipal"))
                {
                    // Each nested condition is another way in; passing any one of them skips the
                    // rejection. For example, a product read-write user posting UpdateInstance
                    // fails the product-admin test but passes methodAllowedForProductUser, so the
                    // request goes on to the claim check.
                    if (!isAdminUser && !allowedForReadOnlyUsers)
                    {
                        // Check whether user is a Product Admin Role and method allowed for product admin
                        if (!isProductAdminUser || !methodAllowedForProductAdmin(actionName))
                        {
                            if (!isProductRwUser || !methodAllowedForProductUser(actionName))
                            {
                                // Product read users and guests may call only GetFilteredTags
                                // among non-GET actions at this level.
                                if ((!isProductReadUser && !isGuestUser) || !actionName.Equals("GetFilteredTags"))
                                {
                                    // GetFilteredInstances passes for any user, whatever the role.
                                    if (!actionName.Equals("GetFilteredInstances"))
                                    {
                                        // Redirecting product users are matched by UserType and
                                        // get their own action list.
                                        if (!user.User.UserType.Equals(Constants.RedirectingProductUser) || !methodAllowedForRedirectingProductUser(actionName))
                                        {
                                            LogX.ErrorFormat("User: {0} is  not authorized. The method: {1}  is not allowed for this user ", user.User.Account, actionName);
                                            // SendForbidden is called before returning false, so
                                            // the response is set before access is denied.
                                            WebHelper.SendForbidden();
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Every principal that passes the policy gets a 'user' role claim in a
                // System-issued set, so this loop normally finds a claim.
                foreach (var claimSet in claimSets)
                {
                    if (claimSet.Issuer == ClaimSet.System)
                    {
                        foreach (Claim claim in claimSet.FindClaims("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", Rights.PossessProperty))
                        {
                            LogX.InfoFormat("Claim: {0} is available. Access allowed", claim.ToString());
                            // Only whether a matching claim exists matters, so the first one found
                            // returns true.
                            return true;
                        }
                    }
                }

                LogX.InfoFormat("No claims available for this user: {0}. Acces denied", user);

                return false;
            }
        }

        /// <summary>
        /// String.Equals compares ordinally, so action names must match exactly, including case.
        /// GetPrincipal is already exempted before this list is consulted.
        /// </summary>
        private bool methodAllowedForProductAdmin(string action)
        {
            using (LogX.InfoCall("methodAllowedForProductAdmin"))
            {
                LogX.DebugFormat("Parameter - action: {0}", action);
                var allowed = action.Equals("CreateGlobalTags") ||
                              action.Equals("AddTagResources") ||
                              action.Equals("DeleteTagResources") ||
                              action.Equals("GetFilteredTags") ||
                              action.Equals("UpdateInstance") ||
                              action.Equals("RevokeInstancePermissions") ||
                              action.Equals("AssignInstancePermissions") ||
                              action.Equals("CreateLocalTags") ||
                              action.Equals("DeleteLocalTags") ||
                              action.Equals("AddLocalTagResources") ||
                              action.Equals("DeleteLocalTagResources") ||
                              action.Equals("UnregisterProductDatabases") ||
                              action.Equals("RegisterProductDatabases") ||
                              action.Equals("UnregisterProductInstances") ||
                              action.Equals("RegisterProductInstances") ||
                              action.Equals("AddDatabasesToProduct") ||
                              action.Equals("CreateInstances") ||
                              action.Equals("DeployReportToSSRS") ||
                              action.Equals("CreateAlerts") ||
                              action.Equals("UpdateAlerts") ||
                              action.Equals("DeleteAlerts") ||
                              action.Equals("GetPrincipal") ||
                              action.Equals("AddWidgets");


                LogX.DebugFormat("The method: {0} is{1} accessible by product admin", action, allowed ? string.Empty : " not");

                return allowed;
            }
        }

        /// <summary>
        /// These four actions are also in the product admin list.
        /// </summary>
        private bool methodAllowedForProductUser(string action)
        {
            using (LogX.InfoCall("methodAllowedForProductUser"))
            {
                LogX.DebugFormat("Parameters- action: {0}", action);
                var allowed = action.Equals("AddTagResources") ||
                              action.Equals("DeleteTagResources") ||
                              action.Equals("GetFilteredTags") ||
                              action.Equals("UpdateInstance");

                LogX.DebugFormat("The method: {0} is{1} accessible by product user", action, allowed ? string.Empty : " not");

                return allowed;
            }
        }


        /// <summary>
        /// This list includes AddSecurityConfigurations, CreateLicense, CreateUpdateAlertsMetadata
        /// and RefreshAuthToken, which the product admin list lacks. It leaves out the global tag
        /// and instance permission actions.
        /// </summary>
        private bool methodAllowedForRedirectingProductUser(string action)
        {
            using (LogX.InfoCall("methodAllowedForRedirectingProductUser"))
            {
                LogX.DebugFormat("Parameter - action: {0}", action);
                var allowed = action.Equals("AddSecurityConfigurations") ||
                              action.Equals("CreateLicense") ||
                              action.Equals("CreateLocalTags") ||
                              action.Equals("DeleteLocalTags") ||
                              action.Equals("AddLocalTagResources") ||
                              action.Equals("DeleteLocalTagResources") ||
                              action.Equals("UnregisterProductDatabases") ||
                              action.Equals("RegisterProductDatabases") ||
                              action.Equals("UnregisterProductInstances") ||
                              action.Equals("RegisterProductInstances") ||
                              action.Equals("AddDatabasesToProduct") ||
                              action.Equals("CreateInstances") ||
                              action.Equals("CreateAlerts") ||
                              action.Equals("UpdateAlerts") ||
                              action.Equals("DeleteAlerts") ||
                              action.Equals("GetPrincipal") ||
                              action.Equals("AddWidgets") ||
                              action.Equals("CreateUpdateAlertsMetadata") ||
                              action.Equals("RefreshAuthToken");

                LogX.DebugFormat("The method: {0} is{1} accessible by product admin", action, allowed ? string.Empty : " not");

                return allowed;
            }
        }
    }
}
