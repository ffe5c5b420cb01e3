/*
 * Exposes a host-side HostObject view to the plugin as an IHostObjectContract, so calls the plugin
 * makes back across the add-in pipeline reach the host. Every member passes its arguments to the
 * wrapped view unchanged and in the same order, and returns whatever the view returns. Nothing is
 * checked, converted or cached here. PluginContractToViewHostSideAdapter.Initialize creates one
 * instance and hands it to the plugin contract.
 */
using PluginCommon;
using PluginContract;
using PluginHVA;
using System.Security.Principal;
using System.AddIn.Pipeline;
using System.AddIn.Contract;

namespace PluginHostSideAdapter
{
    /// <summary>
    /// Deriving from ContractBase supplies the IContract plumbing the pipeline needs for an object
    /// passed across the boundary, such as lifetime tokens and QueryContract. The class itself adds
    /// only the IHostObjectContract forwarding.
    /// </summary>
    public class HostObjectViewToContractHostAdapter : ContractBase, PluginContract.IHostObjectContract
    {
        /// <summary>
        /// The view that every call is delegated to. It is set once in the constructor and never
        /// replaced. It is not null-checked, so a null view shows up as a NullReferenceException on
        /// the first forwarded call, not at construction.
        /// </summary>
        private PluginHVA.HostObject view;
        public HostObjectViewToContractHostAdapter(PluginHVA.HostObject view)
        {
            this.view = view;
        }

        /// <summary>
        /// The CreateInstanceResults object that the view builds is returned from this method as
        /// is, with no copying or post-processing at this layer.
        /// </summary>
        public CreateInstanceResults SynchronizeInstances(string productId, CreateInstances instances, IPrincipal principal)
        {
            return view.SynchronizeInstances(productId, instances, principal);
        }

        /// <summary>
        /// The product id and principal travel with each call, so the view decides per call which
        /// product and identity apply. This layer applies no authorization of its own.
        /// </summary>
        public void SynchronizeAlerts(string productId, Alerts alerts, IPrincipal principal)
        {
            view.SynchronizeAlerts(productId, alerts, principal);
        }

        public void SynchronizeSecurity(string productId, Configurations configurations, IPrincipal principal)
        {
            view.SynchronizeSecurity(productId, configurations, principal);
        }

        public Product GetProduct(string productId, System.Security.Principal.IPrincipal principal)
        {
            return view.GetProduct(productId, principal);
        }

        /// <summary>
        /// Turning a header into a principal is left entirely to the view. Whatever IPrincipal it
        /// yields, including null, is returned unchanged. That is the same kind of value every
        /// other member here takes as its last argument.
        /// </summary>
        public IPrincipal GetPrincipal(string header)
        {
            return view.GetPrincipal(header);
        }

        /// <summary>
        /// This forwards to the view's domain-aware variant. Because it is a separate contract
        /// member from GetPrincipal, the plugin chooses which resolution applies.
        /// </summary>
        public IPrincipal GetPrincipalWithDomain(string header)
        {
            return view.GetPrincipalWithDomain(header);
        }

        public PluginCommon.ConnectionCredentials GetConnectionCredentialsOfProductInstance(string productId, IPrincipal principal)
        {
            return view.GetConnectionCredentialsOfProductInstance(productId, principal);
        }

        public void CreateAlerts(string productId, Alerts alert, System.Security.Principal.IPrincipal principal)
        {
            view.CreateAlerts(productId, alert, principal);
        }

        public void UpdateAlerts(string productId, Alerts alert, System.Security.Principal.IPrincipal principal)
        {
            view.UpdateAlerts(productId, alert, principal);
        }

        public void DeleteAlerts(string productId, Alerts alert, System.Security.Principal.IPrincipal principal)
        {
            view.DeleteAlerts(productId, alert, principal);
        }

        public void CreateUpdateAlertsMetadata(AlertsMetadata metadata, IPrincipal principal)
        {
            view.CreateUpdateAlertsMetadata(metadata, principal);
        }

