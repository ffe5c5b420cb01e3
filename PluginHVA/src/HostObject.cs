/*
 * Declares the host-side operations a plugin can call on products, instances, databases, alerts,
 * permissions, users, dashboard widgets, licenses and tags. The class holds no state and no method
 * bodies, so all behaviour comes from a concrete subclass. Apart from the two header-to-principal
 * methods, every member takes the acting IPrincipal as its last parameter. GetPrincipal and
 * GetPrincipalWithDomain are the members here that produce such a principal from a header string.
 */
using PluginCommon;
using System.Security.Principal;

namespace PluginHVA
{
    /// <summary>
    /// Every member is abstract, so a subclass must implement all of them before it can be
    /// instantiated.
    /// </summary>
    public abstract class HostObject
    {
        public abstract CreateInstanceResults SynchronizeInstances(string productId, CreateInstances instances, IPrincipal principal);

        public abstract void SynchronizeSecurity(string productId, Configurations configurations, IPrincipal principal);

        public abstract void SynchronizeAlerts(string productId, Alerts alerts, IPrincipal principal);

        /// <summary>
        /// Turns a raw header string into an IPrincipal; how the header is parsed and what an
        /// invalid header yields are left to the implementation.
        /// </summary>
        public abstract IPrincipal GetPrincipal(string header);

        /// <summary>
        /// Has the same signature as GetPrincipal; any difference in the returned principal lies
        /// entirely in the subclass.
        /// </summary>
        public abstract IPrincipal GetPrincipalWithDomain(string header);

        public abstract Product GetProduct(string productId, IPrincipal principal);

        public abstract ConnectionCredentials GetConnectionCredentialsOfProductInstance(string instanceId, IPrincipal principal);

        public abstract void CreateAlerts(string productId, Alerts alert, IPrincipal principal);

        public abstract void UpdateAlerts(string productId, Alerts alert, IPrincipal principal);

        public abstract void DeleteAlerts(string productId, Alerts alert, IPrincipal principal);

        public abstract void CreateUpdateAlertsMetadata(AlertsMetadata metadata, IPrincipal principal);

        /// <summary>
        /// Unlike the other members, productId is an int here, and all three parameters are
        /// optional with defaults of 0, null and null, so GetFilteredAlerts() compiles with no
        /// arguments; how those defaults filter is up to the implementation.
        /// </summary>
        public abstract Alerts GetFilteredAlerts(int productId = 0, string instance = null, IPrincipal principal = null);

        /// <summary>
        /// Every filter, including op and managed, arrives as a string, so any parsing or
        /// empty-value handling happens in the subclass.
        /// </summary>
        public abstract ProductDatabases GetProductDatabases(string id, string name, string owner, string location, string op, string managed, IPrincipal principal);

        /// <summary>
        /// Shares its signature and result type with AddDatabasesToProduct; only the subclass
        /// separates their behaviour.
        /// </summary>
        public abstract CreateDatabaseResults CreateDatabases(string productId, CreateDatabases databases, IPrincipal principal);

        public abstract ProductDatabases RegisterProductDatabases(string productId, RegisterProductDatabases registerproductdatabases, IPrincipal principal);

        public abstract CreateDatabaseResults AddDatabasesToProduct(string productId, CreateDatabases databases, IPrincipal principal);

        /// <summary>
        /// Takes the same filters as GetProductDatabases minus id, and has no productId, so its
        /// signature does not scope it to one product.
        /// </summary>
        public abstract ProductInstances GetProductInstances(string name, string owner, string location, string op, string managed, IPrincipal principal);

        public abstract CreateInstanceResults CreateInstances(CreateInstances instance, IPrincipal principal);

        public abstract ProductInstances RegisterProductInstances(string productid, RegisterProductInstances registerproductinstances, IPrincipal principal);

        public abstract void UnregisterProductInstances(string productid, Instances instances, IPrincipal principal);

        public abstract void AssignInstancePermissions(string productId, string permission_id, Instance instance, IPrincipal principal);

        public abstract void RevokeInstancePermissions(string productId, string permission_id, Instance instance, IPrincipal principal);

        public abstract void AssignPermission(string productId, Permission permission, IPrincipal principal);

        public abstract void UpdatePermission(string productId, Permission permission, string permission_id, IPrincipal principal);

        public abstract void RevokePermission(string productId, string permission_id, IPrincipal principal);

        public abstract Roles GetRoles(IPrincipal principal);

        public abstract Users GetUsers(IPrincipal principal);

        public abstract User GetUserForName(string username, IPrincipal principal);

        public abstract User GetUser(string userid, IPrincipal principal);

        public abstract User CreateUser(CreateUser user, IPrincipal principal);

        public abstract void DeleteUser(string userid, IPrincipal principal);

        /// <summary>
        /// Takes IntIds, while DeleteUser takes a single string id.
        /// </summary>
        public abstract void DeleteUsers(IntIds userids, IPrincipal principal);

        /// <summary>
        /// Every field, including isactive, is a string; EditUser instead takes an EditUser object
        /// together with the id.
        /// </summary>
        public abstract void UpdateUser(string userid, string newname, string isactive, string email, string sid, string displayname, IPrincipal principal);

        public abstract void EditUser(EditUser user, string userid, IPrincipal principal);

        public abstract DashboardWidgets GetWidgets(IPrincipal principal);

        public abstract DashboardWidget GetWidget(string widgetid, IPrincipal principal);

        public abstract DashboardWidgets AddWidgets(string productID, Widgets widgets, IPrincipal principal);

        public abstract Widget UpdateWidgetConfiguration(string productID, string widgetID, UpdateWidget widget, IPrincipal principal);

        public abstract License SynchronizeLicense(string productId, CreateLicense license, IPrincipal principal);

        public abstract Tags CreateTags(string productId, CreateTags tags, IPrincipal principal);

        public abstract void DeleteTags(string productId, Tags tags, IPrincipal principal);

        public abstract void AddTagResources(string productId, TagResourcesList resourceList, IPrincipal principal);

        public abstract void DeleteTagResources(string productId, TagResourcesList resourceList, IPrincipal principal);

        public abstract Tags GetTags(string productId, IPrincipal principal);

        public abstract Tag GetTag(string productId, string tagID, IPrincipal principal);

        public abstract ProductDatabases GetTagDatabases(string productId, string tagId, IPrincipal principal);

        public abstract ProductInstances GetTagInstances(string productId, string tagId, IPrincipal principal);

    }
}
