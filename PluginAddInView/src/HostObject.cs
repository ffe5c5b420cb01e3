/*
 * Declares, as abstract members only, the operations a plugin can ask of its host: syncing and
 * managing product instances, alerts, permissions, users and dashboard widgets. Every member
 * except GetPrincipal takes an IPrincipal for the caller. GetPrincipal builds one from a header
 * string, which can then be passed to the other members. A concrete subclass supplies every body.
 */
using PluginCommon;
using System.Security.Principal;

namespace PluginAddInView
{
    public abstract class HostObject
    {
        /// <summary>
        /// Returns the same result type as CreateInstances below, but is scoped to one product by
        /// productId.
        /// </summary>
        public abstract CreateInstanceResults SynchronizeInstances(string productId, CreateInstances instances,IPrincipal principal);
        public abstract void SynchronizeSecurity(string productId, Configurations configurations, IPrincipal principal);
        public abstract void SynchronizeAlerts(string productId, Alerts alerts, IPrincipal principal);
        public abstract IPrincipal GetPrincipal(string header);
        public abstract ConnectionCredentials GetConnectionCredentialsOfProductInstance(string productId, IPrincipal principal);
        public abstract void CreateAlerts(string productId, Alerts alert, IPrincipal principal);
        public abstract void UpdateAlerts(string productId, Alerts alert, IPrincipal principal);
        public abstract void DeleteAlerts(string productId, Alerts alert, IPrincipal principal);
        public abstract void CreateUpdateAlertsMetadata(AlertsMetadata metadata, IPrincipal principal);
        /// <summary>
        /// Unlike the other members, every argument here is optional, the principal included, and
        /// productId is an int rather than a string.
        /// </summary>
        public abstract Alerts GetFilteredAlerts(int productId = 0, string instance = null, IPrincipal principal = null);
        /// <summary>
        /// The filters arrive as separate strings, including op and managed.
        /// </summary>
        public abstract ProductInstances GetProductInstances(string name, string owner, string location, string op, string managed, IPrincipal principal);
        public abstract CreateInstanceResults CreateInstances(CreateInstances instance,IPrincipal principal);
        public abstract ProductInstances RegisterProductInstances(string productid, RegisterProductInstances registerproductinstances, IPrincipal principal);
        public abstract void AssignPermission(string productId, Permission permission, IPrincipal principal);
        /// <summary>
        /// The permission to change is named by permission_id, passed apart from the new Permission
        /// data.
        /// </summary>
        public abstract void UpdatePermission(string productId, Permission permission,string permission_id, IPrincipal principal);
        public abstract void RevokePermission(string productId, string permission_id, IPrincipal principal);

        #region UserManager

        public abstract Roles GetRoles(IPrincipal principal);
        public abstract Users GetUsers(IPrincipal principal);
        public abstract User GetUserForName(string username, IPrincipal principal);
        public abstract User GetUser(string userid, IPrincipal principal);
        public abstract User CreateUser(CreateUser user,  IPrincipal principal);
        public abstract void DeleteUser(string userid, IPrincipal principal);
        /// <summary>
        /// Batch form of DeleteUser, taking an IntIds collection instead of one string id.
        /// </summary>
        public abstract void DeleteUsers(IntIds userids, IPrincipal principal);
        /// <summary>
        /// Takes each field as its own string, isactive included. EditUser below takes the changes
        /// as one EditUser object instead.
        /// </summary>
        public abstract void UpdateUser(string userid, string newname, string isactive, string email, string sid, string displayname, IPrincipal principal);
        public abstract void EditUser(EditUser user, string userid, IPrincipal principal);

        #endregion
        #region Dashboard
        public abstract DashboardWidgets GetWidgets(IPrincipal principal);
        public abstract DashboardWidget GetWidget(string widgetid, IPrincipal principal);
        public abstract DashboardWidgets AddWidgets(string productID, Widgets widgets, IPrincipal principal);
        public abstract Widget UpdateWidgetConfiguration(string productID, string widgetID, UpdateWidget widget, IPrincipal principal);
        #endregion
    }
}