        /// <summary>
        /// These defaults take effect only when a call is compiled against this class's static
        /// type. Calls made through IHostObjectContract use whatever defaults that interface
        /// declares. With no arguments, productId 0 and two nulls reach the view. Unlike most
        /// members here, productId is an int.
        /// </summary>
        public Alerts GetFilteredAlerts(int productId = 0, string instance = null, System.Security.Principal.IPrincipal principal = null)
        {
            return view.GetFilteredAlerts(productId, instance, principal);
        }

        /// <summary>
        /// The five filter strings are passed by position. Because all of them are strings,
        /// reordering parameters here or in the view would silently swap filters without a compile
        /// error.
        /// </summary>
        public ProductInstances GetProductInstances(string name, string owner, string location, string op, string managed, System.Security.Principal.IPrincipal principal)
        {
            return view.GetProductInstances(name, owner, location, op, managed, principal);
        }

        public CreateInstanceResults CreateInstances(CreateInstances instance, IPrincipal principal)
        {
            return view.CreateInstances(instance, principal);
        }

        public ProductInstances RegisterProductInstances(string productid, RegisterProductInstances registerproductinstances, System.Security.Principal.IPrincipal principal)
        {
            return view.RegisterProductInstances(productid, registerproductinstances, principal);
        }

        public void UnregisterProductInstances(string productid, Instances instances, System.Security.Principal.IPrincipal principal)
        {
            view.UnregisterProductInstances(productid, instances, principal);
        }

        /// <summary>
        /// The permission id and the Instance are forwarded together with the product id.
        /// RevokeInstancePermissions below mirrors this exact argument order.
        /// </summary>
        public void AssignInstancePermissions(string productId, string permission_id, Instance instance, System.Security.Principal.IPrincipal principal)
        {
            view.AssignInstancePermissions(productId, permission_id, instance, principal);
        }

        public void RevokeInstancePermissions(string productId, string permission_id, Instance instance, System.Security.Principal.IPrincipal principal)
        {
            view.RevokeInstancePermissions(productId, permission_id, instance, principal);
        }

        /// <summary>
        /// This is the same positional filter forwarding as GetProductInstances, with an extra
        /// leading id. Seven arguments, six of them strings, must line up with the view's parameter
        /// order.
        /// </summary>
        public ProductDatabases GetProductDatabases(string id, string name, string owner, string location, string op, string managed, System.Security.Principal.IPrincipal principal)
        {
            return view.GetProductDatabases(id, name, owner, location, op, managed, principal);
        }

        public CreateDatabaseResults CreateDatabases(string productId, CreateDatabases databases, System.Security.Principal.IPrincipal principal)
        {
            return view.CreateDatabases(productId, databases, principal);
        }

        public ProductDatabases RegisterProductDatabases(string productId, RegisterProductDatabases registerproductdatabases, System.Security.Principal.IPrincipal principal)
        {
            return view.RegisterProductDatabases(productId, registerproductdatabases, principal);
        }

        /// <summary>
        /// This shares the CreateDatabases payload type with CreateDatabases but calls a different
        /// view member. Which path runs depends only on which contract method the plugin invokes.
        /// </summary>
        public CreateDatabaseResults AddDatabasesToProduct(string productId, CreateDatabases databases, System.Security.Principal.IPrincipal principal)
        {
            return view.AddDatabasesToProduct(productId, databases, principal);
        }

        public void AssignPermission(string productId, Permission permission, IPrincipal principal)
        {
            view.AssignPermission(productId, permission, principal);
        }

        /// <summary>
        /// Here the Permission object comes before permission_id, the reverse of the
        /// string-then-object order in RevokeInstancePermissions. The order must match the view's
        /// UpdatePermission signature.
        /// </summary>
        public void UpdatePermission(string productId, Permission permission, string permission_id, IPrincipal principal)
        {
            view.UpdatePermission(productId, permission, permission_id, principal);
        }

        public void RevokePermission(string productId, string permission_id, IPrincipal principal)
        {
            view.RevokePermission(productId, permission_id, principal);
        }

        public Roles GetRoles(IPrincipal principal)
        {
            return view.GetRoles(principal);
        }

        public Users GetUsers(IPrincipal principal)
        {
            return view.GetUsers(principal);
        }

