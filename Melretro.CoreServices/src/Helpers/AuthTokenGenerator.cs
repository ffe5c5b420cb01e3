/*
 * Builds a signed authorization header string for a user. The signing key from settings is
 * decrypted with EncryptionHelper.QuickDecrypt. An AuthenticatedUser is created that holds the
 * user and an expiry Constants.TokenExpiryHours ahead of local time. Its claims signature is
 * computed with the ASCII bytes of the key, and the serialized header is returned. A null user is
 * logged and rejected with CoreWebFaultException.
 */
using System;
using System.Text;
using Melretro.CoreServices.Common;
using PluginCommon;
using Melretro.CoreServices.Properties;

namespace Melretro.CoreServices.Helpers
{
    internal class AuthTokenGenerator
    {
        private static readonly TracerX.Logger LogX = TracerX.Logger.GetLogger("AuthTokenGenerator");
        public static string GenerateTokenForUser(User user)
        {
            //Throw an exception if user is null
            if (user == null)
            {
                LogX.Error("Invalid user passed");
                throw new CoreWebFaultException("Invalid user passed.");
            }

            //Get token signing key > decrypt quickly
            var key = EncryptionHelper.QuickDecrypt(Settings.Default.TokenSigningKey);


            LogX.DebugFormat("Generating authenticated user object for token generation of user {0}.",
                user.Account);
            //Generate authenticated user object from user - populate header signature field
            var authUser = new AuthenticatedUser
                               {
                                   User = user,
                                   ExpiryTime = DateTime.Now.AddHours(Constants.TokenExpiryHours)
                               };

            LogX.DebugFormat("Computing the header signature for the token of user {0}.", user.Account);
            // The signature has to be set on authUser before serializing, because the returned
            // header is produced from this same object.
            authUser.HeaderSignature = authUser.GetSerializedClaimsSignature(Encoding.ASCII.GetBytes(key));

            //Get serialized header encrypted
            return authUser.GetAuthorizationHeaderWithDateSerialized();
        }
    }
}
