/*
 * Reads and writes instance and user records in the repository database by calling stored
 * procedures in the Common schema. Each method opens its own connection from RepositoryManager,
 * builds typed parameters with SqlServerHelper (sending DBNull for most optional nulls), and
 * disposes the connection through a using block before it returns. The list queries get rows in
 * which one entity can repeat, once per attached product or permission. They fold these rows into
 * a dictionary keyed by id: the object is created on its first row, and AddProductInfo or
 * AddUserPermission is applied on every row. Bulk deletes and permission grants pass their id or
 * permission sets as XML strings, and each method logs any exception through LogX and rethrows it.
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
using TracerX;

#endregion

namespace Melretro.CoreServices.Helpers
{
    internal static partial class RepositoryHelper
    {
        #region Instances

        /// <summary>
        /// Null name, owner and location are sent to Common.p_GetInstances as DBNull. The op and
        /// managed arguments are never sent to the database; they only drive the filter applied in
        /// C# below. When op is "or" or managed is null or empty, every returned instance is kept.
        /// Otherwise managed is parsed with Convert.ToBoolean, and an instance is kept only when
        /// isRegistered matches. For example, op "and" with managed "false" keeps only unregistered
        /// instances, while a managed value such as "yes" throws FormatException, which is logged
        /// and rethrown.
        /// </summary>
        internal static ProductInstances GetProductInstances(string name, string owner, string location, string op = "and", string managed = null, bool userSpecific = false)
        {
            using (LogX.InfoCall("GetProductInstances"))
            {
                try
                {
                    // Keyed by the instance id in column 0, so repeated rows for one instance
                    // collapse into a single object.
                    var instances = new Dictionary<int, ProductInstance>();
                    using (
                        var connection = RepositoryManager.OpenConnection()
                        )
                    {
                        var pName = SqlServerHelper.NewParameter("@Name", SqlDbType.NVarChar,
                            name ?? (object) DBNull.Value);
                        var pOwner = SqlServerHelper.NewParameter("@Owner", SqlDbType.NVarChar,
                            owner ?? (object) DBNull.Value);
                        var pLocation = SqlServerHelper.NewParameter("@Location", SqlDbType.NVarChar,
                            location ?? (object) DBNull.Value);

                        // currentUser stays null unless userSpecific is set, so @ViewerUserId is
                        // then sent as DBNull.
                        User currentUser=null;
                        int? productId = null;
                        if (userSpecific)
                        {
                            currentUser = WebHelper.GetUserFromContext().User; 
                            var cwfProduct = WebHelper.GetCWFProduct();
                            productId = cwfProduct.Id;
                            // Admins and guests of the CWF product are treated like no viewer, so
                            // their @ViewerUserId is DBNull just as for a non-user-specific call.
                            if(currentUser.isAdminForCWF(cwfProduct)|| currentUser.isGuestForCWF(cwfProduct))
                                currentUser=null;
                        }
                        // Carries the viewer's id only for a user-specific call by someone who is
                        // neither admin nor guest of the CWF product.
                        var pViewerUserId = SqlServerHelper.NewParameter("@ViewerUserId", SqlDbType.Int,currentUser!=null? (object) currentUser.Id :DBNull.Value);
                        // The CWF product id is sent as @DashboardId whenever userSpecific is set,
                        // including for admins and guests; otherwise it is DBNull.
                        var pDashboardId = SqlServerHelper.NewParameter("@DashboardId", SqlDbType.Int,
                            userSpecific? (object) productId :DBNull.Value);

                        // The procedure can return two result sets: instance rows first, possibly
                        // several per instance, then tag rows linked by InstanceID.
                        using (
                            var reader = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetInstances",pName,pOwner,pLocation,pViewerUserId,pDashboardId)
                            )
                        {
                            while (reader.Read())
                            {
                                var id = reader.GetInt32(0);
                                ProductInstance instance;
                                // The managed filter is tested only when an id has no entry yet. A
                                // rejected instance is never added, so each later row with its id
                                // is built and rejected again, and none of its product info is
                                // kept.
                                if (!instances.TryGetValue(id, out instance))
                                {
                                    instance = CreateProductInstance(reader);
                                    if (op == "or" || string.IsNullOrEmpty(managed) ||
                                        Convert.ToBoolean(managed) == instance.isRegistered)
                                    {
                                        instances.Add(id, instance);
                                        AddProductInfo(instance, reader);
                                    }
                                }
                                else
                                {
                                    // Later rows for a kept instance only add product info; their
                                    // other instance columns are not read again.
                                    AddProductInfo(instance, reader);
                                }
                            }
                            
                            // Tags are loaded only when a second result set exists; otherwise
                            // instances keep whatever Tags value CreateProductInstance gave them.
                            if (reader.NextResult())
                            {
                                while (reader.Read())
                                {
                                    var insID = reader.ReadColumn<Int32>("InstanceID");
                                    ProductInstance instance;
                                    // Tag rows for instances that were filtered out, or never
                                    // returned, find no dictionary entry and are skipped.
                                    if (instances.TryGetValue(insID, out instance))
                                    {
                                        // The Tags collection is created on the first tag that
                                        // arrives for an instance, so an instance with no tag rows
                                        // keeps the Tags value set when it was created.
                                        if (instance.Tags == null)
                                            instance.Tags = new Tags();
                                        var tag = CreateTag(reader);
                                        // Rows for which CreateTag returns null are dropped.
                                        if (tag != null)
                                            instance.Tags.Add(tag);
                                    }
                                }
                            }
                        }
                    }

                    return new ProductInstances(instances.Values);
                }
                catch (Exception ex)
                {
                    LogX.Error("Error getting instances.", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Uses the same row folding as GetProductInstances but sends no parameters. It applies no
        /// managed filter and reads no tag result set, so the instances carry only the product info
        /// from the rows.
        /// </summary>
        internal static ProductInstances GetIntancesHavingDatabase()
        {
            using (LogX.InfoCall("GetIntancesHavingDatabase()"))
            {
                try
                {
                    using (var connection = RepositoryManager.OpenConnection())
                    {
                        var instances = new Dictionary<int, ProductInstance>();

                        using (
                            var reader = SqlServerHelper.ExecuteStoredProcedureQueryR(connection,
                                "Common.p_GetInstancesHavingDatabase"))
                        {
                            while (reader.Read())
                            {
                                // Column 0 holds the instance id, as in GetProductInstances.
                                var id = reader.GetInt32(0);
                                ProductInstance instance;
                                if (!instances.TryGetValue(id, out instance))
                                {
                                    instance = CreateProductInstance(reader);
                                    instances.Add(id, instance);
                                    AddProductInfo(instance, reader);
                                }
                                else
                                {
                                    AddProductInfo(instance, reader);
                                }
                            }
                        }

                        // The collection is built before the using block ends, so the connection
                        // is disposed only after the values have been captured.
                        return new ProductInstances(instances.Values);
                    }
                }
                catch (Exception ex)
                {
                    LogX.Error("Error getting product instances having database ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Calls Common.p_CreateInstance and reports through action the string in the second column
        /// of the first returned row. When no row comes back, action is "None" and the result is
        /// null. instance.Name must not be null, because it is uppercased before it is sent. A
        /// productId of -1 (the default) or 0 is sent as DBNull.
        /// </summary>
        internal static Instance CreateInstance(CreateInstance instance, out string action, int productId = -1)
        {
            using (LogX.InfoCall("CreateInstance"))
            {
                try
                {
                    using (var connection = RepositoryManager.OpenConnection())
                    {
                        // The sentinels mark a call that returned no row: retId -1 leads to a null
                        // result, and retAction "None" becomes the reported action.
                        var retId = -1;
                        var retAction = "None";

                        var name = SqlServerHelper.NewParameter("@Name", SqlDbType.NVarChar,
                            instance.Name.ToUpper());
                        var firstseen = SqlServerHelper.NewParameter("@FirstSeen", SqlDbType.DateTime,
                            instance.UtcFirstSeen ?? (object) DBNull.Value);
                        // UtcLastSeen goes through the ParseDateTime extension; a null result is
                        // sent as DBNull.
                        var lastSeen = SqlServerHelper.NewParameter("@LastSeen", SqlDbType.DateTime,
                            instance.UtcLastSeen.ParseDateTime() ?? (object) DBNull.Value);
                        var version = SqlServerHelper.NewParameter("@Version", SqlDbType.NVarChar,
                            instance.Version ?? (object) DBNull.Value);
                        var edition = SqlServerHelper.NewParameter("@Edition", SqlDbType.NVarChar,
                            instance.Edition ?? (object) DBNull.Value);
                        var owner = SqlServerHelper.NewParameter("@Owner", SqlDbType.NVarChar,
                            instance.Owner ?? (object) DBNull.Value);
                        var location = SqlServerHelper.NewParameter("@Location", SqlDbType.NVarChar,
                            instance.Location ?? (object) DBNull.Value);
                        var comments = SqlServerHelper.NewParameter("@Comments", SqlDbType.NVarChar,
                            instance.Comments ?? (object) DBNull.Value);
                        // For example, productId 5 is sent as 5, while 0 and -1 both mean no
                        // product and become DBNull.
                        var inPID = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int,
                            productId == -1 || productId == 0 ? DBNull.Value : (object) productId);
                        // The Status value is sent as its underlying integer.
                        var status = SqlServerHelper.NewParameter("@Status", SqlDbType.Int,
                            (int) instance.Status);

                        using (
                            var reader = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_CreateInstance", 
                                name ,firstseen ,lastSeen ,version ,edition ,owner ,location ,comments ,inPID ,status))
                        {
                            // Only the first row is read; column 0 is the instance id and column 1
                            // is the action text.
                            if (reader.Read())
                            {
                                retId = reader.GetInt32(0);
                                retAction = reader.GetString(1);
                            }
                        }

                        action = retAction;
                        // The full instance is loaded by a separate GetInstance call after the
                        // reader is closed, rather than built from the creation row.
                        return retId == -1 ? null : GetInstance(retId);
                    }
                }
                catch (Exception ex)
                {
                    LogX.Error("Error creating instance ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs Common.p_DeleteInstance for the given id and does not read the returned reader; any
        /// failure is logged and thrown again.
        /// </summary>
        internal static void DeleteInstance(int instanceid)
        {
            using (LogX.InfoCall("Delete Instance"))
            {
                try
                {
                    using (var connection = RepositoryManager.OpenConnection())
                    {
                        var instanceIDParam = SqlServerHelper.NewParameter("@InstanceID", SqlDbType.Int, instanceid);

                        SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_DeleteInstance",
                            instanceIDParam);

                    }
                }
                catch (Exception ex)
                {
                    LogX.Error("Error deleting product ", ex);
                    throw ex;
                }
            }
        }

        #endregion

        #region Users

        /// <summary>
        /// Builds the full user list from Common.p_GetUsers, where each row pairs a user with one
        /// permission and UserID names the user.
        /// </summary>
        internal static Users GetUsers()
        {
            using (LogX.InfoCall("GetUsers"))
            {
                try
                {
                    var users = new Dictionary<int, User>();
                    using (var connection = RepositoryManager.OpenConnection())
                    {
                        using (
                            var reader = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetUsers")
                            )
                        {
                            while (reader.Read())
                            {
                                // The id is read by column name here, while instance ids are read
                                // from column 0.
                                var id = reader.ReadColumn<Int32>("UserID");
                                User user;
                                if (!users.TryGetValue(id, out user))
                                {
                                    user = CreateUserObject(reader);
                                    // A row whose user object cannot be built is skipped without a
                                    // log entry. Since nothing is stored for that id, the next row
                                    // with the same id tries CreateUserObject again.
                                    if (user == null) continue;

                                    users.Add(id, user);
                                    AddUserPermission(user, reader);
                                }
                                else
                                {
                                    // Later rows for a stored user only add their permission.
                                    AddUserPermission(user, reader);
                                }
                            }
                        }
                    }

                    return new Users(users.Values);
                }
                catch (Exception ex)
                {
                    LogX.Error("Error getting list of users: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Looks up one user by account through Common.p_GetUserForName and sends the account
        /// string unchanged. Returns null when no rows come back.
        /// </summary>
        internal static User GetUser(string account)
        {
            using (LogX.InfoCall("GetUser(userName)"))
            {
                try
                {
                    using (var connection = RepositoryManager.OpenConnection())
                    {
                        var pAccount = SqlServerHelper.NewParameter("@Account", SqlDbType.NVarChar, account);

                        using (
                            var reader = SqlServerHelper.ExecuteStoredProcedureQueryR(connection,
                                "Common.p_GetUserForName", pAccount))
                        {
                            User retUser = null;
                            // Every row must belong to the same user, with one row per permission.
                            while (reader.Read())
                            {
                                var id = reader.ReadColumn<Int32>("UserID");
                                // A row with a different UserID means the lookup matched more than
                                // one user. The exception raised here is caught below, logged with
                                // the account, and rethrown.
                                if (retUser != null && id != retUser.Id)
                                {
                                    throw new Exception("Error in Get User for given ID");
                                }

                                if (retUser == null)
                                {
                                    // The first row supplies the user fields as well as its
                                    // permission; later rows add only their permission.
                                    retUser = CreateUserObject(reader);
                                    AddUserPermission(retUser, reader);
                                }
                                else
                                {
                                    AddUserPermission(retUser, reader);
                                }
                            }

                            return retUser;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error getting user {0}: {1}", account, ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Same single-user folding as GetUser(string), but it looks up by numeric id through
        /// Common.p_GetUser. Returns null when the id has no rows, and throws if rows for more than
        /// one UserID come back.
        /// </summary>
        internal static User GetUser(int userId)
        {
            using (LogX.InfoCall("GetUser(UserID)"))
            {
                try
                {
                    using (var connection = RepositoryManager.OpenConnection())
                    {
                        var pUserId = SqlServerHelper.NewParameter("@UserID", SqlDbType.Int, userId);

                        using (
                            var reader = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetUser",
                                pUserId))
                        {
                            User retUser = null;
                            while (reader.Read())
                            {
                                var id = reader.ReadColumn<Int32>("UserID");
                                if (retUser != null && id != retUser.Id)
                                {
                                    // The exception is logged with the requested id and rethrown
                                    // by the catch block below.
                                    throw new Exception("Error in Get User for given ID");
                                }

                                if (retUser == null)
                                {
                                    retUser = CreateUserObject(reader);
                                    AddUserPermission(retUser, reader);
                                }
                                else
                                {
                                    AddUserPermission(retUser, reader);
                                }
                            }

                            return retUser;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error getting user for id {0}: {1}", userId, ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Lists the users of one group with the same per-row folding as GetUsers. Rows whose user
        /// object cannot be built are skipped without a log entry.
        /// </summary>
        internal static Users GetUsersForGroup(int groupId)
        {
            using (LogX.InfoCall("GetUsersForGroup"))
            {
                try
                {
                    var users = new Dictionary<int, User>();
                    using (var connection = RepositoryManager.OpenConnection())
                    {

                        var pgroupID = SqlServerHelper.NewParameter("@GroupID", SqlDbType.Int, groupId);

                        using (
                            var reader = SqlServerHelper.ExecuteStoredProcedureQueryR(connection,
                                "Common.p_GetUsersForGroup", pgroupID))
                        {
                            while (reader.Read())
                            {
                                var id = reader.ReadColumn<Int32>("UserID");
                                User user;
                                if (!users.TryGetValue(id, out user))
                                {
                                    user = CreateUserObject(reader);
                                    if (user == null) continue;

                                    users.Add(id, user);
                                    AddUserPermission(user, reader);
                                }
                                else
                                {
                                    AddUserPermission(user, reader);
                                }
                            }
                        }
                    }

                    return new Users(users.Values);
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error getting list of users for group: {0} with Exception : {1} ", groupId, ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates a user through Common.p_CreateUser and returns the user built from the first
        /// returned row, or null if the procedure returns none. The returned object has no
        /// permissions attached, because AddUserPermission is not called. value.Account must not be
        /// null, because it is lowercased before it is sent.
        /// </summary>
        internal static User CreateUser(CreateUser value)
        {
            using (LogX.InfoCall("CreateUser"))
            {
                try
                {
                    User newUser = null;
                    using (var connection = RepositoryManager.OpenConnection())
                    {
                        // UserType is sent as given; only SID and DisplayName are mapped to DBNull
                        // when null.
                        var pType = SqlServerHelper.NewParameter("@Type", SqlDbType.NVarChar, value.UserType);
                        var pAccount = SqlServerHelper.NewParameter("@Account", SqlDbType.NVarChar, value.Account.ToLower());
                        var pSid = SqlServerHelper.NewParameter("@SID", SqlDbType.NVarChar, value.SID ?? (object) DBNull.Value);
                        var pDisplayName = SqlServerHelper.NewParameter("@DisplayName", SqlDbType.NVarChar,
                            value.DisplayName ?? (object) DBNull.Value);

                        using (
                            var reader = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_CreateUser",
                                pAccount, pType, pSid, pDisplayName))
                        {
                            if (reader.Read())
                            {
                                // Only the first row is used to build the new user.
                                newUser = CreateUserObject(reader);
                            }
                        }
                    }
                    
                    return newUser;
                }
                catch (Exception ex)
                {
                    // The exception fills the {0} slot of the message.
                    LogX.ErrorFormat("Error creating user {0}", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs Common.p_DeleteUser and returns the count that ExecuteNonQueryStoredProc reports
        /// for the call. The same count is logged as the number of local objects removed.
        /// </summary>
        internal static int DeleteUser(int userId)
        {
            using (LogX.InfoCall("DeleteUser"))
            {
                try
                {
                    using (var connection = RepositoryManager.OpenConnection())
                    {
                        var pUserId = SqlServerHelper.NewParameter("@UserID", SqlDbType.Int, userId);
                        var deletedCount = SqlServerHelper.ExecuteNonQueryStoredProc(connection, "Common.p_DeleteUser", pUserId);

                        LogX.InfoFormat("Locally deleted {0} objects associated with user", deletedCount);
                        return deletedCount;
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error deleting user {0}: {1}", userId, ex);
                    throw;
                }
            }
        }

        internal static void DeleteUsers(IEnumerable<int> users)
        {
            using (LogX.InfoCall("DeleteUsers"))
            {
                try
                {
                    using (var connection = RepositoryManager.OpenConnection())
                    {
                        var xmlList = new StringBuilder("<Users>");
                        foreach (var i in users)
                        {
                            xmlList.Append("<ID>");
                            xmlList.Append(i);
                            xmlList.Append("</ID>");
                        }
                        xmlList.Append("</Users>");

                        // The XML travels as an NVarChar string; the procedure is expected to
                        // parse it.
                        var pUsers = SqlServerHelper.NewParameter("@UsersXML", SqlDbType.NVarChar, xmlList.ToString());

                        SqlServerHelper.ExecuteNonQueryStoredProc(connection, "Common.p_DeleteUsers", pUsers);
                    }
                }
                catch (Exception ex)
                {
                    LogX.Error("Error deleting users", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends every field to Common.p_UpdateUser in one call, so the caller must pass current
        /// values even for fields that are not changing. A null sid is sent as DBNull; account and
        /// displayName are passed as given.
        /// </summary>
        internal static void UpdateUser(int userId, string account, bool enabled, string sid, string displayName)
        {
            using (LogX.InfoCall("UpdateUser"))
            {
                try
                {
                    using (var connection = RepositoryManager.OpenConnection())
                    {
                        var pUserId = SqlServerHelper.NewParameter("@UserID", SqlDbType.Int, userId);
                        var pAccount = SqlServerHelper.NewParameter("@Account", SqlDbType.NVarChar, account);
                        // The enabled flag is sent as a SQL bit.
                        var pEnabled = SqlServerHelper.NewParameter("@IsEnabled", SqlDbType.Bit, enabled);
                        var pSid = SqlServerHelper.NewParameter("@SID", SqlDbType.NVarChar, sid ?? (object) DBNull.Value);
                        var pDisplayName = SqlServerHelper.NewParameter("@DisplayName", SqlDbType.NVarChar, displayName);

                        SqlServerHelper.ExecuteNonQueryStoredProc(connection, "Common.p_UpdateUser", pUserId, pAccount,
                            pEnabled, pSid, pDisplayName);
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error updating user {0}: {1}", userId, ex);
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Sends one XML document of role, product and group triples to
        /// Common.p_CreateUserWithGroupPermissions for the given user; only user.Id is used from
        /// the user object. For example, one permission with role 2, product 4 and group 9 becomes
        /// "&lt;Permissions&gt;&lt;Permission&gt;&lt;RoleID&gt;2&lt;/RoleID&gt;&lt;ProductID&gt;4&lt;/ProductID&gt;&lt;GroupID&gt;9&lt;/GroupID&gt;&lt;/Permission&gt;&lt;/Permissions&gt;".
        /// An empty list sends "&lt;Permissions&gt;&lt;/Permissions&gt;".
        /// </summary>
        internal static void AddGroupPermissionsToUser(User user, List<GroupPermissions> newPermissions)
        {
            using (LogX.InfoCall("Creating User for group and updating the permissions"))
            {
                try
                {
                    // The XML is built in full before any connection is opened, so a failure while
                    // reading the permission items happens before the database is touched.
                    var xmlPermissions = new StringBuilder();
                    xmlPermissions.Append("<Permissions>");
                    foreach (var item in newPermissions)
                    {
                        xmlPermissions.Append("<Permission>");
                        // Each value is inserted with AppendFormat and its default string form,
                        // without XML escaping.
                        xmlPermissions.AppendFormat("<RoleID>{0}</RoleID>", item.userPermission.RoleID);
                        xmlPermissions.AppendFormat("<ProductID>{0}</ProductID>", item.userPermission.ProductID);
                        xmlPermissions.AppendFormat("<GroupID>{0}</GroupID>", item.groupId);
                        xmlPermissions.Append("</Permission>");
                    }
                    xmlPermissions.Append("</Permissions>");

                    using (var conn = RepositoryManager.OpenConnection())
                    {
                        var pUserId = SqlServerHelper.NewParameter("@UserID", SqlDbType.Int,
                            user.Id);
                        var pPermissionsXml = SqlServerHelper.NewParameter("@PermissionsXML", SqlDbType.NVarChar,
                            xmlPermissions.ToString());

                        // The returned reader is not read; only the procedure's side effects
                        // matter here.
                        SqlServerHelper.ExecuteStoredProcedureQueryR(conn, "Common.p_CreateUserWithGroupPermissions",
                            pUserId, pPermissionsXml);
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error creating user with group permissions {0}", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs Common.p_ClearPermissionsForUsersOfGroup for one group. Unlike most methods in this
        /// class, it opens no LogX.InfoCall scope, but it still logs and rethrows any failure.
        /// </summary>
        internal static void ClearPermissionsForUsersOfGroup(int groupId)
        {
            try
            {
                using (var connection = RepositoryManager.OpenConnection())
                {
                    // groupId is the integer group id and is sent as @GroupID.
                    var pGroupId = SqlServerHelper.NewParameter("@GroupID", SqlDbType.Int, groupId);


                    // Remove all Product Permissions for the users of the group
                    SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_ClearPermissionsForUsersOfGroup",
                        pGroupId);
                }
            }
            catch (Exception ex)
            {
                // The exception fills the {0} slot of the message.
                LogX.ErrorFormat("Error in Clear Permissions For Group: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Runs Common.p_UpdateUserFromGroupAccount for the user id and returns the user built from
        /// the first returned row, or null when there is none. No permissions are attached to the
        /// result, and there is no LogX.InfoCall scope.
        /// </summary>
        internal static User UpdateUserFromGroupAccount(int uid)
        {
            try
            {
                using (var connection = RepositoryManager.OpenConnection())
                {
                    User retUser = null;
                    var id = SqlServerHelper.NewParameter("@UserID", SqlDbType.Int, uid);

                    using (
                        var reader = SqlServerHelper.ExecuteStoredProcedureQueryR(connection,
                            "Common.p_UpdateUserFromGroupAccount", id))
                    {
                        if (reader.Read())
                        {
                            retUser = CreateUserObject(reader);
                        }
                    }
                    return retUser;
                }
            }
            catch (Exception ex)
            {
                LogX.ErrorFormat("Error in updating user from group account: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Lists groups as User objects inside a Users collection, read from Common.p_GetCWFGroups
        /// and keyed by the UserID column, with the same per-row folding as GetUsers.
        /// </summary>
        internal static Users GetCWFGroups()
        {
            using (LogX.InfoCall("GetCWFGroups"))
            {
                try
                {
                    var users = new Dictionary<int, User>();
                    using (var connection = RepositoryManager.OpenConnection())
                    {
                        using (
                            var reader = SqlServerHelper.ExecuteStoredProcedureQueryR(connection,
                                "Common.p_GetCWFGroups")
                            )
                        {
                            while (reader.Read())
                            {
                                var id = reader.ReadColumn<Int32>("UserID");
                                User user;
                                if (!users.TryGetValue(id, out user))
                                {
                                    // Unlike GetUsers and GetUsersForGroup, a row whose object
                                    // cannot be built is logged as a warning rather than skipped
                                    // silently. Later rows with the same id try again and warn
                                    // again.
                                    user = CreateUserObject(reader);
                                    if (user != null)
                                    {
                                        users.Add(id, user);
                                        AddUserPermission(user, reader);
                                    }
                                    else
                                    {
                                        LogX.WarnFormat(
                                            "Unable to create a user object for user with user id {0}",
                                            id);
                                    }
                                }
                                else
                                {
                                    // Later rows for a stored group only add their permission.
                                    AddUserPermission(user, reader);
                                }
                            }
                        }
                    }

                    return new Users(users.Values);
                }
                catch (Exception ex)
                {
                    LogX.Error("Error getting list of groups.", ex);
                    throw;
                }
            }
        }

        #endregion
    }
}
