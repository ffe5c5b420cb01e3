using System;
using System.AddIn.Hosting;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Melretro.CoreServices.Bus;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Helpers;
using PluginCommon;
using PluginHVA;
using TracerX;

namespace Melretro.CoreServices
{
    /// <summary>
    /// Process-wide owner of the activated plug-ins. Every lookup matches a plug-in's add-in token
    /// name and version against a product's name and version, and it acts on the first match only.
    /// </summary>
    public sealed class Productplugins
    {
        private static readonly Logger LogX = Logger.GetLogger("CoreServices");
        /// <summary>
        /// Volatile combined with the lock gives double-checked locking, so a thread that sees a
        /// non-null instance also sees a fully constructed object.
        /// </summary>
        private static volatile Productplugins instance = null;
        private static readonly object syncRoot = new object();
        private BusService _service;
        private DashboardService _dashboard;
        private Collection<IPlugin> _activatedPlugins = new Collection<IPlugin>();

        Productplugins(BusService service, DashboardService dashboard)
        {
            _service = service;
            _dashboard = dashboard;
        }

        public static Productplugins Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            // These are created once with the singleton, so every AutomationHost
                            // handed to a plug-in shares this bus and dashboard service.
                            BusService service = new BusService();
                            DashboardService dashboard = new DashboardService();
                            instance = new Productplugins(service, dashboard);
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Find all AddIns
        /// </summary>
        /// <param name="addInRoot"></param>
        /// <returns></returns>
        public Collection<AddInToken> FindAllAddIns(string addInRoot)
        {
            // Rebuild and Update warnings are only logged. Discovery continues with whatever
            // FindAddIns returns.
            string[] rebuildWarnings =
              AddInStore.Rebuild(addInRoot);
            foreach (string warning in rebuildWarnings)
            {
                LogX.Info("AddIn RebuildWarning" + warning);
            }
            string[] updateWarnings =
              AddInStore.Update(addInRoot);
            foreach (string warning in updateWarnings)
            {
                LogX.Info("AddIn UpdateWarning" + warning);
            }

            // Only add-ins exposing the IPlugin contract are returned.
            Collection<AddInToken> tokens = AddInStore.FindAddIns(typeof(IPlugin), addInRoot);
            LogX.InfoFormat("Tokens Count= {0}", tokens.Count);
            return tokens;
        }

