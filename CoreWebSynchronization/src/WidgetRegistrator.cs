/*
 * Registers a fixed set of five dashboard widget definitions with the host, keyed by the product's
 * id. The constructor stores the host, logger and product. RegisterWidgets then builds the
 * definitions through ConfigureWidgets and passes them to HostObject.AddWidgets in a single call.
 */
using System;
using PluginAddInView;
using PluginCommon;
using TracerX;
using System.Collections.Generic;


namespace CoreWebSynchronization
{
    /// <summary>
    /// Lets callers trigger widget registration without depending on the concrete host-backed
    /// class.
    /// </summary>
    public interface IWidgetRegistrator
    {
        /// <summary>
        /// RegisterWidgets
        /// </summary>
        void RegisterWidgets();
    }

    public class WidgetRegistrator : IWidgetRegistrator
    {
        private readonly HostObject _hostObject;
        private readonly Logger _logger;
        /// <summary>
        /// Supplies the ProductId whose decimal string is used as the registration key.
        /// </summary>
        private readonly SyncProduct _product;

        public WidgetRegistrator(HostObject hostObject, Logger logger, SyncProduct product)
        {
            _hostObject = hostObject;
            _logger = logger;
            _product = product;
        }
        /// <summary>
        /// Builds a new list on every call. The three "Top X" widgets carry a Limit setting of "5",
        /// and the two "Product Status" widgets have no settings. NavigationLink keeps
        /// {InstanceName} as a literal placeholder in the string.
        /// </summary>
        private Widgets ConfigureWidgets()
        {
            return new Widgets
            {
                new Widget
                {
                    Name = "Longest Running Backup Jobs | SQLSafe",
                    Type = "Top X",
                    NavigationLink = "/SQLSafe/{InstanceName}/index",
                    PackageURI = "/sqlsafe/widgets/sqlsafe-longest-running-backup-jobs.zul",
                    DataURI = "/IBackupJobService/GetLongestRunningBackupJobs",
                    Description = "List top longest running backup jobs",
                    Version = "8.0.0.0",
                    Settings = new Dictionary<string, string> { { "Limit", "5" } },
                    DefaultViews = "Details"
                },
                new Widget
                {
                    Name = "Top Database Backups by Size | SQLSafe",
                    Type = "Top X",
                    NavigationLink = "/SQLSafe/{InstanceName}/index",
                    PackageURI = "/sqlsafe/widgets/sqlsafe-top-database-backups-by-size.zul",
                    DataURI = "/IDatabasesService/GetBigestDatabasesBySize",
                    Description = "List top databases by size",
                    Version = "8.0.0.0",
                    Settings = new Dictionary<string, string> { { "Limit", "5" } },
                    DefaultViews = "Details"

                },
                new Widget
                {
                    Name = "Top Databases by Alerts | SQLSafe",
                    Type = "Top X",
                    NavigationLink = "/SQLSafe/{InstanceName}/index",
                    PackageURI = "/sqlsafe/widgets/sqlsafe-top-databases-by-alerts.zul",
                    DataURI = "/IDatabasesService/GetDatabasesByAlertCount",
                    Description = "List top databases by alert counts",
                    Version = "8.0.0.0",
                    Settings = new Dictionary<string, string> { { "Limit", "5" } },
                    DefaultViews = "Details"
                },
                    new Widget
                {
                    Name = "Safe Disk Space Savings | SQLSafe",
                    Type = "Product Status",
                    NavigationLink = "/SQLSafe/{InstanceName}/index",
                    PackageURI = "/sqlsafe/widgets/sqlsafe-disk-space-savings.zul",
                    DataURI = "/IEnvironmentService/GetRoiStat",
                    Description = "Provides an Overview of disk space savings counts",
                    Version = "8.0.0.0",
                    DefaultViews = "Overview"
                },
                    new Widget
                {
                    Name = "Safe Status Details | SQLSafe",
                    Type = "Product Status",
                    NavigationLink = "/SQLSafe/{InstanceName}/index",
                    PackageURI = "/sqlsafe/widgets/sqlsafe-status-details.zul",
                    DataURI = "/IEnvironmentService/GetServerStatusToday",
                    Description = "Provides an Overview of status counts",
                    Version = "8.0.0.0",
                    DefaultViews = "Overview"
                }
            };
        }
        /// <summary>
        /// Does nothing when no host object was supplied. Exceptions raised while building or
        /// adding the widgets are caught here and do not reach the caller.
        /// </summary>
        public void RegisterWidgets()
        {
            try
            {
                if (_hostObject != null)
                {
                    var list = ConfigureWidgets();
                    // ConfigureWidgets returns five entries, so this check passes unless that list
                    // is emptied.
                    if (list.Count!=0)
                    { 
                     // The product id becomes the key, for example 12 gives "12", and null is
                     // passed as the third argument.
                     _hostObject.AddWidgets(_product.ProductId.ToString(),list, null);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
