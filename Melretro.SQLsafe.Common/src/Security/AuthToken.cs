using System;
using Melretro.SQLsafe.Common.Helpers;

namespace Melretro.SQLsafe.Common.Security
{
    /// <summary>
    /// Windows credentials: a full user name ("domain\user" or "user") and its password.
    /// Two tokens are equal when both parts are equal, so a token can key a cache.
    /// </summary>
    public class AuthToken : IEquatable<AuthToken>
    {
        public AuthToken(string fullUsername, string password)
        {
            Username = fullUsername;
            Password = password;
        }

        public string Username { get; private set; }
        public string Password { get; private set; }

        /// <summary>True when there is no token or it names no user, i.e. no explicit credentials.</summary>
        public static bool IsNullOrEmpty(AuthToken token)
        {
            return token == null || string.IsNullOrEmpty(token.Username);
        }

        public bool Equals(AuthToken other)
        {
            return other != null && Username == other.Username && Password == other.Password;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AuthToken);
        }

        public override int GetHashCode()
        {
            return ArgumentHelper.GetHashCode(Username, Password);
        }
    }
}
