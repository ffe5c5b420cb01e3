using PluginCommon;

namespace Melretro.CoreServices.Helpers.Interfaces
{
    /// <summary>
    /// Removes a registered product from the dashboard.
    /// </summary>
    public interface IProductCleanup
    {
        void Remove(Product product, bool notify = true);
    }
}
