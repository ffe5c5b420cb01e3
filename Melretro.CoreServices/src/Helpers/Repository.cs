/*
 * Runs stored procedures in the Common schema through SqlRepositoryHelper, one procedure per
 * method. Each method passes either a filter object or a single wrapped value as parameters. Each
 * call sits inside a LogX.InfoCall scope, and the using block closes that scope when the method
 * returns or throws. Three methods share the pending-delete list: AddDeleteFileLater adds paths,
 * GetDeleteFilePathsFromActionsPool reads them and RemoveDeleteFileActions drops one.
 */
using System.Collections.Generic;
using TracerX;
using Melretro.CoreServices.Helpers.Interfaces;
using PluginCommon;
using PluginCommon.Filters;

namespace Melretro.CoreServices.Helpers
{
    public class Repository : IRepository
    {
        private static readonly Logger LogX = Logger.GetLogger("Repository");
        /// <summary>
        /// ProductCleanupHelper treats a count of 0 as no product using the jar, and only then
        /// queues the file for deletion.
        /// </summary>
        public int GetProductsCountThatUseJar(string jarFilePath)
        {
            using (LogX.InfoCall("Getting products that use jar."))
            {
                return
                    SqlRepositoryHelper.ProcessSingle<int>("Common.p_GetProductsCountThatUseJar",
                        new JarFileParameter<string>(jarFilePath));
            }
        }

        /// <summary>
        /// The filter's ViewerUserId appears only in the log text here; the whole filter goes to
        /// the procedure.
        /// </summary>
        public IEnumerable<InstanceInfoBase> GetInstancesAllowedForCurrentUser(PermissionFilter filter)
        {
            using (LogX.InfoCall(@"Getting the instances allowed for user," + filter.ViewerUserId))
            {
                return SqlRepositoryHelper.ProcessMultiple<InstanceInfoBase>(
                    "Common.p_GetInstancesAllowedForCurrentUser",
                    filter);
            }
        }

        public IEnumerable<DatabaseInfoBase> GetDatabasesAllowedForCurrentUser(PermissionFilter filter)
        {
            using (LogX.InfoCall(@"Getting the databases allowed for user," + filter.ViewerUserId))
            {
                return SqlRepositoryHelper.ProcessMultiple<DatabaseInfoBase>(
                    "Common.p_GetDatabasesAllowedForCurrentUser",
                    filter);
            }
        }

        /// <summary>
        /// Both overloads call the same procedure; only the type of filter passed differs.
        /// </summary>
        public WidgetConfig GetUsersProductWidgetConfig(UserProductWidgetConfigurationFilter filter)
        {
            using (LogX.InfoCall(@"Getting the widget config for widget " + filter.ProductWidgetConfigId + " user " +
                                 filter.ViewerUserId))
            {
                return SqlRepositoryHelper.ProcessSingle<WidgetConfig>(
                    "Common.p_GetUsersProductWidgetConfig", filter);
            }
        }

        public WidgetConfig GetUsersProductWidgetConfig(UserProductWidgetConfigurationByRestUrlFilter filter)
        {
            using (LogX.InfoCall(@"Getting the users product config for " + filter.ViewerUserId))
            {
                return SqlRepositoryHelper.ProcessSingle<WidgetConfig>(
                    "Common.p_GetUsersProductWidgetConfig", filter);
            }
        }

        /// <summary>
        /// Returns nothing, so a caller cannot tell from here whether a row was created or updated.
        /// </summary>
        public void CreateUpdateUsersProductWidgetConfig(WidgetConfig config)
        {
            using (LogX.InfoCall(@"Update widget config for user " + config.UserId))
            {
                SqlRepositoryHelper.ProcessInsertUpdate("Common.p_CreateUpdateUsersProductWidgetConfig",
                    config);
            }
        }

        public IEnumerable<AlertMetadata> GetAlertsMetadata(AlertMetadataFilter filter)
        {
            using (LogX.InfoCall(@"Getting the alerts metadata."))
            {
                return SqlRepositoryHelper.ProcessMultiple<AlertMetadata>("Common.p_GetAlertsMetadata",filter);
            }
        }

        /// <summary>
        /// Uses the non-generic ProcessMultiple overload, whose result is returned as strings.
        /// </summary>
        public IEnumerable<string> GetAllMetrcis(PermissionFilter filter)
        {
            using (LogX.InfoCall(@"Getting all the metrics."))
            {
                return SqlRepositoryHelper.ProcessMultiple("Common.p_GetAllMetrcis", filter);
            }
        }

        /// <summary>
        /// Called by ProductCleanupHelper.DeleteLater, which catches and logs any failure here
        /// instead of letting it stop the cleanup.
        /// </summary>
        public void AddDeleteFileLater(string filePathToDelete)
        {
            using (LogX.InfoCall("Storing the file to be deleted " + filePathToDelete))
            {
                SqlRepositoryHelper.ProcessInsertUpdate("Common.p_AddDeleteFileLater",
                    new FilePathParameter<string>(filePathToDelete));
            }
        }

        /// <summary>
        /// Takes no parameters, so it reads the list without any filter.
        /// </summary>
        public IEnumerable<string> GetDeleteFilePathsFromActionsPool()
        {
            using (LogX.InfoCall("Get the delete file paths."))
            {
                return SqlRepositoryHelper.ProcessMultiple("Common.p_GetDeleteFilePathsFromActionsPool");
            }
        }      

        /// <summary>
        /// Passes the path in the same FilePathParameter wrapper that AddDeleteFileLater uses, so
        /// both sides use one parameter shape.
        /// </summary>
        public void RemoveDeleteFileActions(string deletedFilePath)
        {
            using(LogX.InfoCall("Remove the stored filepath " + deletedFilePath))
            {
                SqlRepositoryHelper.ProcessDelete("Common.p_RemoveDeleteFileLater",
                new FilePathParameter<string>(deletedFilePath));
            }
        }
    }
}
