/*
 * Mixes permission-filtered reads, per-user widget configuration and a deferred file-deletion
 * queue. Most queries take a filter object, but GetProductsCountThatUseJar takes a raw path. The
 * three file-action members work on plain path strings: AddDeleteFileLater queues them,
 * GetDeleteFilePathsFromActionsPool reads them, and RemoveDeleteFileActions removes them one at a
 * time.
 */
using System.Collections.Generic;
using PluginCommon;
using PluginCommon.Filters;

namespace Melretro.CoreServices.Helpers.Interfaces
{
    /// <summary>
    /// Repository queries that take a filter object (Helpers.Repository), and the actions pool of
    /// files to delete later.
    /// </summary>
    public interface IRepository
    {
        int GetProductsCountThatUseJar(string jarFilePath);

        IEnumerable<InstanceInfoBase> GetInstancesAllowedForCurrentUser(PermissionFilter filter);

        IEnumerable<DatabaseInfoBase> GetDatabasesAllowedForCurrentUser(PermissionFilter filter);

        WidgetConfig GetUsersProductWidgetConfig(UserProductWidgetConfigurationFilter filter);

        /// <summary>
        /// A second lookup overload, which selects the configuration through a filter keyed by REST
        /// URL.
        /// </summary>
        WidgetConfig GetUsersProductWidgetConfig(UserProductWidgetConfigurationByRestUrlFilter filter);

        void CreateUpdateUsersProductWidgetConfig(WidgetConfig config);

        IEnumerable<AlertMetadata> GetAlertsMetadata(AlertMetadataFilter filter);

        IEnumerable<string> GetAllMetrcis(PermissionFilter filter);

        void AddDeleteFileLater(string filePathToDelete);

        IEnumerable<string> GetDeleteFilePathsFromActionsPool();

        void RemoveDeleteFileActions(string deletedFilePath);
    }
}
