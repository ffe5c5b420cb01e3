/*
 * Builds XML documents from collections of alerts, alert metadata, tags and tag resources and
 * passes each as a single NVarChar parameter to a SQL Server stored procedure. It also reads
 * tag-related procedure results into domain collections. Each data method opens its own connection
 * through RepositoryManager.OpenConnection inside a LogX or TagLogX call scope, and logs failures
 * before rethrowing them. The tag-changing methods also build an AuditLogs document in parallel
 * and write it with LogAudit on the same connection, but only after the procedure returns; if
 * anything throws first, they call LogAuditException instead. EscapeXMLString is applied to most
 * free-text values before they are formatted into the XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Net;

using Melretro.CoreServices.Repository;
using Melretro.CoreServices.Repository.Helpers;
using Melretro.CoreServices.Common.Extensions;
using PluginCommon;
using Melretro.CoreServices.Common;

namespace Melretro.CoreServices.Helpers
{
    internal static partial class RepositoryHelper
    {
        /// <summary>
        /// Returns the builder rather than a string, with one Alert element per input alert inside
        /// an Alerts root. It changes the caller's Alert objects: Severity and, when productId is
        /// nonzero, ProductId are overwritten in place. An unparseable severity aborts the whole
        /// build with a BadRequest fault, and the partly built XML is dropped.
        /// </summary>
        internal static StringBuilder BuildAlertsXML(Alerts alerts, int productId)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("<Alerts>");
            foreach (Alert alert in alerts)
            {
                try
                {
                    // The parse ignores case, so "warning" and "WARNING" give the same enum
                    // member. Enum.Parse also accepts a numeric string, and it throws
                    // ArgumentException for an empty or unmatched name; that exception is caught
                    // below.
                    SeverityEnum severityEnum = (SeverityEnum)Enum.Parse(typeof(SeverityEnum), alert.Severity, true);
                    // The XML carries the text GetDescription returns for the parsed member, not
                    // the string the caller sent, because Severity is formatted from the alert
                    // after this assignment.
                    alert.Severity = severityEnum.GetDescription();
                }
                catch(ArgumentException exception)
                {
                    // The caught exception is logged with the alert's identifying fields, then
                    // replaced by a BadRequest fault whose message includes the rejected severity
                    // text.
                    LogX.ErrorFormat("Invalid Severity type: {0}  for alert, with Product Id: {1} , Instance : {2} , Alert Category: {3}. Exception : {4} ", alert.Severity, alert.ProductId, alert.Instance, alert.AlertCategory, exception);
                    throw new CoreWebFaultException(HttpStatusCode.BadRequest, "Invalid Severity type = "  + alert.Severity + " Exception = " + exception.Message);
                }
                // Zero means "keep each alert's own ProductId"; any other value overrides every
                // alert. For example, with productId 0 an alert with ProductId 4 stays 4, and with
                // productId 7 it becomes 7.
                alert.ProductId = productId == 0 ? alert.ProductId : productId;
                // Value and Severity are formatted without escaping, while the text fields go
                // through EscapeXMLString. A null text field formats as an empty element, since
                // String.Format writes null arguments as empty. In the time format "H" is the
                // 24-hour hour without a leading zero, so 9:05:03.12 PM is written as 21:05:03.120
                // and 9:05 AM as 9:05:…
                builder.AppendFormat("<Alert><ProductId>{0}</ProductId><AlertCategory>{1}</AlertCategory><Metric>{2}</Metric><Value>{3}</Value><Severity>{4}</Severity><StartTime>{5}</StartTime><LastActiveTime>{6}</LastActiveTime><Instance>{7}</Instance><Database>{8}</Database><Table>{9}</Table><Summary>{10}</Summary><Message>{11}</Message><Preview>{12}</Preview><PluralMessage>{13}</PluralMessage><PluralPreview>{14}</PluralPreview><KB>{15}</KB><LinkToDetails>{16}</LinkToDetails><LinkToDashboard>{17}</LinkToDashboard></Alert>",
                    alert.ProductId,
                    EscapeXMLString(alert.AlertCategory),
                    EscapeXMLString(alert.Metric),
                    alert.Value,
                    alert.Severity,
                    alert.StartTime.ToString("yyyy-MM-dd H:mm:ss.fff"),
                    alert.LastActiveTime.ToString("yyyy-MM-dd H:mm:ss.fff"),
                    EscapeXMLString(alert.Instance),
                    EscapeXMLString(alert.Database),
                    EscapeXMLString(alert.Table),
                    EscapeXMLString(alert.Summary),
                    EscapeXMLString(alert.Message),
                    EscapeXMLString(alert.Preview),
                    EscapeXMLString(alert.PluralMessage),
                    EscapeXMLString(alert.PluralPreview),
                    EscapeXMLString(alert.KB),
                    EscapeXMLString(alert.LinkToDetails),
                    EscapeXMLString(alert.LinkToDashboard));
            }
            // The closing tag is appended even when the input is empty, giving
            // "<Alerts></Alerts>".
            builder.Append("</Alerts>");

            return builder;
        }

        //
        // Alerts
        internal static void CreateUpdateAlertsMetadata(AlertsMetadata metadatas)
        {
            // The XML is built before the try block, so an exception while formatting it reaches
            // the caller directly. Only opening the connection and running the procedure are
            // wrapped into an InternalServerError fault.
            using (TracerX.CallEnder call = LogX.InfoCall("CreateUpdateAlertsMetadata"))
            {
                // Convert list of Alerts to XML that can be fed to an SQL Server stored procedure
                StringBuilder alertsXML = new StringBuilder();
                alertsXML.Append("<AlertsMetadata>");
                foreach (AlertMetadata alert in metadatas)
                {
                    // One AlertMetadata element per entry, with ProductId written as is and the
                    // other fields escaped. An empty collection still sends
                    // "<AlertsMetadata></AlertsMetadata>".
                    alertsXML.AppendFormat("<AlertMetadata><ProductId>{0}</ProductId><Metric>{1}</Metric><Message>{2}</Message><Preview>{3}</Preview><PluralMessage>{4}</PluralMessage><PluralPreview>{5}</PluralPreview><KB>{6}</KB><LinkToWiki>{7}</LinkToWiki><LinkToDetails>{8}</LinkToDetails><LinkToDashboard>{9}</LinkToDashboard></AlertMetadata>",
                    alert.ProductId,
                    EscapeXMLString(alert.Metric),
                    EscapeXMLString(alert.Message),
                    EscapeXMLString(alert.Preview),
                    EscapeXMLString(alert.PluralMessage),
                    EscapeXMLString(alert.PluralPreview),
                    EscapeXMLString(alert.KB),
                    EscapeXMLString(alert.LinkToWiki),
                    EscapeXMLString(alert.LinkToDetails),
                    EscapeXMLString(alert.LinkToDashboard));
                }
                alertsXML.Append("</AlertsMetadata>");

                // Store list of alerts in database
                try
                {
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        SqlParameter paramAlertsXML = SqlServerHelper.NewParameter("@alertsXML", SqlDbType.NVarChar, alertsXML.ToString());
                        SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_CreateUpdateAlertsMetadata", paramAlertsXML);
                    }
                }
                catch (Exception e)
                {
                    LogX.Error("Error creating alerts metadata", e);
                    // The original exception is logged above, but the caller only receives its
                    // message text, inside a 500 fault.
                    throw new CoreWebFaultException(HttpStatusCode.InternalServerError, string.Format("Error creating alerts metadata. {0}",e.Message));
                }
            }
        }
        /// <summary>
        /// Removes stored alerts through a single procedure call keyed by product id. Unlike
        /// CreateUpdateAlertsMetadata, any failure is logged and rethrown unchanged, not wrapped in
        /// a fault.
        /// </summary>
        internal static void ClearAlertsForAGivenProduct(int productId)
        {
            using (TracerX.CallEnder call = LogX.InfoCall("ClearAlert"))
            {
                // clear all the alerts for the specified product ID
                try
                {
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        SqlParameter paramProductID = SqlServerHelper.NewParameter("@ProductId", SqlDbType.Int, productId);
                        SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_ClearAlertByProductId", paramProductID);
                    }
                }
                catch (Exception e)
                {
                    LogX.Error("Error clearing alerts for product " + productId, e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Collapses the procedure's rows into one ProductDatabase per distinct database id in
        /// column 0. The id string is passed to an Int parameter, so it must hold an integer. No
        /// rows gives an empty collection. Dictionary.Values gives no order guarantee, so callers
        /// should not depend on the order of the result.
        /// </summary>
        internal static ProductDatabases GetTagDatabases(string tagId)
        {
            using (TracerX.CallEnder call = TagLogX.InfoCall("GetTagDatabaseForTagID"))
            {
                Dictionary<int, ProductDatabase> databases = new Dictionary<int, ProductDatabase>();
                try
                {
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        // The parameter type is Int while the value is a string, so converting it
                        // to an integer is left to the parameter.
                        SqlParameter paramID = SqlServerHelper.NewParameter("@TagID", SqlDbType.Int, tagId);
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_GetDatabasesForTagID", paramID))
                        {

                            //We have to read the value on Database table to get the unique database information , since we have filtered by tagid. However we have to create unique products with a list of databases in each.
                            while (reader.Read())
                            {
                                int databaseId = reader.GetInt32(0);
                                ProductDatabase database;
                                // AddDatabaseInfo runs for every row, whether or not the id is
                                // new, so each row's details get attached. Only the first row for
                                // an id creates the object. For example, rows with ids 5, 5, 9
                                // give two databases, and database 5 receives two AddDatabaseInfo
                                // calls.
                                if (!databases.TryGetValue(databaseId, out database))
                                {
                                    database = CreateProductDatabase(new ProductDatabase(), reader); ;
                                    databases.Add(databaseId, database);
                                    AddDatabaseInfo(database, reader);
                                }
                                else
                                {
                                    AddDatabaseInfo(database, reader);
                                }
                            }
                        }
                    }
                    return new ProductDatabases(databases.Values);
                }
                catch (Exception e)
                {
                    LogX.Error("Error getting Databases for tag id: " + tagId, e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Same grouping as GetTagDatabases: one ProductInstance per instance id in column 0, with
        /// each row's details added to it.
        /// </summary>
        internal static ProductInstances GetTagInstances(string tagId)
        {
            using (TracerX.CallEnder call = TagLogX.InfoCall("GetTagInstancesForTagID"))
            {
                // Keyed by instance id so that repeated rows for one instance merge into a single
                // object. Unlike CreateProductDatabase, CreateProductInstance builds the object
                // from the reader alone.
                Dictionary<int, ProductInstance> instances = new Dictionary<int, ProductInstance>();
                try
                {
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        SqlParameter paramID = SqlServerHelper.NewParameter("@TagID", SqlDbType.Int, tagId);
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_GetInstancesForTagID", paramID))
                        {

                            //We have to read the value on Database table to get the unique database information , since we have filtered by tagid. However we have to create unique products with a list of databases in each.
                            while (reader.Read())
                            {
                                int instanceId = reader.GetInt32(0);
                                ProductInstance instance;
                                // As in GetTagDatabases, AddProductInfo is called for every row,
                                // and CreateProductInstance only for the first row of each id.
                                if (!instances.TryGetValue(instanceId, out instance))
                                {
                                    instance = CreateProductInstance(reader);
                                    instances.Add(instanceId, instance);
                                    AddProductInfo(instance, reader);
                                }
                                else
                                {
                                    AddProductInfo(instance, reader);
                                }
                            }
                        }
                    }
                    return new ProductInstances(instances.Values);
                }
                catch (Exception e)
                {
                    LogX.Error("Error getting Instances for tag id: " + tagId, e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns every tag the procedure yields. Rows for which CreateTag returns null are left
        /// out, so the result can be shorter than the row count.
        /// </summary>
        internal static Tags GetTags()
        {
            using (TracerX.CallEnder call = TagLogX.InfoCall("GetTags"))
            {
                List<Tag> tags = new List<Tag>();
                try
                {
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_GetTags"))
                        {
                            while (reader.Read())
                            {
                                Tag tag = CreateTag(reader);
                                if (tag != null)
                                    tags.Add(tag);
                            }
                        }
                    }
                    return new Tags(tags);
                }
                catch (Exception e)
                {
                    LogX.Error("Error getting all tags", e);
                    throw;
                }
            }
        }


        /// <summary>
        /// Reads by id and returns the Tag built from the last row read. If no row comes back it
        /// returns null, so callers that use the result (RenameTag, AddResourcesToTag,
        /// SetGlobalTags) need the id to exist.
        /// </summary>
        internal static Tag GetTag(int ID)
        {
            using (TracerX.CallEnder call = TagLogX.InfoCall("GetTag"))
            {
                try
                {
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        string sProc = "Common.p_GetTagForID";
                        SqlParameter paramTagId = SqlServerHelper.NewParameter("@ID", SqlDbType.Int, ID);

                        Tag tag = null;
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, sProc, paramTagId))
                        {
                            // If the procedure returns several rows, each one overwrites tag, so
                            // the last row wins.
                            while (reader.Read())
                            {
                                tag = CreateTag(reader);
                            }
                        }
                        return tag;
                    }
                }
                catch (Exception e)
                {
                    LogX.ErrorFormat("Error getting details for the specified tag: {0}", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Overload for the tags attached to one resource. Unlike GetTags(), it adds CreateTag's
        /// result without a null check.
        /// </summary>
        internal static Tags GetTags(int resourceId)
        {
            using (TracerX.CallEnder call = TagLogX.InfoCall("GetTagsForResourceID"))
            {
                Tags ret = new Tags();
                try
                {
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        SqlParameter paramresourceId = SqlServerHelper.NewParameter("@resourceId", SqlDbType.Int, resourceId);
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_GetTagsForResource", paramresourceId))
                        {
                            while (reader.Read())
                            {
                                Tag tag = CreateTag(reader);
                                ret.Add(tag);
                            }
                        }
                    }
                    return ret;
                }
                catch (Exception e)
                {
                    LogX.Error("Error getting tags for resource id: " + resourceId, e);
                    throw;
                }
            }
        }


        /// <summary>
        /// Deletes tags by id with one procedure call, then writes one audit entry per tag. The
        /// caller's Tag objects are changed, because each Name is replaced by its escaped form.
        /// When isLocalTagRequest is true, the procedure is told to delete resources as well, and
        /// productId is used for the audit instead of each tag's product.
        /// </summary>
        internal static void DeleteTags(Tags tags, int productId, bool isLocalTagRequest = false)
        {
            // Declared outside the try so the catch can report which ids had been gathered. If the
            // loop throws partway, only the ids before the failing tag are reported.
            List<int> ids = new List<int>();
            using (TracerX.CallEnder call = TagLogX.InfoCall("DeleteTags"))
            {
                try
                {
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        //build xml for delete
                        StringBuilder tagsXML = new StringBuilder();
                        StringBuilder auditXML = new StringBuilder();
                        tagsXML.Append("<Tags>");
                        auditXML.Append("<AuditLogs>");
                        foreach (Tag tag in tags)
                        {
                            ids.Add(tag.ID);
                            tagsXML.AppendFormat("<Tag><ID>{0}</ID></Tag>", tag.ID);
                            tag.Name = EscapeXMLString(tag.Name);
                            // The same PID fills both product slots of the audit entry. A local
                            // request takes it from the productId argument; otherwise it comes
                            // from tag.Product, which must then be non-null.
                            string PID;
                            if (isLocalTagRequest)
                                PID = productId.ToString();
                            else
                                PID = tag.Product.Id.ToString();
                            auditXML.Append(AuditLogStringBuilder("Tag Deleted",
                                tag.ID.ToString(),
                                tag.Name,
                                tag.Description,
                                PID,
                                PID));
                        }
                        auditXML.Append("</AuditLogs>");
                        tagsXML.Append("</Tags>");
                        TagLogX.Debug("Tag Details : " + tagsXML.ToString());
                        // fire ecec proc
                        SqlParameter tagsxml = SqlServerHelper.NewParameter("@TagsXML", SqlDbType.NVarChar, tagsXML.ToString());
                        // A Bit parameter is set to 1 for a local request and 0 otherwise.
                        SqlParameter deleteResources = SqlServerHelper.NewParameter("@deleteResources", SqlDbType.Bit, isLocalTagRequest ? 1 : 0);
                        SqlParameter prodId = SqlServerHelper.NewParameter("@productId", SqlDbType.Int, productId);
                        // res is the count ExecuteNonQueryStoredProc returns, and it is only used
                        // in the info log below.
                        int res = SqlServerHelper.ExecuteNonQueryStoredProc(conn, "Common.p_DeleteTags", tagsxml, deleteResources, prodId);
                        // The audit is written only after the delete procedure has returned
                        // without throwing, on the same connection.
                        LogAudit(conn, auditXML);
                        LogX.InfoFormat("Deleted {0} tags: {1}", res, tagsXML.ToString());
                    }
                }
                catch (Exception e)
                {
                    // The gathered ids are joined with commas, for example 3 and 8 give "3,8".
                    LogAuditException(e, string.Join(",", ids.Select<int, string>((int n) => { return n.ToString(); }).ToArray()), "Tried to delete tags");
                    LogX.Error("Error deleting tags: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Renames one tag and records an audit entry naming the old and new names. A null newname
        /// fails at ToLower and is logged and rethrown like any other error.
        /// </summary>
        internal static void RenameTag(int TagID, string newname)
        {
            using (TracerX.CallEnder call = TagLogX.InfoCall("RenameTag"))
            {
                try
                {
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {
                        // The tag is read before the rename through GetTag on its own connection,
                        // so tag.Name here is the old name. GetTag returns null when the id has
                        // no row.
                        Tag tag = GetTag(TagID);
                        // The integer id is sent in an NVarChar parameter, so the procedure gets
                        // it in string form.
                        SqlParameter tagID = SqlServerHelper.NewParameter("@TagID", SqlDbType.NVarChar, TagID);
                        // The stored name is lowercased: "Prod" is saved as "prod". The debug log
                        // and the audit message below use newname exactly as it was passed.
                        SqlParameter newTag = SqlServerHelper.NewParameter("@NewTag", SqlDbType.NVarChar, newname.ToLower());
                        SqlServerHelper.ExecuteNonQueryStoredProc(conn, "Common.p_RenameTag", tagID, newTag);
                        LogX.DebugFormat("Renamed tag of ID:{0} to {1}", TagID, newname);


                        StringBuilder auditXML = new StringBuilder();
                        auditXML.Append("<AuditLogs>");
                        // The escaped old name is used both inside the message text and as the
                        // audit name field. If GetTag returned null, this line throws and the
                        // catch records a failed rename even though the procedure has already run.
                        tag.Name = EscapeXMLString(tag.Name);
                        auditXML.Append(AuditLogStringBuilder("Renamed tag " + tag.Name + " to " + newname,
                            tag.ID.ToString(),
                            tag.Name,
                            tag.Description,
                            tag.Product.Id.ToString(),
                            tag.Product.Id.ToString()));
                        auditXML.Append("</AuditLogs>");
                        LogAudit(conn, auditXML);

                    }
                }
                catch (Exception e)
                {
                    LogX.ErrorFormat("Error renaming tags: ({0} to {1}) {2}", TagID, newname, e);
                    LogAuditException(e, TagID.ToString(), "Tried to rename tag to " + newname);
                    throw;
                }
            }
        }



        /// <summary>
        /// Replaces the five XML special characters with their entities, and returns null for null
        /// input. The ampersand is replaced first so that entities added by the later replacements
        /// are not escaped again. For example "a&lt;b&amp;c" becomes "a&amp;lt;b&amp;amp;c",
        /// whereas with ampersand last it would become "a&amp;amp;lt;b&amp;amp;c".
        /// </summary>
        public static string EscapeXMLString(string name)
        {
            if (name != null)
                return name.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
            else
                return null;
        }

        internal static void AddResourcesToTag(TagResource tagResource, string action)
        {
            using (TracerX.CallEnder call = TagLogX.InfoCall(action+"ResourcesToTag"))
            {
                try
                {
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {                       

                        // The tag is read by id before the change, on its own connection, so the
                        // audit can name it. A missing tag makes the audit lines throw, which
                        // happens before the procedure runs.
                        Tag tag = GetTag(tagResource.TagID);
                        StringBuilder auditXML = new StringBuilder();
                        auditXML.Append("<AuditLogs>");

                        StringBuilder resourcesXML = new StringBuilder();
                        resourcesXML.Append("<Resources>");
                        foreach (Resource resource in tagResource.Resources)
                        {
                            int resId = resource.ResourceID;
                            int resType = (int)resource.ResourceType;
                            // Each resource is one element carrying its ids as attributes. The tag
                            // id on every element comes from tagResource, not from the resource.
                            resourcesXML.AppendFormat("<Resource ResourceID=\"{0}\" ResourceType=\"{1}\" TagID=\"{2}\"></Resource>", resId, resType, tagResource.TagID);
                            if (resource.ResourceType == ResourceType.Instance)
                            {
                                // The match is case-sensitive: exactly "add" gives "Added",
                                // exactly "delete" gives "Deleted", and any other value, including
                                // "Add", gives "Updated". The resource id goes in the seventh
                                // argument, the instance slot.
                                auditXML.Append(AuditLogStringBuilder(action.Equals("add") ? "Added instance" : action.Equals("delete") ? "Deleted instance" : "Updated instance",
                                    tag.ID.ToString(),
                                    EscapeXMLString(tag.Name),
                                    tag.Description,
                                    tag.Product.Id.ToString(),
                                    tag.Product.Id.ToString(),
                                    resId.ToString()));
                            }
                            else if (resource.ResourceType == ResourceType.Database)
                            {
                                // For databases the seventh argument is null and the resource id
                                // moves to the eighth, so the argument position tells the audit
                                // which kind of resource it was.
                                auditXML.Append(AuditLogStringBuilder(action.Equals("add") ? "Added database" : action.Equals("delete") ? "Deleted database" : "Updated database",
                                    tag.ID.ToString(),
                                    EscapeXMLString(tag.Name),
                                    tag.Description,
                                    tag.Product.Id.ToString(),
                                    tag.Product.Id.ToString(),
                                    null,
                                    resId.ToString()));
                            }
                        }
                        resourcesXML.Append("</Resources>");
                        auditXML.Append("</AuditLogs>");
                        TagLogX.Debug("Resources Detail" + resourcesXML.ToString());
                        SqlParameter newResourcesXMLParam = SqlServerHelper.NewParameter("@ResourcesXML", SqlDbType.NVarChar, resourcesXML.ToString());
                        SqlParameter action_param = SqlServerHelper.NewParameter("@action", SqlDbType.NVarChar, action);
                        SqlServerHelper.ExecuteNonQueryStoredProc(conn, "Common.p_SetTagResources", newResourcesXMLParam, action_param);
                        // As in the other tag methods, the audit is written only after the
                        // procedure succeeds. A failure goes to the catch, which records the
                        // attempted action against the tag id.
                        LogAudit(conn, auditXML);
                    }
                }
                catch (Exception e)
                {
                    LogAuditException(e, tagResource.TagID.ToString(), "Tried to " + action + " resources");
                    LogX.ErrorFormat("Error setting application resource tags i={0}: {1}", tagResource.TagID, e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Imports tags into the current CWF product, or copies them when a new name is given, then
        /// reloads every tag the procedure reports. For imports from a product that is not
        /// redirectable, plugins are notified. The call throws unless the procedure reports exactly
        /// one tag per input entry.
        /// </summary>
        internal static Tags SetGlobalTags(ImportTags tags)
        {
            using (TracerX.CallEnder call = TagLogX.InfoCall("ImportTags"))
            {
                Tags ret = new Tags();
                List<int> ids = new List<int>();
                try
                {
                    using (SqlConnection conn = RepositoryManager.OpenConnection())
                    {

                        StringBuilder tagsXML = new StringBuilder();
                        tagsXML.Append("<Tags>");
                        StringBuilder auditXML = new StringBuilder();
                        auditXML.Append("<AuditLogs>");
                        foreach (ImportTag tag in tags)
                        {
                            ids.Add(tag.ID);
                            // A new name is lowercased and then escaped. A null name stays null
                            // and formats as an empty NewTagName element. A null name also selects
                            // the "Tag Imported" audit wording, and a non-null one selects
                            // "Created copy tag".
                            string newTagName = tag.NewTagName != null ? tag.NewTagName.ToLower() : null;
                            newTagName = EscapeXMLString(newTagName);
                            tagsXML.AppendFormat("<Tag><TagID>{0}</TagID><NewTagName>{1}</NewTagName></Tag>", tag.ID, newTagName);
                            auditXML.Append(AuditLogStringBuilder(newTagName == null ? "Tag Imported" : "Created copy tag",
                                tag.ID.ToString(),
                                EscapeXMLString(tag.Name),
                                tag.Description,
                                WebHelper.GetCWFProduct().Id.ToString(),
                                tag.Product.Id.ToString()));
                        }
                        auditXML.Append("</AuditLogs>");
                        tagsXML.Append("</Tags>");
                        TagLogX.Debug("Import tag Detail" + tagsXML.ToString());
                        SqlParameter tagsxml = SqlServerHelper.NewParameter("@TagsXML", SqlDbType.NVarChar, tagsXML.ToString());
                        SqlParameter dashboardId = SqlServerHelper.NewParameter("@DashboardID", SqlDbType.Int, WebHelper.GetCWFProduct().Id);
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_ImportTag", tagsxml, dashboardId))
                        {
                            while (reader.Read())
                            {
                                // Each returned row is reloaded through GetTag, which opens a
                                // separate connection while this reader stays open on conn. If
                                // GetTag finds no row, null is added to the result.
                                Tag tag = GetTag(reader.ReadColumn<int>("TagID"));
                                // Only rows marked "Import" trigger the notification step, and the
                                // comparison is case-sensitive. The product is looked up from the
                                // OldProductID column of that same row.
                                if (reader.SafeString("paction").Equals("Import"))
                                {
                                    var product = ProductInfoProvider.GetProductWithAuthToken(reader.ReadColumn<int>("OldProductID"));
                                    // Products flagged as redirectable are only logged. All others
                                    // are passed, with the reloaded tag, to the plugin hook.
                                    if (!product.IsRedirectable)
                                    {
                                        Productplugins.Instance.OnElevatedLocalTag(product, tag);
                                    }
                                    else
                                    {
                                       LogX.InfoFormat("Skipping notification while SetGlobalTags for product: {0}, since it is a loosely registered product",product.Name);
                                    }
                                    
                                }

                                ret.Add(tag);
                            }
                            // The reader is closed here, before LogAudit runs its own command on
                            // the same connection. The using block would also dispose it.
                            reader.Close();
                        }
                        LogAudit(conn, auditXML);
                    }
                }
                catch (Exception e)
                {
                    LogAuditException(e, string.Join(",", ids.Select<int, string>((int n) => { return n.ToString(); }).ToArray()), "Tried to import/copy tag(s)");
                    LogX.Error("Error setting Global tags.", e);
                    throw;
                }

                // This check runs after the audit has already been written. For example, three
                // entries in and two rows back throws "bad request" even though the procedure's
                // changes and the audit are already stored. Because the exception is raised
                // outside the try block, it is not passed to LogAuditException.
                if (ret.Count != tags.Count)
                {
                    throw new Exception("bad request");
                }
                return ret;
            }
        }
    }
}
