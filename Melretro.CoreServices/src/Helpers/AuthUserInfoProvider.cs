/*
 * Exposes the current request's user, reading it from the context through
 * WebHelper.GetUserFromContext on every access.
 */
using Melretro.CoreServices.Helpers.Interfaces;
using PluginCommon;

namespace Melretro.CoreServices.Helpers
{
    public class AuthUserInfoProvider : IAuthUserInfoProvider
    {
        public User CurrentUser
        {
            get { return WebHelper.GetUserFromContext().User; }
        }
    }
}
