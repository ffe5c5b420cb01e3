/*
 * Checks how ICSToken headers are issued and read. The constructor stores the encrypted signing
 * key in settings. Read splits a header as the server does. Signed builds a header with a chosen
 * user, expiry and key. Authenticate runs CustomAuthenticationManager inside a request scope and
 * returns what it throws, or null when nothing is thrown. The tests check signatures, accounts,
 * expiry windows, and the refusal of changed or expired tokens.
 */
using System;
using System.Collections.ObjectModel;
using System.IdentityModel.Policy;
using System.IdentityModel.Tokens;
using System.Net;
using System.ServiceModel.Channels;
using System.Text;
using Melretro.CoreServices.Authentication;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Helpers;
using Melretro.CoreServices.Properties;
using PluginCommon;
using Xunit;

namespace Melretro.Tests.CoreServicesRules
{
    /// <summary>
    /// ICSToken headers: "ICSToken claims:expiry:signature", signed with the decrypted TokenSigningKey.
    /// </summary>
    public class TokenTests
    {
        /// <summary>
        /// Signatures are checked against the ASCII bytes of this plain key, so it must match what
        /// the constructor encrypts.
        /// </summary>
        private const string Key = "rules-test-signing-key";

        /// <summary>
        /// xUnit builds a new instance for every test, so the setting is written before each one.
        /// </summary>
        public TokenTests()
        {
            // The setting holds the key encrypted, as App.config does.
            Settings.Default["TokenSigningKey"] = EncryptionHelper.QuickEncrypt(Key);
        }

        // Reads a header the way CustomAuthenticationManager.SwtAuthentication does.
        private static AuthenticatedUser Read(string header)
        {
            // Splitting at the first space drops the "ICSToken" scheme. The limit of 3 on ':'
            // yields claims, expiry and signature, and any further colons stay inside the
            // signature part.
            var parts = header.Split(new[] { ' ' }, 2)[1].Split(new[] { ':' }, 3);
            return new AuthenticatedUser(AuthenticatedUser.GetDeserializedClaims(parts[0]), parts[2])
            {
                ExpiryTime = AuthenticatedUser.GetDeserializedExpiryTime(parts[1])
            };
        }

        /// <summary>
        /// Passing another key gives a header whose signature fails against Key.
        /// </summary>
        private static string Signed(User user, DateTime expiry, string key = Key)
        {
            var token = new AuthenticatedUser { User = user, ExpiryTime = expiry };
            token.HeaderSignature = token.GetSerializedClaimsSignature(Encoding.ASCII.GetBytes(key));
            return token.GetAuthorizationHeaderWithDateSerialized();
        }

        // CustomAuthenticationManager.Authenticate for a request to the operation with this Authorization header.
        private static Exception Authenticate(string operation, string header)
        {
            // The scope carries only the Authorization header, with no principal, as before
            // authentication.
            using (Request.Open(operation, header))
                return Record.Exception(() =>
                {
                    var message = Message.CreateMessage(MessageVersion.None, "");
                    new CustomAuthenticationManager().Authenticate(new ReadOnlyCollection<IAuthorizationPolicy>(new IAuthorizationPolicy[0]),
                                                                   new Uri("http://localhost/"), ref message);
                });
        }

        [Fact]
        public void GetUserToken_EmitsAHeaderThatVerifiesForTheCaller()
        {
            var principal = Request.Principal(@"DOM\ann", "U", Constants.PRODUCT_READ_ROLE);
            AuthenticatedUser issued;
            using (Request.Open("GetUserToken", principal: principal))
            {
                // The security context must be in place before GetUserToken reads the caller.
                Request.Authorize();
                issued = new Authenticate().GetUserToken("true");
            }

            var token = Read(issued.AuthorizationHeader);
            Assert.True(token.IsSignatureValid(Encoding.ASCII.GetBytes(Key)));
            Assert.Equal(@"DOM\ann", token.User.Account);
            // TokenValidity: 600 minutes.
            Assert.InRange(token.ExpiryTime, DateTime.UtcNow.AddMinutes(599), DateTime.UtcNow.AddMinutes(601));
        }

        [Fact]
        public void GenerateTokenForUser_VerifiesAndLastsADay()
        {
            var token = Read(AuthTokenGenerator.GenerateTokenForUser(new User(@"DOM\svc", "U", true)));

            Assert.True(token.IsSignatureValid(Encoding.ASCII.GetBytes(Key)));
            // The same token fails under a different key, so the key really enters the signature.
            Assert.False(token.IsSignatureValid(Encoding.ASCII.GetBytes("another key")));
            Assert.Equal(@"DOM\svc", token.User.Account);
            // A day is 24 hours, and a tenth of an hour each way allows for run time.
            Assert.InRange(token.ExpiryTime, DateTime.UtcNow.AddHours(23.9), DateTime.UtcNow.AddHours(24.1));
        }

        [Theory]
        [InlineData(Constants.NetworkMonitoringUserType)]
        [InlineData(Constants.NetworkMonitoringGroup)]
        public void NetworkMonitoringUsers_GetTokensForADay(string userType)
        {
            // 1440 minutes is one day, checked to within a minute.
            var expiry = new Authenticate().getExpiryTime(new User(@"DOM\nm", userType, true));

            Assert.InRange(expiry, DateTime.UtcNow.AddMinutes(1439), DateTime.UtcNow.AddMinutes(1441));
        }

        [Fact]
        public void ATokenWhoseClaimsWereChanged_IsRefused()
        {
            // Splitting the full header gives "ICSToken claims", the expiry, and the signature.
            var parts = Signed(new User(@"DOM\ann", "U", true), DateTime.UtcNow.AddHours(1)).Split(':');
            var admin = new AuthenticatedUser { User = new User(@"DOM\ann", "A", true) };
            // The claims now name user type "A", but the expiry and signature are the original
            // ones, so the signature no longer matches.
            var tampered = "ICSToken " + admin.GetSerializedClaims() + ":" + parts[1] + ":" + parts[2];

            // A changed token is refused with a SecurityTokenValidationException, not a web fault.
            Assert.IsType<SecurityTokenValidationException>(Authenticate("GetUsers", tampered));
        }

        [Theory]
        [InlineData("U", "RefreshAuthToken")]
        [InlineData(Constants.RedirectingProductUser, "GetUsers")]
        public void AnExpiredToken_IsRefused(string userType, string operation)
        {
            // The token expired one minute ago.
            var expired = Signed(new User(@"DOM\ann", userType, true), DateTime.UtcNow.AddMinutes(-1));

            var e = Assert.IsType<CoreWebFaultException>(Authenticate(operation, expired));
            Assert.Equal(HttpStatusCode.Unauthorized, e.StatusCode);
            Assert.Contains("expired", e.Message);
        }

        [Fact]
        public void AnExpiredTokenOfARedirectingProductUser_GoesOnToTheSignatureCheckWhenRefreshing()
        {
            // The wrong key makes reaching the signature check visible: it gives a
            // SecurityTokenValidationException instead of the Unauthorized "expired" fault.
            var expired = Signed(new User(@"DOM\ann", Constants.RedirectingProductUser, true), DateTime.UtcNow.AddMinutes(-1), "another key");

            Assert.IsType<SecurityTokenValidationException>(Authenticate(Constants.RefreshTokenAPI, expired));
        }
    }
}
