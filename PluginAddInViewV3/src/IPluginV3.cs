using PluginCommon;
using System.AddIn.Pipeline;

namespace PluginAddInView
{
    /// <summary>
    /// Add-in view V3: the V2 view plus the host's user-deletion notice, which PluginAddInSideAdapter's adapter forwards.
    /// </summary>
    [AddInBase]
    public interface IPluginV3 : IPluginV2
    {
        void DeleteUser(Product product, User user);
    }
}
