/*
 * Lets add-in code call the host through the abstract PluginAddInView.HostObject view while the
 * real work runs on the other side of the System.AddIn pipeline. The add-in-side adapter's
 * Initialize wraps the host's IHostObjectContract in this class and hands the wrapper to the
 * add-in. From then on, each override passes its arguments unchanged to that same contract. Each
 * one returns whatever the contract returns, so values, exceptions and the caller's IPrincipal
 * cross the boundary untouched. The only state is the contract and a ContractHandle that holds its
 * lifetime token.
 */
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using PluginContract;
using PluginCommon;

using System.Security.Principal;

namespace PluginAddInSideAdapter
{
    /// <summary>
    /// Holds no logic of its own. No argument is checked, defaulted or converted here, so any rule
    /// about null ids, empty strings or missing principals is left to the contract's
    /// implementation.
    /// </summary>
    public class HostObjectContractToViewAddInAdapter : PluginAddInView.HostObject
    {
        /// <summary>
        /// The host-side contract that every override calls. It is set once in the constructor and
        /// never replaced, so all calls made through one adapter reach the same host object.
        /// </summary>
        IHostObjectContract contract;
        /// <summary>
        /// Never read after construction, but keeping it referenced matters. A ContractHandle
        /// acquires a lifetime token on the contract when created and revokes it when disposed or
        /// finalized, so holding it here keeps the host-side object alive across the isolation
        /// boundary for as long as this adapter is reachable.
        /// </summary>
        ContractHandle handle;

        public HostObjectContractToViewAddInAdapter(IHostObjectContract contract)
        {
            this.contract = contract;
            // Taking the token right away means the contract cannot be released between
            // construction and the first forwarded call.
            this.handle = new ContractHandle(contract);
        }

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

        public override Product GetProduct(string productId, IPrincipal principal)
        {
            return contract.GetProduct(productId, principal);
        }

        /// <summary>
        /// Takes no IPrincipal and returns one, built by the host from the header text. The result
        /// is the kind of value the other members expect as their last argument.
        /// </summary>
        public override IPrincipal GetPrincipal(string header)
        {
            return contract.GetPrincipal(header);
        }

        /// <summary>
        /// Same shape as GetPrincipal but routed to a separate contract method. Any difference in
        /// how the header is read lies in the host's implementation, not here.
        /// </summary>
        public override IPrincipal GetPrincipalWithDomain(string header)
        {
            return contract.GetPrincipalWithDomain(header);
        }

