using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Common.Core;
using Melretro.CoreServices.Common.Extensions;
using Melretro.CoreServices.Common.Helpers;
using Melretro.CoreServices.Common.Rest;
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

        /// <summary>
        /// The hosts answer if this does; Status tells whether the repository does too.
        /// </summary>
        public GetServiceStatusResponse GetServiceStatus()
        {
            var status = new GetServiceStatusResponse { Version = GetVersion() };
            try
            {
                status.RepositoryVersion = RepositoryHelper.GetCWFVersion();
                status.Status = "Running";
            }
            catch (Exception ex)
            {
                LogX.Error("The repository does not answer.", ex);
                status.Status = "Repository unavailable: " + ex.Message;
            }
            return status;
        }
        #endregion

        #region Product upload and registration
        /// <summary>
        /// Registers the product uploaded as Melretro.SQLsafe.CWFPlugin.Common HttpWrapper.MultipartFormDataPost sends it (ReadUpload):
        /// its bundle is deployed and its add-in started.
        /// </summary>
        public Product CreateProduct(Stream data, string displayName = null)
        {
            return Register(data, displayName, false);
        }

        /// <summary>
        /// A loosely registered product is a redirectable one: it has no add-in, so the bundle is optional.
        /// </summary>
        public Product RegisterProductLoosely(Stream data, string displayName = null)
        {
            return Register(data, displayName, true);
        }

        /// <summary>
        /// Deploys the new bundle and moves the product's endpoint from the add-in of its old version to
        /// the add-in of the new one.
        /// </summary>
        public Product UpgradeProduct(Stream data, string productId)
        {
            var current = GetProduct(productId);
            string zipName;
            var upgrade = ReadUpload<UpgradeProduct>(data, true, out zipName);
            try
            {
                upgrade.JarFile = Deployed("Jars", upgrade.JarFile);
                upgrade.WarFilePath = Deployed("War", upgrade.WarFilePath);
                DirectoryOperations.ProductExtracter(zipName, upgrade.IsWarEnabled, upgrade.IsSelfHosted);
                // As ProductCleanupHelper does: the old version's add-in is shut down unless it serves other products.
                if (!current.IsSelfHosted && RepositoryHelper.GetCountOfProductsByNameAndVersion(current.Name, current.Version) > 1)
                    Productplugins.Instance.StopProductWebServices(productId, current.Name, current.Version);
                else if (!current.IsSelfHosted)
                    Productplugins.Instance.DeactivateToken(productId, current.Name, current.Version);
                return Started(RepositoryHelper.UpgradeProduct(upgrade, current.Id));
            }
            finally
            {
                DirectoryOperations.DeleteZipDirectory(zipName);
            }
        }

        private static Product Register(Stream data, string displayName, bool loosely)
        {
            string zipName;
            var product = ReadUpload<CreateProduct>(data, !loosely, out zipName);
            try
            {
                if (displayName != null)
                    product.InstanceName = displayName;
                if (loosely)
                    product.IsRedirectable = 1;
                product.RegisteringUser = CurrentUser.Account;
                product.RegistrationDateTime = DateTime.UtcNow;
                product.JarFile = Deployed("Jars", product.JarFile);
                product.WarFilePath = Deployed("War", product.WarFilePath);
                if (zipName != null)
                    DirectoryOperations.ProductExtracter(zipName, product.IsWarEnabled, product.IsSelfHosted);
                return Started(RepositoryHelper.CreateProduct(product));
            }
            finally
            {
                if (zipName != null)
                    DirectoryOperations.DeleteZipDirectory(zipName);
            }
        }

        /// <summary>
        /// The product with its auth token; its add-in is started unless it is self-hosted or redirectable.
        /// </summary>
        private static Product Started(Product product)
        {
            ProductInfoProvider.SetProductAuthToken(product);
            if (!product.IsSelfHosted && !product.IsRedirectable)
                Productplugins.Instance.StartAddIns(product);
            return product;
        }

        /// <summary>
        /// Where ProductExtracter copies the bundle's jar or war file (folder "Jars" or "War"); the
        /// product keeps that path (ProductCleanupHelper, CreateProductZip read the file there).
        /// </summary>
        private static string Deployed(string folder, string file)
        {
            return string.IsNullOrEmpty(file) ? file
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProductPlugins", folder, DirectoryOperations.GetJarFileName(file));
        }

        /// <summary>
        /// Reads the multipart/form-data body that Melretro.SQLsafe.CWFPlugin.Common HttpWrapper.MultipartFormDataPost writes. The part
        /// with a file name is the bundle, {MELRETRO_NAME}_{PRODUCT_NAME}-{PRODUCT_VERSION}.zip holding
        /// that folder with AddIns, Jars (and War): it is saved in the base directory, where
        /// DirectoryOperations takes it by that name (zipName, null without one). The other part is the
        /// product's JSON.
        /// </summary>
        private static T ReadUpload<T>(Stream data, bool bundleRequired, out string zipName) where T : class
        {
            byte[] body = Misc.ToByteArray(data), crlf = Encoding.UTF8.GetBytes("\r\n"), headersEnd = Encoding.UTF8.GetBytes("\r\n\r\n");
            int end = body.Length == 0 ? -1 : Misc.IndexOf(body, crlf, 0), zipAt = 0, zipLength = 0;
            T value = null;
            zipName = null;
            if (end > 0)
            {
                byte[] delimiter = Encoding.UTF8.GetBytes("\r\n" + Encoding.UTF8.GetString(body, 0, end));
                for (int start = end + 2, next; start < body.Length && (next = Misc.IndexOf(body, delimiter, start)) != -1; start = next + delimiter.Length + 2)
                {
                    int content = Misc.IndexOf(body, headersEnd, start) + headersEnd.Length;
                    if (content < headersEnd.Length || content > next)
                        break;
                    var file = Regex.Match(Encoding.UTF8.GetString(body, start, content - start), "filename=\"([^\"]+)\"");
                    if (file.Success)
                    {
                        zipName = Path.GetFileName(file.Groups[1].Value);
                        zipAt = content;
                        zipLength = next - content;
                    }
                    else
                        value = JsonHelper.FromJSON<T>(Encoding.UTF8.GetString(body, content, next - content)) ?? value;
                }
            }
            if (value == null || (bundleRequired && zipName == null))
            {
                LogX.ErrorFormat("Product upload without {0}", value == null ? "the product" : "the bundle");
                throw new CoreWebFaultException(HttpStatusCode.BadRequest, "The upload should hold the product as JSON" + (bundleRequired ? " and its bundle (zip file)" : ""));
            }
            if (zipName != null)
                using (var zip = File.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, zipName)))
                    zip.Write(body, zipAt, zipLength);
            return value;
        }
        #endregion

        #region Product migration and discovery
        /// <summary>
        /// The product's own services (IProduct GET /Product at Host:Port) give its registration; it is
        /// registered here with that location and account, and told this dashboard.
        /// </summary>
        public Product AddProduct(AddProduct product)
        {
            var create = Found(Remote<CreateProduct>(string.Format("http://{0}:{1}/Product", product.Host, product.Port), product.User, product.Password, HttpVerb.GET, null), "Product at", product.Host + ":" + product.Port);
            create.ProductServicesHost = product.Host;
            create.ProductServicesPort = product.Port;
            create.ConnectionUser = product.User;
            create.ConnectionPassword = product.Password;
            create.RegisteringUser = CurrentUser.Account;
            create.RegistrationDateTime = DateTime.UtcNow;
            var added = Started(RepositoryHelper.CreateProduct(create));
            NotificationHelper.ProductRegistration(added, product);
            return added;
        }

        /// <summary>
        /// Moves the product to the dashboard given: that dashboard registers it (AddProduct) and takes its
        /// users, instances, licence, databases and tags (MigrateProductData); the product is then told its
        /// new dashboard and attempt. A dry run registers nothing and sends the data for product -1, so the
        /// result only shows the mappings and conflicts.
        /// </summary>
        public MigrateProductResult MigrateProduct(string productId, Dashboard dashboard, string dryRun)
        {
            var source = GetProduct(productId);
            var dry = ToBool(dryRun, "dryRun", false);
            var remote = string.Format("http://{0}:{1}/MelretroCoreServices/v1", dashboard.Host, dashboard.Port);
            string minCwf;
            if (Constants.ProductsMinCwfMigrationConfig != null && Constants.ProductsMinCwfMigrationConfig.TryGetValue(source.Name, out minCwf))
            {
                var version = Remote<string>(remote + "/Version", dashboard.User, dashboard.Password, HttpVerb.GET, null);
                if (new Version(version) < new Version(minCwf))
                    throw new CoreWebFaultException(HttpStatusCode.PreconditionFailed, string.Format("{0} migrates to dashboard version {1} or later; the dashboard is {2}", source.Name, minCwf, version));
            }
            var attemptID = RepositoryHelper.AddProductMigration(source.Id, MigrationStatus.InProgress, dashboard, true);
            try
            {
                var destination = dry ? new Product { Id = -1 } : Remote<Product>(remote + "/Products/Register", dashboard.User, dashboard.Password, HttpVerb.POST,
                    new AddProduct { Host = source.ProductServicesHost, Port = source.ProductServicesPort, User = source.ConnectionUser, Password = EncryptionHelper.QuickDecrypt(source.ConnectionPassword) }.ToJSON());
                var result = Remote<MigrateProductResult>(remote + "/Products/" + destination.Id + "/Migrate/Data?dryRun=" + dry, dashboard.User, dashboard.Password, HttpVerb.POST, Export(source.Id).ToJSON());
                RepositoryHelper.UpdateProductWithMigrationDetails(attemptID, result.Status, result.MigratedData.ToJSON(), false);
                if (!dry)
                    NotificationHelper.ProductMigration(source, destination, dashboard, result.AttemptID, true);
                return result;
            }
            catch
            {
                RepositoryHelper.UpdateProductWithMigrationDetails(attemptID, MigrationStatus.Failed, "{}", false);
                throw;
            }
        }

        /// <summary>
        /// The products registered with this dashboard and where their services run: what another
        /// dashboard can take (GetRemoteProducts, then AddProduct with Host and Port).
        /// </summary>
        public List<LocalProduct> GetLocalProducts()
        {
            return RepositoryHelper.GetProducts(false).Where(p => p.Id != CwfId).Select(p => new LocalProduct
            {
                Name = p.Name, Version = p.Version, InstanceName = p.InstanceName, Host = p.ProductServicesHost, Port = p.ProductServicesPort
            }).ToList();
        }

        /// <summary>
        /// The local products of the dashboard at credentials.Location (host[:port]) that are not registered here.
        /// </summary>
        public List<LocalProduct> GetRemoteProducts(UpdateProduct credentials)
        {
            var location = credentials.Location.Contains(":") ? credentials.Location : credentials.Location + ":" + Constants.ServicePort;
            var registered = RepositoryHelper.GetProducts(false);
            return Remote<List<LocalProduct>>("http://" + location + "/MelretroCoreServices/v1/Products/Local", credentials.ConnectionUser, credentials.ConnectionPassword, HttpVerb.GET, null)
                .Where(r => !registered.Any(p => p.Name == r.Name && p.InstanceName == r.InstanceName)).ToList();
        }

        /// <summary>
        /// The receiving side of MigrateProduct: the data goes into the product (a dry run is undone) and its
        /// add-in is told the result. A dry run (or product -1) records no attempt (AttemptID -1).
        /// </summary>
        public MigrateProductResult MigrateProductData(string productID, MigrateProduct product, string dryRun = "false")
        {
            var id = ToInt(productID, "productID");
            var dry = ToBool(dryRun, "dryRun", false);
            var attemptID = dry || id == -1 ? -1 : RepositoryHelper.AddProductMigration(id, MigrationStatus.InProgress,
                new Dashboard { Host = Constants.CWFHostName, Port = Constants.ServicePort, User = CurrentUser.Account }, true);
            try
            {
                var result = new MigrateProductResult { AttemptID = attemptID, Status = MigrationStatus.MigratedSuccesfully, MigratedData = RepositoryHelper.MigrateProduct(id, product, dry, attemptID) };
                var migrated = dry ? null : RepositoryHelper.GetProduct(id);
                if (migrated != null)
                    Productplugins.Instance.UpdateProductWithMigrationDetails(migrated, result);
                return result;
            }
            catch
            {
                if (attemptID != -1)
                    RepositoryHelper.UpdateProductWithMigrationDetails(attemptID, MigrationStatus.Failed, "{}", false);
                throw;
            }
        }

        /// <summary>
        /// What MigrateProduct sends: the product's users (with their first role), instances, licence, databases
        /// (with their status for the product) and tags.
        /// </summary>
        private static MigrateProduct Export(int productID)
        {
            return new MigrateProduct
            {
                users = new MigrateUsers(RepositoryHelper.GetUsersAssociatedWithProduct(productID).Select(u => new MigrateUser(u))),
                instances = RepositoryHelper.GetInstancesManagedByProduct(productID),
                license = RepositoryHelper.GetLicenseForProduct(productID),
                databases = new MigrateDatabases(RepositoryHelper.GetDatabasesManagedByProduct(productID).Select(d => new MigrateDatabase
                {
                    Id = d.Id, Name = d.Name, UtcFirstSeen = d.UtcFirstSeen, Owner = d.Owner, InstanceID = d.Instance.Id,
                    Status = d.Products.Where(p => p.Id == productID).Select(p => p.Status).FirstOrDefault()
                })),
                tags = RepositoryHelper.GetTagsManagedByProduct(productID)
            };
        }

        /// <summary>
        /// One JSON call, with Basic authentication, to another dashboard or to a product's services; a call
        /// that fails is a BadGateway fault.
        /// </summary>
        private static T Remote<T>(string url, string user, string password, HttpVerb method, string body) where T : class
        {
            var rest = new RestClient { EndPoint = url, Method = method, PostData = body };
            rest.SetAuthenticationHeader(user, password);
            try
            {
                return JsonHelper.FromJSON<T>(rest.MakeRequest());
            }
            catch (WebException ex)
            {
                LogX.ErrorFormat("{0} {1} failed: {2}", method, url, ex);
                throw new CoreWebFaultException(HttpStatusCode.BadGateway, string.Format("{0} {1} failed: {2}", method, url, ex.Message));
            }
        }
        #endregion

        #region Roles
        /// <summary>
        /// Mails the EmailSubject / EmailMessage settings (console address as {0}) to EmailDetail.To,
        /// from the mail account of the settings; EmailSettings decrypts its stored password.
        /// </summary>
        public void InviteUser(EmailDetail EmailDetail)
        {
            var mail = new EMailHelper(new EmailSettings(Constants.SmtpServerName, Constants.SmtpServerPort, Constants.UseSSL,
                Constants.EmailUserName, Constants.EmailPassword, Constants.EmailUserName, null, EmailDetail.To, null, null));
            mail.SendEMail(Properties.Settings.Default.EmailSubject, string.Format(Properties.Settings.Default.EmailMessage, EmailDetail.ConsoleUrl));
        }
        #endregion

        public MigratedData GetProductMigrationDetails(string attemptID)
        {
            return RepositoryHelper.GetProductMigrationDetails(ToInt(attemptID, "attemptID"));
        }
    }
}
