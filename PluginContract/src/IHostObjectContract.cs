/*
 * Lists the services the host offers a plugin across the add-in pipeline: instance, database,
 * alert, permission, user, widget, license and tag operations, plus turning a request header into
 * an IPrincipal. GetPrincipal and GetPrincipalWithDomain are the only members without a principal
 * parameter; each other member takes the caller's principal last, so a plugin can get one from a
 * header through them and then pass it to the others. Because it extends IContract, it is the type
 * the pipeline passes across the boundary, and each signature must match the adapters and views
 * that wrap it.
 */
using PluginCommon;
using System.AddIn.Contract;
using System.Security.Principal;

namespace PluginContract
{
    /// <summary>
    /// The host object as it crosses the add-in boundary: PluginHostSideAdapter exposes PluginHVA.HostObject as this contract
    /// and PluginV2ViewToV3ContractAddInSideAdapter / PluginAddInSideAdapter turn it back into the add-in's PluginAddInView.HostObject. Same members as the views.
    /// </summary>
    public interface IHostObjectContract : IContract
    {
        /// <summary>
        /// Product ids are strings in most members; GetFilteredAlerts is the only one that takes an
        /// int product id.
        /// </summary>
        CreateInstanceResults SynchronizeInstances(string productId, CreateInstances instances, IPrincipal principal);
        void SynchronizeSecurity(string productId, Configurations configurations, IPrincipal principal);
        void SynchronizeAlerts(string productId, Alerts alerts, IPrincipal principal);
        IPrincipal GetPrincipal(string header);
        IPrincipal GetPrincipalWithDomain(string header);
        Product GetProduct(string productId, IPrincipal principal);
        ConnectionCredentials GetConnectionCredentialsOfProductInstance(string instanceId, IPrincipal principal);
        void CreateAlerts(string productId, Alerts alert, IPrincipal principal);
        void UpdateAlerts(string productId, Alerts alert, IPrincipal principal);
        void DeleteAlerts(string productId, Alerts alert, IPrincipal principal);
        void CreateUpdateAlertsMetadata(AlertsMetadata metadata, IPrincipal principal);
        /// <summary>
        /// Optional defaults are compiled into the caller, so a caller that omits arguments sends
        /// productId 0, instance null and principal null; changing these defaults does not affect
        /// callers already built.
        /// </summary>
        Alerts GetFilteredAlerts(int productId = 0, string instance = null, IPrincipal principal = null);
        /// <summary>
        /// Every filter value, including op and managed, is passed as a string; nothing in this
        /// contract parses them.
        /// </summary>
        ProductDatabases GetProductDatabases(string id, string name, string owner, string location, string op, string managed, IPrincipal principal);
        CreateDatabaseResults CreateDatabases(string productId, CreateDatabases databases, IPrincipal principal);
        ProductDatabases RegisterProductDatabases(string productId, RegisterProductDatabases registerproductdatabases, IPrincipal principal);
        CreateDatabaseResults AddDatabasesToProduct(string productId, CreateDatabases databases, IPrincipal principal);
        ProductInstances GetProductInstances(string name, string owner, string location, string op, string managed, IPrincipal principal);
        CreateInstanceResults CreateInstances(CreateInstances instance, IPrincipal principal);
        ProductInstances RegisterProductInstances(string productid, RegisterProductInstances registerproductinstances, IPrincipal principal);
        void UnregisterProductInstances(string productid, Instances instances, IPrincipal principal);
        /// <summary>
        /// Permission ids are strings, passed alongside the Instance they apply to.
        /// </summary>
        void AssignInstancePermissions(string productId, string permission_id, Instance instance, IPrincipal principal);
        void RevokeInstancePermissions(string productId, string permission_id, Instance instance, IPrincipal principal);
        void AssignPermission(string productId, Permission permission, IPrincipal principal);
        void UpdatePermission(string productId, Permission permission, string permission_id, IPrincipal principal);
        void RevokePermission(string productId, string permission_id, IPrincipal principal);
        Roles GetRoles(IPrincipal principal);
        Users GetUsers(IPrincipal principal);
        User GetUserForName(string username, IPrincipal principal);
        User GetUser(string userid, IPrincipal principal);
        User CreateUser(CreateUser user, IPrincipal principal);
        void DeleteUser(string userid, IPrincipal principal);
        /// <summary>
        /// DeleteUsers takes numeric ids as IntIds, while DeleteUser takes one id as a string.
        /// </summary>
        void DeleteUsers(IntIds userids, IPrincipal principal);
        /// <summary>
        /// Each field is a separate string argument, isactive included; EditUser carries the same
        /// kind of change as an EditUser object instead.
        /// </summary>
        void UpdateUser(string userid, string newname, string isactive, string email, string sid, string displayname, IPrincipal principal);
        void EditUser(EditUser user, string userid, IPrincipal principal);
        DashboardWidgets GetWidgets(IPrincipal principal);
        DashboardWidget GetWidget(string widgetid, IPrincipal principal);
        DashboardWidgets AddWidgets(string productID, Widgets widgets, IPrincipal principal);
        /// <summary>
        /// Takes the UpdateWidget settings and returns a Widget, not the DashboardWidget that
        /// GetWidget returns.
        /// </summary>
        Widget UpdateWidgetConfiguration(string productID, string widgetID, UpdateWidget widget, IPrincipal principal);
        License SynchronizeLicense(string productId, CreateLicense license, IPrincipal principal);
        Tags CreateTags(string productId, CreateTags tags, IPrincipal principal);
        void DeleteTags(string productId, Tags tags, IPrincipal principal);
        /// <summary>
        /// Adding and removing tag resources both take a TagResourcesList, so one call can touch
        /// several tags, each with its own Resources.
        /// </summary>
        void AddTagResources(string productId, TagResourcesList resourceList, IPrincipal principal);
        void DeleteTagResources(string productId, TagResourcesList resourceList, IPrincipal principal);
        Tags GetTags(string productId, IPrincipal principal);
        Tag GetTag(string productId, string tagID, IPrincipal principal);
        ProductDatabases GetTagDatabases(string productId, string tagId, IPrincipal principal);
        ProductInstances GetTagInstances(string productId, string tagId, IPrincipal principal);
    }
}
