using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Common.Core;
using Melretro.CoreServices.Helpers;
using Melretro.CoreServices.Helpers.Interfaces;
using PluginCommon;
using PluginCommon.Attributes;
using PluginCommon.Filters;
using PluginCommon.WidgetContracts;
using TracerX;

namespace Melretro.CoreServices.Bus
{
    /// <summary>
    /// The bus REST API (IBusService) and the members AutomationHost calls for the add-ins. One
    /// instance serves every request (the host is given an instance). REST calls take the user
    /// from the request context; add-in calls pass their principal. CustomAuthorizationManager
    /// reflects on this class by operation name, so [AllowReadOnlyUsers] is repeated here and
    /// those operations have no overloads.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public partial class BusService : IBusService
    {
        private static readonly Logger LogX = Logger.GetLogger("BusService");

        private readonly IWidgetsRepository _widgets = new LoggedWidgetRepositoryWrapper(new WidgetsRepository(), LogX);

        private static IRepository Repository
        {
            get { return new Helpers.Repository(); }
        }

        public BusService()
        {
        }

        #region Helpers
        private static int ToInt(string value, string name)
        {
            int result;
            if (!int.TryParse(value, out result))
            {
                LogX.ErrorFormat("Invalid {0} passed: {1}", name, value);
                throw new CoreWebFaultException(HttpStatusCode.BadRequest, string.Format("{0} should be numeric. {0}={1}", name, value));
            }
            return result;
        }

        /// <summary>
        /// A count or offset from the query string; empty gives whenEmpty (null: required).
        /// </summary>
        private static int ToCount(string value, string name, int? whenEmpty = null)
        {
            if (string.IsNullOrEmpty(value) && whenEmpty.HasValue)
                return whenEmpty.Value;
            int result = ToInt(value, name);
            if (result < 0)
                throw new CoreWebFaultException(HttpStatusCode.BadRequest, string.Format("{0} should not be negative. {0}={1}", name, value));
            return result;
        }

        private static bool ToBool(string value, string name, bool whenEmpty)
        {
            if (string.IsNullOrEmpty(value))
                return whenEmpty;
            bool result;
            if (!bool.TryParse(value.Trim(), out result))
            {
                LogX.ErrorFormat("Invalid {0} passed: {1}", name, value);
                throw new CoreWebFaultException(HttpStatusCode.BadRequest, string.Format("{0} should be true or false. {0}={1}", name, value));
            }
            return result;
        }

        private static T Found<T>(T value, string what, object id) where T : class
        {
            if (value == null)
            {
                LogX.ErrorFormat("{0} {1} not found", what, id);
                throw new CoreWebFaultException(HttpStatusCode.NotFound, string.Format("{0} {1} not found", what, id));
            }
            return value;
        }

        private static int CwfId
        {
            get { return WebHelper.GetCWFProduct().Id; }
        }

        private static User CurrentUser
        {
            get { return WebHelper.GetUserFromContext().User; }
        }

        private static T Filter<T>(T filter) where T : PermissionFilter
        {
            filter.SetPermissionFilter(CurrentUser);
            return filter;
        }

        private static T Limited<T>(T filter, string count, string instance) where T : LimitedOutputFilter
        {
            filter.Count = ToCount(count, "count");
            filter.InstanceName = string.IsNullOrEmpty(instance) ? null : instance;
            return Filter(filter);
        }

        private static void LogCaller(string operation, IPrincipal principal)
        {
            LogX.InfoFormat("{0} called by {1}", operation,
                principal == null || principal.Identity == null ? "(no principal)" : principal.Identity.Name);
        }

        private static CoreWebFaultException NotImplemented(string operation)
        {
            LogX.ErrorFormat("{0} is not implemented", operation);
            return new CoreWebFaultException(HttpStatusCode.NotImplemented, operation + " is not implemented");
        }
        #endregion

        #region Alerts
        public Alerts GetAlerts()
        {
            return RepositoryHelper.GetAlerts();
        }

        public void CreateAlerts(Alerts alerts)
        {
            RepositoryHelper.CreateAlerts(alerts);
        }

        public void UpdateAlerts(Alerts alerts)
        {
            RepositoryHelper.UpdateAlerts(alerts);
        }

        public void DeleteAlerts(Alerts alerts)
        {
            RepositoryHelper.DeleteAlerts(alerts);
        }

        /// <summary>
        /// Add-in alert sync: replaces the product's alerts with the given ones.
        /// </summary>
        public void AlertSynchronization(string productId, Alerts alerts)
        {
            RepositoryHelper.UpdateProductAlerts(alerts, ToInt(productId, "productId"));
        }

        public Alerts GetFilteredAlerts(int productId = 0, string instance = null)
        {
            return RepositoryHelper.GetFilteredAlerts(productId, instance);
        }

        [AllowReadOnlyUsers]
        public IEnumerable<AlertMetadata> GetAlertsMetadata(IEnumerable<AlertMetadataFilterItem> filterItems)
        {
            return Repository.GetAlertsMetadata(new AlertMetadataFilter(filterItems ?? new AlertMetadataFilterItem[0]));
        }

        public IEnumerable<AlertDetails> GetFilteredAlerts(string products, string categories, string severities, string metrics, string offset, string count, string tags = null)
        {
            return _widgets.GetFilteredAlerts(Filter(new AlertsFilter
            {
                Products = products,
                Categories = categories,
                Severities = severities,
                Metrics = metrics,
                Tags = tags,
                Offset = ToCount(offset, "offset", 0),
                Count = ToCount(count, "count")
            }));
        }

        public AlertCounts GetAlertCounts(string instance = "")
        {
            // A LimitedOutputFilter so that the instance reaches the procedure.
            return _widgets.GetAlertCounts(Filter(new LimitedOutputFilter { InstanceName = string.IsNullOrEmpty(instance) ? null : instance }));
        }

        public IEnumerable<AlertsByMetric> GetAlertsByMetric(string count, string instance = "")
        {
            return _widgets.GetAlertsByMetric(Limited(new AlertsByMetricFilter(), count, instance));
        }

        public IEnumerable<AlertsByCategory> GetAlertsByCategory(string count, string instance = "")
        {
            return _widgets.GetAlertsByCategory(Limited(new LimitedOutputFilter(), count, instance));
        }

        public IEnumerable<string> GetAllMetrics()
        {
            return Repository.GetAllMetrcis(Filter(new PermissionFilter()));
        }

        [AllowReadOnlyUsers]
        public void CreateUpdateAlertsMetadata(AlertsMetadata metadata)
        {
            RepositoryHelper.CreateUpdateAlertsMetadata(metadata);
        }
        #endregion

        #region Widgets and dashboard
        public IEnumerable<ProductByAlert> GetProductsByAlerts(string count, string instance = "")
        {
            return _widgets.GetProductsByAlerts(Limited(new LimitedOutputFilter(), count, instance));
        }

        public IEnumerable<ProductBase> GetProductsForCurrentUser()
        {
            return _widgets.GetProductsForCurrentUser(Filter(new PermissionFilter()));
        }
        #endregion

        #region Service controls
        public string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public GetServiceStatusResponse GetServiceStatus()
        {
            throw NotImplemented("GetServiceStatus");
        }
        #endregion

        #region Product upload, registration, migration and discovery (not implemented yet)
        public Product CreateProduct(Stream data, string displayName = null)
        {
            throw NotImplemented("CreateProduct");
        }

        public Product RegisterProductLoosely(Stream data, string displayName = null)
        {
            throw NotImplemented("RegisterProductLoosely");
        }

        public Product UpgradeProduct(Stream data, string productId)
        {
            throw NotImplemented("UpgradeProduct");
        }

        public Product AddProduct(AddProduct product)
        {
            throw NotImplemented("AddProduct");
        }

        public MigrateProductResult MigrateProduct(string productId, Dashboard dashboard, string dryRun)
        {
            throw NotImplemented("MigrateProduct");
        }

        public List<LocalProduct> GetLocalProducts()
        {
            throw NotImplemented("GetLocalProducts");
        }

        public List<LocalProduct> GetRemoteProducts(UpdateProduct credentials)
        {
            throw NotImplemented("GetRemoteProducts");
        }

        public MigrateProductResult MigrateProductData(string productID, MigrateProduct product, string dryRun = "false")
        {
            throw NotImplemented("MigrateProductData");
        }

        public void InviteUser(EmailDetail EmailDetail)
        {
            throw NotImplemented("InviteUser");
        }
        #endregion

        public MigratedData GetProductMigrationDetails(string attemptID)
        {
            return RepositoryHelper.GetProductMigrationDetails(ToInt(attemptID, "attemptID"));
        }
    }
}
