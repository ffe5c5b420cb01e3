/*
 * Reads and writes dashboard widget, view, tab-order and product-database records in the
 * repository database, using stored procedures and one built query, with each method opening its
 * own connection from RepositoryManager. Widget rows from several procedures go through
 * CreateDashboardWidget, which fills placeholders in the data and navigation links. Registering a
 * widget stores it, links it to each named default view, then reads it back by ID. Resetting a
 * view loads its widgets and columns and deals the widgets across the columns. Tab-order changes
 * take a snapshot first and write it back if a change fails, and errors throughout are logged and
 * rethrown.
 */
using Melretro.CoreServices.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melretro.CoreServices.Repository.Helpers;
using TracerX;
using PluginCommon;
using System.Data.SqlClient;
using System.Data;
using PluginHVA;
using System.Configuration;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Net;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Common.Extensions;
using System.ServiceModel;
using System.Xml.Linq;
using System.Transactions;
using Melretro.CoreServices.Common.Helpers;

namespace Melretro.CoreServices.Helpers
{
    internal static partial class RepositoryHelper
    {
        /// <summary>
        /// Builds a view from the result sets of Common.p_ResetToDefaultWidgets, in this order: the
        /// view row, then widget configs, then columns. It then passes the view to
        /// assignResetConfigToWidgets, which lays the widgets out across the columns again.
        /// </summary>
        internal static View p_ResetToDefaultWidgets(int view_id)
        {
            using (CallEnder cc = LogX.InfoCall("ResetToDefaultWidgets"))
            {
                try
                {
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        // Stays null when the first result set has no row.
                        View view = null;
                        var param = SqlServerHelper.NewParameter("@ViewId", SqlDbType.Int, view_id);
                        using (SqlDataReader rdr = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_ResetToDefaultWidgets",
                            param))
                        {
                            // The widget and column sets are read only when a view row exists, and
                            // NextResult steps through the sets in the order the procedure returns
                            // them.
                            if (rdr.Read())
                            {
                                view = CreateView(rdr);

                                if (rdr.NextResult())
                                {
                                    view.Widgets = LoadWidgetConfigs(rdr);
                                }

                                if (rdr.NextResult())
                                {
                                    view.Columns = LoadViewColumns(rdr);
                                }
                            }
                        }
                        // Runs after the reader is disposed but while the connection is still
                        // open, and does no database work of its own.
                        return assignResetConfigToWidgets(view);

                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error in getting View Configuration. Exception {0} ", ex);
                    // A bare throw rethrows the logged exception with its original stack trace.
                    throw;
                }
            }
        }

        /// <summary>
        /// Assign reset config to widgets in view
        /// To be used explicitly when resetting configuration for a view.
        /// </summary>
        /// <param name="view"> View object</param>
        /// <returns>View with modified view</returns>
        private static View assignResetConfigToWidgets(View view)
        {
            // Counts passes over the columns, so every widget handed out in the same pass gets the
            // same order, which is its row position within its column.
            int widgetorder = 0;
            DashboardWidgets pendingWidgets = view.Widgets;

            // A view without columns leaves its widgets undealt.
            while (pendingWidgets.Count > 0 && view.Columns.Count > 0)
            {
                // Each pass hands one widget to each column in turn. Example with five widgets and
                // two columns: pass 1 gives w1 to column 1 and w2 to column 2 with order 1, pass 2
                // gives w3 and w4 with order 2, and pass 3 gives w5 to column 1 with order 3, then
                // stops at column 2.
                widgetorder++;
                foreach (Column col in view.Columns)
                {
                    // Stops mid-pass once the widgets run out, so columns later in the list can
                    // end with one fewer widget.
                    if (pendingWidgets.Count < 1)
                        break;

                    // Always takes the head of the list and removes it below, so widgets are dealt
                    // in the order they were loaded.
                    DashboardWidget tempWidget = pendingWidgets[0];
                    ColumnConfiguration colConfig = new ColumnConfiguration();

                    colConfig.WidgetId = tempWidget.ID;
                    colConfig.WidgetOrder = widgetorder;
                    // The column entry carries the widget's own settings as loaded.
                    colConfig.Settings = tempWidget.Settings;

                    col.Widgets.Add(colConfig);
                    pendingWidgets.Remove(tempWidget);
                }

            }
            // Returns the same view object, with its columns now holding the new configs.
            return view;

        }

