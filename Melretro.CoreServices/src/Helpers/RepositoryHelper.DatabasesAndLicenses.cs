using System;
using TracerX;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using PluginCommon;
using System.Text;
using Melretro.CoreServices.Common.Helpers;
using Melretro.CoreServices.Common.Extensions;
using Melretro.CoreServices.Repository;
using Melretro.CoreServices.Repository.Helpers;

namespace Melretro.CoreServices.Helpers
{
    internal static partial class RepositoryHelper
    {
        #region Database

        /// <summary>
        /// Creates or matches a database row through Common.p_CreateDatabase, which answers with
        /// one row: an int ID in column 0 and an action string in column 1. The action is passed
        /// back through the out parameter. The full object is then reread by ID with
        /// GetDatabase(int), which opens a second connection while this one is still open. A
        /// productId of -1 means no product.
        /// </summary>
        internal static Database CreateDatabase(CreateDatabase database, out string action, int productId)
        {
            using (CallEnder ce = LogX.InfoCall("CreateDatabase"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        // The -1 sentinel and "None" survive only when the procedure returns no
                        // row; that case makes the method return null with action "None".
                        int _newDatabaseId = -1;
                        string _action = "None";
                        // Names are upper-cased before they are sent, so "sales" and "Sales" both
                        // arrive as "SALES". A null Name throws here, before any procedure runs.
                        SqlParameter nameParameter =
                            SqlServerHelper.NewParameter("@Name", SqlDbType.NVarChar, database.Name.ToUpper());
                        SqlParameter firstSeenParameter =
                            SqlServerHelper.NewParameter("@FirstSeen", SqlDbType.DateTime, database.UtcFirstSeen);
                        // The cast to object is needed so both branches of the conditional share a
                        // type; a null UtcLastSeen becomes SQL NULL instead of a null parameter
                        // value.
                        SqlParameter lastSeenParameter =
                            SqlServerHelper.NewParameter("@LastSeen", SqlDbType.DateTime, database.UtcLastSeen != null ? (object)database.UtcLastSeen : DBNull.Value);
                        SqlParameter ownerParameter =
                             SqlServerHelper.NewParameter("@Owner", SqlDbType.NVarChar, (object)database.Owner ?? DBNull.Value);
                        SqlParameter instanceIDParameter =
                             SqlServerHelper.NewParameter("@InstanceID", SqlDbType.Int, database.InstanceID);
                        SqlParameter productIdParameter =
                            SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productId == -1 ? DBNull.Value : (object)productId);
                        SqlParameter statusParameter =
                            SqlServerHelper.NewParameter("@Status", SqlDbType.Int, (object)database.Status ?? DBNull.Value);
                        using (SqlDataReader reader =
                            SqlServerHelper.ExecuteStoredProcedureQueryR(
                                connection,
                                "Common.p_CreateDatabase",
                                nameParameter,
                                firstSeenParameter,
                                lastSeenParameter,
                                ownerParameter,
                                productIdParameter,
                                statusParameter,
                                instanceIDParameter))
                        {
                            // Only the first row is read; any extra rows the procedure might
                            // return are ignored.
                            if (reader.Read())
                            {
                                _newDatabaseId = reader.GetInt32(0);
                                _action = reader.GetString(1);
                            }
                        }

                        // The out value is assigned only on the normal path; when an exception
                        // escapes, the caller never observes action.
                        action = _action;
                        // GetDatabase can itself return null if the new ID has no row, so a null
                        // result does not by itself mean the create step returned nothing.
                        return _newDatabaseId == -1 ? null : GetDatabase(_newDatabaseId);
                    }
                }
                catch (Exception e)
                {
                    // Logged here and rethrown with a bare throw so the original stack trace
                    // reaches the caller.
                    LogX.Error("Error creating database ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Unlinks the given databases from a product in one procedure call, sending only their Ids
        /// as XML and reading no result. Each database becomes its own Database element, so Ids 4
        /// and 9 produce
        /// "&lt;Databases&gt;&lt;Database&gt;&lt;ID&gt;4&lt;/ID&gt;&lt;/Database&gt;&lt;Database&gt;&lt;ID&gt;9&lt;/ID&gt;&lt;/Database&gt;&lt;/Databases&gt;".
        /// An empty collection sends "&lt;Databases&gt;&lt;/Databases&gt;".
        /// </summary>
        internal static void UnregisterProductDatabases(Databases databases,int productId)
        {
            using (CallEnder ce = LogX.InfoCall("UnregisterProductDatabases"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        // This nesting, with ID inside a Database element, differs from the flat
                        // "<Databases><ID>..</ID></Databases>" shape that GetDatabases sends, so
                        // each procedure expects its own layout.
                        StringBuilder xmlDatabases = new StringBuilder();
                        xmlDatabases.Append("<Databases>");
                        foreach (Database database in databases)
                        {
                            xmlDatabases.AppendFormat("<Database><ID>{0}</ID></Database>", database.Id);
                        }
                        xmlDatabases.Append("</Databases>");
                        SqlParameter databasesXmlParameter =
                            SqlServerHelper.NewParameter("@DatabaseXML", SqlDbType.NVarChar, xmlDatabases.ToString());
                        SqlParameter productIdParameter =
                              SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productId);
                        SqlServerHelper.ExecuteNonQueryStoredProc(
                            connection,
                            "Common.p_UnregisterProductDatabases",
                            databasesXmlParameter,
                            productIdParameter);
                    }
                }
                catch (Exception e)
                {
                    LogX.Error("Error in Unregistering database from product ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Links one database to a product with the given status, Active by default, and returns
        /// the resulting ProductDatabase with its instance. The first result set may hold several
        /// rows for the same database. The first row builds the object, and every row, including
        /// the first, adds details through AddDatabaseInfo. Returns null when the first result set
        /// is empty.
        /// </summary>
        internal static ProductDatabase RegisterProductDatabase(int productid, int databaseid, DatabaseStatus status = DatabaseStatus.Active)
        {
            using (CallEnder ce = LogX.InfoCall("RegisterProductDatabase"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        SqlParameter databaseIdParameter =
                            SqlServerHelper.NewParameter("@DatabaseID", SqlDbType.Int, databaseid);
                        SqlParameter productIdParameter =
                            SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productid);
                        // The enum is cast to int to match the Int column type.
                        SqlParameter statusParameter =
                            SqlServerHelper.NewParameter("@Status", SqlDbType.Int, (int)status);

                        using (SqlDataReader reader =
                            SqlServerHelper.ExecuteStoredProcedureQueryR(
                                connection,
                                "Common.p_RegisterProductDatabase",
                                databaseIdParameter,
                                productIdParameter,
                                statusParameter))
                        {
                            ProductDatabase database = null;
                            while (reader.Read())
                            {
                                int _databaseId = reader.GetInt32(0);
                                // Every row must belong to the requested database; a row with any
                                // other ID throws, and the catch below logs and rethrows it.
                                if (databaseid != _databaseId)
                                {
                                    throw new Exception("Error in ProductDatabaseRegisteration");
                                }
                                // Only the first row creates the object, so three rows for
                                // database 12 give one ProductDatabase with three AddDatabaseInfo
                                // calls applied.
                                if (database == null)
                                {
                                    database = CreateProductDatabase(reader);
                                }
                                AddDatabaseInfo(database, reader);
                            }
                            // The null check short-circuits, so NextResult is not called when
                            // nothing was found. The instance comes from the first row of the
                            // second result set, which can only be reached after the first set has
                            // been fully read. If that set is missing or empty, Instance is left
                            // untouched.
                            if (database != null && reader.NextResult() && reader.Read())
                            {
                                database.Instance = CreateProductInstance(reader);
                            }
                            return database;
                        }
                    }
                }
                catch (Exception e)
                {
                    LogX.Error("Error in Registering database for product ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Registers each requested database one after another with its own status, and each call
        /// opens its own connection. No transaction spans them, so a failure partway leaves the
        /// earlier registrations in place and the exception propagates from that entry. Whatever
        /// RegisterProductDatabase returns, null included, is passed to Add.
        /// </summary>
        internal static ProductDatabases RegisterProductDatabases(int productId, RegisterProductDatabases registerproductDatabases)
        {
            ProductDatabases productdatabaes = new ProductDatabases();
            foreach (var productDatabase in registerproductDatabases)
            {
                var database = RegisterProductDatabase(productId, productDatabase.DatabaseId, productDatabase.Status);
                productdatabaes.Add(database);
            }
            return productdatabaes;
        }

        /// <summary>
        /// Convenience overload that opens and disposes a connection around the connection-taking
        /// overload. Because both overloads catch and log, one failure is written to the log twice
        /// before it reaches the caller.
        /// </summary>
        internal static Database GetDatabase(int databaseId)
        {
            using (CallEnder ce = LogX.InfoCall("GetDatabase(connection, databaseId"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                        return GetDatabase(connection, databaseId);
                }
                catch (Exception e)
                {
                    LogX.ErrorFormat("Error getting database {0}: {1}", databaseId, e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads one database by ID on a connection the caller owns; the connection is neither
        /// opened nor closed here. Returns null when the procedure yields no row, and ignores any
        /// rows after the first.
        /// </summary>
        internal static Database GetDatabase(SqlConnection connection, int databaseId)
        {
            using (CallEnder ce = LogX.InfoCall("GetDatabase"))
            {
                try
                {
                    Database database = null;
                    SqlParameter databaseIdParameter =
                        SqlServerHelper.NewParameter("@DatabaseID", SqlDbType.Int, databaseId);
                    using (SqlDataReader reader =
                        SqlServerHelper.ExecuteStoredProcedureQueryR(
                            connection,
                            "Common.p_GetDatabase",
                            databaseIdParameter))
                    {
                        if (reader.Read())
                            database = CreateDatabase(reader);
                    }
                    return database;
                }
                catch (Exception e)
                {
                    LogX.ErrorFormat("Error getting database {0}: {1}", databaseId, e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Lists the databases of one instance. Each row is mapped into a fresh Database through
        /// the two-argument CreateDatabase overload. No rows give an empty collection, never null.
        /// </summary>
        internal static Databases GetDatabasesForInstanceID(int instanceID)
        {
            using (CallEnder ce = LogX.InfoCall("GetDatabase"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        Databases databases = new Databases();
                        SqlParameter parameter =
                            SqlServerHelper.NewParameter("@InstanceID", SqlDbType.Int, instanceID);
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(
                            connection,
                            "Common.p_GetDatabasesForInstanceID",
                            parameter))
                        {
                            while (reader.Read())
                            {
                                // This path fills a new object through CreateDatabase(database,
                                // reader), while GetDatabase and GetDatabases use the one-argument
                                // CreateDatabase(reader).
                                Database database = new Database();
                                databases.Add(CreateDatabase(database, reader));
                            }
                        }
                        return databases;
                    }
                }
                catch (Exception e)
                {
                    LogX.ErrorFormat("Error getting database for instance {0}: {1}", instanceID, e);
                    throw;
                }
            }
        }

        #endregion

        #region License
        //create license
        internal static License CreateLicense(CreateLicense createLicense)
        {
            // Stores a license through Common.p_CreateLicense and maps the first returned row.
            // Unlike CreateDatabase, no row still yields a default-constructed License rather than
            // null, so callers cannot detect that case by a null check.
            using (CallEnder ce = LogX.InfoCall("CreateLicense"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        // This blank License is what the caller gets when the reader has no row.
                        License license = new License();
                        SqlParameter productIdParameter =
                           SqlServerHelper.NewParameter("@ProductId", SqlDbType.Int, createLicense.ProductId);
                        SqlParameter keyStringParameter =
                           SqlServerHelper.NewParameter("@KeyString", SqlDbType.NVarChar, createLicense.KeyString);
                        SqlParameter repositoryParameter =
                             SqlServerHelper.NewParameter("@Repository", SqlDbType.NVarChar, createLicense.Repository);
                        SqlParameter statusParameter =
                            SqlServerHelper.NewParameter("@Status", SqlDbType.Int, (int)createLicense.Status);
                        SqlParameter isTrialParameter =
                            SqlServerHelper.NewParameter("@IsTrial", SqlDbType.Bit, createLicense.IsTrial);
                        SqlParameter isPermanentParameter =
                            SqlServerHelper.NewParameter("@IsPermanent", SqlDbType.Bit, createLicense.IsPermanent);
                        SqlParameter isEnterpriseParameter =
                             SqlServerHelper.NewParameter("@IsEnterprise", SqlDbType.Bit, createLicense.IsEnterprise);
                        SqlParameter aboutToExpireParameter =
                            SqlServerHelper.NewParameter("@LicenseAboutToExpire", SqlDbType.Bit, createLicense.LicenseAboutToExpire);
                        SqlParameter expirationParameter =
                           SqlServerHelper.NewParameter("@Expiration", SqlDbType.DateTime, createLicense.Expiration);
                        SqlParameter daysParameter =
                           SqlServerHelper.NewParameter("@DaysToExpire", SqlDbType.Int, createLicense.DaysToExpire);
                        SqlParameter licenseServerParameter =
                          SqlServerHelper.NewParameter("@LicensedServers", SqlDbType.Int, createLicense.LicensedServers);
                        SqlParameter monitorServerParameter =
                          SqlServerHelper.NewParameter("@MonitoredServers", SqlDbType.Int, createLicense.MonitoredServers);
                        SqlParameter commentParameter =
                         SqlServerHelper.NewParameter("@Comments", SqlDbType.NVarChar, createLicense.Comment);
                        SqlParameter restURLParameter =
                         SqlServerHelper.NewParameter("@RestURL", SqlDbType.NVarChar, createLicense.RestURL);
                        SqlParameter webURLParameter =
                         SqlServerHelper.NewParameter("@WebURL", SqlDbType.NVarChar, createLicense.WebURL);
                        using (SqlDataReader reader =
                            SqlServerHelper.ExecuteStoredProcedureQueryR(
                                connection,
                                "Common.p_CreateLicense",
                                productIdParameter,
                                repositoryParameter,
                                statusParameter,
                                isTrialParameter,
                                isPermanentParameter,
                                isEnterpriseParameter,
                                aboutToExpireParameter,
                                expirationParameter,
                                keyStringParameter,
                                daysParameter,
                                licenseServerParameter,
                                monitorServerParameter,
                                commentParameter,
                                restURLParameter,
                                webURLParameter
                                ))
                        {
                            if (reader.Read())
                            {
                                // Overload resolution picks the CreateLicense that takes a
                                // SqlDataReader, not this method, since the argument is the
                                // reader.
                                license = CreateLicense(reader);
                            }
                        }
                        return license;
                    }
                }
                catch (Exception e)
                {
                    LogX.Error("Error creating license ", e);
                    throw;
                }
            }
        }


        /// <summary>
        /// Reads every license, with no filter parameters. Each row fills a fresh License through
        /// CreateLicenseWithProduct, so product details come back on each license. No rows give an
        /// empty collection.
        /// </summary>
        internal static Licenses GetAllLicenses()
        {
            using (CallEnder ce = LogX.InfoCall("GetLicenses"))
            {
                try
                {
                    // The collection is created before the connection opens and returned after it
                    // is disposed; the reader has been fully consumed by then.
                    Licenses licenses = new Licenses();

                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        using (SqlDataReader reader =
                             SqlServerHelper.ExecuteStoredProcedureQueryR(
                                connection,
                               "Common.p_GetLicenses"))
                        {
                            while (reader.Read())
                            {
                                License license = new License();
                                licenses.Add(CreateLicenseWithProduct(license, reader));
                            }
                        }

                    }
                    return licenses;
                }
                catch (Exception e)
                {
                    LogX.ErrorFormat("Error getting all Licenses: {0}", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Fetches databases for a list of IDs in one call by sending them as flat XML. For
        /// example, [3, 7] becomes
        /// "&lt;Databases&gt;&lt;ID&gt;3&lt;/ID&gt;&lt;ID&gt;7&lt;/ID&gt;&lt;/Databases&gt;". Ints
        /// need no XML escaping, unlike the user names in AddUsersToProduct. Duplicate IDs are sent
        /// as given. An empty list sends "&lt;Databases&gt;&lt;/Databases&gt;", and a null list
        /// throws in the loop, is logged and rethrown.
        /// </summary>
        internal static Databases GetDatabases(List<int> IDs)
        {
            using (CallEnder ce = LogX.InfoCall("GetDatabases"))
            {
                try
                {
                    Databases databases = new Databases();

                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        StringBuilder concatenatedIDs = new StringBuilder("<Databases>");
                        foreach (int ID in IDs)
                        {
                            concatenatedIDs.Append("<ID>").Append(ID).Append("</ID>");
                        }
                        concatenatedIDs.Append("</Databases>");
                        SqlParameter xmlParameter =
                            SqlServerHelper.NewParameter("@DatabasesXML", SqlDbType.NVarChar, concatenatedIDs.ToString());

                        using (SqlDataReader reader =
                             SqlServerHelper.ExecuteStoredProcedureQueryR(
                                connection,
                               "Common.p_GetDatabasesForIDs",
                               xmlParameter))
                        {
                            while (reader.Read())
                            {

                                // Each row is mapped by the one-argument CreateDatabase(reader).
                                Database database = CreateDatabase(reader);
                                databases.Add(database);

                            }
                        }

                    }
                    return databases;
                }
                catch (Exception e)
                {
                    LogX.ErrorFormat("Error getting Databases: {0}", e);
                    throw;
                }
            }
        }
        /// <summary>
        /// Same pattern as GetDatabases for instances: the IDs become
        /// "&lt;Instances&gt;&lt;ID&gt;..&lt;/ID&gt;&lt;/Instances&gt;", each row is mapped by
        /// CreateInstance, and no rows give an empty collection.
        /// </summary>
        internal static Instances GetInstances(List<int> IDs)
        {
            using (CallEnder ce = LogX.InfoCall("GetInstances"))
            {
                try
                {
                    Instances instances = new Instances();

                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        StringBuilder concatenatedIDs = new StringBuilder("<Instances>");
                        foreach (int ID in IDs)
                        {
                            concatenatedIDs.Append("<ID>").Append(ID).Append("</ID>");
                        }
                        concatenatedIDs.Append("</Instances>");
                        SqlParameter xmlParameter =
                            SqlServerHelper.NewParameter("@InstancesXML", SqlDbType.NVarChar, concatenatedIDs.ToString());

                        using (SqlDataReader reader =
                             SqlServerHelper.ExecuteStoredProcedureQueryR(
                                connection,
                               "Common.p_GetInstancesForIDs",
                               xmlParameter))
                        {
                            while (reader.Read())
                            {
                                Instance instance = CreateInstance(reader);
                                instances.Add(instance);
                            }
                        }

                    }
                    return instances;
                }
                catch (Exception e)
                {
                    // The error message includes the requested IDs as JSON through the ToJSON
                    // extension, so a failing lookup can be traced to its input list.
                    LogX.ErrorFormat("Error getting Instances. List of instance Ids: {0}. Exception: {1}", IDs.ToJSON(), e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends a batch of account and role pairs to Common.p_AddUsersToProduct for product pid.
        /// When dryRun is false, it rebuilds the resulting users with their permissions. The
        /// procedure returns one row per user and permission, so rows are merged by UserID. For
        /// example, rows (5, A), (5, B), (8, C) yield two users, user 5 with permissions A and B
        /// and user 8 with C.
        /// </summary>
        internal static Users AddUsersToProduct(int pid, MigrateUsers users, bool dryRun)
        {
            using (CallEnder ce = LogX.InfoCall("AddUsersToProduct"))
            {
                try
                {
                    Dictionary<int, User> uniqueUsers = new Dictionary<int, User>();

                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        StringBuilder concatenated = new StringBuilder("<Users>");
                        // Each entry becomes
                        // "<User><Name>account</Name><RoleName>role</RoleName></User>", with
                        // Account and RoleName escaped for XML.
                        foreach (MigrateUser user in users)
                        {
                            concatenated.Append("<User>");
                            concatenated.Append("<Name>").Append(EscapeXMLString(user.Account)).Append("</Name>");
                            concatenated.Append("<RoleName>").Append(EscapeXMLString(user.RoleName)).Append("</RoleName>");
                            concatenated.Append("</User>");
                        }
                        concatenated.Append("</Users>");

                        SqlParameter xmlParameter =
                            SqlServerHelper.NewParameter("@UsersXML", SqlDbType.NVarChar, concatenated.ToString());
                        SqlParameter pidParameter =
                            SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, pid);
                        SqlParameter dryRunParameter =
                            SqlServerHelper.NewParameter("@DryRun", SqlDbType.Bit, dryRun);
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(
                            connection,
                            "Common.p_AddUsersToProduct",
                            pidParameter,
                            xmlParameter,
                            dryRunParameter))
                        {
                            // In dry-run mode the procedure has already run, but no rows are read.
                            // Returning inside the using blocks disposes the reader and
                            // connection, and the caller gets null rather than an empty Users.
                            if (dryRun)
                                return null;

                            while (reader.Read())
                            {
                                User user;

                                int userId = reader.ReadColumn<int>("UserID");
                                // The dictionary keeps one User per UserID, so later rows for the
                                // same ID only add permissions.
                                if (!uniqueUsers.TryGetValue(userId, out user))
                                {
                                    user = CreateUserObject(reader);
                                    // A null from CreateUserObject is not cached, so the row is
                                    // skipped. The next row with the same UserID tries to create
                                    // the user again.
                                    if (user != null)
                                    {
                                        uniqueUsers.Add(userId, user);
                                        AddUserPermission(user, reader);
                                    }
                                }
                                else
                                {
                                    AddUserPermission(user, reader);
                                }
                            }
                        }
                    }
                    // Only users with at least one successfully created row appear; the collection
                    // is built from the dictionary values.
                    return new Users(uniqueUsers.Values);
                }
                catch (Exception e)
                {
                    LogX.ErrorFormat("Error adding Users to Product: {0}", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates an existing migration attempt, identified by the attemptID that
        /// AddProductMigration returned, with a new status, result text and active flag. The
        /// last-updated time is taken here as DateTime.UtcNow, not supplied by the caller. No
        /// result is read.
        /// </summary>
        internal static void UpdateProductWithMigrationDetails(int attemptID, MigrationStatus migrationStatus, string result, bool isActive)
        {
            using (CallEnder ce = LogX.InfoCall("UpdateProductWithMigrationDetails"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        SqlParameter attemptIDParameter =
                            SqlServerHelper.NewParameter("@attemptID", SqlDbType.Int, attemptID);

                        SqlParameter migrationStatusParameter =
                            SqlServerHelper.NewParameter("@migrationStatus", SqlDbType.Int, Convert.ToInt32(migrationStatus));

                        SqlParameter lastUpdatedOnParameter =
                           SqlServerHelper.NewParameter("@lastUpdatedOn", SqlDbType.DateTime, DateTime.UtcNow);

                        // The result travels as SqlDbType.Text; AddProductMigration starts it as
                        // "{}".
                        SqlParameter resultParameter =
                         SqlServerHelper.NewParameter("@result", SqlDbType.Text, result);

                        SqlParameter isActiveParameter =
                         SqlServerHelper.NewParameter("@isActive", SqlDbType.Bit, isActive);

                        SqlServerHelper.ExecuteNonQueryStoredProc(
                            connection,
                            "Common.p_UpdateProductMigration",
                            attemptIDParameter,
                            migrationStatusParameter,
                            lastUpdatedOnParameter,
                            resultParameter,
                            isActiveParameter);
                    }
                }
                catch (Exception e)
                {
                    LogX.ErrorFormat("Error updating migrations to Product: {0}", e);
                    throw;
                }
            }
        }


        internal static int AddProductMigration(int productID, MigrationStatus migrationStatus, Dashboard dashboard, bool isActive)
        {
            using (CallEnder ce = LogX.InfoCall("AddProductMigration"))
            {
                try
                {
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        string result = "{}";
                        SqlParameter productIDParameter =
                            SqlServerHelper.NewParameter("@productID", SqlDbType.Int, productID);

                        SqlParameter migrationStatusParameter =
                           SqlServerHelper.NewParameter("@migrationStatus", SqlDbType.Int, migrationStatus);

                        SqlParameter lastUpdatedOnParameter =
                           SqlServerHelper.NewParameter("@lastUpdatedOn", SqlDbType.DateTime, DateTime.UtcNow);

                        SqlParameter migratedByParameter =
                           SqlServerHelper.NewParameter("@migratedBy", SqlDbType.NVarChar, (object)dashboard.User ?? DBNull.Value);

                        SqlParameter destinationHostParameter =
                           SqlServerHelper.NewParameter("@destinationHost", SqlDbType.NVarChar, (object)dashboard.Host ?? DBNull.Value);

                        SqlParameter destinationPortParameter =
                           SqlServerHelper.NewParameter("@destinationPort", SqlDbType.Int, dashboard.Port);

                        SqlParameter resultParameter =
                            SqlServerHelper.NewParameter("@result", SqlDbType.Text, result);

                        SqlParameter isActiveParameter =
                           SqlServerHelper.NewParameter("@isActive", SqlDbType.Bit, isActive);
                        // The output parameter starts as DBNull; its Direction must be Output
                        // before execution so the procedure's assigned ID is copied back into
                        // Value.
                        SqlParameter attemptIDParameter = SqlServerHelper.NewParameter("@attemptID", SqlDbType.Int, DBNull.Value);
                        attemptIDParameter.Direction = ParameterDirection.Output;

                        SqlServerHelper.ExecuteNonQueryStoredProc(
                            connection,
                            "Common.p_AddProductMigration",
                            productIDParameter,
                            migrationStatusParameter,
                            lastUpdatedOnParameter,
                            resultParameter,
                            isActiveParameter,
                            migratedByParameter,
                            destinationHostParameter,
                            destinationPortParameter,
                            attemptIDParameter);

                        // If the procedure leaves the output as DBNull, Convert.ToInt32 throws
                        // InvalidCastException, which is logged and rethrown below.
                        return Convert.ToInt32(attemptIDParameter.Value);

                    }
                }
                catch (Exception e)
                {
                    LogX.ErrorFormat("Error adding Users to Product: {0}", e);
                    throw;
                }

            }
        }

        /// <summary>
        /// Reads the users linked to a product, one row per user and permission. Rows are merged by
        /// UserID in the same way as in AddUsersToProduct, so repeated IDs add permissions to one
        /// User. A null from CreateUserObject skips that row without caching. No rows give an empty
        /// Users.
        /// </summary>
        internal static Users GetUsersAssociatedWithProduct(int productID)
        {
            using (CallEnder ce = LogX.InfoCall("GetUsersAssociatedWithProduct"))
            {
                try
                {
                    Dictionary<int, User> uniqueUsers = new Dictionary<int, User>();
                    using (SqlConnection connection = RepositoryManager.OpenConnection())
                    {
                        SqlParameter productIDPerameter =
                            SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productID);

                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(
                            connection,
                            "Common.p_GetUsersAssociatedWithProduct",
                            productIDPerameter))
                        {
                            while (reader.Read())
                            {
                                User user;
                                // The UserID column drives the merge; ReadColumn reads it by name,
                                // not by position.
                                int userId = reader.ReadColumn<int>("UserID");

                                if (!uniqueUsers.TryGetValue(userId, out user))
                                {
                                    user = CreateUserObject(reader);
                                    if (user != null)
                                    {
                                        uniqueUsers.Add(userId, user);
                                        AddUserPermission(user, reader);
                                    }
                                }
                                else
                                {
                                    AddUserPermission(user, reader);
                                }
                            }
                        }
                    }
                    return new Users(uniqueUsers.Values);
                }
                catch (Exception e)
                {
                    LogX.Error("Error getting list of users: ", e);
                    throw;
                }
            }
        }
        #endregion
    }
}
