/*
 * Stores product, product-instance and alert changes through SQL Server stored procedures in the
 * Common schema, as part of the static RepositoryHelper class. Each database call opens its own
 * connection with RepositoryManager.OpenConnection, builds typed parameters with
 * SqlServerHelper.NewParameter, runs one procedure and disposes the connection when its using
 * block ends. Product update methods return a fresh copy read back with GetProduct. Read methods
 * turn each result row into an object through row mappers such as CreateProduct,
 * CreateProductInstance, AddProductInfo, CreateConnectionCredential and CreateAlert. Most methods
 * log a failure and rethrow the original exception, whereas CreateAlerts, UpdateProductAlerts,
 * UpdateAlerts and DeleteAlerts build their input as XML with BuildAlertsXML and turn database
 * failures into a CoreWebFaultException that carries an HTTP status.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Text;
using PluginCommon;
using TracerX;
using Melretro.CoreServices.Repository;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Repository.Helpers;

namespace Melretro.CoreServices.Helpers
{
    static partial class RepositoryHelper
    {

        internal static void DeleteAllProducts(int cwfId)
        {
            // The CallEnder returned by LogX.InfoCall is disposed when this using block ends, so
            // the logged call is closed both on a normal return and on an exception.
            using (CallEnder ce = LogX.InfoCall("Delete all Products except CWF"))
            {
                try
                {
                    using (var sqlConnection = RepositoryManager.OpenConnection())
                    {
                        SqlParameter pDashboard;

                        
                        pDashboard = SqlServerHelper.NewParameter("@DashboardID", SqlDbType.Int, cwfId);

                        // This runs as a non-query, so no rows are read back and the caller learns
                        // nothing about how many products were affected.
                        SqlServerHelper.ExecuteNonQueryStoredProc(sqlConnection, "Common.p_DeleteAllRegisteredProducts", pDashboard);                      
                        
                    }
                }
                catch (Exception e)
                {
                    LogX.Error("Error deleting products ", e);
                    // A bare throw hands the original exception, with its stack trace, back to the
                    // caller after it has been logged.
                    throw;
                }
            }           
        }

		/// <summary>
		/// Overwrites the stored definition of product productId with the fields of upgradeProduct
		/// through Common.p_UpgradeProduct, then returns the product as read back from the
		/// database.
		/// </summary>
		internal static PluginCommon.Product UpgradeProduct(UpgradeProduct upgradeProduct, int productId)
		{
			using (CallEnder ce = LogX.InfoCall("Update Product"))
			{
				try
				{
					using (var sqlConnection = RepositoryManager.OpenConnection())
					{
						var productIdParam = SqlServerHelper.NewParameter("@ProductId", SqlDbType.Int, productId);
						// These text fields are sent exactly as given; only the host, port,
						// taggable flag and minimum version below get NULL handling.
						var shortNameParam = SqlServerHelper.NewParameter("@ShortName", SqlDbType.VarChar, upgradeProduct.ShortName);
						var nameParam = SqlServerHelper.NewParameter("@Name", SqlDbType.VarChar, upgradeProduct.Name);
						var versionParam = SqlServerHelper.NewParameter("@Version", SqlDbType.VarChar, upgradeProduct.Version);
						var jarFileParam = SqlServerHelper.NewParameter("@JarFile", SqlDbType.VarChar, upgradeProduct.JarFile);
						var descriptionParam = SqlServerHelper.NewParameter("@Description", SqlDbType.VarChar, upgradeProduct.Description);
						var defaultPageParam = SqlServerHelper.NewParameter("@DefaultPage", SqlDbType.VarChar, upgradeProduct.DefaultPage);
						var restFileParam = SqlServerHelper.NewParameter("@RestFile", SqlDbType.VarChar, upgradeProduct.RestFile);
						var locationParam = SqlServerHelper.NewParameter("@Location", SqlDbType.VarChar, upgradeProduct.Location);
                        // A null or empty host is stored as SQL NULL rather than as an empty
                        // string.
                        var productServicesHostParam = SqlServerHelper.NewParameter("@ProductServicesHost", SqlDbType.VarChar, !string.IsNullOrEmpty(upgradeProduct.ProductServicesHost) ? upgradeProduct.ProductServicesHost : (object)DBNull.Value);						
                        // A port of 0 counts as "not supplied" and is sent as NULL, so this method
                        // cannot store a real port of 0.
                        var productServicesPortParam = SqlServerHelper.NewParameter("@ProductServicesPort", SqlDbType.Int, upgradeProduct.ProductServicesPort != 0 ? upgradeProduct.ProductServicesPort : (object)DBNull.Value);
						// IsTaggable uses -1 to mean "unset", which becomes NULL; any other value
						// goes to the bit parameter, so 1 stores true and 0 stores false.
						var isTaggableParam = SqlServerHelper.NewParameter("@IsTaggable", SqlDbType.Bit, (upgradeProduct.IsTaggable != -1) ? upgradeProduct.IsTaggable : (object)DBNull.Value);
						var isWarEnabledParam = SqlServerHelper.NewParameter("@isWarEnabled", SqlDbType.Bit, upgradeProduct.IsWarEnabled);
						var warFilePathPram = SqlServerHelper.NewParameter("@warFilePath", SqlDbType.NVarChar, upgradeProduct.WarFilePath);
						var isSelfHostedParam = SqlServerHelper.NewParameter("@isSelfHosted", SqlDbType.NVarChar, upgradeProduct.IsSelfHosted);
						// A null MinCwfVersion is sent as NULL; the cast to object lets both sides
						// of ?? share one type.
						var minCwfVersionParam = SqlServerHelper.NewParameter("@minCwfVersion", SqlDbType.NVarChar, upgradeProduct.MinCwfVersion ?? (object)DBNull.Value);
						SqlServerHelper.ExecuteStoredProcedureQueryR(sqlConnection, "Common.p_UpgradeProduct", productIdParam, shortNameParam, nameParam, versionParam, jarFileParam, descriptionParam,
                                                                        defaultPageParam, restFileParam, locationParam,
                                                                        productServicesHostParam, productServicesPortParam, isTaggableParam, 
                                                                        isWarEnabledParam, warFilePathPram, isSelfHostedParam, minCwfVersionParam);

						// The product is read again after the procedure runs, so the returned
						// object shows what the database now holds for productId.
						return GetProduct(productId);
					}
				}
				catch (Exception e)
				{
					LogX.Error("Error Upgrading product ", e);
					throw;
				}
			}			
		}

    /// <summary>
    /// Updates the connection settings and short name of product productId through
    /// Common.p_UpdateProduct and returns the product as read back from the database; each of these
    /// fields that is null is sent as SQL NULL.
    /// </summary>
    internal static PluginCommon.Product UpdateProduct(int productId, PluginCommon.UpdateProduct product)
		{
			using (CallEnder ce = LogX.InfoCall("Update Product"))
			{
				try
				{
					using (var sqlConnection = RepositoryManager.OpenConnection())
					{
						var productIdParam = SqlServerHelper.NewParameter("@ProductId", SqlDbType.Int, productId);
						var shortNameParam = SqlServerHelper.NewParameter("@ShortName", SqlDbType.VarChar, product.ShortName ?? (object)DBNull.Value);
						var locationParam = SqlServerHelper.NewParameter("@Location", SqlDbType.VarChar, product.Location ?? (object)DBNull.Value);
						var userParam = SqlServerHelper.NewParameter("@ConnectionUser", SqlDbType.VarChar, product.ConnectionUser ?? (object)DBNull.Value);
                        var instanceParam = SqlServerHelper.NewParameter("@InstanceName", SqlDbType.VarChar, product.InstanceName ?? (object)DBNull.Value);


						// The password is passed through EncryptionHelper.QuickEncrypt so that the
						// database receives the encrypted form; a null result is sent as NULL on
						// the next line.
						string encryptedSqlPassword = EncryptionHelper.QuickEncrypt(product.ConnectionPassword ?? null);
						var encryptedPasswordParam = SqlServerHelper.NewParameter("@ConnectionPassword", SqlDbType.VarChar, encryptedSqlPassword ?? (object)DBNull.Value);

						SqlServerHelper.ExecuteStoredProcedureQueryR(sqlConnection, "Common.p_UpdateProduct", productIdParam, shortNameParam, locationParam, userParam, encryptedPasswordParam, instanceParam);
						return GetProduct(productId);
					}
				}
				catch (Exception e)
				{
					LogX.Error("Error Updating product ", e);
					throw;
				}
			}
		}

    /// <summary>
    /// Updates the dashboard's own product row through Common.p_UpdateCWFProduct, using the naming,
    /// version, registration, URL and connection fields of a CreateProduct, then returns that row
    /// as read back with GetProduct.
    /// </summary>
    internal static PluginCommon.Product UpdateCWFProduct(CreateProduct product)
    {

      using (CallEnder ce = LogX.InfoCall("Update CWF Product"))
      {
        try
        {
          using (var sqlConnection = RepositoryManager.OpenConnection())
          {
            // The product id always comes from Constants.MelretroDashboardID, so this call can only
            // update that one product, whatever the argument holds.
            var productIdParam = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, Constants.MelretroDashboardID);
            // Location, connection user and instance name turn null into DBNull, but ShortName and
            // the fields from Name down are passed exactly as given.
            var shortNameParam = SqlServerHelper.NewParameter("@ShortName", SqlDbType.VarChar, product.ShortName);
            var locationParam = SqlServerHelper.NewParameter("@Location", SqlDbType.VarChar, product.Location ?? (object)DBNull.Value);
            var userParam = SqlServerHelper.NewParameter("@ConnectionUser", SqlDbType.VarChar, product.ConnectionUser ?? (object)DBNull.Value);
            var instanceParam = SqlServerHelper.NewParameter("@InstanceName", SqlDbType.VarChar, product.InstanceName ?? (object)DBNull.Value);

            // This is the same encryption step as in UpdateProduct: the procedure receives the
            // QuickEncrypt output, not the plain password.
            string encryptedSqlPassword = EncryptionHelper.QuickEncrypt(product.ConnectionPassword ?? null);

            var encryptedPasswordParam = SqlServerHelper.NewParameter("@ConnectionPassword", SqlDbType.VarChar, encryptedSqlPassword ?? (object)DBNull.Value);
            var nameParam = SqlServerHelper.NewParameter("@Name", SqlDbType.NVarChar, product.Name);
            var versionParam = SqlServerHelper.NewParameter("@Version", SqlDbType.NVarChar, product.Version);
            var RegisteringUserParam = SqlServerHelper.NewParameter("@RegisteringUser", SqlDbType.NVarChar, product.RegisteringUser);
            // RegistrationDateTime is sent as a SQL DateTime value.
            var RegistrationDateTimeParam = SqlServerHelper.NewParameter("@RegistrationDateTime", SqlDbType.DateTime, product.RegistrationDateTime);
            var StatusParam = SqlServerHelper.NewParameter("@Status", SqlDbType.NVarChar, product.Status);
            var RestURLParam = SqlServerHelper.NewParameter("@RestURL", SqlDbType.NVarChar, product.RestURL);
            var WebURLParam = SqlServerHelper.NewParameter("@WebURL", SqlDbType.NVarChar, product.WebURL);
            var JarFileParam = SqlServerHelper.NewParameter("@JarFile", SqlDbType.NVarChar, product.JarFile);
            var RestFileParam = SqlServerHelper.NewParameter("@RestFile", SqlDbType.NVarChar, product.RestFile);
            var DescriptionParam = SqlServerHelper.NewParameter("@Description", SqlDbType.NVarChar, product.Description);
            var DefaultPageParam = SqlServerHelper.NewParameter("@DefaultPage", SqlDbType.NVarChar, product.DefaultPage);
            var UserParam = SqlServerHelper.NewParameter("@ConnectionUser", SqlDbType.NVarChar, product.ConnectionUser);

            SqlServerHelper.ExecuteStoredProcedureQueryR(sqlConnection, "Common.p_UpdateCWFProduct", productIdParam, shortNameParam, locationParam, userParam, encryptedPasswordParam, instanceParam, nameParam, versionParam, RegisteringUserParam, RegistrationDateTimeParam, StatusParam, RestURLParam, WebURLParam, JarFileParam, RestFileParam, DescriptionParam, DefaultPageParam);
            // The row is read again with the same fixed id used for @ProductID, so the result
            // always describes the dashboard product.
            return GetProduct(Constants.MelretroDashboardID);
          }
        }
        catch (Exception e)
        {
          LogX.Error("Error Updating product ", e);
          throw;
        }
      }
    }


		/// <summary>
		/// Links instance instanceid to product productid with the given status (Enabled unless
		/// stated) through Common.p_RegisterProductInstance and builds the returned ProductInstance
		/// from the result rows; it returns null when no rows come back.
		/// </summary>
		internal static PluginCommon.ProductInstance RegisterProductInstance(int productid, int instanceid, PluginCommon.InstanceStatus status = InstanceStatus.Enabled)
		{
			using (CallEnder ce = LogX.InfoCall("RegisterProductInstance"))
			{
				try
				{
					using (var sqlConnection = RepositoryManager.OpenConnection())
					{
						var instanceIdParam = SqlServerHelper.NewParameter("@InstanceID", SqlDbType.Int, instanceid);
						var productIdParam = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productid);
						// The InstanceStatus enum is sent as its integer value.
						var statusParam = SqlServerHelper.NewParameter("@Status", SqlDbType.Int, (int)status);
						
						// The reader is disposed when this block ends, before the connection is
						// closed.
						using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(sqlConnection, "Common.p_RegisterProductInstance", instanceIdParam, productIdParam, statusParam))
						{
							ProductInstance instance = null;
							while (reader.Read())
							{
								int instId = reader.GetInt32(0);
								// Every returned row must belong to the instance just registered;
								// a row with any other id in column 0 stops the method with an
								// exception, which the catch below logs and rethrows.
								if (instanceid != instId)
								{
									throw new Exception("Error in ProductInstanceRegisteration");
								}
								// The first row supplies the instance fields and its first product
								// information, and each later row only adds more product
								// information to that same object; three rows for instance 5 give
								// one ProductInstance with AddProductInfo applied three times.
								if (instance == null)
								{
									instance = CreateProductInstance(reader);
									AddProductInfo(instance, reader);
								}
								else
								{
									AddProductInfo(instance, reader);
								}

							}
							return instance;
						}
					}
				}
				catch (Exception e)
				{
					LogX.Error("Error in Registering instance for product ", e);
					throw;
				}
			}
		}	


		/// <summary>
		/// Registers each entry of registerproductinstances against productid in turn and collects
		/// the results in input order.
		/// </summary>
		internal static PluginCommon.ProductInstances RegisterProductInstances(int productid, PluginCommon.RegisterProductInstances registerproductinstances)
		{
			var instances = new PluginCommon.ProductInstances();
			foreach (var registerinstance in registerproductinstances)
			{
				// Each call runs on its own connection, and this method does nothing to undo
				// earlier registrations if a later one throws; the exception reaches the caller
				// and the partial list is lost.
				var instance = RegisterProductInstance(productid, registerinstance.InstanceId,registerinstance.Status);
				// A registration that returned no rows adds null to the collection.
				instances.Add(instance);
				
			}
			return instances;
		}

		/// <summary>
		/// Removes the listed instances from product productId with a single call to
		/// Common.p_UnregisterProductInstances, passing their ids as one XML string.
		/// </summary>
		internal static void UnregisterProductInstances(PluginCommon.Instances instances, int productId)
		{
			using (CallEnder ce = LogX.InfoCall("UnregisterProductInstances"))
			{
				try
				{
					using (var sqlConnection = RepositoryManager.OpenConnection())
					{
						StringBuilder instancesString = new StringBuilder();
						// Ids 3 and 7 give
						// <Instances><Instance><ID>3</ID></Instance><Instance><ID>7</ID></Instance></Instances>,
						// and an empty collection gives just <Instances></Instances>.
						instancesString.Append("<Instances>");
						foreach (var instance in instances)
						{
							instancesString.AppendFormat("<Instance><ID>{0}</ID></Instance>", instance.Id);
						}
						instancesString.Append("</Instances>");
						// The XML goes to the procedure as NVarChar text, not as an xml-typed
						// parameter.
						var instancesXmlParam = SqlServerHelper.NewParameter("@InstanceXML", SqlDbType.NVarChar, instancesString.ToString());
						var productIdParam = SqlServerHelper.NewParameter("@ProductID", SqlDbType.Int, productId);
						SqlServerHelper.ExecuteNonQueryStoredProc(sqlConnection, "Common.p_UnregisterProductInstances", instancesXmlParam, productIdParam);
					}
				}
				catch (Exception e)
				{
					LogX.Error("Error in Unregistering instances from product ", e);
					throw;
				}
			}
		}

		/// <summary>
		/// Returns the stored connection credentials of one instance, built from the first row of
		/// Common.p_GetConnectionCredentialsOfInstance, or null when no row comes back.
		/// </summary>
		internal static PluginCommon.ConnectionCredentials GetConnectionCredentialsOfProductInstance(int instanceId)
		{
			using (CallEnder ce = LogX.InfoCall("GetConnectionCredentialsOfInstance(id)"))
			{
				try
				{
					using (var sqlConnection = RepositoryManager.OpenConnection())
					{
						PluginCommon.ConnectionCredentials credentials = null;
						var instanceIdParam = SqlServerHelper.NewParameter("@InstanceID", SqlDbType.Int, instanceId);
						using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(sqlConnection, "Common.p_GetConnectionCredentialsOfInstance", instanceIdParam))
						{
							// Only the first row is read; any further rows are ignored.
							if (reader.Read())
							{
								credentials = CreateConnectionCredential(reader);
							}
						}
						return credentials;
					}
				}
				catch (Exception e)
				{
					// The instance id is written into the error log, and the exception is then
					// rethrown unchanged.
					LogX.ErrorFormat("Error getting product instance {0}: {1}", instanceId, e);
					throw;
				}
			}
		}

        /// <summary>
        /// Returns one Product for each row of Common.p_GetInstancesOfProduct that matches the
        /// given name and version; an empty collection means no rows matched.
        /// </summary>
        internal static PluginCommon.Products GetIntancesOfProduct(string productName, string productVersion)
        {
            
            {
                using (CallEnder ce = LogX.InfoCall("GetIntancesOfProduct(productName,version)"))
                {
                    try
                    {
                        using (var sqlConnection = RepositoryManager.OpenConnection())
                        {
                            var products = new PluginCommon.Products();
                            var nameParam = SqlServerHelper.NewParameter("@Name", SqlDbType.NVarChar, productName);
                            var versionParam = SqlServerHelper.NewParameter("@Version", SqlDbType.NVarChar, (productVersion != null ? (object)productVersion : DBNull.Value)); // Option to get instances from all versions
                            using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(sqlConnection, "Common.p_GetInstancesOfProduct", nameParam, versionParam))
                            {
                                while (reader.Read())
                                {
                                    products.Add(CreateProduct(reader));
                                }
                            }
                            return products;
                        }
                    }
                    catch (Exception e)
                    {
                        // Both search values go into the log entry, so a failed all-versions
                        // search shows an empty version.
                        LogX.ErrorFormat("Error getting product instances with product name {0} and version {1}: {2}", productName, productVersion, e);
                        throw;
                    }
                }
            }
        }

		// ALERTS //

        internal static PluginCommon.Alerts GetAlerts()
        {
            // Reads every alert from Common.p_GetAlerts, which takes no parameters, into a new
            // Alerts collection, with one CreateAlert call per row.
            using (CallEnder ce = LogX.InfoCall("GetAlerts"))
            {
                try
                {
                    PluginCommon.Alerts alerts = new PluginCommon.Alerts();
                    using (SqlConnection sqlConnection = RepositoryManager.OpenConnection())
                    {                        
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(sqlConnection, "Common.p_GetAlerts"))
                        {
                            while (reader.Read())
                            {
                                Alert alert = CreateAlert(reader);
                                alerts.Add(alert);                                
                            }
                        }
                    }
                    // The collection is returned after the connection has been disposed, and it
                    // may be empty.
                    return alerts;
                }
                catch (Exception e)
                {
                    LogX.Error("Error getting application list: ", e);
                    throw;
                }
            }
        }


        /// <summary>
        /// Reads the alerts of one product, optionally narrowed by an instance name, from
        /// Common.p_GetFilteredAlerts and maps each row with CreateAlert.
        /// </summary>
        internal static PluginCommon.Alerts GetFilteredAlerts(int productId, string instance)
        {
            using (CallEnder ce = LogX.InfoCall("GetFilteredAlerts"))
            {
                try
                {
                    PluginCommon.Alerts alerts = new PluginCommon.Alerts();
                    using (SqlConnection sqlConnection = RepositoryManager.OpenConnection())
                    {
                        var productParam = SqlServerHelper.NewParameter("@ProductId", SqlDbType.Int, productId);
                        // The instance name is passed through SqlServerHelper.ToDBNull before it
                        // is bound, rather than sent as it is.
                        var instanceNameParam = SqlServerHelper.NewParameter("@Instance", SqlDbType.NVarChar, SqlServerHelper.ToDBNull(instance));
                        using (SqlDataReader reader = SqlServerHelper.ExecuteStoredProcedureQueryR(sqlConnection, "Common.p_GetFilteredAlerts", productParam, instanceNameParam))
                        {
                            while (reader.Read())
                            {
                                Alert alert = CreateAlert(reader);
                                alerts.Add(alert);
                            }
                        }
                    }
                    return alerts;
                }
                catch (Exception e)
                {
                    LogX.Error("Error getting alert list: ", e);
                    throw;
                }
            }
        }


        /// <summary>
        /// Inserts the given alerts with Common.p_CreateAlerts, passing the whole set as one XML
        /// parameter built by BuildAlertsXML from the alerts and productId, which is 0 when
        /// omitted.
        /// </summary>
        internal static void CreateAlerts(PluginCommon.Alerts alerts, int productId = 0)
        {
            LogX.Info("CreateAlerts");
            // The XML is built before the try block, so an exception from BuildAlertsXML reaches
            // the caller as it is, not as a CoreWebFaultException.
            StringBuilder sb = BuildAlertsXML(alerts, productId);

            try
            {
                using (SqlConnection sqlConnection = RepositoryManager.OpenConnection())
                {
                    SqlParameter pAlerts = SqlServerHelper.NewParameter("@alertsXML", SqlDbType.NVarChar, sb.ToString());
                    SqlServerHelper.ExecuteStoredProcedureQueryR(sqlConnection, "Common.p_CreateAlerts", pAlerts);
                }
            }
            catch (Exception e)
            {
                LogX.Error("Error creating alerts", e);
                // A database failure becomes a CoreWebFaultException with HTTP 500 and the
                // original message; the original exception is logged but is not passed to the new
                // one.
                throw new CoreWebFaultException(HttpStatusCode.InternalServerError, string.Format("Error creating alerts. {0}", e.Message));
            }
        }
        internal static void UpdateProductAlerts(PluginCommon.Alerts alerts, int productId = 0)
        {
            LogX.Info("UpdateProductAlerts");
            StringBuilder sb = BuildAlertsXML(alerts, productId);

            try
            {
                using (SqlConnection sqlConnection = RepositoryManager.OpenConnection())
                {
                    SqlParameter pAlerts = SqlServerHelper.NewParameter("@alertsXML", SqlDbType.NVarChar, sb.ToString());
                    SqlParameter prodId = SqlServerHelper.NewParameter("@ProductId", SqlDbType.Int, productId);
                    SqlServerHelper.ExecuteStoredProcedureQueryR(sqlConnection, "Common.p_UpdateProductAlerts", pAlerts, prodId);
                }
            }
            catch (Exception e)
            {
                LogX.Error("Error creating alerts", e);
                // The fault message names the product, so a failure for product 12 ends in "for
                // product id= 12".
                throw new CoreWebFaultException(HttpStatusCode.InternalServerError, string.Format("Error updating  alerts. {0} for product id= {1}", e.Message, productId));
            }
        }

        internal static void UpdateAlerts(PluginCommon.Alerts alerts, int productId = 0)
        {
            LogX.Info("UpdateAlerts");
            StringBuilder sb = BuildAlertsXML(alerts, productId);

            try
            {
                using (SqlConnection sqlConnection = RepositoryManager.OpenConnection())
                {
                    SqlParameter pAlerts = SqlServerHelper.NewParameter("@alertsXML", SqlDbType.NVarChar, sb.ToString());
                    // The count is taken from the collection itself, not from the XML, and the two
                    // are passed side by side to the procedure.
                    SqlParameter pAlertsCount = SqlServerHelper.NewParameter("@alertsCount", SqlDbType.Int, alerts.Count);
                    SqlServerHelper.ExecuteStoredProcedureQueryR(sqlConnection, "Common.p_UpdateAlerts", pAlerts, pAlertsCount);
                }
            }
            catch (Exception e)
            {
                var httpError = HttpStatusCode.InternalServerError;
                // A SqlException of severity class 11 maps to HTTP 409 Conflict, and any other
                // failure, including SqlExceptions of other classes, maps to 500; for example, a
                // RAISERROR at severity 11 inside the procedure would reach the client as 409.
                if (e is SqlException && (e as SqlException).Class == 11)
                {
                    httpError = HttpStatusCode.Conflict;
                }
                LogX.Error("Error updating alerts", e);
                throw new CoreWebFaultException(httpError, "Error updating alerts. Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Deletes the given alerts through Common.p_DeleteAlerts with the same XML-plus-count
        /// parameters and the same error mapping as UpdateAlerts.
        /// </summary>
        internal static void DeleteAlerts(PluginCommon.Alerts alerts, int productId = 0)
        {
            LogX.Info("DeleteAlerts");

            // As in the other alert writers, the XML is built outside the try block, so a failure
            // there is not mapped to an HTTP status.
            StringBuilder sb = BuildAlertsXML(alerts, productId);

            try
            {
                using (SqlConnection sqlConnection = RepositoryManager.OpenConnection())
                {
                    SqlParameter pAlerts = SqlServerHelper.NewParameter("@alertsXML", SqlDbType.NVarChar, sb.ToString());
                    SqlParameter pAlertsCount = SqlServerHelper.NewParameter("@alertsCount", SqlDbType.Int, alerts.Count);
                    SqlServerHelper.ExecuteStoredProcedureQueryR(sqlConnection, "Common.p_DeleteAlerts", pAlerts, pAlertsCount);
                }
            }
            catch (Exception e)
            {
                var httpError = HttpStatusCode.InternalServerError;
                // The same rule as in UpdateAlerts applies: severity class 11 gives 409, and
                // everything else gives 500 with the original message appended.
                if (e is SqlException && (e as SqlException).Class == 11)
                {
                    httpError = HttpStatusCode.Conflict;
                }
                LogX.Error("Error while deleting alerts", e);
                throw new CoreWebFaultException(httpError, "Error while deleting alerts. Exception: " + e.Message);
            }
        }
	}

}
