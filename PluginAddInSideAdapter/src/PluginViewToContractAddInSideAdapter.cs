/*
 * Exposes an add-in's IPluginV3 view to the host as an IPluginContract, forwarding each contract
 * call to the view unchanged. In the other direction, Initialize wraps the host's contract in a
 * HostObjectContractToViewAddInAdapter, so the add-in only ever sees view types.
 */
using System.AddIn.Pipeline;
using System.AddIn;

using PluginAddInView;
using PluginContract;
using PluginCommon;

using System.Security.Principal;

namespace PluginAddInSideAdapter
{
    /// <summary>
    /// The AddInAdapter attribute lets the System.AddIn pipeline discover this type. ContractBase
    /// supplies the IContract plumbing, such as lifetime tokens.
    /// </summary>
    [AddInAdapter]
    public class PluginViewToContractAddInSideAdapter : System.AddIn.Pipeline.ContractBase, PluginContract.IPluginContract
    {
        /// <summary>
        /// The add-in's view, supplied when the pipeline builds this adapter and never replaced.
        /// </summary>
        PluginAddInView.IPluginV3 _view;

        public PluginViewToContractAddInSideAdapter(PluginAddInView.IPluginV3 view)
        {
            this._view = view;
        }

        /// <summary>
        /// getWebUrl, getRESTUrl, StartREST and StopREST are virtual, unlike the rest, so a
        /// subclass can change them.
        /// </summary>
        public virtual string getWebUrl(string productId)
        {
            return _view.getWebUrl(productId);
        }

        public virtual string getRESTUrl(string productId)
        {
            return _view.getRESTUrl(productId);
        }

        public virtual void StartREST(string productId, string urlAuthority)
        {
            _view.StartREST(productId, urlAuthority);
        }

        public virtual void StopREST(string productId)
        {
            _view.StopREST(productId);
        }

        public void Initialize(PluginContract.IHostObjectContract
            hostObj)
        {
            // Each call builds a fresh wrapper, so calling Initialize twice hands the view a
            // second adapter with its own handle on the host contract.
            _view.Initialize(new HostObjectContractToViewAddInAdapter(hostObj));
        }

        public void ManageInstance(PluginCommon.Product product, string status, PluginCommon.Instance instance)
        {
            _view.ManageInstance(product, status, instance);
        }

        public void ManageDatabase(PluginCommon.Product product, string status, PluginCommon.Database database)
        {
            _view.ManageDatabase(product, status, database);
        }

        public void OnElevatedLocalTag(PluginCommon.Product product, PluginCommon.Tag newTag)
        {
            _view.OnElevatedLocalTag(product, newTag);
        }

        public void OnMigration(PluginCommon.Product product, PluginCommon.MigrateProductResult result)
        {
            _view.OnMigration(product, result);
        }

        public void DeleteUser(PluginCommon.Product product, PluginCommon.User user)
        {
            _view.DeleteUser(product, user);
        }

    }

}
