/*
 * Runs CustomAuthorizationManager.isAuthorized against a request context built by Request, for one
 * principal holding at most one role on one product. The allowed rows must return true. The
 * forbidden rows must throw a CoreWebFaultException with Forbidden. Without the claims from
 * CustomAuthorizationPolicy the manager returns false instead of throwing. The last test checks by
 * reflection that every contract operation marked [AllowReadOnlyUsers] can be found, with the
 * attribute, on BusService.
 */
using System.Collections.ObjectModel;
using System.IdentityModel.Claims;
using System.Linq;
using System.Net;
using System.ServiceModel.Channels;
using Melretro.CoreServices.Authorization;
using Melretro.CoreServices.Bus;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Common.Core;
using PluginCommon.Attributes;
using Xunit;

namespace Melretro.Tests.CoreServicesRules
{
    /// <summary>
    /// CustomAuthorizationManager.isAuthorized with the claims CustomAuthorizationPolicy gives the principal.
    /// </summary>
    public class AuthorizationTests
    {
        /// <summary>
        /// Opens a request scope that holds the operation name and principal, evaluates the policy
        /// unless evaluatePolicy is false, and then asks the manager. The scope is disposed when
        /// the result returns.
        /// </summary>
        private static bool IsAuthorized(string method, string operation, string userType, string role, bool readOnly = false,
                                         bool evaluatePolicy = true)
        {
            // A null role leaves the user with no permission, since Request.Principal adds one
            // only for a non-null role.
            var principal = Request.Principal(@"DOM\ann", userType, role);
            using (Request.Open(operation, principal: principal))
            {
                // With evaluatePolicy false, an empty claim-set collection is passed, as if the
                // policy had never run.
                var claimSets = evaluatePolicy ? Request.Authorize().ClaimSets : new ReadOnlyCollection<ClaimSet>(new ClaimSet[0]);
                // Only the HTTP method is set on the request property. The operation name comes
                // from the open scope.
                return new CustomAuthorizationManager().isAuthorized(principal, new HttpRequestMessageProperty { Method = method },
                                                                     claimSets, readOnly);
            }
        }

        /// <summary>
        /// The readOnly column reaches the manager's last argument. The CreateUpdateAlertsMetadata
        /// row is allowed for a read role with it set to true.
        /// </summary>
        [Theory]
        [InlineData("GET", "CreateUser", "U", Constants.PRODUCT_READ_ROLE, false)]
        [InlineData("POST", "CreateUser", "U", Constants.CWF_ADMIN_ROLE, false)]
        [InlineData("POST", "CreateUpdateAlertsMetadata", "U", Constants.PRODUCT_READ_ROLE, true)]
        [InlineData("POST", "CreateGlobalTags", "U", Constants.PRODUCT_ADMIN_ROLE, false)]
        [InlineData("PUT", "AddTagResources", "U", Constants.PRODUCT_RW_ROLE, false)]
        [InlineData("POST", "GetFilteredTags", "U", Constants.PRODUCT_READ_ROLE, false)]
        [InlineData("POST", "GetFilteredTags", "U", Constants.CWF_GUEST_ROLE, false)]
        [InlineData("POST", "GetFilteredInstances", "U", null, false)]
        [InlineData("POST", "RefreshAuthToken", Constants.RedirectingProductUser, null, false)]
        [InlineData("POST", "GetPrincipal", "U", null, false)]
        public void AllowedByTheRules(string method, string operation, string userType, string role, bool readOnly)
        {
            Assert.True(IsAuthorized(method, operation, userType, role, readOnly));
        }

        [Theory]
        [InlineData("POST", "CreateUser", "U", Constants.PRODUCT_READ_ROLE)]
        [InlineData("POST", "CreateUser", "U", Constants.PRODUCT_ADMIN_ROLE)]
        [InlineData("PUT", "CreateGlobalTags", "U", Constants.PRODUCT_RW_ROLE)]
        [InlineData("POST", "GetFilteredTags", "U", null)]
        [InlineData("POST", "CreateUser", Constants.RedirectingProductUser, null)]
        public void ForbiddenWithoutAnAllowingRole(string method, string operation, string userType, string role)
        {
            var e = Assert.Throws<CoreWebFaultException>(() => IsAuthorized(method, operation, userType, role));
            Assert.Equal(HttpStatusCode.Forbidden, e.StatusCode);
        }

        [Fact]
        public void WithoutTheSystemRoleClaim_EvenGetIsRefused()
        {
            // Here the refusal is a false return, not the Forbidden fault.
            Assert.False(IsAuthorized("GET", "GetUsers", "U", Constants.CWF_ADMIN_ROLE, evaluatePolicy: false));
        }

        /// <summary>
        /// The manager finds [AllowReadOnlyUsers] with ServiceType.GetMethod(operation name) on the service class:
        /// each contract operation marked so must resolve there, with the attribute and without overloads.
        /// </summary>
        [Fact]
        public void ReadOnlyOperationsOfTheBus_AreMarkedOnBusService()
        {
            // IsDefined with inherit false counts only attributes declared on the interface
            // methods themselves.
            var marked = typeof(IBusService).GetMethods().Where(m => m.IsDefined(typeof(AllowReadOnlyUsersAttribute), false)).ToList();
            Assert.NotEmpty(marked);
            // GetMethod by name throws on overloads and returns null when the method is missing,
            // so both cases fail the test.
            foreach (var operation in marked)
                Assert.True(typeof(BusService).GetMethod(operation.Name).IsDefined(typeof(AllowReadOnlyUsersAttribute), false), operation.Name);
        }
    }
}
