/*
 * Tests for the plugin authentication token and role helpers. Admin builds a user whose admin
 * permission covers product 1 only. The token test issues a signed ICSToken header and parses it
 * back with Reparse, then changes the expiry so the signature must fail. The other tests check
 * role lookups and how MigrateUser picks a role.
 */
using System;
using System.Text;
using PluginCommon;
using Xunit;

namespace Melretro.Tests.PluginCommon
{
    public class PluginCommonTests
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("signing-key");

        private static User Admin()
        {
            var user = new User("dom\\ann", "U", true) { Id = 7 };
            // This single permission decides every role check below: admin for product Id 1, not
            // for Id 2. Its ProductName is the "Dashboard" that appears in the ToString output.
            user.Permissions.Add(new UserPermission { RoleName = PluginConstants.CWF_ADMIN_ROLE, ProductID = 1, ProductName = "Dashboard" });
            return user;
        }

        // Issue an ICSToken header, then split and check it the way CustomAuthenticationManager does.
        private static AuthenticatedUser Reparse(string header)
        {
            // After the "ICSToken " prefix, the header is split on ':'. parts[0] holds the
            // serialized claims, parts[1] the serialized expiry and parts[2] the signature that
            // IsSignatureValid checks.
            var parts = header.Substring("ICSToken ".Length).Split(':');
            return new AuthenticatedUser(AuthenticatedUser.GetDeserializedClaims(parts[0]), parts[2])
            {
                ExpiryTime = AuthenticatedUser.GetDeserializedExpiryTime(parts[1])
            };
        }

        [Fact]
        public void IssuedToken_ValidatesAfterParsing_AndTamperingFails()
        {
            var expiry = new DateTime(2030, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var issued = new AuthenticatedUser { User = Admin(), ExpiryTime = expiry };
            // The signature is computed with Key before the header is built, so the header carries
            // it.
            issued.HeaderSignature = issued.GetSerializedClaimsSignature(Key);
            var header = issued.GetAuthorizationHeaderWithDateSerialized();

            var parsed = Reparse(header);
            // The expiry must come back through the header unchanged and still in UTC.
            Assert.Equal(expiry, parsed.ExpiryTime);
            Assert.Equal("dom\\ann", parsed.User.Account);
            Assert.True(parsed.IsSignatureValid(Key));

            var later = Reparse(header);
            // Moving the expiry by one day must make validation fail, so the signature covers the
            // expiry as well as the claims.
            later.ExpiryTime = expiry.AddDays(1);
            Assert.False(later.IsSignatureValid(Key));
        }

        [Fact]
        public void RoleChecks_AreProductSpecific()
        {
            var user = Admin();
            Assert.True(user.isAdminForCWF(new Product { Id = 1 }));
            Assert.False(user.isAdminForCWF(new Product { Id = 2 }));
            // The role is stored as DashboardAdministrator, so this expects the lookup to ignore
            // case.
            Assert.True(user.isRoleInPermissions("dashboardadministrator"));
            Assert.Equal("(Product(Instance) : Dashboard(), RoleName: DashboardAdministrator) ", user.Permissions.ToString());
        }

        [Fact]
        public void MigrateUser_WithoutPermissions_BecomesProductGuest()
        {
            // A user with no permissions is expected to get the product read role. A user with the
            // admin permission keeps the admin role.
            Assert.Equal(PluginConstants.PRODUCT_READ_ROLE, new MigrateUser(new User("dom\\bob", "U", true)).RoleName);
            Assert.Equal(PluginConstants.CWF_ADMIN_ROLE, new MigrateUser(Admin()).RoleName);
        }
    }
}
