/*
 * Presents the plugin's IPluginContract to host code as the IPlugin view. Each view member
 * forwards to the contract unchanged. Initialize reverses direction by giving the plugin a
 * contract that calls back into the host.
 */
using PluginCommon;
using PluginContract;
using System.AddIn.Pipeline;
using System.AddIn.Contract;

namespace PluginHostSideAdapter
{
    [HostAdapter]
    public class PluginContractToViewHostSideAdapter : PluginHVA.IPlugin
    {
        public PluginContractToViewHostSideAdapter(IPluginContract contract)
        {
            _contract = contract;
            // The ContractHandle holds a lifetime token on the contract, so the plugin side stays
            // alive while this adapter is reachable. The field is never read, but dropping it
            // would release that token.
            _handle = new ContractHandle(contract);
        }

        public string getWebUrl(string productId)
        {
            return _contract.getWebUrl(productId);
        }

        public string getRESTUrl(string productId)
        {
            return _contract.getRESTUrl(productId);
        }

        public void StartREST(string productId, string urlAuthority)
        {
            _contract.StartREST(productId, urlAuthority);
        }

        public void StopREST(string productId)
        {
            _contract.StopREST(productId);
        }

        public void ManageInstance(Product product, string status, Instance instance)
        {
            _contract.ManageInstance(product, status, instance);
        }

        public void ManageDatabase(Product product, string status, Database database)
        {
            _contract.ManageDatabase(product, status, database);
        }

        public void OnElevatedLocalTag(Product product, Tag newTag)
        {
            _contract.OnElevatedLocalTag(product, newTag);
        }

        public void OnMigration(Product product, MigrateProductResult result)
        {
            _contract.OnMigration(product, result);
        }

        public void DeleteUser(Product product, User user)
        {
            _contract.DeleteUser( product, user);
        }

        private IPluginContract _contract;
        private ContractHandle _handle;


        public void Initialize(PluginHVA.HostObject host)
        {
            // The host view is wrapped first because the contract's Initialize takes
            // IHostObjectContract, not the HostObject view.
            HostObjectViewToContractHostAdapter hv = new HostObjectViewToContractHostAdapter(host);
            _contract.Initialize(hv);
        }
    }
}
