/*
 * Reads and writes roles, permissions and product records through SQL Server stored procedures in
 * the Common schema, as part of the static RepositoryHelper. Each call opens a fresh connection
 * from RepositoryManager and builds typed parameters with SqlServerHelper. It runs its procedure
 * once, or once per input item, maps result rows by column position or name, and disposes the
 * reader and connection through using blocks. Failures are logged through LogX with the exception
 * and rethrown with throw;, so callers still see the original error and stack trace. No state is
 * shared between calls; CreateProduct alone chains into another method, reloading the new product
 * through GetProduct(int) with the id the procedure hands back.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

using PluginCommon;

using Melretro.CoreServices.Common.Extensions;
using Melretro.CoreServices.Repository;
using Melretro.CoreServices.Repository.Helpers;

namespace Melretro.CoreServices.Helpers
{
   internal static partial class RepositoryHelper
   {
      /// <summary>
      /// Builds the users for the given product and for the product WebHelper.GetCWFProduct
      /// returns, with each user appearing once however many rows the procedure returns for them.
      /// Rows are grouped by UserID: the first row for an id creates the User, and every row, that
      /// first one included, adds its permission to it. Example: rows for UserID 7, 7 and 9 give
      /// two users, with user 7 receiving two permission additions.
      /// </summary>
      internal static Users GetCWFandProductAdministratorsForProduct(int productId)
      {
          try
         {
             //Dictionary used to avoid duplicates
             Dictionary<int, User> users = new Dictionary<int, User>();
             using (var connection = RepositoryManager.OpenConnection())
             {
                 var productIdParameter = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productId);
                 // The id of the product from WebHelper.GetCWFProduct goes in as @DashboardID next
                 // to the requested product id; if that call returns null, reading cwf.Id throws
                 // and the catch below logs and rethrows.
                 Product cwf = WebHelper.GetCWFProduct();
                 var dashboardId = SqlServerHelper.NewParameter("@DashboardID", SqlDbType.Int, cwf.Id);
                 using (var reader = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetCWFandProductAdministratorsForProduct", productIdParameter,dashboardId))
                 {
                     
                     while (reader.Read())
                     {
                         User user;
                         // UserID is read by column name, so this lookup does not depend on the
                         // column order of the result set.
                         int userId = reader.ReadColumn<int>("UserID");
                         if (!users.TryGetValue(userId, out user))
                         {
                             // CreateUserObject maps the current row, and its result is stored
                             // only when it is non-null.
                             user = CreateUserObject(reader);

                             // A null user is not added, so that row's permission is dropped, and
                             // a later row with the same UserID will call CreateUserObject again
                             // because the id is still absent from the dictionary.
                             if (user != null)
                             {
                                 users.Add(userId, user);
                                 AddUserPermission(user, reader);
                             }
                         }
                         else
                         {
                             // Repeat rows for a stored user only add their permission; the user's
                             // other columns are not read again from this row.
                             AddUserPermission(user, reader);
                         }
                     }
                 }   
             }
             // Users is built from the dictionary values after the reader and connection are
             // closed; with no rows it holds no users.
             return new Users(users.Values);
         }
          catch (Exception ex)
         {
            // The product id goes into the log next to the exception, then throw; passes the same
            // exception on.
            LogX.ErrorFormat("Error obtaining all the CWF and product Administrators for product{0}. {1}", productId, ex);
            throw;
         }
      }

      internal static Roles GetRoles()
      {
         // The LogX.InfoCall scope wraps the whole try block, so the error log and rethrow happen
         // inside the logged call.
         using (LogX.InfoCall("Get All Roles"))
         {
             try
             {
                 var roles = new Roles();
                 //Get all the roles that exist
                 using (var connection = RepositoryManager.OpenConnection())
                 using (var reader = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetRoles"))
                     while (reader.Read())
                     {
                         var role = new Role();
                         // Columns are read by position: 0 is the role id, 1 the name, 2 the
                         // product id, so the procedure's column order must keep that shape; a
                         // NULL in any of them makes the typed getter throw.
                         role.RoleID = reader.GetInt32(0);
                         role.RoleName = reader.GetString(1);
                         role.ProductID = reader.GetInt32(2);
                         roles.Add(role);
                     }
                 // Returned after both using statements have disposed the reader and the
                 // connection.
                 return roles;
             }
             catch (Exception ex)
             {
                 LogX.ErrorFormat("Error getting roles {0}", ex);
                 throw;
             }

         }
      }

      internal static Roles GetRoles(int productId)
      {
          using (LogX.InfoCall("Get Roles for productId :" + productId))
          {
              try
              {
                  var roles = new Roles();
                  //Get the roles that exist for the product
                  using (var connection = RepositoryManager.OpenConnection())
                  {
                      var productID = SqlServerHelper.NewParameter("@productID", SqlDbType.Int, productId);
                      using (var getRoles = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetRoles", productID))
                          while (getRoles.Read())
                          {
                              var role = new Role();
                              // Same positional mapping as the parameterless overload; both need
                              // to change together if the result set changes.
                              role.RoleID = getRoles.GetInt32(0);
                              role.RoleName = getRoles.GetString(1);
                              role.ProductID = getRoles.GetInt32(2);
                              roles.Add(role);
                          }
                  }
                  return roles;
              }
              catch (Exception ex)
              {
                  LogX.ErrorFormat("Error getting roles {0}", ex);
                  throw;
              }

          }
      }

      /// <summary>
      /// Registers each role name in createRole for one product, calling Common.p_RegisterRoles
      /// once per role on a single shared connection and collecting every row those calls return.
      /// Only the name of each input role is sent; its RoleID and ProductID are not used. An empty
      /// createRole returns an empty Roles without running the procedure.
      /// </summary>
      internal static Roles CreateRole(Roles createRole,int productId)
      {
          using (LogX.InfoCall("Create Roles"))
          {
              try
              {
                  var roles = new Roles();

                  using (var connection = RepositoryManager.OpenConnection())
                  {
                      //for each role passed for this product
                      foreach (var crole in createRole)
                      {

                          // A fresh parameter pair is built on each pass, holding the same product
                          // id and the current role's name.
                          var productID = SqlServerHelper.NewParameter("@productID", SqlDbType.Int, productId);
                          var roleName = SqlServerHelper.NewParameter("@roleName", SqlDbType.VarChar, crole.RoleName);
                          using (var createRolesResult = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_RegisterRoles", productID, roleName))
                              while (createRolesResult.Read())
                              {
                                  // Result rows give only the id (column 0) and the name (column
                                  // 1), so ProductID keeps its default on the returned roles.
                                  // Example: two names, each answered with one row, return two
                                  // roles in input order.
                                  var role = new Role();
                                  role.RoleID = createRolesResult.GetInt32(0);
                                  role.RoleName = createRolesResult.GetString(1);
                                  roles.Add(role);
                              }
                      }
                      // If any call fails, the exception leaves the loop and the roles read from
                      // earlier calls are not returned.
                      return roles;
                  }
              }
              catch (Exception ex)
              {
                  LogX.ErrorFormat("Error creating roles {0}", ex);
                  throw;
              }
          }
      }

      //Clears All Permissions for the user concerned
      internal static void ClearPermissionsForUser(int userid)
      {
         // Runs Common.p_ClearPermissionsForUser for the given user id.
         try
         {
             using (var connection = RepositoryManager.OpenConnection())
             {
                 var UserID = SqlServerHelper.NewParameter("@UserID", SqlDbType.Int, userid);
                 // The reader is read to its end and each row discarded; only the procedure's
                 // effect matters here.
                 using (var clearPermissionsResult = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_ClearPermissionsForUser", UserID))
                     while (clearPermissionsResult.Read()) ;
             }
         }
         catch (Exception ex)
         {
            // The log line does not include the user id; the exception is rethrown unchanged.
            LogX.ErrorFormat("Error in Clear Permissions For User: {0}", ex);
            throw;
         }
      }

      //Clears the permissions for the product concerned
      internal static void ClearPermissionsForProduct(int productid)
      {
            // The log scope records the product id; the rows the procedure returns are drained and
            // ignored, as in ClearPermissionsForUser.
            using(LogX.InfoCall("Clearing all user permissions for product : " + productid))
            {
                try
                {
                    using (var connection = RepositoryManager.OpenConnection())
                    {
                        var productID = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productid);

                        using (var clearPermissionsResult = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_ClearPermissionsForProduct", productID))
                            while (clearPermissionsResult.Read()) ;
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error in Clear Permissions For Product: {0}", ex);
                    throw;
                }
            }
      }

      //Assigns permission for the product concerned
      internal static void AssignPermission(Permission permission)
      {
            // The debug message is built from the permission's RoleID, ProductID and UserID before
            // the try block, so a null permission throws here and bypasses the catch and its error
            // log.
            using (LogX.DebugCall("Assigning permission role " + permission.RoleID + " in product " +
                                  permission.ProductID + " for user " + permission.UserID))
            {
                try
                {
                    using (var connection = RepositoryManager.OpenConnection())
                    {
                        var productID = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int,
                                                                     permission.ProductID);
                        var UserID = SqlServerHelper.NewParameter("@UserID", SqlDbType.Int, permission.UserID);
                        var RoleID = SqlServerHelper.NewParameter("@RoleID", SqlDbType.Int, permission.RoleID);

                        // The values go to Common.p_CreatePermission in the order user, product,
                        // role; the returned rows are drained and discarded.
                        using (
                            SqlDataReader assignResult =
                                SqlServerHelper.ExecuteStoredProcedureQueryR
                                (connection, "Common.p_CreatePermission", UserID, productID
                                , RoleID))
                            while (assignResult.Read()) ;
                    }
                }
                catch (Exception ex)
                {
                    LogX.ErrorFormat("Error in Assigning Permissions: {0}", ex);
                    throw;
                }
            }
      }

      //Updates the permission for the product concerned
      internal static void UpdatePermission(Permission permission, int permission_id)
      {
         try
         {
             using (var connection = RepositoryManager.OpenConnection())
             {
                 // The permission row is picked by permission_id, while user, product and role
                 // come from the permission object and are sent alongside it.
                 var permissionID = SqlServerHelper.NewParameter("@PermissionID", SqlDbType.Int, permission_id);
                 var productID = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, permission.ProductID);
                 var UserID = SqlServerHelper.NewParameter("@UserID", SqlDbType.Int, permission.UserID);
                 var RoleID = SqlServerHelper.NewParameter("@RoleID", SqlDbType.Int, permission.RoleID);

                 // Rows from Common.p_UpdatePermission are read to the end and ignored.
                 using (
                     SqlDataReader updateResult =
                         SqlServerHelper.ExecuteStoredProcedureQueryR
                         (connection, "Common.p_UpdatePermission", permissionID, UserID, productID
                         , RoleID))
                     while (updateResult.Read()) ;
             }

         }
         catch (Exception ex)
         {
            LogX.ErrorFormat("Error in Assigning Permissions: {0}", ex);
            throw;
         }
      }

      //Revokes the permission
      internal static void RevokePermission(int permission_id)
      {
         try
         {
             using (var connection = RepositoryManager.OpenConnection())
             {
                 var permissionID = SqlServerHelper.NewParameter("@PermissionID", SqlDbType.Int, permission_id);
                 // Unlike the assign and update methods, this uses ExecuteNonQueryStoredProc, so
                 // no reader is opened and no result is kept.
                 SqlServerHelper.ExecuteNonQueryStoredProc(connection, "Common.p_DeletePermission", permissionID);
             }
         }
         catch (Exception ex)
         {
            LogX.ErrorFormat("Error in Assigning Permissions: {0}", ex);
            throw;
         }
      }

      //Assign Instance Permissions
      internal static void AssignInstancePermission(int productId, int permissionId, int instanceId, string action)
      {
            try
            {
                using (var connection = RepositoryManager.OpenConnection())
                {
                    // The four values go to Common.p_AssignPermissionToInstance in the order
                    // permission, product, instance, action.
                    var prermissionid = SqlServerHelper.NewParameter("@PermissionID", SqlDbType.Int, permissionId);
                    var productid = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productId);
                    var instanceid = SqlServerHelper.NewParameter("@InstanceID", SqlDbType.Int, instanceId);
                    var Action = SqlServerHelper.NewParameter("@action", SqlDbType.NVarChar, action);

                    // The reader is drained and its rows ignored; only the procedure's effect is
                    // wanted.
                    using (SqlDataReader updateResult = SqlServerHelper.ExecuteStoredProcedureQueryR
                        (connection, "Common.p_AssignPermissionToInstance", prermissionid, productid
                        , instanceid, Action)) while (updateResult.Read()) ;
                }
            }
            catch (Exception ex)
            {
                LogX.ErrorFormat("Error in Assigning Permission to Instance: {0}", ex);
                throw;
            }
      }

      #region Products Methods

      //Get Products by applying filters
      internal static Products GetProducts(bool loadableOnly = true, string shortname = null, string name = null)
      {
          // Lists products matching the optional short name and name filters, leaving out
          // unloadable ones unless loadableOnly is false.
          using (LogX.InfoCall("Get Products"))
          {
              try
              {
                  var products = new Products();
                  using (var connection = RepositoryManager.OpenConnection())
                  {
                      // A null filter is sent as DBNull rather than omitted, so the procedure
                      // receives SQL NULL for that argument.
                      var shortNameParameter = SqlServerHelper.NewParameter("@ShortName", SqlDbType.VarChar, shortname ?? (object)DBNull.Value);
                      var nameParameter = SqlServerHelper.NewParameter("@Name", SqlDbType.VarChar, name ?? (object)DBNull.Value);
                      using (var getProducts = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetProducts", shortNameParameter, nameParameter))
                          while (getProducts.Read())
                          {
                              var product = CreateProduct(getProducts);
                              // Loadability is filtered here, after CreateProduct maps each row,
                              // not in the procedure. Example: with the defaults, a product whose
                              // IsLoadable is false is read and mapped but skipped;
                              // GetProducts(false) returns it.
                              if (loadableOnly && !product.IsLoadable) continue;
                              products.Add(product);
                          }
                  }
                  return products;
              }
              catch (Exception ex)
              {
                  // LogX.Error takes the exception as a separate argument here rather than through
                  // a format string.
                  LogX.Error("Error getting application list: ", ex);
                  throw;
              }
          }
      }

      /// <summary>
      /// Returns the product with that id, or null when the procedure returns no row; only the
      /// first row is mapped.
      /// </summary>
      internal static Product GetProduct(int productId)
      {
          using (LogX.InfoCall("GetProduct(id)"))
              try
              {
                  using (var connection = RepositoryManager.OpenConnection())
                  {
                      // Declared before the reader so it stays null when Read() returns false.
                      Product product = null;
                      var productIdParameter = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productId);
                      using (var getProduct = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetProductById", productIdParameter))
                          if (getProduct.Read())
                              product = CreateProduct(getProduct);

                      return product;
                  }
              }
              catch (Exception ex)
              {
                  LogX.ErrorFormat("Error getting product {0}: {1}", productId, ex);
                  throw;
              }
      }

      /// <summary>
      /// Asks Common.p_GetCountOfProductsByNameAndVersion for a count and returns the first column
      /// of its first row, or 0 when no row comes back.
      /// </summary>
      internal static int GetCountOfProductsByNameAndVersion(string name, string version)
      {
          using (LogX.InfoCall("GetCountOfProduct(product name, version)"))
              try
              {
                  using (var connection = RepositoryManager.OpenConnection())
                  {
                      var productNameParameter = SqlServerHelper.NewParameter("@Name", SqlDbType.VarChar, name);
                      // Only version is mapped from null to DBNull; name is passed as given.
                      var versionParameter = SqlServerHelper.NewParameter("@Version", SqlDbType.VarChar, version ?? (object)DBNull.Value);
                      
                      int count = 0;
                      using (var productCount = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetCountOfProductsByNameAndVersion", productNameParameter, versionParameter))
                      {
                          // GetInt32 throws if that column is NULL, and the catch logs and
                          // rethrows.
                          if (productCount.Read())
                              count = productCount.GetInt32(0);                          
                      }
                      return count;
                  }
              }
              catch (Exception ex)
              {
                  LogX.ErrorFormat("Error getting count of product for Name {0} and Version{1}: {2}", name, version, ex);
                  throw;
              }
      }

      internal static Product GetProduct(string name, string InstanceName)
      {
          // Passes a null version, which the full overload sends as DBNull.
          return GetProduct(name, InstanceName, null);
      }

      /// <summary>
      /// Looks a product up by name with an optional instance name and version, and returns the
      /// first returned row mapped through CreateProduct, or null if none comes back.
      /// </summary>
      internal static Product GetProduct(string name, string InstanceName, string version)
      {
          using (LogX.InfoCall("GetProduct(instance name, version)"))
              try
              {
                  using (var connection = RepositoryManager.OpenConnection())
                  {
                      Product product = null;
                      var productName = SqlServerHelper.NewParameter("@Name", SqlDbType.VarChar, name);
                      // Instance name and version become DBNull when null, while name is sent as
                      // given.
                      var productInstanceName = SqlServerHelper.NewParameter("@InstanceName", SqlDbType.VarChar, InstanceName ?? (object)DBNull.Value);
                      var productVersion = SqlServerHelper.NewParameter("@Version", SqlDbType.VarChar, version ?? (object)DBNull.Value);
                      using (var getProduct = SqlServerHelper.ExecuteStoredProcedureQueryR(connection, "Common.p_GetProductByNameAndVersion", productName, productInstanceName, productVersion))
                          if (getProduct.Read())
                              product = CreateProduct(getProduct);
                      return product;
                  }
              }
              catch (Exception ex)
              {
                  // The log message carries name and version but not the instance name.
                  LogX.ErrorFormat("Error getting product Name {0} and Version{1}: {2}", name,  version, ex);
                  throw;
              }
      }

      /// <summary>
      /// Registers a product from a CreateProduct request through Common.p_RegisterProduct, then
      /// reloads it by its new id, so the caller gets the stored record as GetProduct(int) maps it.
      /// The isLoadable flag is worked out here rather than taken from the request.
      /// </summary>
      internal static Product CreateProduct(CreateProduct product)
      {
          using (LogX.InfoCall("CreateProduct"))
          {
              try
              {
                  using (var connection = RepositoryManager.OpenConnection())
                  {
                      // Loadable unless the product is not redirectable and lacks a jar file or a
                      // web URL. Example: IsRedirectable 0, JarFile set and WebURL empty gives 0;
                      // IsRedirectable 1 with both empty gives 1; IsRedirectable 0 with both set
                      // gives 1.
                      var isLoadable = 1;
                      if (product.IsRedirectable == 0)
                      {
                          if (string.IsNullOrEmpty(product.JarFile) || string.IsNullOrEmpty(product.WebURL))
                          {
                              isLoadable = 0;
                          }
                      }
                      
                      // Only InstanceName and MinCwfVersion map null to DBNull; the other text
                      // values are passed as they are.
                      var instanceNameParameter = SqlServerHelper.NewParameter("@InstanceName", SqlDbType.NVarChar, product.InstanceName ?? (object)DBNull.Value);
                      var shortNameParameter = SqlServerHelper.NewParameter("@ShortName", SqlDbType.NVarChar, product.ShortName);
                      var nameParameter = SqlServerHelper.NewParameter("@Name", SqlDbType.NVarChar, product.Name);
                      var versionParameter = SqlServerHelper.NewParameter("@Version", SqlDbType.NVarChar, product.Version);
                      var registeringUserParameter = SqlServerHelper.NewParameter("@RegisteringUser", SqlDbType.NVarChar, product.RegisteringUser);
                      var registrationDateParameter = SqlServerHelper.NewParameter("@RegistrationDateTime", SqlDbType.DateTime, product.RegistrationDateTime);
                      var locationParameter = SqlServerHelper.NewParameter("@Location", SqlDbType.NVarChar, product.Location);
                      var connectionUserParameter = SqlServerHelper.NewParameter("@ConnectionUser", SqlDbType.NVarChar, product.ConnectionUser);
                      var statusParameter = SqlServerHelper.NewParameter("@Status", SqlDbType.NVarChar, product.Status);
                      var restURLParameter = SqlServerHelper.NewParameter("@RestURL", SqlDbType.NVarChar, product.RestURL);
                      var webURLParameter = SqlServerHelper.NewParameter("@WebURL", SqlDbType.NVarChar, product.WebURL);
                      var jarFileParameter = SqlServerHelper.NewParameter("@JarFile", SqlDbType.NVarChar, product.JarFile);
                      var descriptionParameter = SqlServerHelper.NewParameter("@Description", SqlDbType.NVarChar, product.Description);                      
                      var pageParameter = SqlServerHelper.NewParameter("@DefaultPage", SqlDbType.NVarChar, product.DefaultPage);
                      var restFileParameter = SqlServerHelper.NewParameter("@RestFile", SqlDbType.NVarChar, product.RestFile);
                      var islLoadableParameter = SqlServerHelper.NewParameter("@isLoadable", SqlDbType.Bit, isLoadable);
                      var productServicesHostParameter = SqlServerHelper.NewParameter("@ProductServicesHost", SqlDbType.NVarChar, product.ProductServicesHost);
                      var productServicesPortParameter = SqlServerHelper.NewParameter("@ProductServicesPort", SqlDbType.Int, product.ProductServicesPort);
                      // The product id starts as DBNull and becomes an output parameter before the
                      // call, so the procedure can fill it.
                      var productIdOutputParameter = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, DBNull.Value);
                      var isTaggableParameter = SqlServerHelper.NewParameter("@isTaggable", SqlDbType.Bit, product.IsTaggable);
                      var isRedirectableParameter = SqlServerHelper.NewParameter("@isRedirectable", SqlDbType.Bit, product.IsRedirectable);
                      var isWarEnabledParameter = SqlServerHelper.NewParameter("@isWarEnabled", SqlDbType.Bit, product.IsWarEnabled);
                      var warFilePathParameter = SqlServerHelper.NewParameter("@warFilePath", SqlDbType.NVarChar, product.WarFilePath);
                      var isSelfHostedParameter = SqlServerHelper.NewParameter("@isSelfHosted", SqlDbType.Bit, product.IsSelfHosted);
                      var minCWFVersionParameter = SqlServerHelper.NewParameter("@minCwfVersion", SqlDbType.NVarChar, product.MinCwfVersion??(object)DBNull.Value);
                      // The connection password goes through EncryptionHelper.QuickEncrypt before
                      // it is sent, so the procedure receives the encrypted form, not the plain
                      // text.
                      var connectionPassword = EncryptionHelper.QuickEncrypt(product.ConnectionPassword);
                      var connectionPasswordParameter = SqlServerHelper.NewParameter("@ConnectionPassword", SqlDbType.NVarChar, connectionPassword);                      
                      
                      // This must be set before execution; an input-only parameter would not carry
                      // the new id back.
                      productIdOutputParameter.Direction = ParameterDirection.Output;
                      // rowsAffected is only logged; the result returned to the caller depends on
                      // the output product id.
                      var rowsAffected = SqlServerHelper.ExecuteNonQueryStoredProc
                          (connection, "Common.p_RegisterProduct",
                           instanceNameParameter,
                           shortNameParameter,
                           nameParameter,
                           versionParameter,
                           registeringUserParameter,
                           registrationDateParameter,
                           locationParameter,
                           connectionUserParameter,
                           connectionPasswordParameter,
                           statusParameter,
                           restURLParameter,
                           webURLParameter,
                           jarFileParameter,
                           descriptionParameter,
                           pageParameter,
                           restFileParameter,
                           islLoadableParameter,
                           productServicesHostParameter,
                           productServicesPortParameter,
                           productIdOutputParameter,
                           isTaggableParameter,
                           isRedirectableParameter,
                           isWarEnabledParameter,
                           warFilePathParameter,
                           isSelfHostedParameter,
                           minCWFVersionParameter);
                      LogX.InfoFormat("Added {0} objects of Product", rowsAffected);
                      // The cast unboxes the output value, so if the procedure leaves it NULL it
                      // throws InvalidCastException, which is logged and rethrown below. The
                      // reload runs on a second connection while this one is still open.
                      return GetProduct((int) productIdOutputParameter.Value);
                  }
              }
              catch (Exception ex)
              {
                  LogX.Error("Error creating application ", ex);
                  throw;
              }
          }
      }

      internal static int DeleteProduct(int productId)
      {
         using (LogX.InfoCall("Delete Product"))
         {
             try
             {
                 using (var connection = RepositoryManager.OpenConnection())
                 {
                     var productIdParameter = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productId);
                     var instanceCount = 0;
                     var instanceCountParameter = SqlServerHelper.NewParameter("@InstanceCount", SqlDbType.Int, DBNull.Value);
                     // The output direction is set before execution so the value can be read back
                     // afterwards.
                     instanceCountParameter.Direction = ParameterDirection.Output;
                     SqlServerHelper.ExecuteNonQueryStoredProc(connection, "Common.p_DeleteProduct", productIdParameter, instanceCountParameter);
                     // Convert.ToInt32 throws if the output is still DBNull, so the procedure must
                     // set it; the initial 0 is replaced every time the call succeeds.
                     instanceCount = Convert.ToInt32(instanceCountParameter.Value);
                     return instanceCount;
                 }
             }
             catch (Exception ex)
             {
                 LogX.Error("Error deleting product ", ex);
                 throw;
             }
         }
      }

      #endregion
   }
}
