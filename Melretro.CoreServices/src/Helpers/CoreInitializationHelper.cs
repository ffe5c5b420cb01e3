/*
 * Registers the core dashboard product and its initial users. Initialize builds a CreateProduct
 * record and updates or creates it, depending on whether it already exists. When SSRS is enabled
 * it creates report folders for that product and for every product GetProducts returns. It then
 * passes the user list as XML, with the product id, to a stored procedure, and finally runs an
 * embedded SQL script for widgets. Failures in the product, SSRS or user steps are logged and
 * rethrown, while the widget step only logs its errors.
 */
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Repository;
using Melretro.CoreServices.Repository.Helpers;
using Melretro.CoreServices.SSRS;
using System;
using PluginCommon;
using TracerX;

namespace Melretro.CoreServices.Helpers
{
    public class CoreInitializationHelper
    {
        private readonly Logger LogX;

        public CoreInitializationHelper(Logger logger)
        {
            LogX = logger;
        }

        /// <summary>
        /// users must hold at least one entry, because CreateInitialProduct reads users[0]. An
        /// empty array throws IndexOutOfRangeException, which the outer catch logs and rethrows,
        /// and a null entry fails at ToLower the same way.
        /// </summary>
        internal Product Initialize(string serviceUrl, string version, string[] users)
        {
            using (CallEnder ender = LogX.InfoCall("CoreInitializationHelper.Initialize"))
            {
                try
                {
                    //Create Product
                    CreateProduct product = CreateInitialProduct(version, users);

                    // Existence is checked by Constants.MelretroDashboardID, so running this again
                    // updates the record instead of adding a second one.
                    Product cwf = null;
                    //check to see if the product exists in the repository
                    if (RepositoryHelper.GetProduct(Constants.MelretroDashboardID) != null)
                    {
                        //if it does, update the product record
                        cwf = RepositoryHelper.UpdateCWFProduct(product);
                    }
                    else
                    {
                        //if it does not, add product record
                        cwf = RepositoryHelper.CreateProduct(product);
                    }

                    try
                    {
                        // Folders are created in order: a root folder, a host folder beneath it,
                        // the core product's folder, then one folder per product. Any failure is
                        // wrapped in a CoreWebFaultException, which the outer catch logs a second
                        // time before rethrowing.
                        if (Constants.SSRSEnabled)
                        {
                            ReportingService.Instance.CreateReportFolder("Melretro", "/", "Directory to deploy reports for MELRETRO products");
                            ReportingService.Instance.CreateReportFolder(Constants.CWFHostName, "/Melretro", "Directory to deploy reports for MELRETRO products");

                            ReportingService.Instance.CreateReportFolderForProduct(Constants.CWF_PRODUCT_NAME, Constants.CWF_INSTANCE_NAME);

                            var products = RepositoryHelper.GetProducts(true, null, null);

                            foreach (var item in products)
                            {
                                ReportingService.Instance.CreateReportFolderForProduct(item.Name, item.InstanceName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogX.Error("Unable to create SSRS Directory structure for CWF", ex);
                        throw new CoreWebFaultException("Unable to create repository for CWF in SSRS.", ex);
                    }
                    
                    //create user product mapping
                    using (var conn = RepositoryManager.OpenConnection())
                    {
                        // Each name is lowercased and trimmed, and blank names are dropped. For
                        // example, users {" Bob ", "", "amy"} become
                        // <Users><User>bob</User><User>amy</User></Users>.
                        var sb = new StringBuilder();
                        sb.Append("<Users>");
                        foreach (var user in users)
                        {
                            String userName = user.ToLower().Trim();
                            if (!String.IsNullOrEmpty(userName))
                                sb.AppendFormat("<User>{0}</User>", userName);
                        }
                        sb.Append("</Users>");

                        SqlParameter pUserXML = SqlServerHelper.NewParameter("@UserXML", System.Data.SqlDbType.NVarChar, sb.ToString());
                        SqlParameter pProductID = SqlServerHelper.NewParameter("@ProductID", System.Data.SqlDbType.Int, cwf.Id);

                        // result is only logged and is not checked.
                        int result = SqlServerHelper.ExecuteNonQueryStoredProc(conn, "Common.p_InitializeCoreServices", pProductID, pUserXML);

                        LogX.InfoFormat("Initial users registered ({0})", result);

                        // Widget setup runs before the product is returned and handles its own
                        // errors, so a widget failure does not fail initialization.
                        InitializeCoreWidgets();
                        return cwf;
                    }
                }
                catch (Exception ex)
                {
                    // throw; rethrows the same exception and keeps its original stack trace after
                    // logging.
                    LogX.Error("CoreInitializationHelper. Error adding core services as an application and adding initial users", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Takes the first manifest resource in the repository assembly whose name contains
        /// UpdateProductWidgetConfig and executes its text as one SQL batch, passing 3600 as the
        /// timeout value. Errors are logged as warnings and are not rethrown.
        /// </summary>
        private void InitializeCoreWidgets()
        {
            using (TracerX.CallEnder ender = LogX.InfoCall("CoreInitializationHelper.InitializeCoreWidgets"))
            {
                try
                {
                    System.Reflection.Assembly a = typeof(RepositoryUpdater).Assembly;
                    string resource = a.GetManifestResourceNames().FirstOrDefault(r => r.Contains("UpdateProductWidgetConfig"));
                    StringBuilder s = new StringBuilder(ResourceHelper.GetEmbededResource(a, resource));
                    if (s == null)
                    {
                        LogX.Error("UpdateProductWidgetConfig not found.");
                        return;
                    }

                    using (var conn = RepositoryManager.OpenConnection())
                    {
                        SqlServerHelper.ExecuteNonQuery(conn, null, 3600, s.ToString());
                    }
                }
                catch (System.Exception ex)
                {
                    LogX.WarnFormat("CoreInitializationHelper. Error adding core widgets to database. Exception: {0}", ex.Message);
                    LogX.Debug(ex);
                }
            }
        }

        /// <summary>
        /// Builds the registration record for the core product. It uses fixed names, the machine
        /// name as location, the current UTC time, the service admin connection account and the CWF
        /// version from the repository. The caller supplies only the version and the users array,
        /// whose first entry becomes the registering user.
        /// </summary>
        private static CreateProduct CreateInitialProduct(string version, string[] users)
        {
            //Create initial register product record
            return new CreateProduct
            {
                Name = Constants.CWF_PRODUCT_NAME,
                InstanceName = Constants.CWF_INSTANCE_NAME,
                ShortName = "MelretroDashboard",
                Version = version,
                RegisteringUser = users[0],
                RegistrationDateTime = DateTime.UtcNow,
                RestURL = "",
                WebURL = "",
                JarFile = "",
                Location = Environment.MachineName,
                Status = "",
                Description = "",
                ConnectionUser = Constants.ServiceAdminAccount,
                ConnectionPassword = Constants.ServiceAdminPassword,
                DefaultPage = "",
                RestFile = "MelretroDashboard",
                ProductServicesHost = "localhost",
                ProductServicesPort = 9292,
                IsTaggable = Constants.IsTaggable,
                IsWarEnabled = false,
                WarFilePath = string.Empty,
                IsSelfHosted = false,
                MinCwfVersion = RepositoryHelper.GetCWFVersion()
            };
        }

    }
}
