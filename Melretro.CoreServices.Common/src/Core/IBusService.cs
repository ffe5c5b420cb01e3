/*
 * Declares the bus REST contract as a WCF service. Each operation's WebGet or WebInvoke attribute
 * binds an HTTP method and a URI template to a method. Template variables are matched to
 * parameters by name without regard to case, so {productid} fills productId. A parameter not named
 * in the template is read from the JSON request body. Many query variables are declared as
 * strings, and BusService parses them itself, answering non-numeric, negative or non-boolean input
 * with a 400 fault. BusService implements the contract as one instance for all requests.
 * Overloaded methods carry distinct Name values because operation names must be unique within a
 * contract.
 */
namespace Melretro.CoreServices.Common.Core {
    using PluginCommon;
    using PluginCommon.Attributes;
    using PluginCommon.Filters;
    using PluginCommon.WidgetContracts;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Web.Script.Serialization;
    using System.IO;

    /// <summary>
    /// Contract implemented by BusService, which is hosted as a single instance, so any state its
    /// implementation keeps is shared across concurrent requests. CustomAuthorizationManager finds
    /// [AllowReadOnlyUsers] by operation name on BusService rather than here, so an attribute added
    /// here must also be added there.
    /// </summary>
    [ServiceContract]
    public interface IBusService {
        #region Alerts
        /// <summary>
        /// Takes no filter parameters: BusService returns RepositoryHelper.GetAlerts() as is. The
        /// literal "/all" segment keeps this GET apart from the query-string GET on /Alerts further
        /// down.
        /// </summary>
        [OperationContract(AsyncPattern = false, Name = "Alerts")]
        [Description("Get a filtered list of alerts")]
        [WebGet(UriTemplate = "/Alerts/all", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Alerts GetAlerts();

        /// <summary>
        /// POST, PUT and DELETE share the "/Alerts" template and are told apart only by HTTP
        /// method. Each takes the whole Alerts list from the body and passes it straight to the
        /// matching RepositoryHelper call.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Register or un-delete an alert")]
        [WebInvoke(Method = "POST", UriTemplate = "/Alerts", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void CreateAlerts(Alerts alerts);

        /// <summary>
        /// Same template as CreateAlerts; the PUT method alone routes the request here.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Update list of alerts")]
        [WebInvoke(Method = "PUT", UriTemplate = "/Alerts", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UpdateAlerts(Alerts alerts);

        /// <summary>
        /// A DELETE that carries its list in the request body, so clients must be able to send a
        /// body with DELETE.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Delete list of alerts")]
        [WebInvoke(Method = "DELETE", UriTemplate = "/Alerts", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DeleteAlerts(Alerts alerts);

        /// <summary>
        /// The operation name "FileteredAlerts" is used as spelled, since clients and the
        /// authorization lookup match on it. It differs from the string-parameter overload's name
        /// so that both can live in one contract. BusService passes productId and instance
        /// unchanged to RepositoryHelper.GetFilteredAlerts.
        /// </summary>
        [Description("Get a filtered list of all alerts")]
        [OperationContract(AsyncPattern = false, Name = "FileteredAlerts")]
        [WebGet(UriTemplate = "/Alerts?productId={productId}&instance={instance}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Alerts GetFilteredAlerts(int productId = 0, string instance = null);

        #region New Alerts Page
        /// <summary>
        /// POST is used for a read so that the filter list can travel in the body. A null body
        /// becomes an empty AlertMetadataFilterItem array before the AlertMetadataFilter is built.
        /// [AllowReadOnlyUsers] here is matched by the copy on BusService's method.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Get alerts metadata")]
        [AllowReadOnlyUsers]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/AlertsMetadata",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<AlertMetadata> GetAlertsMetadata(IEnumerable<AlertMetadataFilterItem> filterItems);

        /// <summary>
        /// Every query value is a string. Offset goes through ToCount with 0 when empty; count is
        /// required. For example, offset="" and count="25" give Offset 0 and Count 25. Count "" or
        /// "-1" fails with 400. Products, categories, severities, metrics and tags are passed
        /// through unparsed, and the filter is restricted to the current user's permissions before
        /// _widgets runs it.
        /// </summary>
        [Description("Get filtered alerts")]
        [OperationContract(AsyncPattern = false, Name = "GetFilteredAlerts")]
        [WebGet(UriTemplate = "/GetFilteredAlerts?products={products}&categories={categories}&severities={severities}&metrics={metrics}&offset={offset}&count={count}&tags={tags}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<AlertDetails> GetFilteredAlerts(string products, string categories, string severities, string metrics, string offset, string count, string tags = null);

        /// <summary>
        /// An empty or missing instance becomes a null InstanceName. A LimitedOutputFilter is
        /// built, even though no count is set, only so that the instance name reaches the query.
        /// The result is limited to what the current user may see.
        /// </summary>
        [Description("Get alert counts")]
        [OperationContract(AsyncPattern = false, Name = "GetAlertCounts")]
        [WebGet(UriTemplate = "/GetAlertCounts?instance={instance}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        AlertCounts GetAlertCounts(string instance = "");

        /// <summary>
        /// The count is required and must be a non-negative integer (parsed by ToCount with no
        /// default). An empty instance becomes null. The AlertsByMetricFilter is then
        /// permission-filtered for the current user.
        /// </summary>
        [Description("Get alerts by metric")]
        [OperationContract(AsyncPattern = false, Name = "GetAlertsByMetric")]
        [WebGet(UriTemplate = "/GetAlertsByMetric?count={count}&instance={instance}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<AlertsByMetric> GetAlertsByMetric(string count, string instance = "");

        /// <summary>
        /// Same count and instance rules as GetAlertsByMetric, but with a plain
        /// LimitedOutputFilter.
        /// </summary>
        [Description("Get alerts by category")]
        [OperationContract(AsyncPattern = false, Name = "GetAlertsByCategory")]
        [WebGet(UriTemplate = "/GetAlertsByCategory?count={count}&instance={instance}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<AlertsByCategory> GetAlertsByCategory(string count, string instance = "");

        /// <summary>
        /// Returns only the metric names visible to the current user. BusService builds a
        /// PermissionFilter for the caller and passes it to the repository.
        /// </summary>
        [Description("Get all metrics.")]
        [OperationContract(AsyncPattern = false, Name = "GetAllMetrics")]
        [WebGet(UriTemplate = "/GetAllMetrics", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<string> GetAllMetrics();

        /// <summary>
        /// Open to read-only users like GetAlertsMetadata. The copy of [AllowReadOnlyUsers] on
        /// BusService is what the authorization check reads.
        /// </summary>
        [Description("Create or Update alerts metadata")]
        [OperationContract(AsyncPattern = false)]
        [AllowReadOnlyUsers]
        [WebInvoke(Method = "POST", UriTemplate = "/Alerts/CreateUpdateAlertsMetadata", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void CreateUpdateAlertsMetadata(AlertsMetadata metadata);

        #endregion
        #endregion

        #region Databases

        /// <summary>
        /// The productId path value stays a string here. The request body supplies the
        /// CreateDatabases set, and the response reports a result for the additions.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Add a collection of Databases to products")]
        [WebInvoke(Method = "POST", UriTemplate = "/Products/{productId}/Databases", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        CreateDatabaseResults AddDatabasesToProduct(string productId, CreateDatabases Databases);

        /// <summary>
        /// A WebInvoke with Method "GET" behaves like WebGet. The instance id comes from the query
        /// string, not the path.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Add a collection of Databases for a instance")]
        [WebInvoke(Method = "GET", UriTemplate = "/Databases?instanceID={instanceID}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Databases GetDatabasesForInstance(string instanceID);

        /// <summary>
        /// Same "/Databases" path as GetDatabasesForInstance but without the query variable.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Add a collection of Databases")]
        [WebInvoke(Method = "GET", UriTemplate = "/Databases", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Databases GetDatabases();

        /// <summary>
        /// Scoped to the caller's identity from the request context rather than to any parameter.
        /// </summary>
        [Description("Get databases for current user")]
        [OperationContract(AsyncPattern = false, Name = "GetDatabasesAllowedForCurrentUser")]
        [WebGet(UriTemplate = "/GetDatabasesAllowedForCurrentUser", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<DatabaseInfoBase> GetDatabasesAllowedForCurrentUser();

        /// <summary>
        /// The template spells {productid} in lower case; it still binds to productId because
        /// variable matching ignores case. The Databases list to unregister comes from the body.
        /// </summary>
        [Description("Unregister collection of Databases from products")]
        [OperationContract(AsyncPattern = false)]
        [WebInvoke(Method = "POST", UriTemplate = "/Products/{productid}/Databases/Unregister", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UnregisterProductDatabases(string productId, Databases Databases);
        #endregion

        #region Databases New
        /// <summary>
        /// The "Register" literal segment sets this POST apart from AddDatabasesToProduct on
        /// "/Products/{productId}/Databases".
        /// </summary>
        [WebInvoke(Method = "POST", UriTemplate = "/Products/{productid}/Databases/Register", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Register given databases for this product")]
        [OperationContract(AsyncPattern = false)]
        ProductDatabases RegisterProductDatabases(string productid, RegisterProductDatabases registerproductdatabases);

        /// <summary>
        /// Shares its path with AddDatabasesToProduct; GET versus POST picks the operation. All six
        /// filters arrive as strings, including managed.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Get product databases based on provided paramters")]
        [WebInvoke(Method = "GET", UriTemplate = "/Products/{productId}/Databases?name={name}&owner={owner}&location={location}&managed={managed}&operation={operation}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProductDatabases GetProductDatabases(string productId, string name, string owner, string location, string managed, string operation);
        #endregion

        #region Licenses
        /// <summary>
        /// Returns every licence, with no product or user filtering in the contract.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Get all Licenses")]
        [WebGet(UriTemplate = "/Licenses", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Licenses GetAllLicenses();

        /// <summary>
        /// The return type is written as PluginCommon.License because System.ComponentModel, which
        /// is also imported, declares a License class too, and the bare name would be ambiguous.
        /// dryRun is a string, not a bool.
        /// </summary>
        [Description("Add License of a Product")]
        [OperationContract(AsyncPattern = false)]
        [WebInvoke(Method = "POST", UriTemplate = "/Products/{ProductId}/Licenses?dryRun={dryRun}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        PluginCommon.License CreateLicense(string productId, CreateLicense license, string dryRun = "false");

        #endregion

        #region Roles
        /// <summary>
        /// BusService builds an EMailHelper from the SMTP constants and sends to EmailDetail.To.
        /// The subject is the EmailSubject setting, and the body is the EmailMessage setting with
        /// ConsoleUrl formatted into {0}.
        /// </summary>
        [OperationContract]
        [Description("Invite User")]
        [WebInvoke(UriTemplate = "/InviteUser", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void InviteUser(EmailDetail EmailDetail);

        /// <summary>
        /// Roles across all products; GetRolesByProduct below narrows this by path.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Get list of all roles")]
        [WebInvoke(Method = "GET", UriTemplate = "/Roles", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Roles GetRoles();

        [OperationContract(AsyncPattern = false)]
        [Description("Get list of roles for a product")]
        [WebInvoke(Method = "GET", UriTemplate = "/Products/{productid}/Roles", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Roles GetRolesByProduct(string productid);

        /// <summary>
        /// The body fills role and the path fills productid, although role comes first in the
        /// parameter list. Order in the signature does not matter for binding.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Add a Role to a Product")]
        [WebInvoke(Method = "POST", UriTemplate = "/Products/{productid}/Roles", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Roles CreateRole(Roles role, string productid);




        #endregion

        #region Products
        /// <summary>
        /// The raw request body reaches data as a Stream because the body style is Bare and no
        /// RequestFormat is set. BusService reads it as multipart/form-data. The part with a
        /// filename is the required zip bundle, saved to the base directory and deleted when done.
        /// The other part is the product JSON. A displayName, when given, replaces InstanceName.
        /// The product is stamped with the caller's account and UTC time, its jar and war paths are
        /// rewritten under ProductPlugins, and its add-in is started.
        /// </summary>
        [OperationContract]
        [Description("Register a Product")]
        [WebInvoke(Method = "POST", UriTemplate = "?displayName={displayName}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        Product CreateProduct(Stream data, string displayName = null);

        /// <summary>
        /// Same upload as CreateProduct, but the zip bundle is optional. The product is marked
        /// IsRedirectable = 1, so Started sets its auth token without starting an add-in.
        /// Extraction and zip cleanup happen only when a bundle was sent.
        /// </summary>
        [OperationContract]
        [Description("Register a Product")]
        [WebInvoke(Method = "POST", UriTemplate = "RegisterProductLoosely?displayName={displayName}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        Product RegisterProductLoosely(Stream data, string displayName = null);

        /// <summary>
        /// The zip bundle is required. For a product that is not self-hosted, the old version's
        /// add-in web services are stopped when more than one product shares its name and version;
        /// otherwise only the token is deactivated. The new bundle is extracted first and the zip
        /// is deleted in a finally block even if the upgrade fails.
        /// </summary>
        [OperationContract]
        [Description("Upgrade a Product")]
        [WebInvoke(Method = "POST", UriTemplate = "/Upgrade/{productId}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        Product UpgradeProduct(Stream data, string productId);

        /// <summary>
        /// loadable is a bool query value, unlike most flags here, which are strings.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Get a list of all registered products. Default will return only loadable products")]
        [WebInvoke(Method = "GET", UriTemplate = "/Products?loadable={loadable}&shortname={shortname}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Products GetProducts(bool loadable = true, string shortname =null);

        /// <summary>
        /// DELETE on the same "/Products/{…}" path that GetIntancesOfProduct reads with GET; the
        /// HTTP method picks the operation. notify is a string.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Unregister a specific Product")]
        [WebInvoke(Method = "DELETE", UriTemplate = "/Products/{productId}?notify={notify}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UnRegisterProduct(string productId, string notify = "true");

        /// <summary>
        /// Removes every product registration in one call.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Unregister all Products from dashboard. This is to be used only during uninstallation.")]
        [WebInvoke(Method = "DELETE", UriTemplate = "/Products", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UnregisterAllProductsFromDashboard();

        [OperationContract(AsyncPattern = false)]
        [Description("Update Specific product")]
        [WebInvoke(Method = "PUT", UriTemplate = "/Products/{productId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Product UpdateProduct(string productId, UpdateProduct product);

        /// <summary>
        /// The template has no leading slash; WCF resolves it against the base address the same
        /// way.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Assign Permission")]
        [WebInvoke(Method = "POST", UriTemplate = "Products/{productid}/SecurityConfigurations", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void AddSecurityConfigurations(string productid, Configurations configurations);
        #endregion

        #region Instances

        /// <summary>
        /// The path segment is named instanceId although it sits under "/Products".
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Get the connection credentials of an instance of a product")]
        [WebInvoke(Method = "GET", UriTemplate = "/Products/{instanceId}/ConnectionCredentials", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ConnectionCredentials GetConnectionCredentialsOfProductInstance(string instanceId);

        /// <summary>
        /// Literal segments such as "Local" and "IsAvailable" take precedence over {productname} in
        /// template matching. So GET /Products/Local reaches GetLocalProducts, not this method.
        /// version and instancename are query values.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Get a list of all instances of the products with the respective productname")]
        [WebInvoke(Method = "GET", UriTemplate = "/Products/{productname}?version={version}&instancename={instancename}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Products GetIntancesOfProduct(string productName, string version, string instanceName=null);

        /// <summary>
        /// All three keys are path segments; the result is a single Product rather than a Products
        /// list.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Get a product instance based on Product, Version and InstanceName")]
        [WebInvoke(Method = "GET", UriTemplate = "/Products/{productname}/version/{version}/Instances/{instancename}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Product GetProductInstance(string productName, string version, string instanceName);

        /// <summary>
        /// Overloaded by the filtered GetProductInstances in the instances region, which carries
        /// its own Name; this one keeps the method name as its operation name.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Get a list of products based on Product and Version")]
        [WebInvoke(Method = "GET", UriTemplate = "/Products/{productname}/version/{version}/Instances", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Products GetProductInstances(string productName, string version);

        /// <summary>
        /// Returns nothing. The caller learns the answer only from the HTTP status of the response.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Check if the instance name exists or not")]
        [WebInvoke(Method = "GET", UriTemplate = "/Products/IsAvailable?productname={productname}&instancename={instancename}&version={version}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void CheckIntancesOfProductExists(string productname, string version, string instancename);
        #endregion

        #region Widgets
        /// <summary>
        /// The count is required and non-negative. An empty instance means no instance filter. The
        /// result is permission-filtered for the current user and produced by the widgets
        /// repository.
        /// </summary>
        [Description("Get products by alerts")]
        [OperationContract(AsyncPattern = false, Name = "GetProductsByAlerts")]
        [WebGet(UriTemplate = "/GetProductsByAlerts?count={count}&instance={instance}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<ProductByAlert> GetProductsByAlerts(string count, string instance = "");
        #endregion

        #region Dashboard
        /// <summary>
        /// BusService passes a PermissionFilter for the caller to the widgets repository.
        /// </summary>
        [Description("Get products for current user")]
        [OperationContract(AsyncPattern = false, Name = "GetProductsForCurrentUser")]
        [WebGet(UriTemplate = "/GetProductsForCurrentUser", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<ProductBase> GetProductsForCurrentUser();
        #endregion
        #region product changes
        [OperationContract(AsyncPattern = false)]
        [Description("Add a new product from the given product location")]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/Products/Register",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        Product AddProduct(AddProduct product);

        /// <summary>
        /// The dashboard comes from the body and dryRun from the query; dryRun is parsed with false
        /// when empty. If the product name has a minimum dashboard version configured, the target's
        /// /Version is checked first: for example, a minimum of 3.2 against a reported 3.1 fails
        /// with 412 before anything is recorded. A migration attempt is then stored. A dry run uses
        /// product -1 instead of registering remotely. Any failure marks the attempt Failed and
        /// rethrows.
        /// </summary>
        [Description("Migrate Product from one dashboard to another dashboard")]
        [OperationContract(AsyncPattern = false)]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/Products/{productId}/Migrate?dryRun={dryRun}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        MigrateProductResult MigrateProduct(string productId, Dashboard dashboard, string dryRun);

        /// <summary>
        /// Lists this dashboard's registered products, excluding the dashboard's own product
        /// (CwfId), with the host and port where each product's services run.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Get all unregistered local products")]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "/Products/Local",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        List<LocalProduct> GetLocalProducts();

        /// <summary>
        /// POST so that the credentials travel in the body. A Location without ":" gets
        /// Constants.ServicePort appended; for example, "srv" becomes "srv:" plus that port. Remote
        /// entries whose Name and InstanceName both match a product registered here are dropped.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Get all unregistered remote products")]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/Products/Remote",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        List<LocalProduct> GetRemoteProducts(UpdateProduct credentials);

        /// <summary>
        /// The receiving side of MigrateProduct. A dry run or product id -1 records no attempt and
        /// returns AttemptID -1. Otherwise an attempt is stored with this dashboard's host, port
        /// and caller account. The status is MigratedSuccesfully. If the product exists and the run
        /// is not dry, its add-in is given the result. On failure a recorded attempt is marked
        /// Failed and the exception is rethrown.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Get all unregistered local products")]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/Products/{ProductID}/Migrate/Data?dryRun={dryRun}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        MigrateProductResult MigrateProductData(string productID, MigrateProduct product, string dryRun="false");

        /// <summary>
        /// The AttemptID path value must be numeric; ToInt turns anything else into a 400 before
        /// the repository is queried.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Get Migration Detaisl for Attempt ID")]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "/Products/Migrations/{AttemptID}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        MigratedData GetProductMigrationDetails(string attemptID);
        #endregion product changes

        #region Permissions
        /// <summary>
        /// Uses the singular "/Product/" path, which keeps it clear of the
        /// "/Products/{productname}" read.
        /// </summary>
        [Description("Get product information")]
        [OperationContract(AsyncPattern = false)]
        [WebInvoke(
            Method = "GET",
            UriTemplate = "/Product/{productId}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        Product GetProduct(string productId);

        /// <summary>
        /// The permission comes from the body and hasReportPermissions, a bool, from the query.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Assign Permission")]
        [WebInvoke(Method = "POST", UriTemplate = "/Permissions?hasReportPermissions={hasReportPermissions}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void AssignPermission(PermissionWithReports permission, bool hasReportPermissions);

        [OperationContract(AsyncPattern = false)]
        [Description("Update an Permission")]
        [WebInvoke(
            Method = "PUT",
            UriTemplate = "/Permissions/{permission_id}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void UpdatePermission(Permission permission, string permission_id);

        /// <summary>
        /// Identified only by the permission_id path value; there is no body.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Delete Permission")]
        [WebInvoke(
           Method = "DELETE",
           UriTemplate = "/Permissions/{permission_id}",
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json)]
        void RevokePermission(string permission_id);

        /// <summary>
        /// Assign and revoke share this template and differ only by POST versus DELETE. Both take
        /// the Instance from the body, so the DELETE carries a body.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Assign Instance Permissions")]
        [WebInvoke(
            Method = "POST",
            UriTemplate = "/Permissions/Instance?productId={productId}&permissionId={permission_id}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void AssignInstancePermissions(string productId, string permission_id, Instance instance);

        [OperationContract(AsyncPattern = false)]
        [Description("Revoke Instance Permissions")]
        [WebInvoke(
            Method = "DELETE",
            UriTemplate = "/Permissions/Instance?productId={productId}&permissionId={permission_id}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void RevokeInstancePermissions(string productId, string permission_id, Instance instance);
        #endregion
        #region Service Controls

        /// <summary>
        /// BusService returns the executing assembly's four-part version, which also fills the
        /// Version field of GetServiceStatus.
        /// </summary>
        [OperationContract()]
        [Description("Get the version of this service")]
        [WebInvoke(Method = "GET", UriTemplate = "/Version", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetVersion();

        /// <summary>
        /// Answers even when the repository is down. Version is always filled. Status is "Running"
        /// once the repository version has been read, or "Repository unavailable: " followed by the
        /// exception message. The exception is logged, not rethrown.
        /// </summary>
        [OperationContract()]
        [Description("Get the status of this service")]
        [WebInvoke(Method = "GET", UriTemplate = "/Status", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GetServiceStatusResponse GetServiceStatus();
        #endregion

        #region Product Instances

        /// <summary>
        /// Named "FileteredProductInstances", as spelled, to set it apart from the
        /// product-and-version overload. userSpecific is a bool query value; op and managed stay
        /// strings.
        /// </summary>
        [Description("Get a filtered list of all instances - discovered or managed")]
        [OperationContract(AsyncPattern = false, Name = "FileteredProductInstances")]
        [WebGet(UriTemplate = "/Instances?op={op}&name={name}&owner={owner}&location={location}&managed={managed}&userSpecific={userSpecific}",
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProductInstances GetProductInstances(string name, string owner, string location, string op, string managed, bool userSpecific);

        /// <summary>
        /// productId is an int query value here, unlike the string ids elsewhere.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Add a collection of instances")]
        [WebInvoke(Method = "POST", UriTemplate = "/Instances?productId={productId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        CreateInstanceResults CreateInstances(CreateInstances instance, int productId = -1);

        [OperationContract(AsyncPattern = false)]
        [Description("Register given instances for this product")]
        [WebInvoke(Method = "POST", UriTemplate = "/Products/{productid}/RegisterInstances", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProductInstances RegisterProductInstances(string productid, RegisterProductInstances registerproductinstances);

        [OperationContract(AsyncPattern = false)]
        [Description("Unregister given instances from this product")]
        [WebInvoke(Method = "POST", UriTemplate = "/Products/{productid}/UnregisterInstances", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UnregisterProductInstances(string productid, Instances instances);

        [OperationContract(AsyncPattern = false)]
        [Description("Delete an unmanaged instance")]
        [WebInvoke(Method = "DELETE", UriTemplate = "/Instances/{instanceid}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DeleteUnmanagedInstance(string instanceid);

        [Description("Get instances by alerts")]
        [OperationContract(AsyncPattern = false, Name = "GetInstancesByAlerts")]
        [WebGet(UriTemplate = "/GetInstancesByAlerts?count={count}&instance={instance}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<InstanceByAlerts> GetInstancesByAlerts(string count, string instance = "");

        [Description("Get instances for current user")]
        [OperationContract(AsyncPattern = false, Name = "GetInstancesAllowedForCurrentUser")]
        [WebGet(UriTemplate = "/GetInstancesAllowedForCurrentUser", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<InstanceInfoBase> GetInstancesAllowedForCurrentUser();

        /// <summary>
        /// dryRun is a string and, unlike CreateInstances, the product id is a path segment.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Add a collection of instances to products")]
        [WebInvoke(Method = "POST", UriTemplate = "/Products/{productId}/Instances?dryRun={dryRun}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        CreateInstanceResults AddInstancesToProduct(string productId, CreateInstances instances, string dryRun);

        /// <summary>
        /// Status travels as a path segment, so a status value must be valid inside a URL path.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Update the status of the given instance and product")]
        [WebInvoke(Method = "POST", UriTemplate = "/Products/{ProductID}/Instances/{InstanceID}/Status/{Status}",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void UpdateInstanceStatus(string productID, string instanceID, string status);

        #region Instances New
        /// <summary>
        /// POST so the InstanceOptions search criteria can travel in the body.
        /// </summary>
        [Description("Get Filtered Instances based on search options")]
        [OperationContract(AsyncPattern = false)]
        [WebInvoke(Method = "POST", UriTemplate = "/Instances/Search", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProductInstances GetFilteredInstances(InstanceOptions options);

        /// <summary>
        /// The instance id in the path and the ProductInstance in the body are separate inputs.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Update instance")]
        [WebInvoke(Method = "PUT", UriTemplate = "/Instances/{InstanceID}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProductInstance UpdateInstance(string InstanceID, ProductInstance instance);

        #endregion

        [Description("Get instances having database")]
        [WebGet(UriTemplate = "/Instances/GetInstancesHavingDatabase", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false, Name = "GetInstancesHavingDatabase")]
        ProductInstances GetInstancesHavingDatabase();

        #endregion Product Instances

        #region Tags New

        /// <summary>
        /// "/Tags" serves four operations told apart by method: POST creates, GET lists, DELETE
        /// removes and PUT renames.
        /// </summary>
        [WebInvoke(Method = "POST", UriTemplate = "/Tags", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Create A Global Tag")]
        [OperationContract(AsyncPattern = false)]
        Tags CreateGlobalTags(CreateTags tags);

        [OperationContract(AsyncPattern = false)]
        [Description("Add Resources to Global Tag")]
        [WebInvoke(Method = "POST", UriTemplate = "/Tags/Resources", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void AddTagResources(TagResource tagResource);

        /// <summary>
        /// Uses the singular "/Tag/Resources" path, while adding resources uses "/Tags/Resources".
        /// </summary>
        [Description("Delete Resources to Global Tag")]
        [OperationContract(AsyncPattern = false)]
        [WebInvoke(Method = "DELETE", UriTemplate = "/Tag/Resources", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DeleteTagResources(TagResource tagResource);

        [OperationContract(AsyncPattern = false)]
        [Description("Get all tags")]
        [WebGet(UriTemplate = "/Tags", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Tags GetAllTags();

        [Description("Get all global tags")]
        [OperationContract(AsyncPattern = false)]
        [WebGet(UriTemplate = "/GlobalTags", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Tags GetAllGlobalTags();

        /// <summary>
        /// Singular "/Tag/{ID}", which stays apart from the "/Tags/{id}/…" reads.
        /// </summary>
        [OperationContract(AsyncPattern = false)]
        [Description("Get tag for the given ID - cross products")]
        [WebGet(UriTemplate = "/Tag/{ID}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Tag GetTag(string ID);

        [Description("Import/Merge of Tags to CWF ")]
        [OperationContract(AsyncPattern = false)]
        [WebInvoke(Method = "POST", UriTemplate = "/Tags/Global", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Tags ImportTags(ImportTags tags);

        [WebGet(UriTemplate = "/Tags/{id}/Databases", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        [Description("Get database objects for given IDs")]
        ProductDatabases GetTagDatabases(string id);

        [OperationContract(AsyncPattern = false)]
        [WebGet(UriTemplate = "/Tags/{id}/Instances", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Get Instance objects for given  Tag ID")]
        ProductInstances GetTagInstances(string id);

        [OperationContract(AsyncPattern = false)]
        [Description("Delete a mess of tags - cross application")]
        [WebInvoke(Method = "DELETE", UriTemplate = "/Tags", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DeleteGlobalTags(Tags tags);

        [Description("Rename a tag")]
        [OperationContract(AsyncPattern = false)]
        [WebInvoke(Method = "PUT", UriTemplate = "/Tags", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void RenameTag(RenameTags renameTags);

        /// <summary>
        /// Tag data for a migration comes from the body; dryRun is a string in the query.
        /// </summary>
        [Description("Adds Tags and Tag Resource during migration")]
        [WebInvoke(Method = "POST", UriTemplate = "/Products/{ProductID}/Tags?dryRun={dryRun}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        Tags AddTagsToProduct(string productID, MigrateTags tags, string dryRun);

        /// <summary>
        /// The ids list is one path segment, so its separator must be a character allowed in a URL
        /// path.
        /// </summary>
        [Description("Get Instance objects for given  Tag IDs")]
        [WebGet(UriTemplate = "/Tags/Instances/{ids}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        ProductInstances GetTagInstancesForTagIDs(string ids);


        [Description("Get Instance objects for given  Tag IDs")]
        [WebGet(UriTemplate = "/Tags/Databases/{ids}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        ProductDatabases GetTagDatabasesForTagIDs(string ids);


        /// <summary>
        /// POST so the TagOptions criteria can travel in the body.
        /// </summary>
        [Description("Get all tags For the given Search Options")]
        [WebInvoke(Method = "POST", UriTemplate = "/Tags/Search", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        Tags GetFilteredTags(TagOptions options);

        [Description("Create  Local Tags")]
        [WebInvoke(Method = "POST", UriTemplate = "/Tags/Local", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        Tags CreateLocalTags(CreateLocalTag localTag);

        /// <summary>
        /// DELETE with a DeleteLocalTag body.
        /// </summary>
        [Description("Delete  Local Tags")]
        [WebInvoke(Method = "DELETE", UriTemplate = "/Tags/Local", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        void DeleteLocalTags(DeleteLocalTag deleteLocalTag);

        [Description("Add Resources to Local Tag")]
        [WebInvoke(Method = "POST", UriTemplate = "/Tags/Local/Resources", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        void AddLocalTagResources(LocalTagResource localTagResource);

        [Description("Delete Resources from Local Tag")]
        [WebInvoke(Method = "DELETE", UriTemplate = "/Tags/Local/Resources", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        void DeleteLocalTagResources(LocalTagResource localTagResource);

        [Description("Rename Local Tags")]
        [WebInvoke(Method = "PUT", UriTemplate = "/Tags/Local", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        void RenameLocalTag(RenameTags renameTags);

        [WebGet(UriTemplate = "/Products/{productId}/Tags", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Get tags for the given product id. Returns product tags and global tags from CWF")]
        [OperationContract(AsyncPattern = false)]
        Tags GetAllProductTags(string productId);

        #endregion Tags New

        #region Users
        [Description("Get a list of all users")]
        [WebInvoke(Method = "GET", UriTemplate = "/Users", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        Users GetUsers();

        /// <summary>
        /// Same "/Users" path as GetUsers; the account query value is bound to the username
        /// parameter.
        /// </summary>
        [Description("Get a user based on name")]
        [WebInvoke(Method = "GET", UriTemplate = "/Users?account={username}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        User GetUserForName(string username);

        [Description("Get a user for an id")]
        [WebInvoke(Method = "GET", UriTemplate = "/Users/{userid}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        User GetUser(string userid);

        [Description("Add a user to the system")]
        [WebInvoke(Method = "POST", UriTemplate = "/Users", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        User CreateUser(CreateUser user);

        [Description("Delete a user from the system")]
        [WebInvoke(Method = "DELETE", UriTemplate = "/Users/{userid}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        void DeleteUser(string userid);

        /// <summary>
        /// A PUT with method=delete in the query, so a list of ids can be sent in the body.
        /// </summary>
        [Description("Delete users from the system")]
        [WebInvoke(Method = "PUT", UriTemplate = "/Users?method=delete", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        void DeleteUsers(IntIds userids);

        /// <summary>
        /// sid is not named in the template, so it is read from the request body. All other values,
        /// including isactive, are strings from the path and query.
        /// </summary>
        [Description("Update the active flag for a user")]
        [WebInvoke(Method = "PUT", UriTemplate = "/Users/{userid}?isactive={isactive}&email={email}&newname={newname}&displayname={displayname}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        void UpdateUser(string userid, string newname, string isactive, string email, string sid, string displayname);

        /// <summary>
        /// The user comes from the body. hasReportPermissions and wipeExistingPermissions are bool
        /// query values.
        /// </summary>
        [Description("Assigns or updates user's Permission")]
        [WebInvoke(Method = "POST", UriTemplate = "/Users/{userid}/Permissions?hasReportPermissions={hasReportPermissions}&wipeExistingPermissions={wipeExistingPermissions}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        void EditPermissions(EditUser user, string userid, bool hasReportPermissions, bool wipeExistingPermissions);

        /// <summary>
        /// Returns nothing. Whether the caller is an administrator shows only in the HTTP status of
        /// the response.
        /// </summary>
        [Description("Checks if the current user is dashboard administrator or not")]
        [WebInvoke(Method = "GET", UriTemplate = "/Users/IsDashboardAdministrator", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(AsyncPattern = false)]
        void CheckIfUserIsDashboardAdministrator();

        /// <summary>
        /// dryRun is a string and the product id a path segment, as in the other migration inputs.
        /// </summary>
        [Description("Create a list of users")]
        [OperationContract(AsyncPattern = false)]
        [WebInvoke(Method = "POST", UriTemplate = "/Products/{productId}/Users?dryRun={dryRun}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Users AddUsersToProduct(string productId, MigrateUsers users, string dryRun);

        /// <summary>
        /// Takes the refresh token in the body and returns the new auth token as a plain string.
        /// </summary>
        [Description("Get new auth token using refresh token for authorizing the API calls for loosely registered products")]
        [OperationContract(AsyncPattern = false)]
        [WebInvoke(Method = "POST", UriTemplate = "/Products/RefreshToken", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string RefreshAuthToken(RefreshToken refreshToken);

        [Description("Get all users of the provided group in CWF.")]
        [OperationContract(AsyncPattern = false)]
        [WebInvoke(Method = "GET", UriTemplate = "/Groups/Users?group={group}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Users GetUsersForGroup(string group);

        /// <summary>
        /// Both lists are single query strings; either may be empty.
        /// </summary>
        [Description("Get all groups for a given GroupUser Names/IDs. The response will be the union of the results of usernames and userIds.")]
        [OperationContract(AsyncPattern = false)]
        [WebInvoke(Method = "GET", UriTemplate = "/Users/Groups?userIds={userIds}&userNames={userNames}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        System.Collections.Generic.List<UserGroups> GetGroupsForUsers(string userIds, string userNames);
        #endregion Users
    }
}
