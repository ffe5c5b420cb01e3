/*
 * System.AddIn base contract: a plugin receives its HostObject and starts, stops and reports
 * per-product REST and web URLs.
 */
using System.AddIn.Pipeline;

namespace PluginAddInView
{
    [AddInBase]
    public interface IPlugin
    {
        void Initialize(HostObject hostObj);
        string getWebUrl(string productId);
        string getRESTUrl(string productId);
        void StartREST(string productId,string urlAuthority);
        void StopREST(string productId);
    }
}
