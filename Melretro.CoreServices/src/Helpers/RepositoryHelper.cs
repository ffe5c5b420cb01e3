/*
 * Maps rows returned by repository SQL Server queries onto plugin model objects, and runs a few
 * repository calls of its own. The Create methods each read the reader's current row by column
 * name. Some build a new object, and others fill a caller-supplied one and return that same
 * object. Several chain into one another, so a single row yields nested objects such as a license
 * with its product or a database with its instance. The Add methods fold one row of a multi-row
 * result into an object the caller already holds, so the caller advances the reader and calls them
 * once per row. AuthenticateUser and GetInstance issue their own stored-procedure calls.
 */
using Ionic.Zip;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceProcess;
using System.Text;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Common.Extensions;
using Melretro.CoreServices.Repository;
using Melretro.CoreServices.Repository.Helpers;
using PluginCommon;
using TracerX;

namespace Melretro.CoreServices.Helpers
{
    /// <summary>
    /// Provides helper functions that are used in the implementation of core services that need to interact with the repository.
    /// </summary>
    internal static partial class RepositoryHelper
    {
        /// <summary>
        /// Proves a login by opening a repository connection with the supplied credentials. It
        /// returns the SID strings that the stored procedure reports for that login, and sets
        /// isadmin from the procedure's first result. A rejected login surfaces as the exception
        /// thrown by connection.Open; nothing here catches it.
        /// </summary>
        internal static string[] AuthenticateUser(string user, string password, AuthType authType, out bool isadmin)
        {
            string[] tokens;
            using (LogX.InfoCall("AuthenticateUser"))
            {
                // Server and database come from the shared repository settings, and only the
                // authentication part of the string is replaced below.
                var builderstr = SqlServerHelper.BuildConnectionString(RepositoryManager.ConnectionInfo);
                var builder = new SqlConnectionStringBuilder(builderstr);
                if (authType == AuthType.Sql)
                {
                    builder.IntegratedSecurity = false;
                    builder.UserID = user;
                    builder.Password = password;
                }
                else
                {
                    // With integrated security the connection runs as the Windows identity of the
                    // current process, and the user and password arguments are not used at all.
                    builder.IntegratedSecurity = true;
                }
                // PersistSecurityInfo false keeps the password out of the ConnectionString once
                // the connection is open. Disabling pooling makes each call perform a real login
                // with these credentials instead of reusing an already-open pooled connection.
                builder.PersistSecurityInfo = false;
                builder.Pooling = false;

                using (var connection = new SqlConnection(builder.ToString()))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "Common.p_GetUserIdentifiers";
                        command.CommandType = CommandType.StoredProcedure;
                        using (var reader = command.ExecuteReader())
                        {
                            var isAdminBool = false;
                            var sidList = new List<string>();
                            // The procedure is read as two result sets: a first row whose column 0
                            // is the admin flag, then a second set of one SID per row. If the
                            // first set has no row, NextResult is never called, isadmin stays
                            // false and an empty array is returned.
                            if (reader.Read())
                            {
                                isAdminBool = reader.GetBoolean(0);
                                if (reader.NextResult())
                                {
                                    while (reader.Read())
                                    {
                                        sidList.Add(reader.GetString(0));
                                    }
                                }
                            }
                            isadmin = isAdminBool;
                            tokens = sidList.ToArray();
                        }
                    }
                }
            }
            return tokens;
        }
        
        /// <summary>
        /// Builds a product from a row whose product columns carry their plain names, as in
        /// CreateTag. Every column read with a direct cast must be present and non-NULL, because
        /// casting DBNull to these types throws. Only ConnectionUser, ConnectionPassword and
        /// InstanceName may be NULL, and a NULL one leaves that property unset.
        /// </summary>
        internal static PluginCommon.Product CreateProductForTag(IDataReader reader)
        {
            var product = new PluginCommon.Product();
            product.Id = (int) reader["ID"];
            product.Name = (string) reader["Name"];
            product.ShortName = (string) reader["ShortName"];
            product.Version = (string) reader["Version"];
            product.RegisteringUser = (string) reader["RegisteringUser"];
            product.RegistrationDateTime = (DateTime?) reader["RegistrationDateTime"];
            product.Location = (string) reader["Location"];
            product.Status = (string) reader["Status"];
            product.WebURL = (string) reader["WebURL"];
            product.RestURL = (string) reader["RestURL"];
            product.JarFile = (string) reader["JarFile"];
            product.Description = (string) reader["Description"];
            product.DefaultPage = (string) reader["DefaultPage"];
            product.IsLoadable = (bool) reader["IsLoadable"];
            product.RestFile = (string) reader["RestFile"];
            int ordinal = reader.GetOrdinal("ConnectionUser");
            if (!reader.IsDBNull(ordinal))
            {
                product.ConnectionUser = reader.GetString(ordinal);
            }

            ordinal = reader.GetOrdinal("ConnectionPassword");
            if (!reader.IsDBNull(ordinal))
            {
                product.ConnectionPassword = reader.GetString(ordinal);
            }

            ordinal = reader.GetOrdinal("InstanceName");
            if (!reader.IsDBNull(ordinal))
            {
                product.InstanceName = reader.GetString(ordinal);
            }

            return product;
        }

        /// <summary>
        /// Reads the same product columns as CreateProductForTag and adds hosting, port, capability
        /// flags, WAR path and minimum CWF version. CreateLicenseWithProduct relies on it, so the
        /// license query must also return these plain-named product columns.
        /// </summary>
        internal static PluginCommon.Product CreateProduct(IDataReader reader)
        {
            var product = new PluginCommon.Product();
            product.Id = (int) reader["ID"];
            product.Name = (string) reader["Name"];
            product.ShortName = (string) reader["ShortName"];
            product.Version = (string) reader["Version"];
            product.RegisteringUser = (string) reader["RegisteringUser"];
            product.RegistrationDateTime = (DateTime?) reader["RegistrationDateTime"];
            product.Location = (string) reader["Location"];
            product.Status = (string) reader["Status"];
            product.WebURL = (string) reader["WebURL"];
            product.RestURL = (string)reader["RestURL"];
            product.JarFile = (string) reader["JarFile"];
            product.Description = (string) reader["Description"];
            product.DefaultPage =  (string) reader["DefaultPage"];
            product.IsLoadable = (bool) reader["IsLoadable"];
            product.RestFile = (string) reader["RestFile"];
            int ordinal = reader.GetOrdinal("ConnectionUser");
            if (!reader.IsDBNull(ordinal))
            {
                product.ConnectionUser = reader.GetString(ordinal);
            }

            ordinal = reader.GetOrdinal("ConnectionPassword");
            if (!reader.IsDBNull(ordinal))
            {
                product.ConnectionPassword = reader.GetString(ordinal);
            }

            ordinal = reader.GetOrdinal("InstanceName");
            if (!reader.IsDBNull(ordinal))
            {
                product.InstanceName = reader.GetString(ordinal);
            }
            product.ProductServicesHost = (string) reader["ProductServicesHost"];
            product.ProductServicesPort = (int) reader["ProductServicesPort"];
            product.IsTaggable = (bool) reader["IsTaggable"];
            product.IsRedirectable = (bool) reader["IsRedirectable"];
            product.IsWarEnabled = (bool)reader["IsWarEnabled"];
            // A NULL WarFilePath becomes String.Empty, so callers never get null for this
            // property. The three optional columns above, by contrast, can still be left null.
            int oWarFilePath = reader.GetOrdinal("WarFilePath");
            if (!reader.IsDBNull(oWarFilePath))
            {
                product.WarFilePath = reader.GetString(oWarFilePath);
            }
            else
            {
                product.WarFilePath = String.Empty;
            }
            product.IsSelfHosted = (bool)reader["IsSelfHosted"];
            product.MinCwfVersion = (string)reader["MinCwfVersion"];
            return product;
        }

        /// <summary>
        /// ResourceType is read as an int and cast to the enum. C# does not check the cast, so a
        /// number with no matching member still produces a value.
        /// </summary>
        internal static Resource CreateResource(SqlDataReader rdr)
        {
            return new Resource()                
            {
                ResourceID = rdr.ReadColumn<int>("ResourceID"),
                ResourceType = (ResourceType) rdr.ReadColumn<int>("ResourceType"), 
            };
        }
        
        private static DataContractSerializer tagSerializer = null;

        /// <summary>
        /// Fills the caller's database from Database-prefixed columns and returns the same object.
        /// The instance is then built from the same row through CreateInstance, so the row must
        /// also carry ID, Name, UTCFirstSeen and UTCLastSeen for the instance.
        /// </summary>
        internal static Database CreateDatabaseWithInstance(PluginCommon.Database database, SqlDataReader reader)
        {
            database.Id = (int)reader["DatabaseID"];
            database.Name = (string)reader["DatabaseName"];
            database.UtcFirstSeen = (DateTime)reader["DatabaseUTCFirstSeen"];
            database.UtcLastSeen = (DateTime)reader["DatabaseUTCLastSeen"];
            database.Owner = reader.SafeString("DatabaseOwner");
            database.Instance = CreateInstance(reader);
            return database;
        }

        /// <summary>
        /// Same as CreateDatabaseWithInstance but leaves Instance untouched, for rows that carry no
        /// instance columns.
        /// </summary>
        internal static Database CreateDatabase(PluginCommon.Database database, SqlDataReader reader)
        {
            database.Id = (int)reader["DatabaseID"];
            database.Name = (string)reader["DatabaseName"];
            database.UtcFirstSeen = (DateTime)reader["DatabaseUTCFirstSeen"];
            database.UtcLastSeen = (DateTime)reader["DatabaseUTCLastSeen"];
            database.Owner = reader.SafeString("DatabaseOwner");
            return database;
        }

        /// <summary>
        /// The instance part is read by CreateProductInstance, which expects InstanceID, Name and
        /// InstanceVersion rather than the ID and Version columns used by CreateInstance.
        /// </summary>
        internal static ProductDatabase CreateProductDatabase(ProductDatabase database, SqlDataReader reader)
        {
            database.Id = (int)reader["DatabaseID"];
            database.Name = (string)reader["DatabaseName"];
            database.UtcFirstSeen = (DateTime)reader["DatabaseUTCFirstSeen"];
            database.UtcLastSeen = (DateTime)reader["DatabaseUTCLastSeen"];
            database.Owner = reader.SafeString("DatabaseOwner");
            database.Instance = CreateProductInstance(reader);
            return database;
        }
        
        /// <summary>
        /// Only Location is required; a NULL user or password leaves that property unset.
        /// </summary>
        internal static PluginCommon.ConnectionCredentials CreateConnectionCredential(IDataReader reader)
        {
            var cred = new PluginCommon.ConnectionCredentials();
            cred.Location = (string) reader["Location"];
            int ordinal = reader.GetOrdinal("ConnectionUser");
            if (!reader.IsDBNull(ordinal))
            {
                cred.ConnectionUser = reader.GetString(ordinal);
            }

            ordinal = reader.GetOrdinal("ConnectionPassword");
            if (!reader.IsDBNull(ordinal))
            {
                cred.ConnectionPassword = reader.GetString(ordinal);
            }

            return cred;
        }

        /// <summary>
        /// Every alert column is cast directly, so each one must be present and non-NULL.
        /// </summary>
        internal static Alert CreateAlert(IDataReader reader)
        {           
            return new Alert()
                       {
                           ProductId = (int)reader["ProductId"],
                           AlertCategory = (string)reader["AlertCategory"],
                           Metric = (string)reader["Metric"],
                           Value = (string)reader["Value"],
                           Severity = (string)reader["Severity"],
                           StartTime = (DateTime)reader["StartTime"],
                           LastActiveTime = (DateTime)reader["LastActiveTime"],
                           Instance = (string)reader["Instance"],
                           Database = (string)reader["Database"],
                           Table = (string)reader["Table"],
                           Summary = (string)reader["Summary"],
                           Message = (string)reader["Message"],
                           Preview = (string)reader["Preview"],
                           PluralMessage = (string)reader["PluralMessage"],
                           PluralPreview = (string)reader["PluralPreview"],
                           KB = (string)reader["KB"],
                           LinkToDetails = (string)reader["LinkToDetails"],
                           LinkToDashboard = (string)reader["LinkToDashboard"]
                       };

        }

        /// <summary>
        /// Called once per row of a user/permission result to append that row's permission to
        /// user.Permissions, which must already exist. A row with a NULL or empty RoleName adds
        /// nothing, so a user row that carries no permission leaves the list unchanged.
        /// </summary>
        internal static void AddUserPermission(User user, SqlDataReader reader)
        {
            var roleName = reader.SafeString("RoleName");
            if (!string.IsNullOrEmpty(roleName))
            {
                var perm = new UserPermission();
                perm.Id = (int)reader["PermissionID"];
                perm.ProductID = (int)reader["ProductID"];
                // The as-cast turns a NULL InstanceName into null instead of throwing.
                perm.InstanceName = reader["InstanceName"] as string;
                perm.RoleID = (int)reader["RoleID"];
                perm.ProductName = (string)reader["ProductName"];
                perm.RoleName = (string) reader["RoleName"] ;
                user.Permissions.Add(perm);
            }
        }

        /// <summary>
        /// Only Permissions is left out here; AddUserPermission fills it row by row afterwards.
        /// </summary>
        internal static User CreateUserObject(SqlDataReader reader)
        {
            return new User
            {
                Id = (int) reader["UserID"],
                Account = (string) reader["Account"],
                UserType = (string) reader["UserType"],
                SID = reader.SafeString("SID"),
                IsEnabled = (bool) reader["Enabled"],
                DisplayName = reader.ReadColumn<string>("DisplayName")
            };
        }

        /// <summary>
        /// Convenience overload that builds a fresh Instance from ID-style instance columns.
        /// </summary>
        internal static Instance CreateInstance(SqlDataReader reader)
        {
            return CreateInstance(new Instance(), reader);            
        }

        /// <summary>
        /// Builds a new database together with its instance from one row; see
        /// CreateDatabaseWithInstance for the columns it needs.
        /// </summary>
        internal static Database CreateDatabase(SqlDataReader reader)
        {
            return CreateDatabaseWithInstance(new Database(), reader);            
        }

        /// <summary>
        /// The tag's product is read only when ProductID is non-NULL. CreateProductForTag then
        /// reads the product from the ID column and the other unprefixed names, not from ProductID.
        /// </summary>
        internal static Tag CreateTag(SqlDataReader rdr)
        {
            var tag = new PluginCommon.Tag();
            tag.ID = rdr.ReadColumn<int>("TagID");
            tag.Name = rdr.SafeString("TagName");
            tag.Description = rdr.SafeString("TagDescription");
            if (!rdr.IsDBNull("ProductID"))
            {
                tag.Product = CreateProductForTag(rdr);
            }
            return tag;
        }
        
        /// <summary>
        /// Returns null when the row's TagID is NULL, so a row without a tag yields no tag object.
        /// When a tag is present, its product is read with the Product-prefixed names of
        /// CreateProductForTagInstance.
        /// </summary>
        private static Tag AddTagInfo(SqlDataReader reader)
        {
            if (!reader.IsDBNull("TagID"))
            {
                var tag = new PluginCommon.Tag();
                tag.ID = reader.ReadColumn<int>("TagID");
                tag.Name = reader.SafeString("TagName");
                tag.Description = reader.SafeString("TagDescription");
                if (!reader.IsDBNull("ProductID"))
                {
                    tag.Product = CreateProductForTagInstance(reader);
                }

                return tag;
            }
            return null;
        }

        /// <summary>
        /// Variant of CreateProductForTag for rows where name, version, location and status arrive
        /// as ProductName, ProductVersion, ProductLocation and ProductStatus. This suits a row that
        /// also carries instance or tag columns under the plain names.
        /// </summary>
        internal static PluginCommon.Product CreateProductForTagInstance(IDataReader reader)
        {
            var product = new PluginCommon.Product();
            product.Id = (int)reader["ID"];
            product.Name = (string)reader["ProductName"];
            product.ShortName = (string)reader["ShortName"];
            product.Version = (string)reader["ProductVersion"];
            product.RegisteringUser = (string)reader["RegisteringUser"];
            product.RegistrationDateTime = (DateTime?)reader["RegistrationDateTime"];
            product.Location = (string)reader["ProductLocation"];
            product.Status = (string)reader["ProductStatus"];
            product.WebURL = (string)reader["WebURL"];
            product.RestURL = (string)reader["RestURL"];
            product.JarFile = (string)reader["JarFile"];
            product.Description = (string)reader["Description"];
            product.DefaultPage = (string)reader["DefaultPage"];
            product.IsLoadable = (bool)reader["IsLoadable"];
            product.RestFile = (string)reader["RestFile"];

            int ordinal = reader.GetOrdinal("ConnectionUser");
            if (!reader.IsDBNull(ordinal))
            {
                product.ConnectionUser = reader.GetString(ordinal);
            }

            ordinal = reader.GetOrdinal("ConnectionPassword");
            if (!reader.IsDBNull(ordinal))
            {
                product.ConnectionPassword = reader.GetString(ordinal);
            }

            ordinal = reader.GetOrdinal("InstanceName");
            if (!reader.IsDBNull(ordinal))
            {
                product.InstanceName = reader.GetString(ordinal);
            }

            return product;
        }

        /// <summary>
        /// Merges one row's product into instance.Products and may raise the instance's status. A
        /// row with NULL ProductID changes nothing.
        /// </summary>
        private static void AddProductInfo(ProductInstance instance, SqlDataReader reader)
        {
            var product = new InstanceProductInfo();

            if (!reader.IsDBNull("ProductID"))
            {
                product.Id = (int) reader["ProductID"]; 
                product.Name = (string) reader["ProductName"];
                product.Version = reader.SafeString("ProductVersion");
                product.Location = reader.SafeString("ProductLocation");
                product.ShortName = reader.SafeString("ShortName");
                product.InstanceName = reader.SafeString("InstanceName");
                // The Status column must hold an int; it is unboxed and then cast to the enum
                // without checking.
                product.InstanceStatus = (PluginCommon.InstanceStatus) (int) reader["Status"];
                product.NumberOfServers = (int) reader["NumberOfServers"];
                // Only Active and UnSupported change the instance, so the instance ends with the
                // status of the last row that had either value. For example, rows for product 3
                // Active, product 5 UnSupported and product 3 Active leave the instance Active.
                if (product.InstanceStatus == PluginCommon.InstanceStatus.Active)
                {
                    instance.InstanceStatus = PluginCommon.InstanceStatus.Active;
                }

                if (product.InstanceStatus == PluginCommon.InstanceStatus.UnSupported)
                {
                    instance.InstanceStatus = PluginCommon.InstanceStatus.UnSupported;
                }

                // The duplicate check comes after the status update, so a repeated product row can
                // still change the instance status. Only the first row per product Id is added; in
                // the example above the list ends as 3 then 5.
                foreach (var p in instance.Products)
                {
                    if (p.Id.Equals(product.Id))
                    {
                        return;
                    }
                }
                instance.Products.Add(product);
            }
        }

        /// <summary>
        /// Unlike AddProductInfo, there is no duplicate check here: every row with a non-NULL
        /// ProductID appends an entry.
        /// </summary>
        private static void AddDatabaseInfo(ProductDatabase database, SqlDataReader reader)
        {
            var product = new DatabaseProductInfo();

            if (!reader.IsDBNull("ProductID"))
            {
                // The value goes through ToString and Int32.Parse, so any column type whose text
                // is an integer works. Text that is not an integer throws FormatException.
                product.Id = Int32.Parse(reader["ProductID"].ToString());
                product.Name = reader.SafeString("ProductName");
                product.Version = reader.SafeString("ProductVersion");
                product.Location = reader.SafeString("ProductLocation");
                product.ShortName = reader.SafeString("ShortName");
                product.InstanceName = reader.SafeString("InstanceName");
                // Status is read as text and parsed as an int. When it is NULL or empty, Status
                // keeps its default value.
                var status = reader.SafeString("Status");
                if (!string.IsNullOrEmpty(status))
                {
                    product.Status = (PluginCommon.DatabaseStatus) Int32.Parse(status);
                }

                database.Products.Add(product);
            }
        }

        /// <summary>
        /// Builds an instance from InstanceID-style columns without its products; those are added
        /// per row through AddProductInfo.
        /// </summary>
        internal static ProductInstance CreateProductInstance(SqlDataReader reader)
        {
            var instance = new ProductInstance();
            instance.Id = (int) reader["InstanceID"];
            instance.Name = (string) reader["Name"];
            instance.UtcFirstSeen = (DateTime) reader["UTCFirstSeen"];
            instance.UtcLastSeen = (DateTime) reader["UTCLastSeen"];
            instance.Edition = reader.SafeString("Edition");
            instance.Version = reader.SafeString("InstanceVersion");
            instance.Owner = reader.SafeString("Owner");
            instance.Location = reader.SafeString("Location");
            instance.Comments = reader.SafeString("Comments");

            // A non-NULL ProductID is treated as the instance being registered; its value is not
            // read here.
            if (!reader.IsDBNull("ProductID"))
            {
                instance.isRegistered = true;
            }
            return instance;
        }

        internal static MigrateInstance CreateMigrateInstance(SqlDataReader reader)
        {
            var instance = new MigrateInstance();
            instance.Id = (int)reader["InstanceID"];
            instance.Name = (string)reader["Name"];
            instance.UtcFirstSeen = (DateTime)reader["UTCFirstSeen"];
            instance.UtcLastSeen = (DateTime)reader["UTCLastSeen"];
            instance.Edition = reader.SafeString("Edition");
            instance.Version = reader.SafeString("InstanceVersion");
            instance.Owner = reader.SafeString("Owner");
            instance.Location = reader.SafeString("Location");
            instance.Comments = reader.SafeString("Comments");
            // Status arrives as text. Empty or NULL keeps the default, and otherwise it is parsed
            // as an int and cast to the enum, with non-numeric text throwing FormatException.
            var status = reader.SafeString("Status");
            if (!string.IsNullOrEmpty(status))            
                instance.Status = (PluginCommon.InstanceStatus)Int32.Parse(status);            
            return instance;
        }

        /// <summary>
        /// Reads the database's own name from the plain Name column, unlike the Database-prefixed
        /// columns used by CreateDatabase. isRegistered follows the same ProductID rule as
        /// CreateProductInstance.
        /// </summary>
        internal static ProductDatabase CreateProductDatabase(SqlDataReader reader)
        {
            var database = new ProductDatabase();
            database.Id = (int) reader["DatabaseID"];
            database.Name = (string) reader["Name"];
            database.UtcFirstSeen = (DateTime) reader["UTCFirstSeen"];
            database.UtcLastSeen = (DateTime) reader["UTCLastSeen"];
            database.Owner = reader.SafeString("Owner");

            if (!reader.IsDBNull("ProductID"))
            {
                database.isRegistered = true;
            }
            return database;
        }

        /// <summary>
        /// Fills the caller's SelectedInstance through the base overload, which returns the same
        /// object, so the as-cast gets back that same instance.
        /// </summary>
        internal static Instance CreateInstance(SelectedInstance instance, SqlDataReader reader)
        {
            var selectedInstance = CreateInstance((Instance)instance, reader) as SelectedInstance;
            int ordinal = reader.GetOrdinal("Selected");
            // The value of Selected is never read: any non-NULL value marks the instance selected,
            // and NULL leaves Selected at its default.
            if (!reader.IsDBNull(ordinal))
            {
                selectedInstance.Selected = true;
            }

            return selectedInstance;
        }

        /// <summary>
        /// Base instance filler shared by CreateInstance(reader), the SelectedInstance overload and
        /// CreateDatabaseWithInstance. It expects the ID and Version column names.
        /// </summary>
        internal static Instance CreateInstance(Instance instance, SqlDataReader reader)
        {           
            instance.Id = (int)reader["ID"];
            instance.Name = (string)reader["Name"];
            instance.UtcFirstSeen = (DateTime)reader["UTCFirstSeen"];
            instance.UtcLastSeen = (DateTime)reader["UTCLastSeen"];
            instance.Edition = reader.SafeString("Edition");
            instance.Version = reader.SafeString("Version");
            instance.Location = reader.SafeString("Location");
            instance.Owner = reader.SafeString("Owner");
            instance.Comments = reader.SafeString("Comments");
            return instance;
        }

        /// <summary>
        /// Reads the license from License-prefixed columns and returns the caller's object. When
        /// ProductID is non-NULL, CreateProduct then reads the product from the same row using
        /// unprefixed names.
        /// </summary>
        internal static License CreateLicenseWithProduct(License license, SqlDataReader reader)
        {
            license.Id = (int) reader["LicenseID"];
            license.KeyString = (string) reader["LicenseKeyString"];
            license.Repository = (string) reader["LicenseRepository"];
            license.LicensedServers = (int) reader["LicensedServers"];
            // LicenseStatus is unboxed straight from the column, so the column must hold the
            // enum's underlying type exactly.
            license.Status = (LicenseStatus) reader["LicenseStatus"];
            license.MonitoredServers = (int)reader["LicenseMonitoredServers"];
            license.IsEnterprise = reader.ReadColumn<bool>("LicenseIsEnterprise");
            license.IsPermanent = reader.ReadColumn<bool>("LicenseIsPermanent");
            license.IsTrial = reader.ReadColumn<bool>("LicenseIsTrial");
            license.LicenseAboutToExpire = reader.ReadColumn<bool>("LicenseLicenseAboutToExpire");
            license.Expiration = reader.ReadColumn<DateTime>("LicenseExpiration");
            license.DaysToExpire = reader.ReadColumn<int>("LicenseDaysToExpire");
            license.Comment = reader.SafeString("LicenseComments");
            license.RestURL = reader.SafeString("LicenseRestURL");
            license.WebURL = reader.SafeString("LicenseWebURL");

            if (!reader.IsDBNull("ProductID"))
            {
                license.Product = CreateProduct(reader);
            }
            return license;
        }

        /// <summary>
        /// The id is taken by position, so the query's first column must be the integer license id.
        /// </summary>
        internal static License CreateLicense(SqlDataReader rdr)
        {
            return new License
            {
                Id = rdr.GetInt32(0),
                ProductId = rdr.ReadColumn<int>("ProductID"),
                KeyString = rdr.SafeString("KeyString"),
                IsEnterprise = rdr.ReadColumn<bool>("IsEnterprise"),
                IsPermanent = rdr.ReadColumn<bool>("IsPermanent"),
                IsTrial = rdr.ReadColumn<bool>("IsTrial"),
                LicenseAboutToExpire = rdr.ReadColumn<bool>("LicenseAboutToExpire"),
                Expiration = rdr.ReadColumn<DateTime>("Expiration"),
                DaysToExpire = rdr.ReadColumn<int>("DaysToExpire"),
                LicensedServers = rdr.ReadColumn<int>("LicensedServers"),
                MonitoredServers = rdr.ReadColumn<int>("MonitoredServers"),
                Comment = rdr.SafeString("Comments"),
                WebURL = rdr.SafeString("WebURL"),
                RestURL = rdr.SafeString("RestURL")               
            };
        }
        
        /// <summary>
        /// Opens a repository connection for a single lookup, and disposing it at the end of the
        /// block closes it. Failures are logged with the id and rethrown unchanged; the inner
        /// overload logs them as well.
        /// </summary>
        internal static Instance GetInstance(int instanceId)
        {
            using (LogX.InfoCall("GetInstance(connection, instanceId"))
            {
                try
                {
                    using (var connection = RepositoryManager.OpenConnection())
                    {
                        return GetInstance(connection, instanceId);
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error getting instance {0}. Exception: {1}", instanceId, ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs Common.p_GetInstance on the caller's open connection, which this method neither
        /// opens nor closes. It returns null when no row comes back.
        /// </summary>
        internal static Instance GetInstance(SqlConnection connection, int instanceId)
        {
            using (LogX.InfoCall("GetInstance"))
            {
                try
                {
                    Instance instance = null;
                    var param = SqlServerHelper.NewParameter("@InstanceID", SqlDbType.Int, instanceId);


                    using (
                        SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(connection,
                                                                                            "Common.p_GetInstance",
                                                                                            param))
                    {
                        
                        // Only the first row is read; any further rows are ignored, and the reader
                        // is disposed before the instance is returned.
                        if (reader.Read())
                        {
                            // Uses the ID-style columns of CreateInstance(Instance, reader), so
                            // the procedure must return ID, Name, UTCFirstSeen and UTCLastSeen.
                            instance = CreateInstance(reader);
                        }
                    }
                    return instance;


                }
                catch (Exception ex)
                {
                    // The bare throw rethrows the original exception with its stack trace kept.
                    LogX.ErrorFormat("Error getting instance {0}. Exception: {1}", instanceId, ex);
                    throw;
                }
            }
        }
    }
}
