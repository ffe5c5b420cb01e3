using PluginCommon;
using System.AddIn.Contract;
using System.AddIn.Pipeline;

namespace PluginContract
{
    /// <summary>
    /// The plugin as it crosses the add-in boundary: the add-in-side adapters (PluginV2ViewToV3ContractAddInSideAdapter, PluginAddInSideAdapter) implement it over
    /// their add-in view and the host-side adapter (PluginHostSideAdapter) turns it back into the host view PluginHVA.IPlugin.
    /// </summary>
    [AddInContract]
    public interface IPluginContract : IContract
    {
        void Initialize(IHostObjectContract hostObj);
        string getWebUrl(string productId);
        string getRESTUrl(string productId);
        void StartREST(string productId, string urlAuthority);
        void StopREST(string productId);
        void ManageInstance(Product product, string status, Instance instance);
        void ManageDatabase(Product product, string status, Database database);
        void OnElevatedLocalTag(Product product, Tag newTag);
        void OnMigration(Product product, MigrateProductResult result);
        void DeleteUser(Product product, User user);
    }
}
