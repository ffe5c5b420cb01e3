/*
 * Declares the add-in side of a System.AddIn pipeline contract. IPluginV2 is the view a plugin
 * implements, and HostObject is the abstract surface the plugin receives through Initialize to
 * call back into the host. The other IPluginV2 members take product ids or Product objects to
 * return URLs and to receive instance, database, tag and migration notifications. Every HostObject
 * method except the two principal lookups takes an IPrincipal, so one principal is carried through
 * each host call.
 */
using PluginCommon;
using System.AddIn.Pipeline;
using System.Security.Principal;
using System.Security;
using System;


namespace PluginAddInView
{
    /// <summary>
    /// AddInBase marks this interface as the add-in view that System.AddIn discovery scans for, so
    /// an add-in has to implement this exact type to be found.
    /// </summary>
    [AddInBase()]
    public interface IPluginV2
    {
        /// <summary>
        /// No other member supplies a HostObject, so an implementation must keep this reference to
        /// reach any host operation later.
        /// </summary>
        void Initialize(HostObject hostObj);
        
        #region site url
        String getWebUrl(String productId);

        String getRESTUrl(String productId);

        #endregion

        #region integration with server
        /// <summary>
        /// Only StartREST receives the URL authority, and StopREST gets just the product id, so an
        /// implementation has to keep what it needs until the stop call.
        /// </summary>
        void StartREST(String productId, String urlAuthority);
        void StopREST(String productId);

        /// <summary>
        /// These members receive a whole Product rather than an id. The status in ManageInstance
        /// and ManageDatabase is a plain string, so the type does not limit its values.
        /// </summary>
        void ManageInstance(Product product, String status, Instance instance);
        void ManageDatabase(Product product, String status, Database database);
        void OnElevatedLocalTag(Product product, Tag newTag);
        void OnMigration(Product product, MigrateProductResult result);
        #endregion integration with server
    }

    /// <summary>
    /// Abstract, so the implementation comes from outside this file. Product ids are strings
    /// throughout, except in GetFilteredAlerts.
    /// </summary>
    public abstract class HostObject
    {
        #region "instances"
        public abstract CreateInstanceResults SynchronizeInstances(String productId, CreateInstances instances, IPrincipal principal);
        public abstract void SynchronizeSecurity(String productId, Configurations configurations, IPrincipal principal);

        #endregion

        #region "alerting"
        public abstract void SynchronizeAlerts(String productId, Alerts alerts, IPrincipal principal);
        #endregion

        /// <summary>
        /// These two methods turn a header string into an IPrincipal, and they are the only way
        /// shown here to get the principal the other methods expect.
        /// </summary>
        public abstract IPrincipal GetPrincipal(String header);
        public abstract IPrincipal GetPrincipalWithDomain(String header);
        
        #region Products
        public abstract Product GetProduct(String productId, IPrincipal principal);
        public abstract ConnectionCredentials GetConnectionCredentialsOfProductInstance(String productId, IPrincipal principal);
        #endregion

        #region "alerts interface"
        public abstract void CreateAlerts(String productId, Alerts alert, IPrincipal principal);
        public abstract void UpdateAlerts(String productId, Alerts alert, IPrincipal principal);
        public abstract void DeleteAlerts(String productId, Alerts alert, IPrincipal principal);
        public abstract void CreateUpdateAlertsMetadata(AlertsMetadata metadata, IPrincipal principal);
        /// <summary>
        /// Default parameter values are compiled into each caller, so a call with no arguments
        /// passes productId 0, instance null and principal null. This is the only method that takes
        /// the product id as an int.
        /// </summary>
        public abstract Alerts GetFilteredAlerts(int productId = 0, string instance = null, IPrincipal principal = null);
        #endregion

