/*
 * Adds logging around another IWidgetsRepository: each of its seven queries runs inside a TracerX
 * InfoCall scope named after the method. Any exception from the wrapped repository is logged with
 * a message specific to that method and then rethrown. Every method passes its filter on unchanged
 * and returns the inner result as it is, so callers get the same data and exceptions as from the
 * inner repository, plus log entries. The repository and logger come from the constructor and are
 * kept for the wrapper's lifetime, and calls share no other state.
 */
using System;
using System.Collections.Generic;
using PluginCommon;
using PluginCommon.Filters;
using PluginCommon.WidgetContracts;
using TracerX;

namespace Melretro.CoreServices.Helpers
{
    public class LoggedWidgetRepositoryWrapper : IWidgetsRepository
    {
        private readonly IWidgetsRepository _repository;
        private readonly Logger _logger;

        /// <summary>
        /// Neither argument is checked for null, so a null repository or logger fails at the first
        /// query call rather than at construction.
        /// </summary>
        public LoggedWidgetRepositoryWrapper(IWidgetsRepository repository, Logger logger)
        {
            this._repository = repository;
            this._logger = logger;
        }
        
        public IEnumerable<ProductByAlert> GetProductsByAlerts(LimitedOutputFilter filter)
        {
            // The InfoCall scope is disposed only when the using block exits, which is after the
            // catch has logged and rethrown, so the error entry falls inside this method's call
            // scope.
            using (_logger.InfoCall("GetProductsByAlerts"))
            {
                try
                {
                    return this._repository.GetProductsByAlerts(filter);
                }
                catch (Exception ex)
                {
                    _logger.Error("Error getting products by alerts", ex);
                    // A bare throw rethrows the original exception with its stack trace intact, so
                    // adding the log entry does not change what callers catch.
                    throw;
                }
            }
        }

        public IEnumerable<AlertDetails> GetFilteredAlerts(AlertsFilter filter)
        {
            using (_logger.InfoCall("GetFilteredAlerts"))
            {
                try
                {
                    return this._repository.GetFilteredAlerts(filter);
                }
                catch (Exception ex)
                {
                    _logger.Error("Error getting filtered alerts", ex);
                    throw;
                }
            }
        }
        
        public AlertCounts GetAlertCounts(PermissionFilter permissionFilter)
        {
            using (_logger.InfoCall("GetAlertCounts"))
            {
                try
                {
                    // This is the only method that returns a single object instead of a sequence;
                    // the wrapping pattern is otherwise identical to the others.
                    return this._repository.GetAlertCounts(permissionFilter);
                }
                catch (Exception ex)
                {
                    _logger.Error("Error getting alert counts.", ex);
                    throw;
                }
            }
        }

        public IEnumerable<AlertsByMetric> GetAlertsByMetric(AlertsByMetricFilter filter)
        {
            using (_logger.InfoCall("GetAlertsByMetric"))
            {
                try
                {
                    return this._repository.GetAlertsByMetric(filter);
                }
                catch (Exception ex)
                {
                    _logger.Error("Error getting alerts by metric.", ex);
                    throw;
                }
            }
        }
        
        public IEnumerable<AlertsByCategory> GetAlertsByCategory(LimitedOutputFilter filter)
        {
            using (_logger.InfoCall("GetAlertsByCategory"))
            {
                try
                {
                    return this._repository.GetAlertsByCategory(filter);
                }
                catch (Exception ex)
                {
                    _logger.Error("Error getting alerts by category.", ex);
                    throw;
                }
            }
        }
        
        public IEnumerable<InstanceByAlerts> GetInstancesByAlerts(LimitedOutputFilter filter)
        {
            using (_logger.InfoCall("GetInstancesByAlerts"))
            {
                try
                {
                    return this._repository.GetInstancesByAlerts(filter);
                }
                catch (Exception ex)
                {
                    _logger.Error("Error getting instances by alerts.", ex);
                    throw;
                }
            }
        }

        public IEnumerable<ProductBase> GetProductsForCurrentUser(PermissionFilter filter)
        {
            using (_logger.InfoCall("GetProductsForCurrentUser"))
            {
                try
                {
                    // The filter goes to the inner repository as is, so any user scoping depends
                    // entirely on what the filter carries.
                    return this._repository.GetProductsForCurrentUser(filter);
                }
                catch (Exception ex)
                {
                    _logger.Error("Error getting products for current user.", ex);
                    throw;
                }
            }
        }
    }
}
