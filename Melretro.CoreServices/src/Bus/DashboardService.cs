/*
 * Serves the dashboard's WCF operations: views, tab order, widget registration and per-user widget
 * settings. Each operation parses string ids from the request and passes the work to static
 * RepositoryHelper calls. The two widget-config operations are the exception: they go through a
 * repository object that is built fresh on each access. A non-numeric id ends in a BadRequest
 * fault, a null result or no action, depending on the operation. One instance serves every call,
 * so the AuthUserInfoProvider it holds is shared by all requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Collections;
using System.Web.Services;
using PluginCommon;
using System.Net;
using Melretro.CoreServices.Helpers;
using TracerX;
using System.ServiceModel.Activation;
using System.Web;
using PluginCommon.Filters;
using Melretro.CoreServices.Common.Diagnostics.Web;
using PluginCommon.Authentication;
using PluginCommon.Attributes;
using Melretro.CoreServices.Helpers.Interfaces;
using Melretro.CoreServices.Common.Dashboard;
using Melretro.CoreServices.Common;
namespace Melretro.CoreServices.Bus
{
#region DashboardService
    /// <summary>
    /// InstanceContextMode.Single makes WCF route every request to one object, so instance members
    /// must not hold per-request data.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DashboardService : IDashboardService
    {
        private static readonly Logger LogX = Logger.GetLogger("DashboardService");
        #region Helper Functions
        /// <summary>
        /// Splits a comma-separated list lazily and skips entries that fail Int32.TryParse, so
        /// "4,x, 7" yields 4 and 7, and null or empty input yields nothing. Parsing runs only when
        /// the caller enumerates the result.
        /// </summary>
        private IEnumerable<int> StringToIntList(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                var arr = str.Split(new char[] { ',' });
                foreach (string st in arr)
                {
                    int num;
                    if (Int32.TryParse(st, out num))
                        yield return num; // returns a generator
                }
            }
        }
        #endregion
        #region Web Methods
        public View GetView(string view_id, string products = "")
        {
            var user = WebHelper.GetUserFromContext();
            // Stays null when no products are given, which differs from a list such as "x", which
            // yields an empty but non-null sequence.
            IEnumerable<int> productIds = null;
            if (!string.IsNullOrEmpty(products))
            {
                productIds=StringToIntList(products); ;
            }
            int viewId;
            if (int.TryParse(view_id, out viewId))
            {
                return RepositoryHelper.p_GetViewConfigurationById(viewId, user.User.Permissions, productIds);
            }
            throw new CoreWebFaultException(HttpStatusCode.BadRequest, "Invalid View");
        }


        public int GetDashboardVisibility()
        {
            return RepositoryHelper.p_GetDBADashboardVisibilty();
        }


        public void UpdateDashboardVisibility(int visibility)
        {

            RepositoryHelper.p_UpdateDBADashboardVisibility(visibility);
        }


        public View ResetWidgetsToDefaultView(string viewId)
        {
            int id = -1;
            if (int.TryParse(viewId, out id))
            {
                return RepositoryHelper.p_ResetToDefaultWidgets(id);
            }
            throw new CoreWebFaultException(HttpStatusCode.BadRequest, "Error converting viewId to int");
        }
        
        public void UpdateView(string viewname, Columns columns)
        {
            // Read first so the previous columns can be written back if the update fails; a
            // non-numeric viewname makes GetView throw BadRequest here, before anything is
            // deleted.
            var oldview = GetView(viewname);
            try
            {
                // The old configuration is removed before the new columns are written one by one,
                // so a failure partway leaves a partial view until the restore below runs. When
                // the restore succeeds, or there were no old columns, the exception is only logged
                // and the caller sees a normal return.
                RepositoryHelper.deleteViewConfigurationOfView(viewname);
                foreach (Column column in columns)
                {
                    RepositoryHelper.updateViewConfiguration(viewname, column);
                }
            }
            catch (System.Exception ex)
            {
                LogX.ErrorFormat("Error Updating View Configuration. Exception {0} ", ex);
                if (oldview != null && oldview.Columns != null)
                {
                    try
                    {
                        RepositoryHelper.deleteViewConfigurationOfView(viewname);
                        foreach (Column column in oldview.Columns)
                        {
                            RepositoryHelper.updateViewConfiguration(viewname, column);
                        }
                    }
                    catch (System.Exception restoreEx)
                    {
                        LogX.ErrorFormat("Error Restoring View Configuration. Exception {0} ", restoreEx);
                        // Only a failure of the restore itself reaches the caller.
                        throw;
                    }
                }
            }
        }

        public void UpdateTabOrder(Dictionary<string, string> tabOrder)
        {
            RepositoryHelper.UpdateTabOrder(tabOrder);
        }

        public void ResetTabOrder()
        {
            RepositoryHelper.ResetTabOrder();
        }

        public Dictionary<string, string> GetTabOrder()
        {
            return RepositoryHelper.GetTabOrder();
        }


        /// <summary>
        /// Each access builds a new Helpers.Repository, so GetWidgetConfig and
        /// CreateUpdateWidgetConfig never share a repository object.
        /// </summary>
        private IRepository Repository
        {
            get
            {
                return new Helpers.Repository();
            }
        }

        public PluginCommon.DashboardWidgets AddWidgets(string productID, Widgets widgets)
        {
            int id;
            if (int.TryParse(productID, out id))
            {
                return RepositoryHelper.p_RegisterWidgets(id, widgets);
            }
            // A non-numeric productID gives null rather than a fault, as in GetWidgetsByProduct
            // and GetWidget.
            return null;
        }

        public void UpdateWidget(string columnid, string widgetid, UpdateWidget widget)
        {
            int widget_id,column_id;
            // Nothing is written unless both ids parse, and the call returns normally either way.
            if (int.TryParse(widgetid, out widget_id) && int.TryParse(columnid,out column_id))
            {
                RepositoryHelper.updateWidgetSettings(column_id, widget_id, widget);
            }
        }

        public Widget UpdateWidgetConfiguration(string productID, string widgetID, UpdateWidget widget)
        {
            return null;
        }

        public DashboardWidgets GetWidgets()
        {
            return RepositoryHelper.GetWidgets();
        }

        public DashboardWidgets GetWidgetsToAdd(string viewId)
        {
            return RepositoryHelper.GetWidgetsToAddByView(viewId);
        }
        public DashboardWidgets GetWidgetsByProduct(string productID)
        {
            int id;
            if (int.TryParse(productID, out id))
            {
                return RepositoryHelper.GetWidgetsByProduct(id);
            }
            return null;
        }

        public DashboardWidget GetWidget(string widgetID)
        {
            int id;
            if (int.TryParse(widgetID, out id))
            {
                return RepositoryHelper.p_GetWidgetById(id);
            }
            return null;
        }


        public WidgetConfig GetWidgetConfig(string widgetId)
        {
            int id;
            if (Int32.TryParse(widgetId, out id))
            {
                var filter = new UserProductWidgetConfigurationFilter();
                filter.ProductWidgetConfigId = id;
                // Adds the current user's permission filter to the lookup, alongside the widget
                // config id.
                filter.SetPermissionFilter(AuthUserInfoProvider.CurrentUser);

                return Repository.GetUsersProductWidgetConfig(filter);
            }
            else
            {
                LogX.ErrorFormat("Invalid Widget Id {0} passed.", widgetId);
                throw new CoreWebFaultException(
                    HttpStatusCode.BadRequest,
                    string.Format("widgetId should be numeric", widgetId));
            }
        }


        [AllowReadOnlyUsers]
        public void CreateUpdateWidgetConfig(WidgetConfig config)
        {
            // Replaces any UserId sent in the request body with the authenticated caller's id, so
            // the stored config belongs to the caller.
            config.UserId = AuthUserInfoProvider.CurrentUser.Id;
            Repository.CreateUpdateUsersProductWidgetConfig(config);
        }
        #endregion
        /// <summary>
        /// Set by whichever constructor runs; because the instance is shared, every request reads
        /// the same provider.
        /// </summary>
        public IAuthUserInfoProvider AuthUserInfoProvider { get; set; }
        public DashboardService()
        {
            AuthUserInfoProvider = new AuthUserInfoProvider();
        }

        /// <summary>
        /// Takes the provider from outside instead of creating one; WCF uses the parameterless
        /// constructor when it creates the single instance from the type.
        /// </summary>
        public DashboardService(IAuthUserInfoProvider authUserInfoProvider)
        {
            AuthUserInfoProvider = authUserInfoProvider;
        }

    }
#endregion
}