        #region "instances interface"
        /// <summary>
        /// Each filter comes in as a separate string, op and managed included, so the
        /// implementation has to parse and check them.
        /// </summary>
        public abstract ProductInstances GetProductInstances(String name, String owner, String location, String op, String managed, IPrincipal principal);
        public abstract CreateInstanceResults CreateInstances(CreateInstances instance, IPrincipal principal);
        public abstract ProductInstances RegisterProductInstances(String productid, RegisterProductInstances registerproductinstances, IPrincipal principal);
        public abstract void UnregisterProductInstances(String productid, Instances instances, IPrincipal principal);
        public abstract void AssignInstancePermissions(String productId, String permission_id, Instance instance, IPrincipal principal);
        public abstract void RevokeInstancePermissions(String productId, String permission_id, Instance instance, IPrincipal principal);

        #endregion

        #region "databases interface"

        public abstract ProductDatabases GetProductDatabases(String id, String name, String owner, String location, String op, String managed, IPrincipal principal);
        public abstract CreateDatabaseResults CreateDatabases(String productId, CreateDatabases databases, IPrincipal principal);
        public abstract ProductDatabases RegisterProductDatabases(String productId, RegisterProductDatabases registerproductdatabases, IPrincipal principal);
        public abstract CreateDatabaseResults AddDatabasesToProduct(String productId, CreateDatabases databases, IPrincipal principal);
        #endregion

        #region "permissions interface"
        public abstract void AssignPermission(String productId, Permission permission, IPrincipal principal);
        public abstract void UpdatePermission(String productId, Permission permission, String permission_id, IPrincipal principal);
        public abstract void RevokePermission(String productId, String permission_id, IPrincipal principal);
        #endregion

        #region "security interface"
        public abstract Roles GetRoles(IPrincipal principal);

        public abstract Users GetUsers(IPrincipal principal);

        public abstract User GetUserForName(String username, IPrincipal principal);

        public abstract User GetUser(String userid, IPrincipal principal);

        public abstract User CreateUser(CreateUser user, IPrincipal principal);

        public abstract void DeleteUser(String userid, IPrincipal principal);
        public abstract void DeleteUsers(IntIds userids, IPrincipal principal);

        /// <summary>
        /// The changed fields arrive as separate strings, isactive among them. EditUser instead
        /// takes an EditUser object, and both identify the user by a string id.
        /// </summary>
        public abstract void UpdateUser(String userid, String newname, String isactive, String email, String sid, String displayname, IPrincipal principal);

        public abstract void EditUser(EditUser user, String userid, IPrincipal principal);

        #endregion security interface

        #region "dashboard widgets"
        public abstract DashboardWidgets GetWidgets(IPrincipal principal);

        public abstract DashboardWidget GetWidget(String widgetid, IPrincipal principal);

        public abstract DashboardWidgets AddWidgets(String productID, Widgets widgets, IPrincipal principal);

        public abstract Widget UpdateWidgetConfiguration(String productID, String widgetID, UpdateWidget widget, IPrincipal principal);

        #endregion dashboard widgets
        
        #region "licenses interface"
        public abstract License SynchronizeLicense(String productId, CreateLicense license, IPrincipal principal);
        #endregion "licenses interface"

        #region "tags interface"   
        /// <summary>
        /// DeleteTags takes the same Tags type that CreateTags returns. Links to resources are
        /// added and removed separately through TagResourcesList.
        /// </summary>
        public abstract Tags CreateTags(String productId, CreateTags tags, IPrincipal principal);

        public abstract void DeleteTags(String productId, Tags tags, IPrincipal principal);

        public abstract void AddTagResources(String productId, TagResourcesList resourceList, IPrincipal principal);

        public abstract void DeleteTagResources(String productId, TagResourcesList resourceList, IPrincipal principal);

        public abstract Tags GetTags(String productId, IPrincipal principal);

        public abstract Tag GetTag(String productId, String tagID, IPrincipal principal);

        public abstract ProductDatabases GetTagDatabases(String productId, String tagId, IPrincipal principal);

        public abstract ProductInstances GetTagInstances(String productId, String tagId, IPrincipal principal);

        #endregion"tags interface"
    }
}
