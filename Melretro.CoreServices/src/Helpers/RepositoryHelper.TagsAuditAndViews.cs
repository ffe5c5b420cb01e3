/*
 * Wraps the stored procedures in the Common schema that handle tags, audit logs, tag-to-database
 * and tag-to-instance lookups, repository grooming, dashboard view layouts and product settings.
 * Most entry points open their own connection through RepositoryManager, pack list inputs into one
 * XML string sent as an NVarChar parameter, and turn reader rows into model objects with factory
 * helpers. Tag registration builds an audit XML batch from the rows the procedure returns and
 * writes it with LogAudit on the same connection once the reader is closed. A failed registration
 * is audited on a fresh connection. View loading reads one multi-result reader in a fixed order:
 * the view row, its columns, the widgets of each column, then the dashboard widgets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using Melretro.CoreServices.Common;
using Melretro.CoreServices.Common.Extensions;
using Melretro.CoreServices.Common.Helpers;
using Melretro.CoreServices.Repository;
using Melretro.CoreServices.Repository.Helpers;

using PluginCommon;
using PluginCommon.Authentication;  // UserPrincipal

using TracerX;


namespace Melretro.CoreServices.Helpers
{
    internal static partial class RepositoryHelper
    {
        /// <summary>
        /// Registers every tag in one batch for productid and returns the tags the procedure
        /// reports as created. Each created tag also gets a "Tag Created" audit entry. Any failure
        /// is audited and logged, then rethrown to the caller.
        /// </summary>
        internal static Tags RegisterProductTag(int productid, CreateTags tags)
        {
            using (TagLogX.InfoCall("RegisterProductTag"))
            {
                var createdTags = new Tags();
                try
                {
                    using (var cnn = RepositoryManager.OpenConnection())
                    {
                        #region Build XML for the tags

                        var requestXML = new StringBuilder();
                        requestXML.Append("<Tags>");

                        // Every tag passes the length check before the database is touched, so one
                        // bad name stops the whole batch with nothing sent.
                        foreach (var tag in tags)
                        {
                            WebHelper.ValidateTagLength(tag.Name);

                            // This overwrites Name on the caller's tag object, so after the call
                            // the caller sees the escaped value. The next line also lowercases it,
                            // so "Prod" and "prod" are both sent as "prod".
                            tag.Name = EscapeXMLString(tag.Name);
                            // A null description stays null, and String.Format writes a null
                            // argument as empty text, which yields an empty Description element.
                            string description = tag.Description == null ? null : EscapeXMLString(tag.Description);
                            requestXML.AppendFormat("<Tag><Name>{0}</Name><Description>{1}</Description><ProductID>{2}</ProductID></Tag>", tag.Name.ToLower(), description, productid);

                        }
                        requestXML.Append("</Tags>");
                        TagLogX.Debug("RegisterProduct tag Detail" + requestXML.ToString());

                        #endregion
                        // The whole batch goes in this single parameter, so all tags are
                        // registered in one procedure call.
                        SqlParameter tagsXMLParam = SqlServerHelper.NewParameter("@TagsXML", SqlDbType.NVarChar, requestXML.ToString());

                        using (SqlDataReader rdr = SqlServerHelper.ExecuteStoredProcedureQueryR(cnn, "Common.p_RegisterProductTag", tagsXMLParam))
                        {
                            var auditRequest = new StringBuilder();
                            auditRequest.Append("<AuditLogs>");

                            // Each returned row becomes one created tag and one AuditLog element.
                            // With no rows the result is an empty Tags collection, and an empty
                            // AuditLogs document is still sent.
                            while (rdr.Read())
                            {
                                Tag tag = CreateTag(rdr);
                                createdTags.Add(tag);

                                // Values read back from the database are escaped again before they
                                // are embedded in the audit XML. The product id fills both the
                                // TagProductID and SourceProductID slots.
                                string auditDescription = tag.Description == null ? null : EscapeXMLString(tag.Description);
                                auditRequest.Append(AuditLogStringBuilder("Tag Created", tag.ID.ToString(), EscapeXMLString(tag.Name), auditDescription, tag.Product.Id.ToString(), tag.Product.Id.ToString()));
                            }
                            auditRequest.Append("</AuditLogs>");
                            // The reader must be closed before LogAudit runs another command on
                            // this same connection. A SqlConnection allows only one open data
                            // reader at a time unless MARS is enabled.
                            rdr.Close();
                            LogAudit(cnn, auditRequest);
                            return createdTags;
                        }
                    }
                }

                catch (CoreWebFaultException ex)
                {
                    LogAuditException(ex, null, "Tried to create tags with more than 50 characters");
                    LogX.Error("Tag name exceeds 50 characters ", ex);
                    throw;
                }

                catch (Exception ex)
                {
                    LogAuditException(ex, null, "Tried to create tags");
                    LogX.Error("Error in Registering Tag for product ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends an AuditLogs document to the audit procedure on a connection the caller provides.
        /// The caller must not have an open reader on that connection.
        /// </summary>
        internal static void LogAudit(SqlConnection cnn, StringBuilder audit)
        {
            SqlParameter paramAudit = SqlServerHelper.NewParameter("@AuditLogXML", SqlDbType.NVarChar, audit.ToString());

            // Audit failures are only logged as warnings and never reach the caller, so a broken
            // audit write cannot undo or fail the operation being audited.
            try
            {
                SqlServerHelper.ExecuteNonQueryStoredProc(cnn, "Common.p_AddAuditLog", paramAudit);
            }
            catch (Exception ex)
            {
                LogX.WarnFormat("Error while logging the audit. Exception: {0}", ex.Message);
                LogX.Debug(ex);
            }
        }

        /// <summary>
        /// Records a failed operation as one AuditLog entry that carries the change text, the
        /// optional tag ids and the exception message.
        /// </summary>
        internal static void LogAuditException(Exception e, string TagIDs, string Changes)
        {
            var audit = new StringBuilder();
            audit.Append("<AuditLogs>");
            audit.Append(AuditLogStringBuilder(Changes, TagID: TagIDs, Exception: e.Message));
            audit.Append("</AuditLogs>");
            // This uses its own connection, so it works even when the caller's connection is
            // already gone, as it is inside RegisterProductTag's catch blocks.
            using (var cnn = RepositoryManager.OpenConnection())
            {
                LogAudit(cnn, audit);
            }
        }

        /// <summary>
        /// Builds one AuditLog XML element with a child element for each argument that is not null.
        /// Callers pick fields with named arguments. Values are inserted as given, so callers pass
        /// text that is already escaped, as RegisterProductTag does.
        /// </summary>
        internal static string AuditLogStringBuilder(string Changes = null, string TagID = null, string TagName = null, string TagDescription = null, string TagProductID = null, string SourceProductID = null, string InstanceID = null, string DatabaseID = null, string Exception = null)
        {
            // If the user lookup fails for any reason, or returns null, the entry is written
            // without UserID and UserName instead of failing the audit.
            UserPrincipal user = null;
            try
            {
                user = WebHelper.GetUserFromContext();
            }
            catch {  }
            string audit = "<AuditLog>";

            if (user != null)
            {
                audit += "<UserID>" + user.User.Id + "</UserID>";
                audit += "<UserName>" + user.User.Account + "</UserName>";
            }
            // Elements always appear in this fixed order, no matter which order the named
            // arguments were passed in.
            if (Changes != null)
            {
                audit += "<Changes>" + Changes + "</Changes>";
            }
            if (TagID != null)
            {
                audit += "<TagID>" + TagID + "</TagID>";
            }
            if (TagName != null)
            {
                audit += "<TagName>" + TagName + "</TagName>";
            }
            if (TagDescription != null)
            {
                audit += "<TagDescription>" + TagDescription + "</TagDescription>";
            }
            if (TagProductID != null)
            {
                audit += "<TagProductID>" + TagProductID + "</TagProductID>";
            }
            if (SourceProductID != null)
            {
                audit += "<SourceProductID>" + SourceProductID + "</SourceProductID>";
            }
            if (InstanceID != null)
            {
                audit += "<InstanceID>" + InstanceID + "</InstanceID>";
            }
            if (DatabaseID != null)
            {
                audit += "<DatabaseID>" + DatabaseID + "</DatabaseID>";
            }
            if (Exception != null)
            {
                audit += "<Exception>" + Exception + "</Exception>";
            }
            // For example, with no user in context, AuditLogStringBuilder("Tried to create tags",
            // Exception: "x") returns "<AuditLog><Changes>Tried to create
            // tags</Changes><Exception>x</Exception></AuditLog>".
            audit += "</AuditLog>";
            return audit;
        }

        /// <summary>
        /// Finds the product databases linked to the given tag ids, and attaches to each one the
        /// tags that matched it. Rows are merged by the integer in the first column.
        /// </summary>
        internal static ProductDatabases GetTagDatabases(List<Int32> ids)
        {
            using (TagLogX.InfoCall("GetDatabasesForTagIDs"))
            {
                var databases = new Dictionary<int,ProductDatabase>();
                try
                {
                    #region get connection and build xml

                    using (SqlConnection cnn = RepositoryManager.OpenConnection())
                    {
                        // For example, ids [4, 9] become
                        // "<Tags><TagID>4</TagID><TagID>9</TagID></Tags>". An empty list sends
                        // "<Tags></Tags>".
                        var requestXML = new StringBuilder("<Tags>");

                        foreach( Int32 id in ids)
                        {
                            requestXML.Append("<TagID>").Append(id).Append("</TagID>");
                        }
                        requestXML.Append("</Tags>");
                        SqlParameter tagsXmlParam = SqlServerHelper.NewParameter("@TagsXML", SqlDbType.NVarChar, requestXML.ToString());
                        #endregion
                        #region execute query and process the results
                        using (SqlDataReader rdr = SqlServerHelper.ExecuteStoredProcedureQueryR(cnn, "Common.p_GetDatabasesForTagIDs", tagsXmlParam))
                        {
                            while (rdr.Read())
                            {
                                // The first column is the database key. The procedure returns one
                                // row per database and tag pair, so the same key can appear on
                                // several rows.
                                Int32 key = rdr.GetInt32(0);
                                ProductDatabase database;
                                // The first row for a key creates the database. Later rows for
                                // that key reuse it. Both branches call AddDatabaseInfo and
                                // AddTagInfo on every row. For example, rows (5, tagA), (5, tagB),
                                // (9, tagA) give two databases: 5 with two tags and 9 with one.
                                if (!databases.TryGetValue(key, out database))
                                {
                                    database = CreateProductDatabase(new ProductDatabase(), rdr);
                                    databases.Add(key, database);

                                    AddDatabaseInfo(database, rdr);
                                    Tag tag = AddTagInfo(rdr);
                                    // Tags is created on first use, so a database whose rows carry
                                    // no tag (AddTagInfo returned null) still ends up with an
                                    // empty Tags collection rather than null.
                                    if (database.Tags == null)
                                        database.Tags = new Tags();

                                    if (tag != null)
                                        database.Tags.Add(tag);
                                }
                                else
                                {
                                    AddDatabaseInfo(database, rdr);
                                    Tag tg = AddTagInfo(rdr);

                                    if (database.Tags == null)
                                        database.Tags = new Tags();

                                    if (tg != null)
                                        database.Tags.Add(tg);
                                }

                            }
                        }
                        #endregion
                    }
                    // One entry is returned per distinct key, taken from the dictionary.
                    return new ProductDatabases(databases.Values);
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error getting Databases: {0}", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Does the same as GetTagDatabases, but for product instances. Rows are grouped by the
        /// first column, and each instance collects its matched tags from the results of the
        /// instances procedure.
        /// </summary>
        internal static ProductInstances GetTagInstances(List<Int32> ids)
        {
            using (TagLogX.InfoCall("GetInstancesForTagIDs"))
            {
                var instances = new Dictionary<int, ProductInstance>();
                try
                {
                    #region get connection and build xml

                    using (SqlConnection cnn = RepositoryManager.OpenConnection())
                    {
                        var requestXML = new StringBuilder("<Tags>");

                        foreach (Int32 id in ids)
                        {
                            requestXML.Append("<TagID>").Append(id).Append("</TagID>");
                        }
                        requestXML.Append("</Tags>");
                        SqlParameter tagsXmlParam = SqlServerHelper.NewParameter("@TagsXML", SqlDbType.NVarChar, requestXML.ToString());
                        #endregion
                        #region execute query and process the results
                        using (SqlDataReader rdr = SqlServerHelper.ExecuteStoredProcedureQueryR(cnn, "Common.p_GetInstancesForTagIDs", tagsXmlParam))
                        {
                            while (rdr.Read())
                            {
                                Int32 key = rdr.GetInt32(0);
                                ProductInstance instance;
                                // A new key creates the instance from this row. A repeated key
                                // reuses it. Both paths call AddProductInfo and AddTagInfo on the
                                // current row.
                                if (!instances.TryGetValue(key, out instance))
                                {
                                    instance = CreateProductInstance(rdr);
                                    instances.Add(key, instance);

                                    AddProductInfo(instance, rdr);
                                    Tag tag = AddTagInfo(rdr);
                                    if (instance.Tags == null)
                                        instance.Tags = new Tags();

                                    if (tag != null)
                                        instance.Tags.Add(tag);
                                }
                                else
                                {
                                    AddProductInfo(instance, rdr);
                                    Tag tg = AddTagInfo(rdr);

                                    if (instance.Tags == null)
                                        instance.Tags = new Tags();

                                    if (tg != null)
                                        instance.Tags.Add(tg);
                                }
                            }
                        }
                        #endregion
                    }
                    // An empty id list, or a call with no matching rows, returns an empty
                    // ProductInstances collection.
                    return new ProductInstances(instances.Values);
                }
                catch (Exception ex)
                {

                    // The requested tag id list is serialized to JSON in the log so the failing
                    // input can be reproduced.
                    LogX.ErrorFormat("Error getting Instances. List of instance Ids: {0}. Exception: {1}", ids.ToJSON(), ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the repository grooming procedure with the configured interval. Any failure is
        /// logged as a warning and never rethrown, so callers cannot tell whether grooming
        /// succeeded.
        /// </summary>
        internal static void GroomRepository()
        {
            using (LogX.InfoCall("GroomRepository"))
            {
                try
                {
                    using (var cnn = RepositoryManager.OpenConnection())
                    {
                        // The grooming window comes from Constants.InstanceDeletionInterval and is
                        // passed as an integer.
                        SqlParameter paramGroomingTime = SqlServerHelper.NewParameter("@GroomingTime", SqlDbType.Int, Constants.InstanceDeletionInterval);
                        SqlServerHelper.ExecuteNonQueryStoredProc(cnn, "Common.p_GroomRepository", paramGroomingTime);
                    }
                }
                catch (Exception ex)
                {
                    LogX.WarnFormat("Error grooming repository. Exception: {0}", ex.Message);
                    LogX.Debug(ex);
                }
            }
        }

        /// <summary>
        /// Reads the remaining rows of the reader's current result set, one dashboard widget per
        /// row. It returns an empty collection when there are no rows, and does not advance to the
        /// next result set.
        /// </summary>
        internal static DashboardWidgets LoadWidgetConfigs(SqlDataReader rdr)
        {
            DashboardWidgets widgets = new DashboardWidgets();
            while (rdr.Read())
            { 
                widgets.Add(CreateDashboardWidget(rdr));
            }
            return widgets;
        }

        /// <summary>
        /// Maps the current row to a View using only its ViewName and ViewID columns. Columns and
        /// Widgets are left for the caller to fill.
        /// </summary>
        internal static View CreateView(SqlDataReader rdr)
        {
            return new View
            {

                ViewName = rdr.ReadColumn<string>("ViewName"),
                ID = rdr.ReadColumn<int>("ViewID"),
            };
        }

        /// <summary>
        /// Merges two settings maps, and column-level values win. Widget-level keys are added only
        /// where the column map lacks them. The column map itself is changed and returned. For
        /// example, widget {a:1, b:2} and column {b:3} give {b:3, a:1}. If either map is null, the
        /// other is returned unchanged, so two nulls give null.
        /// </summary>
        internal static Dictionary<string, string> MergeSettings(Dictionary<string, string> WidgetLevelSettings, Dictionary<string, string> ColumnLevelSettings)
        {
            if (WidgetLevelSettings == null)
            {
                return ColumnLevelSettings;
            }
            if (ColumnLevelSettings == null)
            {
                return WidgetLevelSettings;
            }
            foreach (KeyValuePair<string, string> widgetSetting in WidgetLevelSettings)
            {
                if (!ColumnLevelSettings.ContainsKey(widgetSetting.Key))
                {
                    ColumnLevelSettings.Add(widgetSetting.Key, widgetSetting.Value);
                }
            }
            return ColumnLevelSettings;
        }

        /// <summary>
        /// Reads column-widget rows from the current result set and appends each one to its column
        /// in columnMap. A row whose ColumnID is not in the map is read and dropped.
        /// </summary>
        internal static void LoadColumnConfigurations(SqlDataReader rdr, Dictionary<int, Column> columnMap)
        {
            while (rdr.Read())
            {
                Column col;
                ColumnConfiguration columnConfig = new ColumnConfiguration();
                int ColId = rdr.ReadColumn<int>("ColumnID");
                columnConfig.WidgetId = rdr.ReadColumn<int>("WidgetID");
                columnConfig.WidgetOrder = rdr.ReadColumn<int>("WidgetOrder");

                // The per-row "Settings" value is the column-level side of the merge, and
                // "WidgetSettings" is the widget-level side, so a stored per-row value overrides
                // the widget's default for the same key.
                Dictionary<string, string> storedSettings = JsonHelper.FromJSON<Dictionary<string, string>>(rdr.ReadColumn<string>("Settings"));

                Dictionary<string, string> configSettings = JsonHelper.FromJSON<Dictionary<string, string>>(rdr.ReadColumn<string>("WidgetSettings"));


                columnConfig.Settings = MergeSettings(configSettings, storedSettings);
                columnConfig.Collapsed = rdr.ReadColumn<bool>("Collapsed");

                // Only columns already loaded by LoadViewColumns can receive widgets. Their
                // Widgets collection was created there, so Add is never called on null.
                if (columnMap.TryGetValue(ColId, out col))
                {
                    col.Widgets.Add(columnConfig);
                }

            }
        }

        /// <summary>
        /// Builds the view's columns from the current result set, then moves to the next result set
        /// to attach the widgets of each column. When it returns, the reader is positioned on that
        /// column-widget result set.
        /// </summary>
        internal static Columns LoadViewColumns(SqlDataReader rdr)
        {
            Dictionary<int, Column> colmap = new Dictionary<int, Column>();
            while (rdr.Read())
            {
                Column col  = new Column();
                col.ID      = rdr.ReadColumn<int>("ID");
                col.Width   = rdr.ReadColumn<string>("Width");
                col.ColumnOrder       = rdr.ReadColumn<int>("ColumnOrder");
                col.Settings = JsonHelper.FromJSON<Dictionary<string, string>>(rdr.ReadColumn<string>("Settings"));
                col.Widgets = new ColumnConfigurations();
                // Column ids are dictionary keys, so a duplicate ID row throws ArgumentException
                // out of Dictionary.Add.
                colmap.Add(col.ID, col);
            }
            // Moving here means the caller's next NextResult skips past the column widgets to the
            // dashboard widgets. The order of result sets is view, columns, column widgets,
            // dashboard widgets.
            if (rdr.NextResult())
            {
                LoadColumnConfigurations(rdr, colmap);
            }
            return new Columns(colmap.Values);
        }

        /// <summary>
        /// Loads one view and its layout. The user's permissions and an optional product filter are
        /// sent to the procedure as XML. It returns null when the first result set has no row.
        /// </summary>
        internal static View p_GetViewConfigurationById(int view_id, UserPermissions permissions, IEnumerable<int> productIds = null)
        {
            using (LogX.InfoCall("GetViewConfiguration"))
            {
                try
                {
                    using (SqlConnection cnn = RepositoryManager.OpenConnection())
                    {

                        View retval = null;
                        bool IsCoreUser = false;
                        StringBuilder permXML = new StringBuilder();
                        permXML.Append("<Permissions>");

                        // Each permission becomes one element. For example, RoleID 3 with
                        // ProductID 12 gives
                        // "<Permission><RoleID>3</RoleID><ProductID>12</ProductID></Permission>".
                        foreach (UserPermission permission in permissions)
                        {

                            string roleId = permission.RoleID.ToString().Trim();
                            string productId = permission.ProductID.ToString().Trim();
                            string roleIdtag = string.Format("<RoleID>{0}</RoleID>", roleId);
                            string prodIdtag = string.Format("<ProductID>{0}</ProductID>", productId);
                            permXML.AppendFormat("<Permission>{0}{1}</Permission>", roleIdtag, prodIdtag);

                            // If any one permission has either of these two role names, the flag
                            // is set, and it stays set for the rest of the loop.
                            if (permission.RoleName == Constants.CWF_ADMIN_ROLE || permission.RoleName == Constants.CWF_GUEST_ROLE)
                            {
                                IsCoreUser = true;
                            }
                        }

                        permXML.Append("</Permissions>");
                        StringBuilder productIdXml = new StringBuilder();
                        productIdXml.Append("<Products>");
                        // A null productIds sends an empty "<Products></Products>" document rather
                        // than omitting the parameter.
                        if (productIds != null)
                        {
                            foreach (var product in productIds)
                            {
                                string productId = product.ToString().Trim();
                                productIdXml.AppendFormat(string.Format("<Product><ProductID>{0}</ProductID></Product>", productId));
                            }
                        }
                        productIdXml.Append("</Products>");

                        SqlParameter param2 = SqlServerHelper.NewParameter("@ViewId", SqlDbType.Int, view_id);
                        SqlParameter param3 = SqlServerHelper.NewParameter("@PermissionXML", SqlDbType.NVarChar, permXML.ToString());
                        SqlParameter param4 = SqlServerHelper.NewParameter("@ProductXML", SqlDbType.NVarChar, productIdXml.ToString());
                        SqlParameter param5 = SqlServerHelper.NewParameter("@IsCoreUser", SqlDbType.Bit, IsCoreUser);
                        using (SqlDataReader view_rdr = SqlServerHelper.ExecuteStoredProcedureQueryR(cnn, "Common.p_GetViewByID", param2, param3, param5, param4))
                        {
                            // Columns and widgets are read only when a view row exists. Otherwise
                            // retval stays null, and the later result sets are not read.
                            if (view_rdr.Read())
                            {
                                retval = CreateView(view_rdr);
                                // This advances to the columns result set. LoadViewColumns then
                                // consumes the column-widget set as well.
                                if (view_rdr.NextResult())
                                {
                                    retval.Columns = LoadViewColumns(view_rdr);
                                }
                                // After LoadViewColumns, this advance lands on the dashboard
                                // widget result set.
                                if (view_rdr.NextResult())
                                {
                                   
                                    retval.Widgets = LoadWidgetConfigs(view_rdr);
                                }
                            }
                        }
                        return retval;
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error in getting View Configuration. Exception {0} ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes the column rows of a view. viewName must hold an integer id, because
        /// Convert.ToInt32 throws FormatException for other text. That exception is logged and
        /// rethrown like a database error.
        /// </summary>
        internal static void deleteViewConfigurationOfView(string viewName)
        {
            using (LogX.InfoCall("DeleteViewConfiguration"))
            { 
                 try
                 {
                    using (SqlConnection cnn = RepositoryManager.OpenConnection())
                    { 
                       string cmd = "Common.p_DeleteFromViewColumnById";
                       SqlParameter param1 = SqlServerHelper.NewParameter("@Id", SqlDbType.Int, Convert.ToInt32(viewName));
                       SqlServerHelper.ExecuteStoredProcedureQueryR(cnn, cmd, param1);
                    }
                 }
                 catch (Exception ex)
                 { 
                    LogX.ErrorFormat("Error deleting View Configuration. Exception {0} ", ex);
                    throw;
                 }
            }
        }
        
        /// <summary>
        /// Inserts one column for the view named by the numeric viewName, reads back the new column
        /// id, then inserts each of the column's widget configurations under that id.
        /// </summary>
        internal  static void  updateViewConfiguration(string viewName, Column column)
        {
            using (LogX.InfoCall("UpdateViewConfiguration"))
            { 
                 try
                 {
                    using (SqlConnection cnn = RepositoryManager.OpenConnection())
                    {
                        string cmd = "Common.p_InsertIntoViewColumn";
                        SqlParameter param1 = SqlServerHelper.NewParameter("@ColumnOrder", SqlDbType.Int, column.ColumnOrder);
                        SqlParameter param2 = SqlServerHelper.NewParameter("@Width", SqlDbType.VarChar, column.Width);
                        SqlParameter param3 = SqlServerHelper.NewParameter("@ViewId", SqlDbType.Int, Convert.ToInt32(viewName));
                        // @ColumnID is an output parameter. The procedure fills it with the id of
                        // the inserted column, and the widget inserts below use it.
                        SqlParameter param4 = SqlServerHelper.NewParameter("@ColumnID", SqlDbType.Int, DBNull.Value);
                        param4.Direction = ParameterDirection.Output;
                        SqlParameter param5 = new SqlParameter();
                        // Settings are stored as JSON text. Null settings are sent as DBNull so
                        // the column is written as SQL NULL.
                        if (column.Settings != null)
                        {
                            param5 = SqlServerHelper.NewParameter("@Settings", SqlDbType.Text, column.Settings.ToJSON());
                        }
                        else
                        {
                            param5 = SqlServerHelper.NewParameter("@Settings", SqlDbType.Text, DBNull.Value);
                        }
                        // The reader is closed at once, because SqlClient fills output parameter
                        // values only after the reader is closed.
                        SqlServerHelper.ExecuteStoredProcedureQueryR(cnn, cmd, param3, param1, param2, param5, param4).Close();
                        cnn.Close();

                        // A null Widgets collection inserts the column alone. Each widget is
                        // inserted through p_InsertIntoViewColumnWidgets on its own connection.
                        if (column.Widgets != null)
                        {
                            foreach (ColumnConfiguration config in column.Widgets)
                            {
                                p_InsertIntoViewColumnWidgets(config, Convert.ToInt32(param4.Value));
                            }
                        }
                    }
                 }
                 catch (Exception ex)
                 { 
                    LogX.ErrorFormat("Error Updating View Configuration. Exception {0} ", ex);
                    throw;
                 }
            }
        }


        /// <summary>
        /// Inserts one widget configuration row under columnId. The caller supplies the column id,
        /// in practice the output id from updateViewConfiguration. No logging or catch is done
        /// here, so failures go straight to the caller.
        /// </summary>
        internal static void p_InsertIntoViewColumnWidgets(ColumnConfiguration colConfig , int columnId)
        {
            using (SqlConnection cnn = RepositoryManager.OpenConnection())
            {
                string cmd = "Common.p_InsertIntoViewColumnWidgets";

                SqlParameter param1 = SqlServerHelper.NewParameter("@WidgetId", SqlDbType.Int, colConfig.WidgetId);
                SqlParameter param2 = SqlServerHelper.NewParameter("@WidgetOrder", SqlDbType.Int, colConfig.WidgetOrder);
                SqlParameter param3 = SqlServerHelper.NewParameter("@ColumnId", SqlDbType.Int, columnId);
                SqlParameter param5 = SqlServerHelper.NewParameter("@Collapsed", SqlDbType.Bit, colConfig.Collapsed);
                SqlParameter param4 = new SqlParameter();
                // This uses the same rule as column settings: JSON text when present, and SQL NULL
                // when Settings is null.
                if (colConfig.Settings != null)
                {
                    param4 = SqlServerHelper.NewParameter("@Settings", SqlDbType.Text, colConfig.Settings.ToJSON());
                }
                else
                {
                    param4 = SqlServerHelper.NewParameter("@Settings", SqlDbType.Text, DBNull.Value);
                }
                SqlServerHelper.ExecuteStoredProcedureQueryR(cnn, cmd, param1, param2, param3, param4, param5);   
            }
        }

        /// <summary>
        /// Looks up a product configuration value by key and returns the Value column of the first
        /// row.
        /// </summary>
        internal static string GetProductConfig(string key)
        {
            using (LogX.InfoCall("GetProductConfig"))
            {
                try
                {
                    using (SqlConnection cnn = RepositoryManager.OpenConnection())
                    {
                        string retVal = null;
                        SqlParameter configKey = SqlServerHelper.NewParameter("@key", SqlDbType.VarChar, key);
                        using (SqlDataReader rdr = SqlServerHelper.ExecuteStoredProcedureQueryR(cnn, "Common.p_GetProductConfig", configKey))
                        {
                            // Only the first row is read. A key with no row returns null, and
                            // exceptions are logged and rethrown.
                            if (rdr.Read())
                            {
                                retVal = rdr.ReadColumn<string>("Value");
                            }
                        }
                        return retVal;
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error in getting Product Config. Exception {0} ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads the DBA dashboard visibility value from the first row the procedure returns.
        /// </summary>
        internal static int p_GetDBADashboardVisibilty()
        {
            using (LogX.InfoCall("GetDbaDashboardVisibilty"))
            {
                try
                {
                    using (SqlConnection cnn = RepositoryManager.OpenConnection())
                    {
                        // -1 is returned when the procedure yields no row.
                        int retVal = -1;
                        using (SqlDataReader rdr = SqlServerHelper.ExecuteStoredProcedureQueryR(cnn, "Common.p_GetDBADashboardVisibilty"))
                        {
                            if (rdr.Read())
                            {
                                retVal = rdr.ReadColumn<int>("Value");
                            }
                        }
                        return retVal;
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error in getting DBADashboard Visibility. Exception {0} ", ex);
                    throw;
                }
            }
        }
        /// <summary>
        /// Stores a new DBA dashboard visibility value. There is no try block or call logging, so
        /// any database error reaches the caller unlogged.
        /// </summary>
        internal static void p_UpdateDBADashboardVisibility(int visibility)
        {
            using (SqlConnection cnn = RepositoryManager.OpenConnection())
            {
                string cmd = "Common.p_UpdateDBADashboardVisibility";
                SqlServerHelper.ExecuteStoredProcedureQueryR(cnn, cmd, SqlServerHelper.NewParameter("@visibility", SqlDbType.Int, visibility));
            }
        }

    }
}
