using PluginCommon;

namespace Melretro.CoreServices.Helpers.Interfaces
{
    /// <summary>
    /// The dashboard user the current request runs for.
    /// </summary>
    public interface IAuthUserInfoProvider
    {
        User CurrentUser { get; }
    }
}