        void ActivateTokens(Collection<AddInToken> tokens)
        {
            // This runs before the loop so the copy is in place before any token is activated.
            DirectoryOperations.copyPluginCommonToAddInFolders();
            foreach (AddInToken token in tokens)
            {
                try
                {
                    Products products = RepositoryHelper.GetIntancesOfProduct(token.Name, token.Version);
                    // Add-ins with no product instances for their name and version are skipped and
                    // never activated.
                    if (products.Count == 0) continue;
                    IPlugin plugin = token.Activate<IPlugin>(AddInSecurityLevel.Host);
                    // The plug-in is added before Initialize. A plug-in whose Initialize or
                    // StartREST throws stays in the list and is still found by the lookups below.
                    _activatedPlugins.Add(plugin);
                    AutomationHost hostObject = new AutomationHost(_service, _dashboard);
                    plugin.Initialize(hostObject);
                    
                    foreach (Product product in products)
                    {
                        // The version check repeats here, so only instances of exactly this token
                        // version get an endpoint. One plug-in can serve several product ids.
                        if (product.Version == token.Version)
                        {
                            LogX.InfoFormat("Product URL:{0}", product.RestURL);
                            plugin.StartREST(Convert.ToString(product.Id), Constants.ProductBaseUrl + product.RestURL);
                            LogX.InfoFormat("Product Has been started on {0}", Constants.ProductBaseUrl + product.RestURL);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are caught per token so one failing add-in does not stop the rest.
                    // The full exception goes only to debug output.
                    LogX.WarnFormat("Failed to start addin for product: {0}  Version : {1} with exception : {2}", token.Name, token.Version, ex.Message);
                    LogX.Debug(ex);
                }
            }

        }

        void ActivateTokens(Collection<AddInToken> tokens, Product installedProduct)
        {
            DirectoryOperations.copyPluginCommonToAddInFolders();
            //if the add in is previously activated 
            //then update the location.
            foreach (IPlugin item in _activatedPlugins)
            {

                // An add-in already running for this name and version is reused. It gets an extra
                // endpoint for the new product id and nothing new is activated.
                AddInController pluginController = AddInController.GetAddInController(item);
                if (pluginController.Token.Name == installedProduct.Name && pluginController.Token.Version == installedProduct.Version)
                {
                    item.StartREST(Convert.ToString(installedProduct.Id), Constants.ProductBaseUrl + installedProduct.RestURL);
                    return;

                }
            }

            //Didnt find in the list of already started products hence need to start again
            foreach (AddInToken token in tokens)
            {

                // There is no try/catch here, so a failed activation propagates to the caller.
                // Tokens that do not match the installed product are skipped and never activated.
                if (token.Name != installedProduct.Name || token.Version != installedProduct.Version) continue;
                IPlugin plugin = token.Activate<IPlugin>(AddInSecurityLevel.Host);
                _activatedPlugins.Add(plugin);

                AutomationHost hostObject = new AutomationHost(_service, _dashboard);
                plugin.Initialize(hostObject);
                plugin.StartREST(Convert.ToString(installedProduct.Id), Constants.ProductBaseUrl + installedProduct.RestURL);
                LogX.InfoFormat("Product Has been started on {0}", Constants.ProductBaseUrl + installedProduct.RestURL);
                return;
            }
        }
        /// <summary>
        /// This method will search for the correct product by checking the controller token name and version.
        /// After finding the correct product web services are stopped on the productId.
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="tokenName"></param>
        /// <param name="tokenVersion"></param>
        public void StopProductWebServices(string productId,string tokenName, string tokenVersion)
        {
            foreach (IPlugin item in _activatedPlugins)
            {

                AddInController pluginController = AddInController.GetAddInController(item);
                if (pluginController.Token.Name == tokenName && pluginController.Token.Version == tokenVersion)
                {
                    // This stops only this product id's endpoint. The add-in stays activated and
                    // listed.
                    item.StopREST(productId);
                    break;
                }
            }
        }
        /// <summary>
        /// This will deactivate the web services and their associated add-ins
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="tokenName"></param>
        /// <param name="tokenVersion"></param>
        public void DeactivateToken(string productId,string tokenName, string tokenVersion)
        {
            IPlugin removePlugin = null;
            foreach (IPlugin item in _activatedPlugins)
            {

                AddInController pluginController = AddInController.GetAddInController(item);
                if (pluginController.Token.Name == tokenName && pluginController.Token.Version == tokenVersion)
                {
                    item.StopREST(productId);
                    // Shutdown ends the add-in itself, even if it still serves other product ids
                    // started through it.
                    pluginController.Shutdown();
                    removePlugin = item;
                    break;
                }
            }
            // The removal happens after the loop because a Collection cannot change while it is
            // being enumerated. With no match, removePlugin stays null and nothing is removed.
            _activatedPlugins.Remove(removePlugin);
        }

        /// <summary>
        /// This method will search for the correct product by checking the controller token name and version.
        /// An error is logged when no matching add-in is found.
        /// </summary>
        /// <param name="tokenName"></param>
        /// <param name="tokenVersion"></param>
        /// <param name="location"></param>
        /// <param name="user"></param>
        /// <param name="password"></param>
        public void updateSetLocation(string tokenName, string tokenVersion, string location, string user, string password)
        {
            foreach (IPlugin item in _activatedPlugins)
            {

                AddInController pluginController = AddInController.GetAddInController(item);
                if (pluginController.Token.Name == tokenName && pluginController.Token.Version == tokenVersion)
                {
                    return;
                }
            }
            LogX.ErrorFormat("Unable to find AddIn for Product:{0}, Version :{1}", tokenName, tokenVersion);
        }

        /// <summary>
        /// This method will start the entire add-ins and then
        /// activates them and start their associated web services.
        /// </summary>
        public void StartAddIns()
        {
            // Each call rebuilds and rescans the add-in store in the ProductPlugins folder under
            // the application base directory, and the single-product overload does the same.
            string[] pathComponents = {AppDomain.CurrentDomain.BaseDirectory, "ProductPlugins"};
            string addInRoot = Path.Combine(pathComponents);

            LogX.InfoFormat("AddIn Root = {0}", addInRoot);
            Collection<AddInToken> tokens = FindAllAddIns(addInRoot);
            ActivateTokens(tokens);

        }
        /// <summary>
        /// This method will start only a single add-in and start its associated web services.
        /// </summary>
        public void StartAddIns(Product product)
        {
            string[] pathComponents = { AppDomain.CurrentDomain.BaseDirectory, "ProductPlugins" };
            string addInRoot = Path.Combine(pathComponents);

            LogX.InfoFormat("AddIn Root = {0}", addInRoot);
            Collection<AddInToken> tokens = FindAllAddIns(addInRoot);
            ActivateTokens(tokens,product);

        }

        /// <summary>
        /// This method will find the correct add-in
        /// by checking the token name and version.
        /// Once the correct product has been found
        /// the information about the instance will be updated
        /// to the plugin.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="instance"></param>
        /// <param name="status"></param>

        public void UpdateInstanceStatus(Product product, Instance instance, InstanceStatus status)
        {
            // With no matching plug-in the event is dropped without logging. The same holds for
            // the forwarding methods below.
            foreach (IPlugin item in _activatedPlugins)
            {
                AddInController pluginController = AddInController.GetAddInController(item);
                if (pluginController.Token.Name == product.Name && pluginController.Token.Version == product.Version)
                {
                    // The status is sent as its enum member name. Enum.GetName returns null for a
                    // value that is not a defined member.
                    item.ManageInstance(product, (Enum.GetName(typeof(InstanceStatus), status)), instance);
                    return;
                }
            }

        }

        public void OnElevatedLocalTag(Product product, Tag newTag)
        {
            foreach (IPlugin item in _activatedPlugins)
            {
                AddInController pluginController = AddInController.GetAddInController(item);
                if (pluginController.Token.Name == product.Name && pluginController.Token.Version == product.Version)
                {
                    item.OnElevatedLocalTag(product, newTag);
                    return;
                }
            }
        }

        public void DeleteUser(Product product, User user)
        {
            foreach (IPlugin item in _activatedPlugins)
            {
                AddInController pluginController = AddInController.GetAddInController(item);
                if (pluginController.Token.Name == product.Name && pluginController.Token.Version == product.Version)
                {
                    item.DeleteUser(product, user);
                    return;
                }
            }
        }
        /// <summary>
        /// Passes the migration result to the add-in
        /// that matches the product name and version.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="res"></param>
        public void UpdateProductWithMigrationDetails(Product product, MigrateProductResult res)
        {
            foreach (IPlugin item in _activatedPlugins)
            {
                AddInController pluginController = AddInController.GetAddInController(item);
                if (pluginController.Token.Name == product.Name && pluginController.Token.Version == product.Version)
                {
                    item.OnMigration(product, res);
                    return;
                }
            }
        }
    }
}
