/*
 * Declares seven widget queries, each taking one filter object: three share LimitedOutputFilter,
 * two take PermissionFilter, and the other two take filters of their own. All return sequences
 * except GetAlertCounts, which returns a single AlertCounts summary.
 */
using System.Collections.Generic;
using PluginCommon;
using PluginCommon.Filters;
using PluginCommon.WidgetContracts;

namespace Melretro.CoreServices.Helpers
{
    /// <summary>
    /// The queries behind the dashboard widgets (WidgetsRepository, LoggedWidgetRepositoryWrapper).
    /// </summary>
    public interface IWidgetsRepository
    {
        IEnumerable<ProductByAlert> GetProductsByAlerts(LimitedOutputFilter filter);

        IEnumerable<AlertDetails> GetFilteredAlerts(AlertsFilter filter);

        AlertCounts GetAlertCounts(PermissionFilter permissionFilter);

        IEnumerable<AlertsByMetric> GetAlertsByMetric(AlertsByMetricFilter filter);

        IEnumerable<AlertsByCategory> GetAlertsByCategory(LimitedOutputFilter filter);

        IEnumerable<InstanceByAlerts> GetInstancesByAlerts(LimitedOutputFilter filter);

        /// <summary>
        /// Takes a PermissionFilter, like GetAlertCounts, rather than a LimitedOutputFilter.
        /// </summary>
        IEnumerable<ProductBase> GetProductsForCurrentUser(PermissionFilter filter);
    }
}
