/*
 * Bridges an add-in built against the IPluginV2 view to a host that calls it through
 * IPluginContract, using the System.AddIn pipeline. Host calls arrive on the contract-side
 * adapter, which hands them to the wrapped view with the same arguments. When the host calls
 * Initialize, the host object contract it passes is wrapped in
 * HostObjectContractToViewAddInAdapter. That wrapper gives the add-in a HostObject view whose
 * overrides relay each call back to the contract and return its result unchanged. The shown code
 * creates that wrapper only inside Initialize, so the add-in has no host-side view to call until
 * Initialize has run.
 */
using System;
using System.Security.Principal;
using System.AddIn.Pipeline;
using System.AddIn.Contract;

using PluginAddInView;
using PluginContract;
using PluginCommon;


namespace PluginV2ViewToV3ContractAddInSideAdapter
{
    [AddInAdapter]
    public partial class PluginV2ViewToV3ContractAddInSideAdapter : ContractBase, IPluginContract
    {
        /// <summary>
        /// The add-in view that every forwarded call goes to, set once by the constructor. There is
        /// no null check, so a null view surfaces only as a NullReferenceException on the first
        /// forwarded call.
        /// </summary>
        IPluginV2 _view;

        /// <summary>
        /// The pipeline finds this type through the AddInAdapter attribute and activates it with
        /// the view it built from the add-in.
        /// </summary>
        public PluginV2ViewToV3ContractAddInSideAdapter(IPluginV2 view)
        {
            _view = view;
        }

        /// <summary>
        /// Virtual, so a subclass can change how URLs are produced; here the view's string, null
        /// included, goes back to the host as is.
        /// </summary>
        public virtual String getWebUrl(string productId) { return _view.getWebUrl(productId); }

        public virtual String getRESTUrl(string productId) { return _view.getRESTUrl(productId); }

        /// <summary>
        /// Both the product id and the URL authority go to the view untouched; this adapter does
        /// not parse or check the authority.
        /// </summary>
        public virtual void StartREST(string productId, string urlAuthority) { _view.StartREST(productId, urlAuthority); }

        public virtual void StopREST(string productId) { _view.StopREST(productId); }

        /// <summary>
        /// Each call builds a new wrapper with its own ContractHandle, so a second Initialize hands
        /// the view a second, separate host adapter over the same contract.
        /// </summary>
        public void Initialize(IHostObjectContract hostObj)
        {
            _view.Initialize(new HostObjectContractToViewAddInAdapter(hostObj));
        }

        /// <summary>
        /// The status string is passed through without checking, so the view alone decides which
        /// status values it accepts.
        /// </summary>
        public void ManageInstance(Product product, String status, Instance instance)
        {
            _view.ManageInstance(product, status, instance);
        }

        public void ManageDatabase(Product product, String status, Database database)
        {
            _view.ManageDatabase(product, status, database);
        }

        /// <summary>
        /// Forwards the newly elevated tag for the given product to the view.
        /// </summary>
        public void OnElevatedLocalTag(Product product, Tag newTag)
        {
            _view.OnElevatedLocalTag(product, newTag);
        }

        /// <summary>
        /// Forwards the migration result so the view can act on the outcome for that product.
        /// </summary>
        public void OnMigration(Product product, MigrateProductResult result)
        {
            _view.OnMigration(product, result);
        }

        public void DeleteUser(Product product, User user)
        {
        }
    }

    /// <summary>
    /// Presents the host's IHostObjectContract to the add-in as a HostObject. Each override passes
    /// its arguments to the contract method of the same name and returns that method's result, so
    /// behaviour and exceptions come from the host side.
    /// </summary>
    public class HostObjectContractToViewAddInAdapter : HostObject
    {
        IHostObjectContract contract;
        /// <summary>
        /// Held only to keep the contract alive; it is not read anywhere else in this class.
        /// </summary>
        ContractHandle handle;

        public HostObjectContractToViewAddInAdapter(IHostObjectContract contract)
            : base()
        {
            this.contract = contract;
            // Creating a ContractHandle acquires a lifetime token on the contract, which keeps the
            // host's contract from being released while this adapter is still reachable from the
            // add-in.
            this.handle = new ContractHandle(contract);
        }

        /// <summary>
        /// The host does the synchronizing; the per-instance results it returns reach the add-in
        /// unchanged.
        /// </summary>
        public override CreateInstanceResults SynchronizeInstances(string productId, CreateInstances instances, IPrincipal principal)
        {
            return contract.SynchronizeInstances(productId, instances, principal);
        }

        public override void SynchronizeAlerts(string productId, Alerts alerts, IPrincipal principal)
        {
            contract.SynchronizeAlerts(productId, alerts, principal);
        }

        public override void SynchronizeSecurity(string productId, Configurations configurations, IPrincipal principal)
        {
            contract.SynchronizeSecurity(productId, configurations, principal);
        }

