/*
 * Reads instances, tags, databases, user-group maps and alert counts from the repository database
 * through stored procedures, and writes instance product statuses back. Each query opens its own
 * connection with RepositoryManager.OpenConnection, builds SqlParameters, and folds reader rows
 * into result objects, often merging several rows that share a key into one object.
 * Comma-separated ID strings from callers go through SplitBasedOnComma and getXMLWithID, which
 * turn them into small XML lists that the procedures receive as NVarChar parameters. Most query
 * methods log an exception and then rethrow it, so callers still see the original failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Melretro.CoreServices.Common.Extensions;
using Melretro.CoreServices.Repository;
using PluginCommon;
using System.DirectoryServices.AccountManagement;
using System.Net;
using System.Text;
using Melretro.CoreServices.Common;
using System.Security.Principal;
using Melretro.CoreServices.Repository.Helpers;
using System.Data.Common;
using DetailedAlertsVariables = PluginCommon.DetailedAlertsVariables;
using PluginCommon.Helpers;
using PluginCommon.Plugins;

namespace Melretro.CoreServices.Helpers
{
    internal static partial class RepositoryHelper
    {
        /// <summary>
        /// Named loggers for this helper; LogX opens an InfoCall scope around each query method and
        /// records errors before they are rethrown.
        /// </summary>
        private static readonly TracerX.Logger LogX = TracerX.Logger.GetLogger("RepositoryHelper");
        private static readonly TracerX.Logger TagLogX = TracerX.Logger.GetLogger("Tag RepositoryHelper");

        /// <summary>
        /// Builds a mapping from the reader's current row. SourceID and DestID are cast directly,
        /// so a NULL in either column throws InvalidCastException, while Name and ServerName are
        /// read through SafeString.
        /// </summary>
        private static DatabaseMapping CreateDatabaseMapping(SqlDataReader rdr)
        {
            var sourceId = (int)rdr["SourceID"];
            var destId = (int)rdr["DestID"];
            var name = rdr.SafeString("Name");
            var serverName = rdr.SafeString("ServerName");

            return new DatabaseMapping(sourceId, destId, name, serverName);
        }

        /// <summary>
        /// Same row shape as CreateDatabaseMapping, but without ServerName; a NULL SourceID or
        /// DestID also throws on the cast.
        /// </summary>
        private static Mapping CreateMapping(SqlDataReader rdr)
        {
            var sourceId = (int)rdr["SourceID"];
            var destId = (int)rdr["DestID"];
            var name = rdr.SafeString("Name");

            return new Mapping(sourceId, destId, name);
        }

        /// <summary>
        /// Renames tags in place, treating renameTags as old-name to new-name pairs, and returns
        /// the same collection it was given. A null or empty renameTags returns the input
        /// untouched. Example: renames {A→B} applied to tags [A, C] give [B, C], because names
        /// missing from the table are left alone.
        /// </summary>
        private static MigrateTags TransformTags(MigrateTags tags, RenameTagsForMigration renameTags)
        {
            if (renameTags == null || renameTags.Count == 0)
            {
                return tags;
            }

            var renameTable = new Dictionary<string, string>();
            foreach (var rtag in renameTags)
            {
                // Dictionary.Add throws ArgumentException when two rename entries share a Name, so
                // a duplicate old name aborts the whole transform before any tag is changed.
                renameTable.Add(rtag.Name, rtag.NewName);
            }

            // Each tag's name is looked up only once. With the renames A→B and B→C, a tag named A
            // ends up as B, not C, because the new name is not looked up again.
            foreach (var tag in tags)
            {
                if (renameTable.ContainsKey(tag.Name))
                {
                    tag.Name = renameTable[tag.Name];
                }
            }

            return tags;
        }

        #region INTERNAL

        /// <summary>
        /// Returns the instances that match options, each with its products and tags, scoped to the
        /// calling user. The procedure returns two result sets: first the instance rows, where an
        /// instance repeats once per product, and then the instance-tag rows. Rows are merged by
        /// instance ID, so each instance appears once.
        /// </summary>
        internal static ProductInstances GetFilteredInstances(InstanceOptions options)
        {
            using (LogX.InfoCall("GetFilteredInstances"))
            {
                try
                {
                    // Keyed by the instance ID from column 0, so repeated rows for the same
                    // instance merge instead of creating duplicates.
                    var instances = new Dictionary<int, ProductInstance>();

                    using (var cnn = RepositoryManager.OpenConnection())
                    {
                        var tagIDArray = new List<Int32>();
                        // options.tags is a comma-separated list of tag IDs such as "3,7". If any
                        // part fails int.TryParse, including the empty part in "3,,7" or after a
                        // trailing comma, the whole request is rejected with BadRequest.
                        if (!string.IsNullOrEmpty(options.tags))
                        {
                            var strArray = options.tags.Split(',');
                            foreach (string s in strArray)
                            {
                                int id;
                                if (int.TryParse(s, out id) == false)
                                {
                                    LogX.Error("Error Converting ID to integer. Tag IDs are {0}.", options.tags);
                                    throw new CoreWebFaultException(HttpStatusCode.BadRequest, string.Format("Error Converting ID to integer. Tag IDs are {0}.", options.tags));
                                }
                                tagIDArray.Add(id);
                            }
                        }

                        // The tag IDs 3 and 7 become
                        // <Tags><TagID>3</TagID><TagID>7</TagID></Tags>. With no tags the
                        // parameter is still sent, as <Tags></Tags>, and not as NULL.
                        var tagsXml = new StringBuilder("<Tags>");
                        foreach (int tagId in tagIDArray)
                        {
                            tagsXml.Append("<TagID>" + tagId + "</TagID>");
                        }
                        tagsXml.Append("</Tags>");

                        // A status filter equal to exactly the Managed value is widened to also
                        // include Licensed, Enabled, Active and UnSupported, so Managed acts as a
                        // group. The comparison is against the whole string, so a list that
                        // contains Managed next to other values is not widened.
                        if (options.InstanceStatus != null && options.InstanceStatus.Equals(Convert.ToString((int)InstanceStatus.Managed)))
                        {
                            options.InstanceStatus = options.InstanceStatus + "," + (int)InstanceStatus.Licensed + "," + (int)InstanceStatus.Enabled + "," + (int)InstanceStatus.Active + "," + (int)InstanceStatus.UnSupported;
                        }

                        // Status IDs go through SplitBasedOnComma, so a non-integer status part
                        // also ends in a BadRequest fault.
                        var instanceStatusIDsXML = getXMLWithID(options.InstanceStatus, "Status");

                        // Each unset option is passed as DBNull, so that filter reaches the
                        // procedure as SQL NULL.
                        var nameParam = SqlServerHelper.NewParameter("@Name", SqlDbType.NVarChar, (object)options.Name ?? DBNull.Value);
                        var mssqlVersionParam = SqlServerHelper.NewParameter("@MSSQLVersion", SqlDbType.NVarChar, (object)options.Version ?? DBNull.Value);
                        var tagsXMLParam = SqlServerHelper.NewParameter("@TagsXML", SqlDbType.NVarChar, tagsXml.ToString());
                        var discoveredAfterParam = SqlServerHelper.NewParameter("@DiscoveredAfter", SqlDbType.DateTime, options.DiscoveredAfter.HasValue ? (object)options.DiscoveredAfter : DBNull.Value);
                        var discoveredBeforeParam = SqlServerHelper.NewParameter("@DiscoveredBefore", SqlDbType.DateTime, options.DiscoveredBefore.HasValue ? (object)options.DiscoveredBefore : DBNull.Value);
                        var lastSeenAfterParam = SqlServerHelper.NewParameter("@LastSeenAfter", SqlDbType.DateTime, options.LastSeenAfter.HasValue ? (object)options.LastSeenAfter : DBNull.Value);
                        var lastSeenBeforeParam = SqlServerHelper.NewParameter("@LastSeenBefore", SqlDbType.DateTime, options.LastSeenBefore.HasValue ? (object)options.LastSeenBefore : DBNull.Value);
                        var productIdParam = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, options.ProductID ?? (object)DBNull.Value);
                        var instanceStatusIDsXMLParam = SqlServerHelper.NewParameter("@InstanceStatusXML", SqlDbType.NVarChar, instanceStatusIDsXML);

                        // Admins and guests of the current product send NULL for @ViewerUserId;
                        // every other user sends their own Id.
                        var user = WebHelper.GetUserFromContext().User;
                        var cwfProduct = WebHelper.GetCWFProduct();
                        // The dashboard ID is always the Id of the current product, whatever the
                        // user's role.
                        int dashboardId = cwfProduct.Id;
                        if (user.isAdminForCWF(cwfProduct) || user.isGuestForCWF(cwfProduct))
                            user = null;

                        var viewerId = SqlServerHelper.NewParameter("@ViewerUserId", SqlDbType.Int, (object)user?.Id ?? DBNull.Value);
                        var dashboardIdParam = SqlServerHelper.NewParameter("@DashboardId", SqlDbType.Int, dashboardId);

                        using (var rdr = cnn.ExecuteStoredProcedureQueryR(
                            "Common.p_GetFilteredInstances", nameParam, mssqlVersionParam,
                            tagsXMLParam, discoveredAfterParam, discoveredBeforeParam, lastSeenAfterParam,
                            lastSeenBeforeParam, productIdParam, instanceStatusIDsXMLParam, viewerId, dashboardIdParam))
                        {
                            while (rdr.Read())
                            {
                                // The first row for an ID creates the instance, and every row,
                                // including that first one, is passed to AddProductInfo. An
                                // instance with three products therefore arrives as three rows and
                                // yields one instance built from all three.
                                var id = rdr.GetInt32(0);

                                ProductInstance inst;
                                if (!instances.TryGetValue(id, out inst))
                                {
                                    inst = CreateProductInstance(rdr);
                                    instances.Add(id, inst);

                                    AddProductInfo(inst, rdr);
                                }
                                else
                                {
                                    AddProductInfo(inst, rdr);
                                }
                            }

                            // read tags
                            if (rdr.NextResult())
                            {
                                // Tag rows are keyed by InstanceID. Rows for instances that are
                                // not in the first result set are skipped. Tags is created only
                                // when the first tag arrives, so an instance with no tags keeps
                                // Tags null. Tags for which CreateTag returns null are dropped.
                                while (rdr.Read())
                                {
                                    var id = rdr.ReadColumn<int>("InstanceID");
                                    ProductInstance inst;
                                    if (instances.TryGetValue(id, out inst))
                                    {
                                        if (inst.Tags == null)
                                            inst.Tags = new Tags();

                                        Tag tag = CreateTag(rdr);
                                        if (tag != null)
                                            inst.Tags.Add(tag);
                                    }
                                }
                            }
                        }
                    }

                    // Dictionary.Values does not guarantee any order, so the result is not
                    // guaranteed to follow the order of the reader rows.
                    return new ProductInstances(instances.Values);
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error GetFilteredInstances: {0}", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the tags that Common.p_GetFilteredTags yields for the given product, instance
        /// and database ID lists, each given as a comma-separated string. A null or empty list is
        /// sent as an empty XML element, not as NULL. A non-integer ID throws a BadRequest fault
        /// before any query runs.
        /// </summary>
        internal static Tags GetFilteredTags(TagOptions options, int dashboardID)
        {
            using (LogX.InfoCall("GetFilteredTags"))
            {
                try
                {
                    var tags = new Tags();

                    using (var cnn = RepositoryManager.OpenConnection())
                    {
                        string productsXML = getXMLWithID(options.Products, "Products");
                        string instancesXML = getXMLWithID(options.Instances, "Instances");
                        string databasesXML = getXMLWithID(options.Databases, "Databases");

                        var productsXMLParam = SqlServerHelper.NewParameter("@ProductsXML", SqlDbType.NVarChar, productsXML);
                        var instancesXMLParam = SqlServerHelper.NewParameter("@InstancesXML", SqlDbType.NVarChar, instancesXML);
                        var databasesXMLParam = SqlServerHelper.NewParameter("@DatabasesXML", SqlDbType.NVarChar, databasesXML);

                        using (var rdr = cnn.ExecuteStoredProcedureQueryR(
                            "Common.p_GetFilteredTags", productsXMLParam, instancesXMLParam, databasesXMLParam))
                        {
                            while (rdr.Read())
                            {
                                // Rows for which CreateTag returns null are left out of the
                                // result.
                                var tag = CreateTag(rdr);
                                if (tag != null)
                                    tags.Add(tag);
                            }
                        }
                    }
               
                    return new Tags(tags);
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error getting filtered tags: {0}", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads every row of Common.p_GetDatabases into a new Database through CreateDatabase.
        /// Returning from inside the using blocks disposes the reader and the connection as the
        /// method exits.
        /// </summary>
        internal static Databases GetDatabases()
        {
            using (LogX.InfoCall("GetDatabases"))
            {
                try
                {
                    using (var cnn = RepositoryManager.OpenConnection())
                    {
                        var databases = new Databases();

                        using (var rdr = cnn.ExecuteStoredProcedureQueryR("Common.p_GetDatabases"))
                        {
                            while (rdr.Read())
                            {
                                var database = new Database();
                                databases.Add(CreateDatabase(database, rdr));
                            }
                        }

                        return databases;
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error getting Databases: {0}", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Parses a comma-separated ID string, keeping the order and any duplicates. Null or empty
        /// input gives an empty list, and "4,9" gives [4, 9]. Any part that is not an integer, as
        /// in "4,x" or "4,", is logged and throws BadRequest with the raw data in the message.
        /// </summary>
        internal static List<Int32> SplitBasedOnComma(String data)
        {
            var listOfIds = new List<int>();
            if (!string.IsNullOrEmpty(data))
            {
                var strArray = data.Split(',');
                foreach (string s in strArray)
                {
                    int id;
                    if (int.TryParse(s, out id) == false)
                    {
                        LogX.ErrorFormat("Error Converting ID to integer. The data is not in integer format. data={0}.", data);
                        throw new CoreWebFaultException(HttpStatusCode.BadRequest, "The data is not in integer format. data=" + data);
                    }
                    listOfIds.Add(id);
                }
            }
            return listOfIds;
        }

        /// <summary>
        /// Wraps the parsed IDs in the given element name. With data "4,9" and openTag "Products"
        /// the result is
        /// &lt;Products&gt;&lt;ID&gt;4&lt;/ID&gt;&lt;ID&gt;9&lt;/ID&gt;&lt;/Products&gt;; with null
        /// data it is &lt;Products&gt;&lt;/Products&gt;. Parse errors from SplitBasedOnComma pass
        /// through unchanged.
        /// </summary>
        internal static String getXMLWithID(String data, String openTag)
        {
            List<Int32> listOfIds = SplitBasedOnComma(data);
            var IdsXml = new StringBuilder("<" + openTag + ">");
            foreach (int id in listOfIds)
            {
                IdsXml.Append("<ID>" + id + "</ID>");
            }
            IdsXml.Append("</" + openTag + ">");
            return IdsXml.ToString();
        }

        #endregion

        #region Private Members

        internal enum AuthType
        {
            Sql,
            Integrated
        }

        #endregion
        /// <summary>
        /// Sends the instance's product statuses to Common.p_UpdateInstance and builds the returned
        /// instance from the rows it gives back. All rows are treated as one instance: the first
        /// row creates it, and every row is passed to AddProductInfo. If the procedure returns no
        /// rows, the result is null.
        /// </summary>
        internal static ProductInstance UpdateInstance(ProductInstance instance)
        {
            using (LogX.InfoCall("UpdateInstance"))
            {
                try
                {
                    using (var cnn = RepositoryManager.OpenConnection())
                    {

                        // Each product becomes
                        // <Product><ProductID>id</ProductID><Status>n</Status></Product>, with the
                        // status written as its enum integer. An instance with no products sends
                        // <Products></Products>.
                        var productsXml = new StringBuilder("<Products>");
                        foreach (var p in instance.Products)
                        {
                            productsXml.Append(string.Format("<Product><ProductID>{0}</ProductID><Status>{1}</Status></Product>", p.Id, (int)p.InstanceStatus));
                        }
                        productsXml.Append("</Products>");

                        var productsParm = SqlServerHelper.NewParameter("@ProductsXML", SqlDbType.NVarChar, productsXml.ToString());
                        var instanceIdParam = SqlServerHelper.NewParameter("@InstanceID", SqlDbType.Int, instance.Id);
                        using (var rdr = cnn.ExecuteStoredProcedureQueryR("Common.p_UpdateInstance", productsParm, instanceIdParam))
                        {
                            ProductInstance inst = null;
                            while (rdr.Read())
                            {
                                rdr.GetInt32(0);

                                if (inst == null)
                                {
                                    inst = CreateProductInstance(rdr);
                                    AddProductInfo(inst, rdr);
                                }
                                else
                                {
                                    AddProductInfo(inst, rdr);
                                }
                            }

                            return inst;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error getting Databases: {0}", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Maps users to their groups. Each XML parameter is sent as NVarChar, or as NULL when its
        /// builder is null. Each row holds one user and at most one group, and rows are folded by
        /// UserId so that a single UserGroups per user collects all of that user's groups. A user
        /// whose rows all have a null GroupName keeps Groups null.
        /// </summary>
        internal static List<UserGroups> GetUserGroupsMap(StringBuilder userIdsXml, StringBuilder usernamesXml)
        {
            using (LogX.InfoCall("GetUserGroupsMap"))
            {
                var result = new List<UserGroups>();  
                try
                {
                    using (var cnn = RepositoryManager.OpenConnection())
                    {
                        var userIdsXmlParam = SqlServerHelper.NewParameter("@UserIdsXml", SqlDbType.NVarChar, userIdsXml != null ? userIdsXml.ToString() : (object)DBNull.Value);
                        var usernamesXmlParam = SqlServerHelper.NewParameter("@UsernamesXml", SqlDbType.NVarChar, usernamesXml != null ? usernamesXml.ToString() : (object)DBNull.Value); ;

                        using (var rdr = cnn.ExecuteStoredProcedureQueryR("Common.p_GetUserGroupsMap", userIdsXmlParam, usernamesXmlParam))
                        {
                            while (rdr.Read())
                            {
                                var userId = rdr.ReadColumn<int>("UserId");
                                // A linear search over the users collected so far. Row order does
                                // not matter, because any later row for a user finds that user's
                                // existing entry.
                                var usersGroup = result.Find(x => x.UserId == userId);
                                if (usersGroup == null)
                                {
                                    usersGroup = new UserGroups();
                                    usersGroup.UserId = userId;
                                    // UserName is taken only from the first row seen for each
                                    // user.
                                    usersGroup.UserName = rdr.ReadColumn<string>("UserName");
                                    var groupName = rdr.ReadColumn<string>("GroupName");
                                    if (groupName != null)
                                    {
                                        usersGroup.Groups = new List<PluginCommon.Group>();
                                        usersGroup.Groups.Add( 
                                            new PluginCommon.Group(
                                                rdr.ReadColumn<int>("GroupId"),
                                                groupName));
                                    }

                                    result.Add(usersGroup);
                                }
                                else
                                {
                                    var groupName = rdr.ReadColumn<string>("GroupName");
                                    if (groupName != null)
                                    {
                                        // Groups may still be null here if this user's first row
                                        // had no group, so it is created on demand.
                                        if (usersGroup.Groups == null)
                                        {
                                            usersGroup.Groups = new List<PluginCommon.Group>();       
                                        }

                                        usersGroup.Groups.Add(
                                            new PluginCommon.Group(
                                                rdr.ReadColumn<int>("GroupId"),
                                                groupName));                                     
                                    }
                                }
                            }
                        }
                    }

                    return result;
                }
                catch (System.Data.SqlClient.SqlException sqlEx)
                {
                     // SqlException.Class is the severity level of the error. Only level 16
                     // becomes a BadRequest fault carrying the SQL message; other SQL errors are
                     // logged and rethrown unchanged.
                     if (16 == sqlEx.Class) //code 16: Invalid parameters were passed. 
                    {
                        LogX.ErrorFormat("Invalid parameters were passed. ", sqlEx);
                        throw new CoreWebFaultException(HttpStatusCode.BadRequest, sqlEx.Message);
                    }
                    LogX.Error("Error getting GetUserGroupsMap.", sqlEx);
                    throw;
                }
                catch (Exception ex)
                {
                    LogX.Error("Error getting GetUserGroupsMap.", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Get number of alerts per category.
        /// </summary>
        /// <param name="filter">Used parameters: Count - number of categories to return, ViewerUserId - user id for sensitive data limitation, InstanceName - instance to limit the alerts to</param>
        /// <returns>List of alert categories with the number of alerts of the severity critical, ok, warning, information, ordered by total number of alerts</returns>
        internal static IEnumerable<AlertsByCategory> GetAlertsByCategory(PluginCommon.Filters.LimitedOutputFilter filter)
        {
            using (LogX.InfoCall("GetAlertsByCategory"))
            {
                try
                {
                    // The first result set gives category rows, and only the first row per
                    // Category is kept.
                    List<CategorySeverity> categorySeverityList = new List<CategorySeverity>();
                    List<SeverityCount> serverityCountList = new List<SeverityCount>();

                    var viewerUserIdParam = SqlServerHelper.NewParameter("@ViewerUserId", SqlDbType.Int, filter.ViewerUserId);
                    var instaNameParam = SqlServerHelper.NewParameter("@InstanceName", SqlDbType.NVarChar, string.IsNullOrEmpty(filter.InstanceName) ? "" : filter.InstanceName);
                    var countParam = SqlServerHelper.NewParameter("@Count", SqlDbType.Int, filter.Count);
                    using (var cnn = RepositoryManager.OpenConnection())
                    using (var reader = cnn.ExecuteStoredProcedureQueryR("Common.p_GetAlertsByCategory", viewerUserIdParam, instaNameParam, countParam))
                    {
                        while (reader.Read())
                        {
                            var categorySeverity = new CategorySeverity(reader);
                            // For every row, Count() runs this Where again as a linear scan over
                            // the categories kept so far.
                            var query = categorySeverityList.Where(x => x.Category == categorySeverity.Category);

                            if (query.Count() == 0) //Remove duplicates
                                categorySeverityList.Add(categorySeverity);
                        }

                        // The second result set holds the severity counts, all read into one
                        // shared list.
                        if (reader.NextResult())
                        {
                            while (reader.Read())
                            {
                                serverityCountList.Add(new SeverityCount(reader));
                            }
                        }
                    }

                    List<AlertsByCategory> alertsByCategoryList = new List<AlertsByCategory>();
                    foreach (var categorySeverity in categorySeverityList)
                    {
                        // Every AlertsByCategory receives its own category together with the whole
                        // severity count list.
                        alertsByCategoryList.Add(new AlertsByCategory(categorySeverity.Category, serverityCountList));
                    }

                    // Categories are sorted by the total of their Critical, Info, Ok and Warning
                    // counts, highest first, and cut to filter.Count. For example, totals 5, 12
                    // and 3 with Count 2 give the categories with 12 and 5. The sort and Take are
                    // deferred, so they run when the caller enumerates the result. Because the
                    // sort is stable, equal totals keep their read order.
                    return alertsByCategoryList.OrderByDescending(p=>p.Occurrences.Critical + p.Occurrences.Info + p.Occurrences.Ok + p.Occurrences.Warning).Take(filter.Count);
                }
                catch (Exception ex)
                {
                    LogX.Error("Error getting GetAlertsByCategory.", ex);
                    throw;
                }
            }
        }

        #region Repository

        /// <summary>
        /// Reads the value of the scalar function dbo.f_GetRepositoryVersion on a new connection.
        /// The "as string" cast yields null when the value is not a string, such as DBNull. This
        /// method does no logging or exception wrapping.
        /// </summary>
        public static string GetCWFVersion()
        {
            using (var cnn = RepositoryManager.OpenConnection())
            {
                return cnn.ExecuteScalar("select dbo.f_GetRepositoryVersion();") as string;
            }
        }

        #endregion
    }
}
