/*
 * Reads migration data from the repository through stored procedures and writes a product's
 * migration back in one batch. The read methods cover instances, databases, licenses, tags, saved
 * migration results and the ids the current user may see. MigrateProduct serializes the incoming
 * users, instances, license, databases and tags into XML strings and sends them together to
 * Common.p_MigrateProduct. It then reads back several result sets in a fixed order, saves the
 * outcome as JSON against the attempt id and writes audit entries. Every internal method opens its
 * own connection inside a LogX call scope, and logs then rethrows any exception.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Melretro.CoreServices.Common.Extensions;
using Melretro.CoreServices.Common.Helpers;
using Melretro.CoreServices.Repository;
using Melretro.CoreServices.Repository.Helpers;
using PluginCommon;
using Tag = PluginCommon.Tag;

#endregion

namespace Melretro.CoreServices.Helpers
{
    internal static partial class RepositoryHelper
    {
        /// <summary>
        /// Returns all instances managed by a product.
        /// </summary>
        /// <param name="productID">The product whose instances are to be fetched.</param>
        /// <returns>The instances.</returns>
        internal static MigrateInstances GetInstancesManagedByProduct(int productID)
        {
            // The using scope encloses the try/catch, so the error in the catch is logged while
            // the call scope is still open.
            using (LogX.InfoCall("GetInstancesManagedByProduct"))
                try
                {
                    var instances = new MigrateInstances();
                    // The connection and the reader are disposed at the end of their blocks. The
                    // reader closes first, and both close even when a row fails to convert.
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        SqlParameter parameter = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productID);
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_GetInstancesManagedByProduct", parameter))
                            while (reader.Read())
                            {
                                // Each row becomes one MigrateInstance, kept in the order the
                                // procedure returns them. With no rows the method returns an empty
                                // collection, not null.
                                MigrateInstance mInst = CreateMigrateInstance(reader);
                                instances.Add(mInst);
                            }
                    }

                    return instances;
                }
                catch(Exception ex)
                {
                    LogX.Error("Error getting Instances of product:{0} Exception: {1}.", productID, ex);
                    // A bare throw keeps the original stack trace after logging.
                    throw;
                }
        }

        /// <summary>
        /// Returns the ids of instances visible to the user held in the current web context. The
        /// list is empty when the procedure returns no rows.
        /// </summary>
        internal static List<int> GetInstancesAllowedForCurrentUser()
        {
            using (LogX.InfoCall("GetInstancesAllowedForCurrentUser"))
                try
                {
                    var instances = new List<int>();
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        // The user is resolved inside the try, so a failure to read it from the
                        // context is also logged here and rethrown.
                        SqlParameter parameter = SqlServerHelper.NewParameter("@ViewerUserId", SqlDbType.Int, WebHelper.GetUserFromContext().User.Id);
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_GetInstancesAllowedForCurrentUser", parameter))
                            while (reader.Read())
                            {
                                // The direct cast throws InvalidCastException if InstanceId comes
                                // back as DBNull or as a non-int type.
                                int instanceId = (int) reader["InstanceId"];
                                instances.Add(instanceId);
                            }
                    }

                    return instances;
                }
                catch(Exception ex)
                {
                    LogX.Error("Error getting Instances.", ex);
                    throw;
                }
        }

        /// <summary>
        /// Works the same way as GetInstancesAllowedForCurrentUser, but reads the DatabaseId column
        /// from a different procedure.
        /// </summary>
        internal static List<int> GetDatabasesAllowedForCurrentUser()
        {
            using (LogX.InfoCall("GetDatabasesAllowedForCurrentUser"))
                try
                {
                    var databaseIds = new List<int>();
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        SqlParameter parameter = SqlServerHelper.NewParameter("@ViewerUserId", SqlDbType.Int, WebHelper.GetUserFromContext().User.Id);
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_GetDatabasesAllowedForCurrentUser", parameter))
                            while (reader.Read())
                            {
                                // As with InstanceId above, a DBNull or non-int DatabaseId makes
                                // this cast throw.
                                int databaseId = (int) reader["DatabaseId"];
                                databaseIds.Add(databaseId);
                            }
                    }

                    return databaseIds;
                }
                catch(Exception ex)
                {
                    LogX.Error("Error getting Databases.", ex);
                    throw;
                }
        }
        

        /// <summary>
        /// Returns all Databases managed by a product.
        /// </summary>
        /// <param name="productID">The product whose databases are to be fetched.</param>
        /// <returns>The databases.</returns>
        internal static ProductDatabases GetDatabasesManagedByProduct(int productID)
        {
            using (LogX.InfoCall("GetDatabasesManagedByProduct"))
                try
                {
                    var databases = new ProductDatabases();
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        SqlParameter parameter = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productID);
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_GetDatabasesManagedByProduct", parameter))
                        {
                            while (reader.Read())
                            {
                                // CreateProductDatabase fills a new object from the current row,
                                // and AddDatabaseInfo then adds more fields from that same row.
                                // Both must run before reader.Read advances.
                                var dbInfo = CreateProductDatabase(new ProductDatabase(), reader);
                                AddDatabaseInfo(dbInfo, reader);
                                databases.Add(dbInfo);
                            }
                        }
                    }

                    return databases;
                }
                catch(Exception ex)
                {
                    LogX.ErrorFormat("Error getting Databases: {0}", ex);
                    throw;
                }
        }

        /// <summary>
        /// Gets the license for the product.
        /// </summary>
        /// <param name="productID">The product whose license is to be fetched.</param>
        /// <returns>The license.</returns>
        internal static License GetLicenseForProduct(int productID)
        {
            using (LogX.InfoCall("GetLicenseForProduct"))
                try
                {
                    // Stays null when the procedure returns no rows, so callers receive null
                    // rather than an empty License.
                    License license = null;
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        SqlParameter parameter = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productID);

                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_GetLicenseForProduct", parameter))
                        {
                            // Each row overwrites license, so with several rows the last one wins.
                            // For example, with two rows the second row's license is returned.
                            while (reader.Read())
                            {
                                // A fresh License per row means no field values leak from an
                                // earlier row into the returned one.
                                var light = new License();
                                license = CreateLicenseWithProduct(light, reader);
                            }
                        }
                    }

                    return license;
                }
                catch(Exception ex)
                {
                    LogX.ErrorFormat("Error getting all Licenses: {0}", ex);
                    throw;
                }
        }

        /// <summary>
        /// Gets the current status of Migration for the provided product and attempt id
        /// </summary>
        /// <param name="attemptID">The attempt id</param>
        /// <returns>The data which holds status and other details about Migration for the product</returns>
        internal static MigratedData GetProductMigrationDetails(int attemptID)
        {
            using (LogX.InfoCall("GetProductMigrationDetails"))
                try
                {
                    var migrate = new MigratedData();
                    // Stays null if no rows come back, and that null is what reaches
                    // JsonHelper.FromJSON. With several rows only the last row's JSON is kept.
                    string json = null;
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        SqlParameter parameter = SqlServerHelper.NewParameter("@AttemptID", SqlDbType.Int, attemptID);

                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_GetProductMigrationDetails", parameter))
                        {
                            while (reader.Read())
                            {
                                // The cast throws if the result column is DBNull, and the catch
                                // below then logs and rethrows.
                                json = (string)reader["result"];
                            }
                        }
                    }

                    // The stored JSON is deserialized directly, so the saved shape must match
                    // MigratedData as MigrateProduct serializes it with ToJSON.
                    return JsonHelper.FromJSON<MigratedData>(json);
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error getting GetProductMigrationDetails: {0}", ex);
                    throw;
                }
        }

        /// <summary>
        /// Adds tags and migrated data to the database.
        /// </summary>
        /// <param name="tags">The tags to add (if any)</param>
        /// <returns>The tags added.</returns>
        internal static Tags AddTagsToProduct(int productID, MigrateTags tags, bool dryRun)
        {
            // Serializes the tags into two XML strings and sends both in one call to
            // Common.p_AddTagsToProduct. The first holds one Tag element per tag, and the second
            // holds one Resource element per tagged resource. A Resource is tied to its Tag by the
            // tag name plus the product id.
            using (LogX.InfoCall("AddTagsToProduct"))
                try
                {
                    // Looked up once before the loop, because every global tag is written against
                    // this dashboard product id.
                    int cwfProdId = WebHelper.GetCWFProduct().Id;
                    //build a document for tags
                    var tagsDoc = new StringBuilder();
                    //build a document for resources
                    var resourcesDoc = new StringBuilder();

                    // Both roots are opened before the loop, so an empty tag collection still
                    // produces "<Tags></Tags>" and "<Resources></Resources>".
                    tagsDoc.Append("<Tags>");
                    resourcesDoc.Append("<Resources>");

                    foreach (var entry in tags)
                    {
                        // tagProductId holds a product id. Global tags go to the
                        // dashboard product and others to the entry's own ProductID. For example,
                        // with dashboard id 1, a non-global tag with ProductID 7 writes 7.
                        var tagProductId = (entry.IsGlobal ? cwfProdId.ToString() : entry.ProductID.ToString());
                        // The escaped name is written back onto the entry object, so the tag holds
                        // the escaped form after this call.
                        entry.Name = EscapeXMLString(entry.Name);
                        //<Tag><Name>MyTag</Name><Description>This is one of my tags</Description></Tag>
                        tagsDoc.AppendFormat("<Tag><Name>{0}</Name><Description>{1}</Description><ProductID>{2}</ProductID></Tag>", entry.Name.ToLower(), EscapeXMLString(entry.Description), tagProductId);

                        // Resources must not be null, or the foreach throws. Each resource repeats
                        // the tag's name and tagProductId so the procedure can pair it with its
                        // Tag element.
                        foreach (var res in entry.Resources)
                        {
                            //<Resources><Resource><Name></Name><ProductID>1</ProductID><ResourceType>1</ResourceType><ResourceID>2</ResourceID></Resource></Resources>
                            resourcesDoc.AppendFormat("<Resource><Name>{0}</Name><ProductID>{1}</ProductID><ResourceType>{2}</ResourceType><ResourceID>{3}</ResourceID></Resource>",
                                entry.Name, tagProductId, (int)res.ResourceType, res.ResourceID);
                        }
                    }

                    tagsDoc.Append("</Tags>");
                    resourcesDoc.Append("</Resources>");

                    var tagz = new Tags();
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        // Both documents go in as NVarChar strings, not as typed XML parameters.
                        SqlParameter tagsParameter = SqlServerHelper.NewParameter("@TagsXML", SqlDbType.NVarChar, tagsDoc.ToString());
                        SqlParameter resourcesParameter = SqlServerHelper.NewParameter("@ResourcesXML", SqlDbType.NVarChar, resourcesDoc.ToString());

                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_AddTagsToProduct", tagsParameter, resourcesParameter))
                        {
                            while (reader.Read())
                            {
                                var tag = CreateTag(reader);
                                // Rows for which CreateTag returns null are left out of the
                                // returned Tags.
                                if (tag != null)
                                {
                                    tagz.Add(tag);
                                }
                            }
                        }
                    }

                    return tagz;
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error AddTagsToProduct: {0}", ex);
                    throw;
                }

        }


        /// <summary>
        /// Collects the tags used by a source product, one MigrateTag per distinct tag name, each
        /// with every resource the procedure returns for it. The rows are grouped here rather than
        /// in SQL, so one tag may span many rows.
        /// </summary>
        internal static MigrateTags GetTagsManagedByProduct(int sourceProductID)
        {
            using (LogX.InfoCall("GetTagsManagedByProduct"))
                try
                {
                    // The dashboard product id goes to the procedure as @DashboardID alongside the
                    // source product id.
                    var dashboardId = WebHelper.GetCWFProduct().Id;
                    // Keyed with the default string comparer, which is ordinal and case-sensitive,
                    // so "Prod" and "prod" become two separate tags.
                    var tags = new Dictionary<string, MigrateTag>();
                    MigrateTag mTag;

                    using (var conn = RepositoryManager.OpenConnection())
                    {
                        var productIdParameter = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, sourceProductID);
                        var dashboardIdParameter = SqlServerHelper.NewParameter("@DashboardID", SqlDbType.Int, dashboardId);

                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_GetTagsUsedByProduct", productIdParameter, dashboardIdParameter))
                        {
                            while (reader.Read())
                            {
                                var tagName = reader.ReadColumn<string>("TagName");
                                // A name's first row creates the tag, and later rows only add
                                // resources. For example, rows (A,r1), (A,r2), (B,r3) give tag A
                                // with r1 and r2, and tag B with r3.
                                if (!tags.TryGetValue(tagName, out mTag))
                                {
                                    mTag = CreateMigrateTagObject(reader, sourceProductID);
                                    if (mTag != null)
                                    {
                                        tags.Add(tagName, mTag);
                                        // The row that creates the tag also carries a resource, so
                                        // AddTagResource is called here too and that first
                                        // resource is not lost.
                                        AddTagResource(mTag, reader);
                                    }
                                }
                                else
                                {
                                    AddTagResource(mTag, reader);
                                }
                            }
                        }
                    }

                    // Dictionary value order is not guaranteed, so callers should not rely on the
                    // order of the returned tags.
                    return new MigrateTags(tags.Values);
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error AddTagsToProduct: {0}", ex);
                    throw;
                }
        }

        /// <summary>
        /// The collection is created outside the try and returned after it, so a failure logs and
        /// rethrows instead of returning a partial list.
        /// </summary>
        internal static Tags GetTagsForProductID(int productID)
        {
            var tags = new Tags();
            using (TracerX.CallEnder calll = LogX.InfoCall("p_GetTagsForProductID"))
                try
                {
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        SqlParameter parameter = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productID);
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_GetTagsForProductID", parameter))
                        {
                            while (reader.Read())
                            {
                                var tag = CreateTag(reader);
                                // Rows for which CreateTag returns null are skipped.
                                if (tag != null)
                                {
                                    tags.Add(tag);
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    LogX.ErrorFormat("Error GetTagsForProductID: {0}", ex);
                    throw;
                }

            return tags;
        }

        /// <summary>
        /// Creates the Resources collection on first use. A row whose ResourceID is DBNull adds
        /// nothing, so a tag whose only row has no resource ends up with an empty, non-null
        /// Resources.
        /// </summary>
        private static void AddTagResource(MigrateTag tag, SqlDataReader rdr)
        {
            if (tag.Resources == null)
            {
                tag.Resources = new Resources();
            }

            if (rdr["ResourceID"] != DBNull.Value)
            {
                var res = new Resource();

                res.ResourceID = (int)rdr["ResourceID"];
                res.ResourceType = (ResourceType)rdr["ResourceType"];
                // The cast throws if ResourceName is DBNull while ResourceID is set.
                res.ResourceName = (string)rdr["ResourceName"];

                tag.Resources.Add(res);
            }
        }

        /// <summary>
        /// ProductID comes from the argument, not the row, so every tag built in one call carries
        /// the requested source product id. SourceID takes the row's ID column. Convert.ToBoolean
        /// accepts a bit or numeric ISGLOBAL but throws InvalidCastException on DBNull.
        /// </summary>
        private static MigrateTag CreateMigrateTagObject(SqlDataReader rdr, int productID)
        {
            return new MigrateTag
            {
                Name = (string)rdr["TagName"],
                Description = rdr["Description"] == DBNull.Value ? null : (string)rdr["Description"],
                ProductID = productID,
                IsGlobal = Convert.ToBoolean(rdr["ISGLOBAL"]),
                SourceID = (int)rdr["ID"]
            };
        }

        /// <summary>
        /// Migrates the product. In migration the users,tags,instances,databases,license and status is updated to the multi-product database.
        /// The flag dryRun is used when we run migration the second time for products having user/instance/database/tag name conflicts.
        /// </summary>
        /// <param name="productID">The new product whose migration is in progress.</param>
        /// <param name="product">Gets the migrate instance,users and databases from the third party product.</param>
        /// <param name="dryRun">The dry run.</param>
        /// <param name="attemptID">The migration attempt id.</param>
        /// <returns>The migrated data.</returns>
        internal static MigratedData MigrateProduct(int productID, MigrateProduct product, bool dryRun, int attemptID)
        {
            using (LogX.InfoCall("MigrateProduct"))
            {
                try
                {
                    // The connection is opened before the XML is built and stays open for the
                    // procedure call, the result reading and the audit write.
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        #region Define Variables
                        // These collect the procedure's result sets: instance mappings, database
                        // mappings, user mappings, conflicted tag mappings and conflicted tag
                        // names.
                        var mapSet = new MapSet();
                        var dbMapSet = new DatabaseMapSet();
                        var userMapSet = new MapSet();
                        var conflictedTags = new MapSet();
                        var conflictedTagNames = new List<string>();
                        #endregion

                        //users
                        #region users
                        var inUsersXml = new StringBuilder("<Users>");

                        // product.users must not be null. Account and RoleName are escaped, while
                        // SourceID is appended as raw text.
                        foreach (var user in product.users)
                        {
                            inUsersXml.Append("<User>");
                            inUsersXml.Append("<Name>").Append(EscapeXMLString(user.Account)).Append("</Name>");
                            inUsersXml.Append("<RoleName>").Append(EscapeXMLString(user.RoleName)).Append("</RoleName>");
                            inUsersXml.Append("<SourceID>").Append(user.SourceID).Append("</SourceID>");
                            inUsersXml.Append("</User>");
                        }

                        inUsersXml.Append("</Users>");
                        #endregion
                        //end users

                        //instances
                        #region instances
                        var inInstancesXML = new StringBuilder("<Instances>");
                        // product.instances must not be null. The name is uppercased before
                        // escaping, and the "H" format writes the hour without zero padding. Where
                        // a value is null, the ?? swaps in DBNull.Value, whose string form is
                        // empty, so the element is written empty. A productID of -1 gives
                        // "<ProductID></ProductID>", while 7 gives "<ProductID>7</ProductID>".
                        foreach (var instance in product.instances)
                        {
                            inInstancesXML.AppendFormat("<Instance><Name>{0}</Name><FirstSeen>{1}</FirstSeen><Version>{2}</Version>" +
                                                        "<Edition>{3}</Edition><Owner>{4}</Owner><Location>{5}</Location><Comments>{6}</Comments>" +
                                                        "<ProductID>{7}</ProductID><Status>{8}</Status><SourceID>{9}</SourceID></Instance>",
                                                        EscapeXMLString(instance.Name.ToUpper()),
                                                        instance.UtcFirstSeen.ToString("yyyy-MM-dd H:mm:ss.fff"),
                                                        instance.Version ?? (object) DBNull.Value,
                                                        EscapeXMLString(instance.Edition) ?? (object) DBNull.Value,
                                                        EscapeXMLString(instance.Owner) ?? (object) DBNull.Value,
                                                        EscapeXMLString(instance.Location) ?? (object) DBNull.Value,
                                                        EscapeXMLString(instance.Comments) ?? (object)DBNull.Value,
                                                        productID == -1?DBNull.Value:(object)productID, 
                                                        (int) instance.Status, 
                                                        instance.Id);
                        }

                        inInstancesXML.Append("</Instances>");
                        #endregion
                        //end instances

                        //license
                        #region license
                        var inLicenseXML = new StringBuilder("<License>");
                        // Without a license, the document is just "<License></License>". The
                        // rebuilt builder below starts with the same root text.
                        if (product.license != null)
                        {
                            inLicenseXML = new StringBuilder("<License>");
                            // Placeholders are numbered by argument position, not by element
                            // order. For example, {7} (Repository) is written third and {2}
                            // (LicensedServers) ninth. Boolean flags render as "True" or "False".
                            inLicenseXML.AppendFormat("<ProductID>{0}</ProductID><KeyString>{1}</KeyString>" +
                                                      "<Repository>{7}</Repository><Status>{8}</Status><IsTrial>{9}</IsTrial><IsPermanent>{10}</IsPermanent>" +
                                                      "<IsEnterprise>{11}</IsEnterprise><LicenseAboutToExpire>{12}</LicenseAboutToExpire>" + 
                                                      "<Expiration>{13}</Expiration><DaysToExpire>{14}</DaysToExpire>" +
                                                      "<LicensedServers>{2}</LicensedServers><MonitoredServers>{3}</MonitoredServers>" +
                                                      "<Comments>{4}</Comments><RestURL>{5}</RestURL><WebURL>{6}</WebURL>",
                                                      product.license.ProductId, EscapeXMLString(product.license.KeyString), product.license.LicensedServers,
                                                      product.license.MonitoredServers, EscapeXMLString(product.license.Comment), EscapeXMLString(product.license.RestURL), EscapeXMLString(product.license.WebURL),
                                                      EscapeXMLString(product.license.Repository), (int)product.license.Status, product.license.IsTrial, product.license.IsPermanent, 
                                                      product.license.IsEnterprise, product.license.LicenseAboutToExpire,
                                                      product.license.Expiration.ToString("yyyy-MM-dd H:mm:ss.fff"), product.license.DaysToExpire);
                        }

                        // The root is closed whether or not a license was present.
                        inLicenseXML.Append("</License>");
                        #endregion
                        //end license


                        //databases
                        #region databases
                        var inDatabasesXML = new StringBuilder("<Databases>");
                        // product.databases must not be null. Names are uppercased before
                        // escaping, and a productID of -1 leaves ProductID empty, as with
                        // instances. InstanceID and Id are written as raw values.
                        foreach (var database in product.databases)
                        {
                            inDatabasesXML.AppendFormat("<Database><Name>{0}</Name><FirstSeen>{1}</FirstSeen>" +
                                                        "<Owner>{2}</Owner><ProductID>{3}</ProductID><Status>{4}</Status><SourceID>{5}</SourceID>" +
                                                        "<InstanceID>{6}</InstanceID></Database>",
                                                        EscapeXMLString(database.Name.ToUpper()),
                                                        database.UtcFirstSeen.ToString("yyyy-MM-dd H:mm:ss.fff"),
                                                        EscapeXMLString(database.Owner) ?? (object) DBNull.Value, 
                                                        productID == -1?DBNull.Value:(object)productID,
                                                        (int) database.Status, 
                                                        database.Id, 
                                                        database.InstanceID);
                        }

                        inDatabasesXML.Append("</Databases>");
                        #endregion
                        //end databases

                        //tags
                        #region tags

                        //get the dashboard product, as global tags will be added to it.
                        var cwfProdId = WebHelper.GetCWFProduct().Id;
                        // The XML is built from TransformTags' output over the incoming tags and
                        // renamedTags, not from product.tags directly.
                        var tags = TransformTags(product.tags, product.renamedTags);
                        var tagsDoc = new StringBuilder();
                        var resourcesDoc = new StringBuilder();
                        // Audit entries are collected alongside the tag XML but written only after
                        // the procedure succeeds; see LogAudit below.
                        var auditLogsDoc = new StringBuilder();
                        tagsDoc.Append("<Tags>");
                        resourcesDoc.Append("<Resources>");
                        auditLogsDoc.Append("<AuditLogs>");

                        foreach (var entry in tags)
                        {
                            // Validation runs on the unescaped name, so the length checked is the
                            // original length, not the longer escaped one. It runs before any
                            // database call.
                            WebHelper.ValidateTagLength(entry.Name);

                            // Name and description are escaped once and written back onto the
                            // entry. The audit entry and both XML documents below all use these
                            // escaped values.
                            entry.Name = EscapeXMLString(entry.Name);
                            entry.Description = EscapeXMLString(entry.Description);

                            auditLogsDoc.Append(AuditLogStringBuilder("Migrating tag from Product:" + entry.SourceID + " to " + productID, null, entry.Name, entry.Description, productID.ToString(), entry.SourceID.ToString(), null, null, null));

                            // Unlike AddTagsToProduct, a non-global tag goes to the target
                            // productID, not to the entry's own ProductID. For example, with
                            // dashboard 1 and target 12, a non-global tag is written with 12.
                            var tagProductId = (entry.IsGlobal ? cwfProdId.ToString() : productID.ToString());

                            tagsDoc.AppendFormat("<Tag><Name>{0}</Name><Description>{1}</Description><ProductID>{2}</ProductID><SourceID>{3}</SourceID></Tag>",
                                entry.Name, entry.Description, tagProductId, entry.SourceID);

                            // Resources must not be null. ResourceName is escaped here because
                            // only the tag fields were escaped above.
                            foreach (var res in entry.Resources)
                            {
                                resourcesDoc.AppendFormat("<Resource><Name>{0}</Name><ProductID>{1}</ProductID><ResourceType>{2}</ResourceType><ResourceName>{3}</ResourceName><ResourceID>{4}</ResourceID></Resource>",
                                    entry.Name, tagProductId, (int)res.ResourceType, EscapeXMLString(res.ResourceName), res.ResourceID);
                            }
                        }
                        auditLogsDoc.Append("</AuditLogs>");
                        tagsDoc.Append("</Tags>");
                        resourcesDoc.Append("</Resources>");

                        #endregion
                        //end tags


                        SqlParameter parameterProductID = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productID);
                        // dryRun is passed to the procedure as a bit. Nothing else in this method
                        // branches on it.
                        SqlParameter parameterdryrun = SqlServerHelper.NewParameter("@DryRun", SqlDbType.Bit, dryRun);
                        SqlParameter parameterUsersXML = SqlServerHelper.NewParameter("@UsersXML", SqlDbType.NVarChar, inUsersXml.ToString());
                        SqlParameter parameterInstancesXML = SqlServerHelper.NewParameter("@InstancesXML", SqlDbType.NVarChar, inInstancesXML.ToString());
                        SqlParameter parameterLicensesXML = SqlServerHelper.NewParameter("@LicenseXML", SqlDbType.NVarChar, inLicenseXML.ToString());
                        SqlParameter parameterDatabasesXML = SqlServerHelper.NewParameter("@DatabaseXML", SqlDbType.NVarChar, inDatabasesXML.ToString());
                        SqlParameter parameterTagsXML = SqlServerHelper.NewParameter("@TagsXML", SqlDbType.NVarChar, tagsDoc.ToString());
                        SqlParameter parameterResourcesXML = SqlServerHelper.NewParameter("@ResourcesXML", SqlDbType.NVarChar, resourcesDoc.ToString());
                        SqlParameter parameterDashboard = SqlServerHelper.NewParameter("@DashboardID", SqlDbType.Int, cwfProdId);
                        // Result sets are read in a fixed order: user mappings, one set that is
                        // discarded, conflicted tag names, conflicted tag mappings, instance
                        // mappings, then database mappings. Each later set is read only if
                        // NextResult returns true, and any missing set leaves its collection
                        // empty.
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn,
                                                                                                   "Common.p_MigrateProduct",
                                                                                                   parameterProductID,
                                                                                                   parameterUsersXML,
                                                                                                   parameterInstancesXML,
                                                                                                   parameterLicensesXML,
                                                                                                   parameterDatabasesXML,
                                                                                                   parameterTagsXML,
                                                                                                   parameterResourcesXML,
                                                                                                   parameterDashboard,
                                                                                                   parameterdryrun))
                        {

                            //User
                            while (reader.Read())
                            {
                                userMapSet.Add(CreateMapping(reader));
                            }

                            // This second set is read through and dropped. Advancing past it is
                            // needed so the next NextResult lands on the conflicted tag names.
                            if (reader.NextResult())
                            {
                                while (reader.Read())
                                {
                                }
                            }

                            if (reader.NextResult())
                            {
                                while (reader.Read())
                                {
                                    var tagName = reader.SafeString("Name");
                                    conflictedTagNames.Add(tagName);
                                }
                            }

                            //tag
                            if (reader.NextResult())
                            {
                                while (reader.Read())
                                {
                                    conflictedTags.Add(CreateMapping(reader));
                                }
                            }

                            //instances
                            if (reader.NextResult())
                            {
                                while (reader.Read())
                                {
                                    mapSet.Add(CreateMapping(reader));
                                }
                            }

                            //databases
                            if (reader.NextResult())
                            {
                                while (reader.Read())
                                {
                                    dbMapSet.Add(CreateDatabaseMapping(reader));
                                }
                            }

                            // tagsrenamed is copied from the input, while the other members come
                            // from the result sets read above.
                            var migratedData = new MigratedData
                            {
                                instances = mapSet,
                                databases = dbMapSet,
                                tagsrenamed = product.renamedTags,
                                conflictedTags = conflictedTagNames,
                                tags = conflictedTags,
                                users = userMapSet
                            };

                            //update the product and put all the migrated data and status in it.
                            UpdateProductWithMigrationDetails(attemptID, MigrationStatus.MigratedSuccesfully , migratedData.ToJSON(), false);
                            // The status above is saved with MigratedSuccesfully for dry runs too.
                            // The reader is then closed before LogAudit reuses conn, because a
                            // SqlConnection cannot run a second command while a data reader is
                            // open unless multiple active result sets are enabled.
                            reader.Close();

                            // Audit entries are written only after every result set is read and
                            // the status is saved. A failure earlier skips them, and the catch
                            // logs the error instead.
                            LogAudit(conn, auditLogsDoc);
                            return migratedData;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error MigrateProduct: {0}", ex);
                    // An exception audit entry is recorded only when the input carried at least
                    // one tag. A null tags collection is checked before Count is called.
                    if (product.tags != null && product.tags.Count() != 0)
                    {
                        LogAuditException(ex, null, "Tried to migrate tags to Product:" + productID);
                    }
                    throw;
                }
            }
        }
    }
}