        /// <summary>
        /// Turns a request header into a principal on the host side; the add-in then passes that
        /// principal into the other calls on this class.
        /// </summary>
        public override IPrincipal GetPrincipal(string header)
        {
            return contract.GetPrincipal(header);
        }

        public override ConnectionCredentials GetConnectionCredentialsOfProductInstance(string instanceId, IPrincipal principal)
        {
            return contract.GetConnectionCredentialsOfProductInstance(instanceId, principal);
        }

        public override Product GetProduct(string productId, IPrincipal principal)
        {
            return contract.GetProduct(productId, principal);
        }

        public override void CreateAlerts(string productId, Alerts alert, IPrincipal principal)
        {
            contract.CreateAlerts(productId, alert, principal);
        }

        public override void UpdateAlerts(string productId, Alerts alert, IPrincipal principal)
        {
            contract.UpdateAlerts(productId, alert, principal);
        }

        public override void DeleteAlerts(string productId, Alerts alert, IPrincipal principal)
        {
            contract.DeleteAlerts(productId, alert, principal);
        }

        public override void CreateUpdateAlertsMetadata(AlertsMetadata metadata, IPrincipal principal)
        {
            contract.CreateUpdateAlertsMetadata(metadata, principal);
        }

        /// <summary>
        /// Defaults on an override are taken from the static type at the call site, so an add-in
        /// calling through HostObject gets HostObject's defaults, not the ones written here.
        /// productId is an int here, unlike the string ids elsewhere, and passes to the contract as
        /// an int.
        /// </summary>
        public override Alerts GetFilteredAlerts(int productId = 0, string instance = null, IPrincipal principal = null)
        {
            return contract.GetFilteredAlerts(productId, instance, principal);
        }

        /// <summary>
        /// Returns the Tags the host reports as created, which may differ from the requested
        /// CreateTags input.
        /// </summary>
        public override Tags CreateTags(string productId, CreateTags tags, IPrincipal principal)
        {
            return contract.CreateTags(productId, tags, principal);
        }

        public override void DeleteTagResources(string productId, TagResourcesList resourceList, IPrincipal principal)
        {
            contract.DeleteTagResources(productId, resourceList, principal);
        }

        public override void DeleteTags(string productId, Tags tags, IPrincipal principal)
        {
            contract.DeleteTags(productId, tags, principal);
        }

        public override void AddTagResources(string productId, TagResourcesList resourceList, IPrincipal principal)
        {
            contract.AddTagResources(productId, resourceList, principal);
        }

        public override Tag GetTag(string productId, string tagID, IPrincipal principal)
        {
            return contract.GetTag(productId, tagID, principal);
        }

        public override ProductDatabases GetTagDatabases(string productId, string tagId, IPrincipal principal)
        {
            return contract.GetTagDatabases(productId, tagId, principal);
        }

        public override ProductInstances GetTagInstances(string productId, string tagId, IPrincipal principal)
        {
            return contract.GetTagInstances(productId, tagId, principal);
        }

        public override Tags GetTags(string productId, IPrincipal principal)
        {
            return contract.GetTags(productId, principal);
        }

        /// <summary>
        /// All five filters are plain strings passed through unchanged; how op and managed are
        /// interpreted is up to the host.
        /// </summary>
        public override ProductInstances GetProductInstances(string name, string owner, string location, string op, string managed, IPrincipal principal)
        {
            return contract.GetProductInstances(name, owner, location, op, managed, principal);
        }
        
        public override CreateInstanceResults CreateInstances(CreateInstances instance, IPrincipal principal)
        {
            return contract.CreateInstances(instance, principal);
        }


        /// <summary>
        /// The PluginCommon prefix names the request type explicitly; the host's ProductInstances
        /// result is returned as is.
        /// </summary>
        public override ProductInstances RegisterProductInstances(String productid, PluginCommon.RegisterProductInstances registerproductinstances, IPrincipal principal)
        {
            return contract.RegisterProductInstances(productid, registerproductinstances, principal);
        }

        public override void UnregisterProductInstances(String productid, PluginCommon.Instances instances, IPrincipal principal)
        {
            contract.UnregisterProductInstances(productid, instances, principal);
        }

        /// <summary>
        /// The permission id and the instance together identify what the host revokes; no lookup
        /// happens here.
        /// </summary>
        public override void RevokeInstancePermissions(String productId, String permission_id, Instance instance, IPrincipal principal)
        {
            contract.RevokeInstancePermissions(productId, permission_id, instance, principal);
        }

        /// <summary>
        /// Returns the host's per-database results for the databases added to the product.
        /// </summary>
        public override CreateDatabaseResults AddDatabasesToProduct(String productId, CreateDatabases databases, IPrincipal principal)
        {
            return contract.AddDatabasesToProduct(productId, databases, principal);
        }

