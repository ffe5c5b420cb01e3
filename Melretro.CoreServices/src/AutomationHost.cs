using System;
using System.Collections.Generic;
using System.Security.Principal;
using Melretro.CoreServices.Authentication;
using Melretro.CoreServices.Bus;
using Melretro.CoreServices.Helpers;
using PluginCommon;
using PluginHVA;
using TracerX;

namespace Melretro.CoreServices
{
    /// <summary>
    /// Host entry point that forwards product calls to BusService or DashboardService. Every call
    /// with a null principal is logged and skipped: methods with a result return null, and void
    /// methods return early. Beyond the null check, the principal is not inspected here; only some
    /// calls forward it to the service.
    /// </summary>
    public class AutomationHost : HostObject
    {
        private static readonly Logger LogX = Logger.GetLogger("AutomationHost");

        private readonly BusService _service;
        private readonly DashboardService _dashboard;

        /// <summary>
        /// Both dependencies are stored as given, with no null check. A null service fails only
        /// when a method first reaches it.
        /// </summary>
        public AutomationHost(BusService service, DashboardService dashboard)
        {
            _service = service;
            _dashboard = dashboard;
        }

        /// <summary>
        /// This function is called to synchronze product instances and return the assigned product instance information with encrypted data
        /// </summary>
        /// <param name="productId">Product ID</param>
        /// <param name="instances">Instances</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override CreateInstanceResults SynchronizeInstances(string productId, CreateInstances instances, IPrincipal principal)
        {
            // The id is logged before any validation, so rejected and malformed calls still leave
            // an entry.
            LogX.InfoFormat("Product with id:{0} is calling SynchronizeInstances", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping SynchronizeInstances for productID= {0}, as User Principal is null", productId);
                return null;
            }
            int id;
            // TryParse turns a non-numeric, null or out-of-range id such as "2147483648" into a
            // null result instead of an exception.
            if (!int.TryParse(productId, out id))
            {
                LogX.ErrorFormat("Invalid product id. Product ID passed = {0}", productId);
                return null;
            }
            // The parsed id and the principal are both forwarded here. CreateInstances below
            // passes -1 and no principal.
            return _service.CreateInstances(instances, id, principal);
        }

