/*
 * Serves the bus service's operations on product instances, instance inventory, databases and
 * licences. Most methods parse string route values with ToInt or ToBool under the parameter's name
 * and hand the typed values to RepositoryHelper. Several operations have two overloads: one takes
 * the caller from WebHelper.GetUserFromContext and forwards to one taking an IPrincipal, which
 * records the caller through LogCaller before the repository is touched. Single-item lookups pass
 * their result, a label and the requested key to Found. Batch creation makes one repository call
 * per item and collects each created item with the action the repository reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Helpers;
using PluginCommon;
using PluginCommon.Filters;
using PluginCommon.WidgetContracts;

namespace Melretro.CoreServices.Bus
{
    public partial class BusService
    {
        #region Instances of products
        public ConnectionCredentials GetConnectionCredentialsOfProductInstance(string instanceId)
        {
            // The string id is parsed by ToInt under the name "instanceId" before the repository
            // is asked; the result, a label and the raw id then go to Found.
            return Found(RepositoryHelper.GetConnectionCredentialsOfProductInstance(ToInt(instanceId, "instanceId")), "Connection credentials of instance", instanceId);
        }

        public Products GetIntancesOfProduct(string productName, string version, string instanceName = null)
        {
            var products = RepositoryHelper.GetIntancesOfProduct(productName, version);
            // A null or empty instance name returns every instance of the product and version
            // unfiltered; otherwise the match ignores case, so "Main" and "MAIN" select the same
            // instances.
            if (string.IsNullOrEmpty(instanceName))
                return products;
            return new Products(products.Where(p => string.Equals(p.InstanceName, instanceName, StringComparison.OrdinalIgnoreCase)));
        }

        public Product GetProductInstance(string productName, string version, string instanceName)
        {
            // The repository takes the instance name before the version, unlike this method; the
            // key for Found joins the three values with slashes, e.g. "Db/2.1/Main".
            return Found(RepositoryHelper.GetProduct(productName, instanceName, version), "Product instance", productName + "/" + version + "/" + instanceName);
        }

        public Products GetProductInstances(string productName, string version)
        {
            return RepositoryHelper.GetIntancesOfProduct(productName, version);
        }

        /// <summary>
        /// Answers 200 when the product (of that instance name, if given) is registered, else 404.
        /// </summary>
        public void CheckIntancesOfProductExists(string productname, string version, string instancename)
        {
            // Without an instance name, a count above zero for the name and version is enough;
            // with one, that exact product instance must exist.
            bool exists = string.IsNullOrEmpty(instancename)
                ? RepositoryHelper.GetCountOfProductsByNameAndVersion(productname, version) > 0
                : RepositoryHelper.GetProduct(productname, instancename, version) != null;
            if (!exists)
                throw new CoreWebFaultException(HttpStatusCode.NotFound, string.Format("Product {0} {1} {2} is not registered", productname, version, instancename));
        }
        #endregion

        #region Instance inventory
        public ProductInstances GetProductInstances(string name, string owner, string location, string op, string managed, bool userSpecific)
        {
            // The converted value is not kept: managed goes on to the repository as the original
            // string.
            ToBool(managed, "managed", false);
            return RepositoryHelper.GetProductInstances(name, owner, location, op, managed, userSpecific);
        }

        public CreateInstanceResults CreateInstances(CreateInstances instance, int productId = -1)
        {
            // productId defaults to -1 when no product is named, and that value reaches
            // RepositoryHelper.CreateInstance unchanged.
            return CreateInstances(instance, productId, WebHelper.GetUserFromContext());
        }

        public CreateInstanceResults CreateInstances(CreateInstances instances, int productId, IPrincipal principal)
        {
            LogCaller("CreateInstances", principal);
            var results = new CreateInstanceResults();
            // One repository call per instance, in input order, so results line up with the input;
            // each holds the created item and the action string the repository set through its out
            // parameter. An empty input gives an empty result, and a throw part-way leaves earlier
            // instances created.
            foreach (var instance in instances)
            {
                string action;
                var created = RepositoryHelper.CreateInstance(instance, out action, productId);
                results.Add(new CreateInstanceResult(created, action));
            }
            return results;
        }

        public ProductInstances RegisterProductInstances(string productid, RegisterProductInstances registerproductinstances)
        {
            return RegisterProductInstances(productid, registerproductinstances, WebHelper.GetUserFromContext());
        }

        public ProductInstances RegisterProductInstances(string productid, RegisterProductInstances registerproductinstances, IPrincipal principal)
        {
            LogCaller("RegisterProductInstances", principal);
            return RepositoryHelper.RegisterProductInstances(ToInt(productid, "productid"), registerproductinstances);
        }

        public void UnregisterProductInstances(string productid, Instances instances)
        {
            UnregisterProductInstances(productid, instances, WebHelper.GetUserFromContext());
        }

        public void UnregisterProductInstances(string productid, Instances instances, IPrincipal principal)
        {
            LogCaller("UnregisterProductInstances", principal);
            RepositoryHelper.UnregisterProductInstances(instances, ToInt(productid, "productid"));
        }

        public void DeleteUnmanagedInstance(string instanceid)
        {
            RepositoryHelper.DeleteInstance(ToInt(instanceid, "instanceid"));
        }

        public IEnumerable<InstanceByAlerts> GetInstancesByAlerts(string count, string instance = "")
        {
            // count and instance are applied by Limited to a fresh LimitedOutputFilter, and what
            // Limited returns is handed to the widget source.
            return _widgets.GetInstancesByAlerts(Limited(new LimitedOutputFilter(), count, instance));
        }

        public IEnumerable<InstanceInfoBase> GetInstancesAllowedForCurrentUser()
        {
            // A fresh PermissionFilter is passed through Filter before the repository uses it to
            // pick the current user's instances.
            return Repository.GetInstancesAllowedForCurrentUser(Filter(new PermissionFilter()));
        }

        /// <summary>
        /// dryRun is not supported by the repository: the instances are always created.
        /// </summary>
        public CreateInstanceResults AddInstancesToProduct(string productId, CreateInstances instances, string dryRun)
        {
            return CreateInstances(instances, ToInt(productId, "productId"), WebHelper.GetUserFromContext());
        }

        /// <summary>
        /// Sets the instance's status for the product and tells the product's add-in.
        /// </summary>
        public void UpdateInstanceStatus(string productID, string instanceID, string status)
        {
            int productId = ToInt(productID, "productID");
            int instanceId = ToInt(instanceID, "instanceID");
            InstanceStatus instanceStatus;
            // Enum.TryParse also accepts numeric strings and comma lists, so "42" parses to an
            // undefined value 42; the Enum.IsDefined check turns such input into a 400 along with
            // names that do not parse at all.
            if (!Enum.TryParse(status, true, out instanceStatus) || !Enum.IsDefined(typeof(InstanceStatus), instanceStatus))
                throw new CoreWebFaultException(HttpStatusCode.BadRequest, "Invalid instance status " + status);
            // Both lookups run before anything is written, so RegisterProductInstance and the
            // add-in call happen only after Found has returned both items.
            var product = Found(RepositoryHelper.GetProduct(productId), "Product", productId);
            var instance = Found(RepositoryHelper.GetInstance(instanceId), "Instance", instanceId);
            // The repository is updated before the add-in is told; if the add-in call throws, the
            // stored status stays changed.
            RepositoryHelper.RegisterProductInstance(productId, instanceId, instanceStatus);
            Productplugins.Instance.UpdateInstanceStatus(product, instance, instanceStatus);
        }

        public ProductInstances GetFilteredInstances(InstanceOptions options)
        {
            return RepositoryHelper.GetFilteredInstances(options);
        }

        public ProductInstance UpdateInstance(string InstanceID, ProductInstance instance)
        {
            // The id from the route overwrites any Id in the body, so the body cannot point the
            // update at another instance.
            instance.Id = ToInt(InstanceID, "InstanceID");
            return Found(RepositoryHelper.UpdateInstance(instance), "Instance", InstanceID);
        }

        public ProductInstances GetInstancesHavingDatabase()
        {
            return RepositoryHelper.GetIntancesHavingDatabase();
        }
        #endregion

        #region Databases
        public CreateDatabaseResults AddDatabasesToProduct(string productId, CreateDatabases Databases)
        {
            return AddDatabasesToProduct(productId, Databases, WebHelper.GetUserFromContext());
        }

        public CreateDatabaseResults AddDatabasesToProduct(string productId, CreateDatabases databases, IPrincipal principal)
        {
            // The route's product id is parsed here; CreateDatabases then logs the caller and
            // creates each database.
            return CreateDatabases(databases, ToInt(productId, "productId"), principal);
        }

        public CreateDatabaseResults CreateDatabases(CreateDatabases databases, int productId, IPrincipal principal)
        {
            LogCaller("CreateDatabases", principal);
            var results = new CreateDatabaseResults();
            // Same pattern as CreateInstances: one repository call per database in input order,
            // each result pairing the created item with the action reported through the out
            // parameter.
            foreach (var database in databases)
            {
                string action;
                var created = RepositoryHelper.CreateDatabase(database, out action, productId);
                results.Add(new CreateDatabaseResult(created, action));
            }
            return results;
        }

        public Databases GetDatabasesForInstance(string instanceID)
        {
            return RepositoryHelper.GetDatabasesForInstanceID(ToInt(instanceID, "instanceID"));
        }

        public Databases GetDatabases()
        {
            return RepositoryHelper.GetDatabases();
        }

        public IEnumerable<DatabaseInfoBase> GetDatabasesAllowedForCurrentUser()
        {
            return Repository.GetDatabasesAllowedForCurrentUser(Filter(new PermissionFilter()));
        }

        public void UnregisterProductDatabases(string productId, Databases Databases)
        {
            RepositoryHelper.UnregisterProductDatabases(Databases, ToInt(productId, "productId"));
        }

        public ProductDatabases RegisterProductDatabases(string productid, RegisterProductDatabases registerproductdatabases)
        {
            return RepositoryHelper.RegisterProductDatabases(ToInt(productid, "productid"), registerproductdatabases);
        }

        /// <summary>
        /// The repository helper takes op before managed, and filters its first argument against
        /// the database id.
        /// </summary>
        public ProductDatabases GetProductDatabases(string productId, string name, string owner, string location, string managed, string operation)
        {
            // As in GetProductInstances, the converted flag is discarded and managed is passed on
            // as a string.
            ToBool(managed, "managed", false);
            return RepositoryHelper.GetProductDatabases(productId, name, owner, location, operation, managed);
        }
        #endregion

        #region Licenses
        public Licenses GetAllLicenses()
        {
            return RepositoryHelper.GetAllLicenses();
        }

        /// <summary>
        /// dryRun is not supported by the repository: the licence is always stored.
        /// </summary>
        public License CreateLicense(string productId, CreateLicense license, string dryRun = "false")
        {
            // The route's product id replaces whatever ProductId the body carried before the
            // licence is stored.
            license.ProductId = ToInt(productId, "productId");
            return RepositoryHelper.CreateLicense(license);
        }
        #endregion
    }
}