        public override CreateDatabaseResults CreateDatabases(string productId, CreateDatabases databases, IPrincipal principal)
        {
            return contract.CreateDatabases(productId, databases, principal);
        }

        /// <summary>
        /// Like GetProductInstances, but with a leading id argument passed ahead of the string
        /// filters.
        /// </summary>
        public override ProductDatabases GetProductDatabases(String id, string name, string owner, string location, string op, string managed, IPrincipal principal)
        {
            return contract.GetProductDatabases(id, name, owner, location, op, managed, principal);
        }

        /// <summary>
        /// Mirrors RevokeInstancePermissions with the same argument order, so callers can pair
        /// assign and revoke by the same permission id and instance.
        /// </summary>
        public override void AssignInstancePermissions(String productId, String permission_id, Instance instance, IPrincipal principal)
        {
            contract.AssignInstancePermissions(productId, permission_id, instance, principal);
        }

        public override ProductDatabases RegisterProductDatabases(string productId, RegisterProductDatabases registerproductdatabases, IPrincipal principal)
        {
            return contract.RegisterProductDatabases(productId, registerproductdatabases, principal);
        }

        public override void AssignPermission(String productId, Permission permission, IPrincipal principal)
        {
            contract.AssignPermission(productId, permission, principal);
        }

        /// <summary>
        /// The Permission body and its id travel separately; the host uses the id to pick which
        /// permission to update.
        /// </summary>
        public override void UpdatePermission(String productId, Permission permission, String permission_id, IPrincipal principal)
        {
            contract.UpdatePermission(productId, permission, permission_id, principal);
        }

        public override void RevokePermission(String productId, String permission_id, IPrincipal principal)
        {
            contract.RevokePermission(productId, permission_id, principal);
        }

        public override Roles GetRoles(IPrincipal principal)
        {
            return contract.GetRoles(principal);
        }

        public override Users GetUsers(IPrincipal principal)
        {
            return contract.GetUsers(principal);
        }

        /// <summary>
        /// Looks a user up by name rather than by the id used in GetUser.
        /// </summary>
        public override User GetUserForName(String username, IPrincipal principal)
        {
            return contract.GetUserForName(username, principal);
        }

        public override User GetUser(string userid, IPrincipal principal)
        {
            return contract.GetUser(userid, principal);
        }

        public override User CreateUser(PluginCommon.CreateUser user, IPrincipal principal)
        {
            return contract.CreateUser(user, principal);
        }

        /// <summary>
        /// Removes one user by its string id; DeleteUsers below takes a batch of ids as IntIds.
        /// </summary>
        public override void DeleteUser(String userid, IPrincipal principal)
        {
            contract.DeleteUser(userid, principal);
        }

        public override void DeleteUsers(IntIds userids, IPrincipal principal)
        {
            contract.DeleteUsers(userids, principal);
        }

        /// <summary>
        /// Every field, isactive included, is a string here, so any conversion or validation
        /// happens on the host side.
        /// </summary>
        public override void UpdateUser(string userid, string newname, string isactive, string email, string sid, string displayname, IPrincipal principal)
        {
            contract.UpdateUser(userid, newname, isactive, email, sid, displayname, principal);
        }

        /// <summary>
        /// Takes the edit payload first and the user id second, the reverse of the order used by
        /// UpdateUser.
        /// </summary>
        public override void EditUser(EditUser user, String userid, IPrincipal principal)
        {
            contract.EditUser(user, userid, principal);
        }
        
        /// <summary>
        /// A header-to-principal variant that resolves the principal together with its domain on
        /// the host side.
        /// </summary>
        public override IPrincipal GetPrincipalWithDomain(string header)
        {
            return contract.GetPrincipalWithDomain(header);
        }

        public override DashboardWidgets GetWidgets(IPrincipal principal)
        {
            return contract.GetWidgets(principal);
        }
        public override DashboardWidget GetWidget(string widgetid, IPrincipal principal)
        {
            return contract.GetWidget(widgetid, principal);
        }
        /// <summary>
        /// Adds the given widgets for the product and returns the host's resulting set of dashboard
        /// widgets.
        /// </summary>
        public override DashboardWidgets AddWidgets(string productID, Widgets widgets, IPrincipal principal)
        {
            return contract.AddWidgets(productID, widgets, principal);
        }
        /// <summary>
        /// Returns the Widget as the host stores it after applying the update.
        /// </summary>
        public override Widget UpdateWidgetConfiguration(string productID, string widgetID, UpdateWidget widget, IPrincipal principal)
        {
            return contract.UpdateWidgetConfiguration(productID, widgetID, widget, principal);
        }

        /// <summary>
        /// Sends the license request to the host and returns the License it hands back.
        /// </summary>
        public override License SynchronizeLicense(string productId, CreateLicense license, IPrincipal principal)
        {
            return contract.SynchronizeLicense(productId, license, principal);
        }
    }

}