        /// <summary>
        /// This function is used to sync alert definitions
        /// </summary>
        /// <param name="productId">Product Id</param>
        /// <param name="alerts">Alerts</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override void SynchronizeAlerts(string productId, Alerts alerts, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling SynchronizeAlerts", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping SynchronizeAlerts for productID= {0}, as User Principal is null", productId);
                return;
            }
            // The product id is passed on as the raw string, without the integer parsing done in
            // SynchronizeInstances.
            _service.AlertSynchronization(productId, alerts);
        }

        /// <summary>
        /// Synchronize Security
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="configurations">The permissions.</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override void SynchronizeSecurity(string productId, Configurations configurations, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling SynchronizeSecurity", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping SynchronizeSecurity for productID= {0}, as User Principal is null", productId);
                return;
            }
            _service.AddSecurityConfigurations(productId, configurations);
        }

        /// <summary>
        /// Returns the product for the given id, or null when the principal is missing. The tag
        /// methods below use this to read IsTaggable.
        /// </summary>
        public override Product GetProduct(string productId, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling GetProduct", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping GetProduct for productID= {0}, as User Principal is null", productId);
                return null;
            }

            return _service.GetProductById(productId);
        }

        /// <summary>
        /// Builds a principal from an authorization header value. A new CustomAuthenticationManager
        /// is created for each call.
        /// </summary>
        public override IPrincipal GetPrincipal(string header)
        {
            var authenticationManager = new CustomAuthenticationManager();
            // The scheme prefix is matched case-insensitively and must include the trailing space,
            // so "basic x" matches but "BASICx" does not.
            if (header.StartsWith("BASIC ", StringComparison.InvariantCultureIgnoreCase))
            {
                return authenticationManager.BasicAuthentication(header, false);
            }
            if (header.StartsWith("ICSToken ", StringComparison.InvariantCultureIgnoreCase))
            {
                return authenticationManager.SwtAuthentication(header);

            }
            // Any other scheme returns null, and so does a bare prefix without its trailing space.
            // Every other method treats a null principal as an unauthenticated call and skips it.
            return null;


        }
        /// <summary>
        /// This is the same as GetPrincipal, except that BasicAuthentication receives true instead
        /// of false. Token headers are handled identically in both.
        /// </summary>
        public override IPrincipal GetPrincipalWithDomain(string header)
        {
            var authenticationManager = new CustomAuthenticationManager();
            if (header.StartsWith("BASIC ", StringComparison.InvariantCultureIgnoreCase))
            {
                return authenticationManager.BasicAuthentication(header, true);
            }
            if (header.StartsWith("ICSToken ", StringComparison.InvariantCultureIgnoreCase))
            {
                return authenticationManager.SwtAuthentication(header);

            }
            return null;


        }

        /// <summary>
        /// Returns the connection credentials for a product instance, or null when the principal is
        /// missing.
        /// </summary>
        public override ConnectionCredentials GetConnectionCredentialsOfProductInstance(string productId, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling GetConnectionCredentialsOfProductInstance", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping GetConnectionCredentialsOfProductInstance for productID= {0}, as User Principal is null", productId);
                return null;
            }
            // Only the product id is forwarded. The principal is used solely for the null check
            // above.
            return _service.GetConnectionCredentialsOfProductInstance(productId);
        }

        /// <summary>
        /// Create Alerts
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="alert">The alert.</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override void CreateAlerts(string productId, Alerts alert, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling CreateAlerts", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping CreateAlerts for productID= {0}, as User Principal is null", productId);
                return;
            }
            // The product id is used only for logging. The service receives just the alerts.
            _service.CreateAlerts(alert);
        }

        /// <summary>
        /// Update Alerts
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="alert">The alert.</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override void UpdateAlerts(string productId, Alerts alert, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling UpdateAlerts", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping UpdateAlerts for productID= {0}, as User Principal is null", productId);
                return;
            }
            _service.UpdateAlerts(alert);
        }

        /// <summary>
        /// Delete Alerts
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="alert">The alert.</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override void DeleteAlerts(string productId, Alerts alert, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling DeleteAlerts", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping DeleteAlerts for productID= {0}, as User Principal is null", productId);
                return;
            }
            // As with create and update, the alerts alone decide what is deleted. The product id
            // is used only for logging.
            _service.DeleteAlerts(alert);
        }

        /// <summary>
        /// Creates or updates Alerts metadata
        /// </summary>
        /// <param name="metadata">The alerts metadata.</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override void CreateUpdateAlertsMetadata(AlertsMetadata metadata, IPrincipal principal)
        {
            LogX.Info("Product is calling CreateUpdateAlertsMetadata");
            if (principal == null)
            {
                LogX.Error("Skipping CreateUpdateAlertsMetadata, as User Principal is null");
                return;
            }
            // There is no product id on this call, so the log lines carry no id.
            _service.CreateUpdateAlertsMetadata(metadata);
        }


        /// <summary>
        /// Retrieve filtered list of Alert Definitions corresponding to a Product or/and instance(s)
        /// </summary>
        /// <param name="productId">Product to which alerts are to be filtered</param>
        /// <param name="instance">Instance to which alerts are to be filtered</param>
        /// <param name="principal">Authenitcation principal object</param>
        /// <returns>List of Alert Definitions</returns>
        public override Alerts GetFilteredAlerts(int productId = 0, string instance = null, IPrincipal principal = null)
        {
            LogX.InfoFormat("Product with id:{0} is calling GetFilteredAlerts", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping GetFilteredAlerts for productID= {0}, as User Principal is null", productId);
                return null;
            }
            return _service.GetFilteredAlerts(productId, instance);
        }




        /// <summary>
        /// This function is called to get instance information with encrypted data. 
        /// </summary>
        /// <param name="name">Instance Name</param>
        /// <param name="owner">Owner</param>
        /// <param name="location">Location</param>
        /// <param name="op">Operator</param>
        /// <param name="managed">Managed</param>
        /// <param name="principal">Authenitcation principal object</param>
        /// <returns>Instances</returns>
        public override ProductInstances GetProductInstances(string name, string owner, string location, string op, string managed, IPrincipal principal)
        {
            LogX.Info("Product is calling GetProductInstances");
            if (principal == null)
            {
                LogX.Error("Skipping GetProductInstances as User Principal is null");
                return null;
            }
            // The final false is fixed for every call through this host.
            return _service.GetProductInstances(name, owner, location, op, managed, false);
        }

        /// <summary>
        /// This function is used to Create Product Instances
        /// </summary>
        /// <param name="instance">Create Instance Object</param>
        /// <param name="principal">Authenitcation principal object</param>
        /// <returns>Create Instance Results Object</returns>
        public override CreateInstanceResults CreateInstances(CreateInstances instance, IPrincipal principal)
        {
            LogX.Info("Product is calling CreateInstances");
            if (principal == null)
            {
                LogX.Error("Skipping CreateInstances as User Principal is null");
                return null;
            }
            // Unlike SynchronizeInstances, no product id is taken from the caller: -1 is passed
            // and the principal is not forwarded.
            return _service.CreateInstances(instance, -1);
        }

        /// <summary>
        /// This function is used to Register Product Instances of a product.
        /// </summary>
        /// <param name="productid">Product Id</param>
        /// <param name="registerproductinstances">Register Product Instances Object</param>
        /// <param name="principal">Authenitcation principal object</param>
        /// <returns>Product Instances Object</returns>
        public override ProductInstances RegisterProductInstances(string productid, RegisterProductInstances registerproductinstances, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling RegisterProductInstances", productid);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping RegisterProductInstances for productID= {0}, as User Principal is null", productid);
                return null;
            }
            // The raw product id string and the principal are both forwarded.
            return _service.RegisterProductInstances(productid, registerproductinstances, principal);
        }

        /// <summary>
        /// This function is used to Unregister Product Instances of a product.
        /// </summary>
        /// <param name="productid">Product Id</param>
        /// <param name="instances">List of instances to unregister</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override void UnregisterProductInstances(string productid, Instances instances, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling UnregisterProductInstances", productid);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping UnregisterProductInstances for productID= {0}, as User Principal is null", productid);
                return;
            }
            _service.UnregisterProductInstances(productid, instances, principal);
        }

        /// <summary>
        /// This function is used to Assign permission
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="permission">The permission.</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override void AssignPermission(string productId, Permission permission, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling AssignPermission", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping AssignPermission for productID= {0}, as User Principal is null", productId);
                return;
            }
            // The product id appears only in the log. The permission object alone is passed to the
            // service.
            _service.AssignPermission(permission);
        }

        /// <summary>
        /// This function is used to Update permission for product.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="permission">The crud permission.</param>
        /// <param name="permission_id">The permission identifier.</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override void UpdatePermission(string productId, Permission permission, string permission_id, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling UpdatePermission", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping UpdatePermission for productID= {0}, as User Principal is null", productId);
                return;
            }
            _service.UpdatePermission(permission, permission_id);
        }

        /// <summary>
        /// This function is used to Revoke permission for product.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="permission_id">Permission Id</param>
        public override void RevokePermission(string productId, string permission_id, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling RevokePermission", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping RevokePermission for productID= {0}, as User Principal is null", productId);
                return;
            }
            // Only the permission id reaches the service. The product id is used only for logging.
            _service.RevokePermission(permission_id);
        }

        /// <summary>
        /// This function is used to Add instance permission for product.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="permission_id">The permission identifier.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override void AssignInstancePermissions(string productId, string permission_id, Instance instance, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling AssignInstancePermissions", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping AssignInstancePermissions for productID= {0}, as User Principal is null", productId);
                return;
            }
            // The product id, permission id, instance and principal are all forwarded.
            _service.AssignInstancePermissions(productId, permission_id, instance, principal);
        }

        /// <summary>
        /// This function is used to Revoke instance permission for product.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="permission_id">The permission identifier.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override void RevokeInstancePermissions(string productId, string permission_id, Instance instance, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling RevokeInstancePermissions", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping RevokeInstancePermissions for productID= {0}, as User Principal is null", productId);
                return;
            }
            _service.RevokeInstancePermissions(productId, permission_id, instance, principal);
        }

        /// <summary>
        /// This function is used to Get Roles
        /// </summary>
        /// <param name="principal">Authenitcation principal object</param>
        /// <returns>Roles</returns>
        public override Roles GetRoles(IPrincipal principal)
        {
            LogX.Info("Product is calling GetRoles");
            if (principal == null)
            {
                LogX.Error("Skipping GetRoles as User Principal is null");
                return null;
            }
            return _service.GetRoles();
        }

        /// <summary>
        /// This function is used to Get all Users
        /// </summary>
        /// <param name="principal">Authenitcation principal object</param>
        /// <returns>Users</returns>
        public override Users GetUsers(IPrincipal principal)
        {
            LogX.Info("Product is calling GetUsers");
            if (principal == null)
            {
                LogX.Error("Skipping GetUsers as User Principal is null");
                return null;
            }
            return _service.GetUsers();
        }

        /// <summary>
        ///  This function is used to get User by username
        /// </summary>
        /// <param name="principal">Authenitcation principal object</param>
        public override User GetUserForName(string username, IPrincipal principal)
        {
            LogX.Info("Product is calling GetUserForName");
            if (principal == null)
            {
                LogX.Error("Skipping GetUserForName as User Principal is null");
                return null;
            }
            return _service.GetUserForName(username);
        }

        /// <summary>
        /// This function is used to Get particular User by id
        /// </summary>
        /// <param name="userid">User ID</param>
        /// <param name="principal">Authenitcation principal object</param>
        /// <returns>User</returns>
        public override User GetUser(string userid, IPrincipal principal)
        {
            LogX.Info("Product is calling GetUser");
            if (principal == null)
            {
                LogX.Error("Skipping GetUser as User Principal is null");
                return null;
            }
            return _service.GetUser(userid);
        }

        /// <summary>
        /// Create User
        /// </summary>
        /// <param name="user">Create User Object</param>
        /// <param name="principal">Authenitcation principal object</param>
        /// <returns>User</returns>
        public override User CreateUser(CreateUser user, IPrincipal principal)
        {
            LogX.Info("Product is calling CreateUser");
            if (principal == null)
            {
                LogX.Error("Skipping CreateUser as User Principal is null");
                return null;
            }
            return _service.CreateUser(user);
        }

        /// <summary>
        ///  This function is used to Delete permissions for particular User by id
        /// </summary>
        /// <param name="userid">UserId</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override void DeleteUser(string userid, IPrincipal principal)
        {
            LogX.Info("Product is calling DeleteUser");
            if (principal == null)
            {
                LogX.Error("Skipping DeleteUser as User Principal is null");
                return;
            }
            _service.DeleteUser(userid);
        }


        /// <summary>
        ///  This function is used to bulk Delete permissions for user
        /// </summary>
        /// <param name="principal">Authenitcation principal object</param>
        public override void DeleteUsers(IntIds userids, IPrincipal principal)
        {
            LogX.Info("Product is calling DeleteUsers");
            if (principal == null)
            {
                LogX.Error("Skipping DeleteUsers as User Principal is null");
                return;
            }
            // The principal is forwarded for the bulk delete. The single-user DeleteUser passes
            // only the id.
            _service.DeleteUsers(userids, principal);
        }

        /// <summary>
        /// This function is used to update User 
        /// </summary>
        /// <param name="userid">User Id</param>
        /// <param name="newname">New Name</param>
        /// <param name="isactive">Is Active</param>
        /// <param name="email">Email</param>
        /// <param name="sid">SID</param>
        /// <param name="displayname">Display Name</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override void UpdateUser(string userid, string newname, string isactive, string email, string sid, string displayname, IPrincipal principal)
        {
            LogX.Info("Product is calling UpdateUser");
            if (principal == null)
            {
                LogX.Error("Skipping UpdateUser as User Principal is null");
                return;
            }
            _service.UpdateUser(userid, newname, isactive, email, sid, displayname);
        }

        /// <summary>
        /// This function is used to edit user details
        /// </summary>
        /// <param name="user">Edit User Object</param>
        /// <param name="userid">User Id</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override void EditUser(EditUser user, string userid, IPrincipal principal)
        {
            LogX.Info("Product is calling EditUser");
            if (principal == null)
            {
                LogX.Error("Skipping EditUser as User Principal is null");
                return;
            }
            // The two trailing flags are always false when this edit comes through the host.
            _service.EditPermissions(user, userid, principal, false, false);
        }


        /// <summary>
        /// Returns all dashboard widgets, or null when the principal is missing.
        /// </summary>
        public override DashboardWidgets GetWidgets(IPrincipal principal)
        {
            LogX.Info("Product is calling GetWidgets");
            if (principal == null)
            {
                LogX.Error("Skipping GetWidgets as User Principal is null");
                return null;
            }

            return _dashboard.GetWidgets();
        }

        /// <summary>
        /// This function is used to Get Particular widget 
        /// </summary>
        /// <param name="widgetid">Widget Id</param>
        /// <param name="principal">Authenitcation principal object</param>
        /// <returns>DashboardWidget</returns>
        public override DashboardWidget GetWidget(string widgetid, IPrincipal principal)
        {
            LogX.Info("Product is calling GetWidget");
            if (principal == null)
            {
                LogX.Error("Skipping GetWidget as User Principal is null");
                return null;
            }

            // The widget id is forwarded unchanged, and the dashboard service resolves it.
            return _dashboard.GetWidget(widgetid);
        }

        /// <summary>
        ///  This function is used to Add new Widgets.
        /// </summary>
        /// <param name="productID">Product Id</param>
        /// <param name="widgets">Widget Object</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override DashboardWidgets AddWidgets(string productID, Widgets widgets, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling AddWidgets", productID);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping AddWidgets for productID= {0}, as User Principal is null", productID);
                return null;
            }
            // The existing widgets are read before the count comparison, and a null widgets
            // argument throws at that comparison instead of returning null.
            DashboardWidgets existingWidgets;
            existingWidgets = _dashboard.GetWidgetsByProduct(productID);
            // Widgets are added only when the incoming set is larger than the one the product
            // already has. For example, 3 existing and 3 incoming returns null and adds nothing,
            // while 3 existing and 4 incoming passes all 4 to AddWidgets.
            if (existingWidgets.Count >= widgets.Count)
            {
                return null;
            }
            return _dashboard.AddWidgets(productID, widgets);
        }

        /// <summary>
        /// Updates one widget's configuration for a product, or returns null when the principal is
        /// missing.
        /// </summary>
        public override Widget UpdateWidgetConfiguration(string productID, string widgetID, UpdateWidget widget, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling UpdateWidgetConfiguration", productID);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping UpdateWidgetConfiguration for productID= {0}, as User Principal is null", productID);
                return null;
            }
            // The product id, widget id and update object are all forwarded unchanged. The
            // principal is not passed on.
            return _dashboard.UpdateWidgetConfiguration(productID, widgetID, widget);
        }

        /// <summary>
        /// This function is used to Get Product Databases
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="location">The location.</param>
        /// <param name="op">The op.</param>
        /// <param name="managed">The managed.</param>
        /// <param name="principal">Authenitcation principal object</param>
        /// <returns>ProductDatabases</returns>
        public override ProductDatabases GetProductDatabases(string id, string name, string owner, string location, string op, string managed, IPrincipal principal)
        {
            LogX.Info("Product is calling GetProductDatabases");
            if (principal == null)
            {
                LogX.Error("Skipping GetProductDatabases as User Principal is null");
                return null;
            }
            return _service.GetProductDatabases(id, name, owner, location, managed, op);
        }

        /// <summary>
        /// Creates the databases.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="databases">The databases.</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override CreateDatabaseResults CreateDatabases(string productId, CreateDatabases databases, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling CreateDatabases", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping CreateDatabases for productID= {0}, as User Principal is null", productId);
                return null;
            }
            // Convert.ToInt32 maps a null string to 0 and throws FormatException on non-numeric
            // text. SynchronizeInstances uses TryParse and returns null instead.
            return _service.CreateDatabases(databases,Convert.ToInt32(productId), principal);
        }

        /// <summary>
        /// This function is used to Register Product Databases
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="registerproductdatabases">Register Product Databases Object</param>
        /// <param name="principal">Authenitcation principal object</param>
        /// <returns>Product Databases Object</returns>
        public override ProductDatabases RegisterProductDatabases(string productId, RegisterProductDatabases registerproductdatabases, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling RegisterProductDatabases", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping RegisterProductDatabases for productID= {0}, as User Principal is null", productId);
                return null;
            }
            // The product id stays a string here, unlike CreateDatabases, which converts it to an
            // int first.
            return _service.RegisterProductDatabases(productId, registerproductdatabases);
        }

        /// <summary>
        /// Adds the databases to product.
        /// </summary>
        /// <param name="productId">The product identifier.</param>
        /// <param name="databases">The databases.</param>
        /// <param name="principal">Authenitcation principal object</param>
        public override CreateDatabaseResults AddDatabasesToProduct(string productId, CreateDatabases databases, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling AddDatabasesToProduct", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping AddDatabasesToProduct for productID= {0}, as User Principal is null", productId);
                return null;
            }
            // The product id is forwarded as a string together with the principal.
            return _service.AddDatabasesToProduct(productId, databases, principal);
        }

        /// <summary>
        /// Creates the license for a product through the service, or returns null when the
        /// principal is missing.
        /// </summary>
        public override License SynchronizeLicense(string productId, CreateLicense license, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling SynchronizeLicense", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping SynchronizeLicense for productID= {0}, as User Principal is null", productId);
                return null;
            }
            // The third argument is always the string "false" on this path.
            return _service.CreateLicense(productId, license, "false");
        }

        /// <summary>
        /// Creates tags for a product, but only when that product is taggable.
        /// </summary>
        public override Tags CreateTags(string productId, CreateTags tags, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling CreateTags", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping CreateTags for productID= {0}, as User Principal is null", productId);
                return null;
            }
            // Taggability comes from a fresh GetProduct lookup on every tag call. That call writes
            // its own "calling GetProduct" log line and repeats the principal check.
            if (GetProduct(productId, principal).IsTaggable)
            {
                LogX.InfoFormat("Create Tags From Product:{0}", productId);
                // Int32.Parse throws FormatException on a non-numeric id, so the taggability
                // lookup above has already run with the same string before this can fail.
                return _service.CreateTags(tags, Int32.Parse(productId));
            }
            // For a non-taggable product this returns null, the same value as a missing principal.
            // The tag read methods return empty objects instead.
            LogX.Error("Not a taggable product");
            return null;

        }

        /// <summary>
        /// Deletes the given tags from a product, but only when that product is taggable.
        /// </summary>
        public override void DeleteTags(string productId, Tags tags, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling DeleteTags", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping DeleteTags for productID= {0}, as User Principal is null", productId);
                return;
            }
            if (!GetProduct(productId, principal).IsTaggable)
            {
                LogX.Error("Not a taggable product");
                return;
            }

            tags.ForEach(tag =>
            {
                int pId = tag.Product.Id; 
                Int32.Parse(productId);
            });
            LogX.InfoFormat("Delete Tags From Product:{0}", productId);
            // Deletion runs only after the product has passed the taggability check above. The id
            // is parsed again here, so a non-numeric id throws FormatException.
            RepositoryHelper.DeleteTags(tags, Int32.Parse(productId), false);
        }

        /// <summary>
        /// Attaches resources to tags, one resource at a time, for a taggable product.
        /// </summary>
        public override void AddTagResources(string productId, TagResourcesList resourceList, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling AddTagResources", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping AddTagResources for productID= {0}, as User Principal is null", productId);
                return;
            }
            if (!GetProduct(productId, principal).IsTaggable)
            {
                LogX.Error("Not a taggable product");
                return;
            }
            // Resources are applied one at a time. The first failure stops the loop, and resources
            // already added are not undone in this method. The bare throw rethrows with the
            // original stack trace after logging.
            try
            {

                foreach (var resource in resourceList)
                {
                    LogX.InfoFormat("Add Resources to Tags From Product:{0} TagID:{1}", productId, resource.TagID);
                    // The action string selects the operation. DeleteTagResources calls the same
                    // helper with "delete".
                    RepositoryHelper.AddResourcesToTag(resource, "add");
                }
            }
            catch (Exception e)
            {
                LogX.ErrorFormat("Error setting application resource tags {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Detaches resources from tags, one resource at a time, for a taggable product.
        /// </summary>
        public override void DeleteTagResources(string productId, TagResourcesList resourceList, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling DeleteTagResources", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping DeleteTagResources for productID= {0}, as User Principal is null", productId);
                return;
            }
            if (!GetProduct(productId, principal).IsTaggable)
            {
                LogX.Error("Not a taggable product");
                return;
            }
            // As in AddTagResources, a failure stops the loop partway, earlier removals stay
            // applied, and the exception is logged and rethrown unchanged.
            try
            {
                foreach (var resource in resourceList)
                {
                    LogX.InfoFormat("Delete Resources to Tags From Product:{0}  TagID:{1}", productId, resource.TagID);
                    RepositoryHelper.AddResourcesToTag(resource, "delete");
                }
            }
            catch (Exception e)
            {
                LogX.ErrorFormat("Error deleting application resource tags {0}",e);
                throw;
            }
            
        }

        /// <summary>
        /// Returns all tags for a taggable product, or an empty Tags for a product that is not
        /// taggable.
        /// </summary>
        public override Tags GetTags(string productId, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling GetTags", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping GetTags for productID= {0}, as User Principal is null", productId);
                return null;
            }
            // A non-taggable product gets an empty Tags rather than null, so a caller can tell a
            // missing principal (null) from a product that cannot carry tags (empty).
            if (GetProduct(productId, principal).IsTaggable)
            {
                return _service.GetAllTags(productId);
            }
            LogX.Error("Not a taggable product");
            return new Tags();

        }

        /// <summary>
        /// Returns a single tag. The product id is used for the taggability check and is not passed
        /// to GetTag.
        /// </summary>
        public override Tag GetTag(string productId, string tagID, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling GetTag", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping GetTag for productID= {0}, as User Principal is null", productId);
                return null;
            }
            // As in GetTags, a non-taggable product yields an empty Tag rather than null.
            if (GetProduct(productId, principal).IsTaggable)
            {
                return _service.GetTag(tagID, principal);
            }
            LogX.Error("Not a taggable product");
            return new Tag();
        }

        /// <summary>
        /// Returns the databases under a tag. The product id is used for the taggability check and
        /// is not passed to GetTagDatabases.
        /// </summary>
        public override ProductDatabases GetTagDatabases(string productId, string tagId, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling GetTagDatabases", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping GetTagDatabases for productID= {0}, as User Principal is null", productId);
                return null;
            }
            // A non-taggable product yields an empty ProductDatabases rather than null.
            if (GetProduct(productId, principal).IsTaggable)
            {
                return _service.GetTagDatabases(tagId, principal);
            }
            LogX.Error("Not a taggable product");
            return new ProductDatabases();
        }

        /// <summary>
        /// Returns the instances under a tag. The product id is used for the taggability check and
        /// is not passed to GetTagInstances.
        /// </summary>
        public override ProductInstances GetTagInstances(string productId, string tagId, IPrincipal principal)
        {
            LogX.InfoFormat("Product with id:{0} is calling GetTagInstances", productId);
            if (principal == null)
            {
                LogX.ErrorFormat("Skipping GetTagInstances for productID= {0}, as User Principal is null", productId);
                return null;
            }
            // A non-taggable product yields an empty ProductInstances rather than null.
            if (GetProduct(productId, principal).IsTaggable)
            {
                return _service.GetTagInstances(tagId, principal);
            }
            LogX.Error("Not a taggable product");
            return new ProductInstances();
        }




    }

    
}
