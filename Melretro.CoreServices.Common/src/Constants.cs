using System;
using System.Collections.Generic;
using System.IO;
using PluginCommon;

namespace Melretro.CoreServices.Common
{
    /// <summary>
    /// Process-wide configuration of the core services. Program copies the service settings and
    /// the command line into the settable members at start; the URLs are built from ServicePort
    /// and this machine's name each time they are read, so they follow those copies.
    /// </summary>
    public static class Constants
    {
        #region Settings (set at start)

        public static bool runInteractive;
        public static string RepositoryHost;
        public static string RepositoryDatabase;
        public static int ServicePort;
        public static string ServiceAdminAccount;
        /// <summary>
        /// As stored in the settings (encrypted in service mode); ServiceDecryptedAdminPassword
        /// holds the plain text.
        /// </summary>
        public static string ServiceAdminPassword;
        public static string ServiceDecryptedAdminPassword;
        public static string SmtpServerName;
        public static int SmtpServerPort;
        public static bool UseSSL;
        public static string EmailUserName;
        public static string EmailPassword;
        /// <summary>Minutes between two groomings; 0 turns grooming off.</summary>
        public static int GroomingPeriod;
        /// <summary>Semicolon-separated accounts registered at start.</summary>
        public static string InitialUsers;
        public static int CacheExpiryInMinutes;
        public static int WebApplicationRestartPort;
        public static bool SqlSaEnabled;
        public static string SqlSaUsername;
        public static string SqlSaPassword;
        /// <summary>Sent to the grooming procedure; the settings' default is 60.</summary>
        public static int InstanceDeletionInterval = 60;
        /// <summary>Product name to the lowest dashboard version it migrates to, read from ProductMinCwfConfigFile.</summary>
        public static Dictionary<string, string> ProductsMinCwfMigrationConfig;
        /// <summary>Id of the dashboard product once it is registered.</summary>
        public static int CoreServicesApplicationID;

        #endregion

        #region Addresses

        public static string CWFHostName
        {
            get { return Environment.MachineName; }
        }

        /// <summary>Authentication (BaseUrl/authenticate) and bus host; e.g. http://HOST:9292/MelretroCoreServices/v1.</summary>
        public static string BaseUrl
        {
            get { return string.Format("http://{0}:{1}/MelretroCoreServices/v1", CWFHostName, ServicePort); }
        }

        public static string DashboardUrl
        {
            get { return BaseUrl + "/Dashboard"; }
        }

        /// <summary>An add-in serves its product under ProductBaseUrl + the product's RestURL (e.g. "/SqlSafeRestService"),
        /// and reads the product id from the path segment after it, so the base has no path.</summary>
        public static string ProductBaseUrl
        {
            get { return string.Format("http://{0}:{1}", CWFHostName, ServicePort); }
        }

        public static string ProductMinCwfConfigFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProductMinCwfConfig.json"); }
        }

        #endregion

        #region Dashboard product

        public const int MelretroDashboardID = 1;
        public const string CWF_PRODUCT_NAME = "Dashboard";
        public static string CWF_INSTANCE_NAME
        {
            get { return CWFHostName; }
        }
        /// <summary>The dashboard owns the global tags.</summary>
        public const int IsTaggable = 1;

        #endregion

        #region Report server

        public static bool SSRSEnabled;
        public static string SSRSWebserviceUrl;
        public static string SSRSReportManagerUrl;
        public static string SSRSUsername;
        public static string SSRSPassword;
        /// <summary>Folder that CoreInitializationHelper creates for this dashboard: /Melretro/&lt;host&gt;.</summary>
        public static string SSRSBasePath
        {
            get { return "/Melretro/" + CWFHostName; }
        }

        #endregion

        #region Roles, user types and tokens

        public const string CWF_ADMIN_ROLE = PluginConstants.CWF_ADMIN_ROLE;
        public const string CWF_GUEST_ROLE = PluginConstants.CWF_GUEST_ROLE;
        public const string PRODUCT_ADMIN_ROLE = PluginConstants.PRODUCT_ADMIN_ROLE;
        public const string PRODUCT_RW_ROLE = PluginConstants.PRODUCT_RW_ROLE;
        public const string PRODUCT_READ_ROLE = PluginConstants.PRODUCT_READ_ROLE;

        /// <summary>UserType codes besides 'U' (user) and 'A'/'M' (administrators).</summary>
        public const string GroupAccountUserType = "G";
        public const string NetworkMonitoringUserType = "N";
        public const string NetworkMonitoringGroup = "NG";
        public const string RedirectingProductUser = "R";

        /// <summary>Token life of network monitoring accounts, in minutes.</summary>
        public const int NetworkMonitoringUserExpiryDuration = 1440;
        /// <summary>Life of the tokens AuthTokenGenerator issues to products, in hours.</summary>
        public const int TokenExpiryHours = 24;
        /// <summary>Operation a redirecting product user may call with an expired token.</summary>
        public const string RefreshTokenAPI = "RefreshAuthToken";

        #endregion
    }
}