        public override ConnectionCredentials GetConnectionCredentialsOfProductInstance(string instanceId, IPrincipal principal)
        {
            return contract.GetConnectionCredentialsOfProductInstance(instanceId, principal);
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
        /// These defaults apply only when the call is made through a reference typed as this
        /// adapter. C# picks optional values from the static type, so a call through the HostObject
        /// view uses the view's defaults. Either way the values reach the contract as given:
        /// GetFilteredAlerts() on this type sends productId 0, instance null and principal null.
        /// Here productId is an int, while the other members take it as a string.
        /// </summary>
        public override Alerts GetFilteredAlerts(int productId = 0, string instance = null, IPrincipal principal = null)
        {
            return contract.GetFilteredAlerts(productId, instance, principal);
        }

        /// <summary>
        /// The five filter strings are forwarded by position with no trimming or null handling.
        /// Swapping two of them in a change would still compile, since all are strings, but would
        /// send the wrong filter to the host.
        /// </summary>
        public override ProductInstances GetProductInstances(string name, string owner, string location, string op, string managed, IPrincipal principal)
        {
            return contract.GetProductInstances(name, owner, location, op, managed, principal);
        }

        public override CreateInstanceResults CreateInstances(CreateInstances instance, IPrincipal principal)
        {
            return contract.CreateInstances(instance, principal);
        }

        public override ProductInstances RegisterProductInstances(string productid, RegisterProductInstances registerproductinstances, IPrincipal principal)
        {
            return contract.RegisterProductInstances(productid, registerproductinstances, principal);
        }

        public override void UnregisterProductInstances(string productid, Instances instances, IPrincipal principal)
        {
            contract.UnregisterProductInstances(productid, instances, principal);
        }

        public override void AssignInstancePermissions(string productId, string permission_id, Instance instance, IPrincipal principal)
        {
            contract.AssignInstancePermissions(productId, permission_id, instance, principal);
        }

        public override void RevokeInstancePermissions(string productId, string permission_id, Instance instance, IPrincipal principal)
        {
            contract.RevokeInstancePermissions(productId, permission_id, instance, principal);
        }

        /// <summary>
        /// Has the same positional risk as GetProductInstances, with an extra id string in front of
        /// the five filters.
        /// </summary>
        public override ProductDatabases GetProductDatabases(string id, string name, string owner, string location, string op, string managed, IPrincipal principal)
        {
            return contract.GetProductDatabases(id, name, owner, location, op, managed, principal);
        }

        public override CreateDatabaseResults CreateDatabases(string productId, CreateDatabases databases, IPrincipal principal)
        {
            return contract.CreateDatabases(productId, databases, principal);
        }

        public override ProductDatabases RegisterProductDatabases(string productId, RegisterProductDatabases registerproductdatabases, IPrincipal principal)
        {
            return contract.RegisterProductDatabases(productId, registerproductdatabases, principal);
        }

        public override CreateDatabaseResults AddDatabasesToProduct(string productId, CreateDatabases databases, IPrincipal principal)
        {
            return contract.AddDatabasesToProduct(productId, databases, principal);
        }

        public override void AssignPermission(string productId, Permission permission, IPrincipal principal)
        {
            contract.AssignPermission(productId, permission, principal);
        }

        /// <summary>
        /// The Permission object comes before permission_id here, whereas RevokePermission and
        /// AssignInstancePermissions put the id first. The order must match the contract's
        /// signature exactly.
        /// </summary>
        public override void UpdatePermission(string productId, Permission permission, string permission_id, IPrincipal principal)
        {
            contract.UpdatePermission(productId, permission, permission_id, principal);
        }

        public override void RevokePermission(string productId, string permission_id, IPrincipal principal)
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

        public override User GetUserForName(string username, IPrincipal principal)
        {
            return contract.GetUserForName(username, principal);
        }

        public override User GetUser(string userid, IPrincipal principal)
        {
            return contract.GetUser(userid, principal);
        }

        public override User CreateUser(CreateUser user, IPrincipal principal)
        {
            return contract.CreateUser(user, principal);
        }

        public override void DeleteUser(string userid, IPrincipal principal)
        {
            contract.DeleteUser(userid, principal);
        }

        public override void DeleteUsers(IntIds userids, IPrincipal principal)
        {
            contract.DeleteUsers(userids, principal);
        }

        /// <summary>
        /// Six strings are passed in order. isactive travels as a string rather than a bool, and
        /// nothing here parses or validates it.
        /// </summary>
        public override void UpdateUser(string userid, string newname, string isactive, string email, string sid, string displayname, IPrincipal principal)
        {
            contract.UpdateUser(userid, newname, isactive, email, sid, displayname, principal);
        }

        /// <summary>
        /// The user payload precedes the id here, the reverse of UpdateUser and DeleteUser.
        /// </summary>
        public override void EditUser(EditUser user, string userid, IPrincipal principal)
        {
            contract.EditUser(user, userid, principal);
        }

        public override DashboardWidgets GetWidgets(IPrincipal principal)
        {
            return contract.GetWidgets(principal);
        }

        public override DashboardWidget GetWidget(string widgetid, IPrincipal principal)
        {
            return contract.GetWidget(widgetid, principal);
        }

        public override DashboardWidgets AddWidgets(string productID, Widgets widgets, IPrincipal principal)
        {
            return contract.AddWidgets(productID, widgets, principal);
        }

        public override Widget UpdateWidgetConfiguration(string productID, string widgetID, UpdateWidget widget, IPrincipal principal)
        {
            return contract.UpdateWidgetConfiguration(productID, widgetID, widget, principal);
        }

        public override License SynchronizeLicense(string productId, CreateLicense license, IPrincipal principal)
        {
            return contract.SynchronizeLicense(productId, license, principal);
        }

        public override Tags CreateTags(string productId, CreateTags tags, IPrincipal principal)
        {
            return contract.CreateTags(productId, tags, principal);
        }

        public override void DeleteTags(string productId, Tags tags, IPrincipal principal)
        {
            contract.DeleteTags(productId, tags, principal);
        }

        /// <summary>
        /// AddTagResources and DeleteTagResources take the same TagResourcesList type and differ
        /// only in which contract method receives it.
        /// </summary>
        public override void AddTagResources(string productId, TagResourcesList resourceList, IPrincipal principal)
        {
            contract.AddTagResources(productId, resourceList, principal);
        }

        public override void DeleteTagResources(string productId, TagResourcesList resourceList, IPrincipal principal)
        {
            contract.DeleteTagResources(productId, resourceList, principal);
        }

        public override Tags GetTags(string productId, IPrincipal principal)
        {
            return contract.GetTags(productId, principal);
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
    }
}