        /// <summary>
        /// Maps the first row of Common.p_GetWidgetById to a widget, or returns null when the
        /// procedure returns no row.
        /// </summary>
        internal static DashboardWidget p_GetWidgetById(int widget_id)
        {
            using (CallEnder cc = LogX.InfoCall("Get Widget By ID"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        using (SqlDataReader rdr = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetWidgetById",
                            SqlServerHelper.NewParameter("@widgetId", System.Data.SqlDbType.Int, widget_id)))
                        {
                            if (rdr.Read())
                            {
                                return CreateDashboardWidget(rdr);
                            }
                        }
                    }
                }

                catch (Exception ex)
                {
                    // Logged with the requested ID, then rethrown to the caller.
                    LogX.ErrorFormat("Exception in getting Widget for ID {0}, exception: {1}", widget_id, ex);
                    throw ex;
                }
                // Reached only when the reader had no row.
                return null;
            }
        }

        /// <summary>
        /// Create widget from SQL Server Data Reader
        /// </summary>
        /// <param name="rdr">Data Reader</param>
        private static DashboardWidget CreateDashboardWidget(SqlDataReader rdr)
        {
            // Every column is read by name, so any procedure whose rows come through here must
            // return all of these columns.
            DashboardWidget widget = new DashboardWidget();
            WidgetProduct product = new WidgetProduct();

            widget.ID = rdr.ReadColumn<int>("WidgetID");
            widget.Name = rdr.ReadColumn<string>("WidgetName");
            widget.PackageURI = rdr.ReadColumn<string>("WidgetPackageURI");
            widget.Version = rdr.ReadColumn<string>("WidgetVersion");
            widget.Type = rdr.ReadColumn<string>("WidgetType");
            string dataURI = rdr.ReadColumn<string>("WidgetDataURI");
            // Example: WidgetDataURI "api/data/{WidgetID}" with widget ID 12 becomes
            // "api/data/12".
            widget.DataURI = dataURI.Replace("{WidgetID}", Convert.ToString(widget.ID));
            widget.Description = rdr.ReadColumn<string>("WidgetDescription");
            // Kept raw until the product's instance name has been read below, since the link is
            // filled from it.
            string navigationLink = rdr.ReadColumn<string>("WidgetNavigationLink");
            widget.DefaultViews = rdr.ReadColumn<string>("WidgetDefaultViews");
            // The settings column holds JSON mapping string keys to string values.
            widget.Settings = JsonHelper.FromJSON<Dictionary<string, string>>(rdr.ReadColumn<string>("WidgetSettings"));

            product.Id = rdr.ReadColumn<int>("ProductID");
            product.Name = rdr.ReadColumn<string>("ProductName");
            product.InstanceName = rdr.ReadColumn<string>("ProductInstanceName");
            product.Description = rdr.ReadColumn<string>("ProductDescription");
            product.RestURL = rdr.ReadColumn<string>("ProductRestURL");
            product.WebURL = rdr.ReadColumn<string>("ProductWebURL");
            product.Version = rdr.ReadColumn<string>("ProductVersion");

            widget.Product = product;
            // Example: "/{InstanceName}/home" with instance name "Main" becomes "/Main/home".
            widget.NavigationLink = navigationLink.Replace("{InstanceName}", product.InstanceName);
            widget.Collapsed = rdr.ReadColumn<bool>("WidgetCollapsed");

            return widget;
        }

        /// <summary>
        /// Register widgets in the metadata repository
        /// </summary>
        /// <param name="product_id"> ID of the product registering the widgets</param>
        /// <param name="widgets"> List of widgets to register</param>
        /// <returns> List of DashboardWidgets</returns>
        internal static DashboardWidgets p_RegisterWidgets(int product_id, Widgets widgets)
        {
            using (CallEnder cc = LogX.InfoCall("Register Widgets"))
            {
                // Stays empty when widgets is null. An exception from any single registration ends
                // the loop, and widgets registered before it stay stored.
                DashboardWidgets dbws = new DashboardWidgets();
                if (widgets != null)
                {
                    foreach (Widget w in widgets)
                    {
                        DashboardWidget dbw = p_RegisterWidget(product_id, w);
                        // A widget whose read-back finds no row is left out of the result.
                        if (dbw != null)
                            dbws.Add(dbw);
                    }
                }
                return dbws;
            }
        }

        /// <summary>
        /// Register individual widgets in the metadata repository
        /// </summary>
        /// <param name="product_id">ID of the product registering the widgets</param>
        /// <param name="widget">individual widget to register</param>
        /// <returns>DashboardWidget</returns>
        internal static DashboardWidget p_RegisterWidget(int product_id, Widget widget)
        {
            using (CallEnder cc = LogX.InfoCall("Register Widget"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        // Output parameter through which the procedure returns the ID of the
                        // stored widget.
                        SqlParameter pwidgetID = SqlServerHelper.NewParameter("@widgetID", System.Data.SqlDbType.Int, DBNull.Value);
                        pwidgetID.Direction = ParameterDirection.Output;
                        // A widget without settings sends an empty string instead of JSON.
                        string json = "";
                        if(widget.Settings != null)
                        {
                            json = widget.Settings.ToJSON();
                        }

                        SqlServerHelper.ExecuteNonQueryStoredProc(connection, "Common.p_RegisterProductWidget",
                            SqlServerHelper.NewParameter("@name", System.Data.SqlDbType.VarChar, widget.Name),
                            SqlServerHelper.NewParameter("@version", System.Data.SqlDbType.VarChar, widget.Version),
                            SqlServerHelper.NewParameter("@type", System.Data.SqlDbType.VarChar, widget.Type),
                            SqlServerHelper.NewParameter("@packageURI", System.Data.SqlDbType.VarChar, widget.PackageURI),
                            SqlServerHelper.NewParameter("@dataURI", System.Data.SqlDbType.VarChar, widget.DataURI),
                            SqlServerHelper.NewParameter("@description", System.Data.SqlDbType.VarChar, widget.Description),
                            SqlServerHelper.NewParameter("@navigationLink", System.Data.SqlDbType.VarChar, widget.NavigationLink),
                            SqlServerHelper.NewParameter("@settings", System.Data.SqlDbType.Text, json),
                            SqlServerHelper.NewParameter("@defaultViews", System.Data.SqlDbType.VarChar, widget.DefaultViews),
                            SqlServerHelper.NewParameter("@productID", System.Data.SqlDbType.Int, product_id),
                            pwidgetID);

                        // DefaultViews is a comma-separated list of view names. The pieces are not
                        // trimmed, so "Home, Tasks" looks up "Home" and " Tasks".
                        string[] splitviews = widget.DefaultViews.Split(',');
                        // Read only after the procedure has run, since only then does the output
                        // parameter hold the ID.
                        int widgetID = (int)pwidgetID.Value;

                        foreach (string view in splitviews)
                        {
                            // Each lookup opens its own connection, separate from the one used
                            // above.
                            int viewID = GetViewIdByName(view);
                            // 0 is GetViewIdByName's not-found value; such a view is logged and
                            // skipped while the remaining views are still linked.
                            if (viewID == 0)
                            {
                                LogX.WarnFormat("Invalid View Name {0} in WidgetID {1}", view, widgetID);
                                continue;
                            }

                            AddWidgetToView(widgetID, viewID);
                        }

                        // Read back through p_GetWidgetById, so the result includes product data
                        // and filled placeholders; it is null if that read finds no row.
                        return p_GetWidgetById(widgetID);
                    }
                } 
                catch (Exception ex)
                {
                    // Any failure, including one in a view lookup or link, is logged here and
                    // rethrown.
                    LogX.ErrorFormat("Error in registering widgets. Exception - {0}", ex);
                    throw ex;
                }
                
            }
        }

        /// <summary>
        /// Add a widget to a default view
        /// </summary>
        /// <param name="widgetID">ID of the widget to add</param>
        /// <param name="viewID">ID of the view to add the widget to </param>
        private static void AddWidgetToView(int widgetID, int viewID)
        {
            try
            {
                using (SqlConnection connection = RepositoryManager.OpenConnection())
                {
                    // Runs the procedure through the reader-returning helper, and nothing is read
                    // from its result.
                    SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_AddWidgetToView",
                        SqlServerHelper.NewParameter("@ViewID", System.Data.SqlDbType.Int, viewID),
                        SqlServerHelper.NewParameter("@WidgetID", System.Data.SqlDbType.Int, widgetID));

                }
            }
            catch (Exception ex)
            {
                // Logged with both IDs and rethrown, which also ends p_RegisterWidget's loop over
                // the remaining views.
                LogX.ErrorFormat("Adding Widdget of ID {0} to View Of ID {1} threw Exception : {2} ",
                    widgetID, viewID, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get ViewID by View Name
        /// </summary>
        /// <param name="view">Name of the view</param>
        private static int GetViewIdByName(string view)
        {
            try
            {
                using (SqlConnection connection = RepositoryManager.OpenConnection())
                {
                    // Output parameter the procedure fills with the matching view's ID.
                    SqlParameter viewID = SqlServerHelper.NewParameter("@ViewID", System.Data.SqlDbType.Int, DBNull.Value);
                    viewID.Direction = ParameterDirection.Output;
                    SqlServerHelper.ExecuteNonQueryStoredProc(connection, "Common.p_GetViewIdByName",
                        SqlServerHelper.NewParameter("@ViewName", System.Data.SqlDbType.VarChar, view),
                        viewID);
                    // A name with no match leaves the output as DBNull, which is reported as 0, so
                    // callers cannot tell it apart from a view whose ID is 0.
                    if (viewID.Value == DBNull.Value)
                        return 0;
                    else
                        return (int)viewID.Value;
                }
            }
            catch (Exception ex)
            {
                LogX.ErrorFormat("Exception in getting ViewID for View {0}, exception: {1}", view, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Get widgets by Product ID
        /// </summary>
        /// <param name="pid"> ID of the product</param>
        /// <returns>Widget Collection</returns>
        internal static DashboardWidgets GetWidgetsByProduct(int pid)
        {
            using (CallEnder cc = LogX.InfoCall("Get Widgets By Product"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        // Returned empty when the product has no widgets.
                        DashboardWidgets dbwidgets = new DashboardWidgets();
                        using (SqlDataReader rdr = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetWidgetsByProduct",
                            SqlServerHelper.NewParameter("@productID", SqlDbType.Int, pid)))
                        {
                            // Each row becomes one widget through the shared mapper.
                            while (rdr.Read())
                            {
                                DashboardWidget dbwidget = CreateDashboardWidget(rdr);
                                dbwidgets.Add(dbwidget);
                            }
                        }
                        return dbwidgets;
                    }
                }

                catch (Exception ex)
                {
                    LogX.ErrorFormat("Exception in getting Widget for Product ID {0}, exception: {1}", pid, ex);
                    throw ex;
                }

            }

        }

        /// <summary>
        /// Get list of widgets
        /// </summary>
        internal static DashboardWidgets GetWidgets()
        {
            using (CallEnder cc = LogX.InfoCall("Get Widgets"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        DashboardWidgets dbwidgets = new DashboardWidgets();
                        // The procedure takes no parameters, and every row it returns is mapped.
                        using (SqlDataReader rdr = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetWidgets"))
                        {
                            while (rdr.Read())
                            {
                                DashboardWidget dbwidget = CreateDashboardWidget(rdr);
                                dbwidgets.Add(dbwidget);
                            }
                        }
                        return dbwidgets;
                    }
                }

                catch (Exception ex)
                {
                    LogX.ErrorFormat("Exception in getting Widgets exception: {0}", ex);
                    throw ex;
                }

            }

        }
        
        /// <summary>
        /// Get widgets which can be added by Users to a particular View using 'Add Widget' Functionality
        /// </summary>
        internal static DashboardWidgets GetWidgetsToAddByView(string viewId)
        {
            using (CallEnder cc = LogX.InfoCall("Get Widgets to add to view"))
            {
                try
                {
                    // Checks that the view exists before listing widgets. Convert.ToInt32 throws
                    // FormatException for text that is not a number.
                    View v = p_GetViewConfigurationById(Convert.ToInt32(viewId), new UserPermissions(), null);
                    if (v != null)
                    {
                        using (SqlConnection connection = RepositoryManager.OpenConnection())
                        {
                            DashboardWidgets dbwidgets = new DashboardWidgets();
                            using (SqlDataReader rdr = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetWidgetsToAddByView",
                                SqlServerHelper.NewParameter("@viewId", SqlDbType.Int, viewId)))
                            {
                                while (rdr.Read())
                                {
                                    DashboardWidget dbwidget = CreateDashboardWidget(rdr);
                                    dbwidgets.Add(dbwidget);
                                }
                            }
                            return dbwidgets;
                        }
                    }
                    // Reached only when the view lookup returns null. The fault is caught by the
                    // catch below, logged, and rethrown unchanged.
                    throw new CoreWebFaultException(HttpStatusCode.BadRequest, "Invalid view.");
                }

                catch (Exception ex)
                {
                    LogX.ErrorFormat("Exception in getting Widgets to add to view exception: {0}", ex);
                    throw ex;
                }

            }
        }

        /// <summary>
        /// Update Configuration for Widget
        /// </summary>
        internal static void updateWidgetSettings(int columnId, int widgetId, UpdateWidget widget)
        {
            using (CallEnder cc = LogX.InfoCall("Get Widgets By Product"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        // An empty string is sent when there are no settings, as in
                        // p_RegisterWidget.
                        string json = "";
                        if (widget.settings != null)
                        {
                            json = widget.settings.ToJSON();
                        }

                        SqlParameter pcolumnID = SqlServerHelper.NewParameter("@columnID", System.Data.SqlDbType.Int, columnId),
                            pwidgetID = SqlServerHelper.NewParameter("@widgetID", System.Data.SqlDbType.Int, widgetId),
                            pdefaultState = SqlServerHelper.NewParameter("@defaultState", System.Data.SqlDbType.Bit, widget.collapsed),
                            psettings = SqlServerHelper.NewParameter("@settings", System.Data.SqlDbType.Text, json);

                        // One call writes both the settings and the state for this column and
                        // widget pair.
                        SqlServerHelper.ExecuteNonQueryStoredProc(connection, "Common.p_UpdateWidgetSettings", pcolumnID, pwidgetID, pdefaultState, psettings);
                    }
                }

                catch (Exception ex)
                {
                    LogX.ErrorFormat("Exception in updating Widget settings for Widget ID {0}, exception: {1}", widgetId, ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Get tab order of all the products
        /// </summary>
        internal static Dictionary<string, string> GetTabOrder()
        {
            using (CallEnder cc = LogX.InfoCall("Get tab order of products"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        // Product IDs and orders are both kept as strings, the same form
                        // UpdateTabOrder takes and writes back.
                        Dictionary<string, string> tabOrders = new Dictionary<string, string>();
                        using (SqlDataReader rdr = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetTabOrder"))
                        {
                            while (rdr.Read())
                            {
                                // Dictionary.Add throws ArgumentException if the procedure returns
                                // a ProductID twice, which fails the whole read.
                                tabOrders.Add(rdr.ReadColumn<string>("ProductID"), rdr.ReadColumn<string>("TabOrder"));
                            }
                        }
                        return tabOrders;
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Exception in getting tab order of products: {0}", ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Update tab order of products; on a failure the old orders are written back once, unless
        /// restoreOnFailure is false, as it is for that write-back.
        /// </summary>
        internal static void UpdateTabOrder(Dictionary<string, string> tabOrders, bool restoreOnFailure = true)
        {
            // The snapshot is read before the try, on its own connection, so a failure here
            // happens before anything has changed. It is also read on the write-back call.
            Dictionary<string, string> oldTabOrders = GetTabOrder();
            using (CallEnder cc = LogX.InfoCall("Get tab order of products"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        // Each entry is a separate procedure call on one connection, and this
                        // method opens no transaction, so entries written before a failure stay
                        // written until the snapshot overwrites them. Example: {"3":"1","5":"2"}
                        // makes two calls.
                        foreach(var entry in tabOrders)
                        {
                            // Each key is sent as @productId and each value as @tabOrder, as GetTabOrder
                            // returns them. Both are strings converted to int when the parameter is sent.
                            SqlParameter productId = SqlServerHelper.NewParameter("@productId", System.Data.SqlDbType.Int, entry.Key),
                                        tabOrder = SqlServerHelper.NewParameter("@tabOrder", System.Data.SqlDbType.Int, entry.Value);

                            SqlServerHelper.ExecuteNonQueryStoredProc(connection, "Common.p_UpdateTabOrderOfProduct", productId, tabOrder);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Exception in updating tab order of products: {0}", ex);
                    // The snapshot is written back once through this same method, which does not
                    // restore again; the original exception is rethrown unless that write-back
                    // throws its own.
                    if (restoreOnFailure)
                        UpdateTabOrder(oldTabOrders, false);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Reset tab orders to defaults
        /// </summary>
        internal static void ResetTabOrder()
        {
            // Snapshot of the current orders, used to restore them if the reset fails.
            Dictionary<string, string> oldTabOrders = GetTabOrder();
            using (CallEnder cc = LogX.InfoCall("Reset tab order of products"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        // A single procedure call with no arguments resets the orders.
                        SqlServerHelper.ExecuteNonQueryStoredProc(connection, "Common.p_ResetTabOrders");
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Exception in resetting tab order of products: {0}", ex);
                    // Writes the snapshot back without a further restore, then rethrows the reset
                    // error unless the write-back throws its own.
                    UpdateTabOrder(oldTabOrders, false);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Lists databases with their linked products, filtered by id, owner and location joined by
        /// op, and then by managed.
        /// </summary>
        internal static ProductDatabases GetProductDatabases(string id, string name, string owner, string location, string op, string managed)
        {
            using (CallEnder ce = LogX.InfoCall("GetProductDatabases"))
            {
                // Keyed by database ID, so the several rows one database can produce (one for each
                // linked product) merge into one object.
                Dictionary<int, ProductDatabase> productDatabases = new Dictionary<int, ProductDatabase>();
                try
                {
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            // Any op other than "or" (in any case), including null, joins the
                            // filters with "and".
                            string sqlOp = string.Equals(op, "or", StringComparison.OrdinalIgnoreCase) ? "or" : "and";
                            StringBuilder where = new StringBuilder();
                            // Filter values are bound as parameters; only fixed keywords and
                            // column names go into the SQL text.
                            if (!string.IsNullOrEmpty(id))
                            {
                                // id is the first filter, so it never needs the joining operator
                                // before it.
                                if (where.Length == 0) { where.Append(" where "); }
                                where.Append("d.ID = @id");
                                cmd.Parameters.Add("@id", SqlDbType.NVarChar).Value = id;
                            }
                            if (!string.IsNullOrEmpty(owner))
                            {
                                // Example: owner "x", location "y" and op "OR" give " where
                                // d.Owner = @owner or d.Location = @location".
                                if (where.Length == 0) { where.Append(" where "); } else { where.AppendFormat(" {0} ", sqlOp); }
                                where.Append("d.Owner = @owner");
								cmd.Parameters.Add("@owner", SqlDbType.NVarChar).Value = owner;
                            }
                            if (!string.IsNullOrEmpty(location))
                            {
                                if (where.Length == 0) { where.Append(" where "); } else { where.AppendFormat(" {0} ", sqlOp); }
                                where.Append("d.Location = @location");
								cmd.Parameters.Add("@location", SqlDbType.NVarChar).Value = location;
                            }

                            where.Append(" order by d.ID");
                            // The right join keeps databases that have no product link, with their
                            // product columns null, and order by d.ID keeps each database's rows
                            // together.
                            cmd.CommandText = @"select d.ID DatabaseID, d.Name Name,
	                            d.UTCFirstSeen, d.UTCLastSeen, d.Owner, 
	                            p.ID ProductID, p.Name ProductName, p.ShortName, p.Location ProductLocation, p.Version ProductVersion, p.InstanceName InstanceName, rpd.Status Status  
                                from Common.[Database-RegisteredProduct] rpd
                                Right join Common.Databases d on d.ID = rpd.DatabaseID 
                                Left join Common.RegisteredProducts p on rpd.ProductID = p.ID
                            " + where.ToString();
                            cmd.CommandType = CommandType.Text;
                            using (SqlDataReader rdr = cmd.ExecuteReader())
                            {
                                while (rdr.Read())
                                {
                                    // Ordinal 0 is DatabaseID from the select list, so reordering
                                    // the select list would change what this reads.
                                    var databaseId = rdr.GetInt32(0);
                                    ProductDatabase productDatabase;
                                    // A database rejected by the managed filter is not stored, so
                                    // its next row is built and tested again.
                                    if (!productDatabases.TryGetValue(databaseId, out productDatabase))
                                    {
                                        productDatabase = CreateProductDatabase(rdr);
                                        // The managed filter is tested only when a database is
                                        // first seen, against that first row. If op is "or" (in
                                        // any case) or managed is empty, every database is kept.
                                        // Otherwise managed must parse as a boolean, and a value
                                        // such as "yes" throws a FormatException.
                                        if (sqlOp == "or" || string.IsNullOrEmpty(managed) || Convert.ToBoolean(managed) == productDatabase.isRegistered)
                                        {
                                            productDatabases.Add(databaseId, productDatabase);
                                            // The first row's product data is added as soon as the
                                            // database is stored.
                                            AddDatabaseInfo(productDatabase, rdr);
                                        }
                                    }
                                    else
                                    {
                                        // Later rows add their product data to the database object
                                        // already stored.
                                        AddDatabaseInfo(productDatabase, rdr);
                                    }
                                }
                            }
                        }
                    }

                    // Holds one entry for each database that was kept.
                    return new ProductDatabases(productDatabases.Values);
                }
                catch (Exception ex)
                {
                    LogX.Error("Error getting databases.", ex);
                    // A bare throw keeps the original stack trace after logging.
                    throw;
                }
            }
        }

    }

}