        public User GetUserForName(string username, IPrincipal principal)
        {
            return view.GetUserForName(username, principal);
        }

        public User GetUser(string userid, IPrincipal principal)
        {
            return view.GetUser(userid, principal);
        }

        public User CreateUser(CreateUser user, IPrincipal principal)
        {
            return view.CreateUser(user, principal);
        }

        public void DeleteUser(string userid, IPrincipal principal)
        {
            view.DeleteUser(userid, principal);
        }

        public void DeleteUsers(IntIds userids, IPrincipal principal)
        {
            view.DeleteUsers(userids, principal);
        }
      
        /// <summary>
        /// Six strings are forwarded by position, and isactive travels as a string rather than a
        /// bool. Since every one is a string, the compiler would not catch a swapped order against
        /// the view.
        /// </summary>
        public void UpdateUser(string userid, string newname, string isactive, string email, string sid, string displayname, IPrincipal principal)
        {
            view.UpdateUser(userid, newname, isactive, email, sid, displayname, principal);
        }

        /// <summary>
        /// The EditUser payload comes before the user id, which is the opposite of UpdateUser's
        /// leading userid.
        /// </summary>
        public void EditUser(EditUser user, string userid, IPrincipal principal)
        {
            view.EditUser(user, userid, principal);
        }

        public DashboardWidgets GetWidgets(System.Security.Principal.IPrincipal principal)
        {
            return view.GetWidgets(principal);
        }

        public DashboardWidget GetWidget(string widgetid, System.Security.Principal.IPrincipal principal)
        {
            return view.GetWidget(widgetid, principal);
        }

        /// <summary>
        /// The product id scopes the added widgets. The view's DashboardWidgets result is returned
        /// directly.
        /// </summary>
        public DashboardWidgets AddWidgets(string productID, Widgets widgets, System.Security.Principal.IPrincipal principal)
        {
            return view.AddWidgets(productID, widgets, principal);
        }

        public Widget UpdateWidgetConfiguration(string productID, string widgetID, UpdateWidget widget, System.Security.Principal.IPrincipal principal)
        {
            return view.UpdateWidgetConfiguration(productID, widgetID, widget, principal);
        }

         /// <summary>
         /// The CreateLicense request goes in and the view's License comes back, with no mapping
         /// between the two types at this layer.
         /// </summary>
         public License SynchronizeLicense(string productId, CreateLicense license, System.Security.Principal.IPrincipal principal)
        {
            return view.SynchronizeLicense(productId, license, principal);
        }

         public Tags CreateTags(string productId, CreateTags tags, IPrincipal principal)
        {
            return view.CreateTags(productId, tags, principal);
        }

         public void DeleteTags(string productId, Tags tags, IPrincipal principal)
        {
            view.DeleteTags(productId, tags, principal);   
        }

         /// <summary>
         /// Nothing is returned, so any failure in adding tag resources reaches the caller only as
         /// an exception thrown by the view.
         /// </summary>
         public void AddTagResources(string productId, TagResourcesList resourceList, IPrincipal principal)
        {

            view.AddTagResources(productId, resourceList, principal);   
        }

         public void DeleteTagResources(string productId, TagResourcesList resourceList, IPrincipal principal)
        {

            view.DeleteTagResources(productId, resourceList, principal);   
        }

         public Tags GetTags(string productId, IPrincipal principal)
        {
            return view.GetTags(productId, principal);
        }

        public Tag GetTag(string productId, string tagID, System.Security.Principal.IPrincipal principal)
        {
            return view.GetTag(productId, tagID, principal);
        }

        /// <summary>
        /// Tag lookups by id return the same ProductDatabases and ProductInstances types as the
        /// unfiltered queries above. Only the view decides how a tag narrows them.
        /// </summary>
        public ProductDatabases GetTagDatabases(string productId, string tagId, System.Security.Principal.IPrincipal principal)
        {
            return view.GetTagDatabases(productId, tagId, principal);
        }

        public ProductInstances GetTagInstances(string productId, string tagId, System.Security.Principal.IPrincipal principal)
        {
            return view.GetTagInstances(productId, tagId, principal);
        }
    }
}
