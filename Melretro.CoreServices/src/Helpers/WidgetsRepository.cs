/*
 * Runs the widget queries against the database. Six of the seven methods pass their filter
 * straight to SqlRepositoryHelper together with the name of a stored procedure in the Common
 * schema, and one delegates to RepositoryHelper instead. Sequence results come from
 * ProcessMultiple, and the single count object comes from ProcessSingle. Only the first three
 * queries are wrapped in a DebugCall scope on the shared static logger.
 */
using System.Collections.Generic;
using PluginCommon;
using PluginCommon.Filters;
using PluginCommon.WidgetContracts;
using TracerX;

namespace Melretro.CoreServices.Helpers
{
    public class WidgetsRepository : IWidgetsRepository
    {
        /// <summary>
        /// Because the logger is static, all instances write under the same named logger.
        /// </summary>
        private static readonly Logger LogX = Logger.GetLogger("WidgetsRepository");

        public IEnumerable<ProductByAlert> GetProductsByAlerts(LimitedOutputFilter filter)
        {
            using (LogX.DebugCall("Getting products by alert."))
            {
                return SqlRepositoryHelper.ProcessMultiple<ProductByAlert>("Common.p_GetProductByAlerts", filter);
            }
        }

        public IEnumerable<AlertDetails> GetFilteredAlerts(AlertsFilter filter)
        {
            using (LogX.DebugCall("Getting filtered alerts."))
            {
                return SqlRepositoryHelper.ProcessMultiple<AlertDetails>("Common.p_GetAlertsFiltered", filter);
            }
        }
        
        public AlertCounts GetAlertCounts(PermissionFilter permissionFilter)
        {
            using (LogX.DebugCall("Getting the alerts count."))
            {
                // ProcessSingle is used here because this method returns one AlertCounts object
                // rather than a sequence like the others.
                return SqlRepositoryHelper.ProcessSingle<AlertCounts>("Common.p_GetAlertCounts", permissionFilter);
            }
        }

        public IEnumerable<AlertsByMetric> GetAlertsByMetric(AlertsByMetricFilter filter)
        {
            return SqlRepositoryHelper.ProcessMultiple<AlertsByMetric>("Common.p_GetAlertsByMetric", filter);
        }
        
        public IEnumerable<AlertsByCategory> GetAlertsByCategory(LimitedOutputFilter filter)
        {
            // No stored procedure is named here; the query is handed entirely to
            // RepositoryHelper.GetAlertsByCategory with the same filter.
            return RepositoryHelper.GetAlertsByCategory(filter);
        }
        
        public IEnumerable<InstanceByAlerts> GetInstancesByAlerts(LimitedOutputFilter filter)
        {
            return SqlRepositoryHelper.ProcessMultiple<InstanceByAlerts>("Common.p_GetInstancesByAlerts", filter);
        }

        public IEnumerable<ProductBase> GetProductsForCurrentUser(PermissionFilter filter)
        {
            return SqlRepositoryHelper.ProcessMultiple<ProductBase>("Common.p_GetProductsForCurrentUser", filter);
        }
    }
}
