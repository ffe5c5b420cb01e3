/*
 * Hosts a SQLSafe add-in for the System.AddIn pipeline by handing the host's lifecycle calls to
 * one SqlSafeAddIn instance. Initialize passes the host object to it, and StartREST and StopREST
 * start and stop its web services for a product id. The URL methods return fixed relative paths
 * whatever the product id. Service start and product migration are written to the Windows
 * Application event log under the "SQLSafe" source, and any failure to write is swallowed.
 * Database, instance and tag notifications are accepted and do nothing.
 */
#pragma warning disable 1591
using System;
using PluginAddInView;
using PluginCommon;
using System.AddIn;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Diagnostics;
using System.Security.Principal;


namespace Melretro.SQLsafe.PluginAddin
{
    /// <summary>
    /// System.AddIn finds add-ins by this attribute, and its name, version, description and
    /// publisher are the metadata the host sees for this add-in.
    /// </summary>
    [AddIn("SQLSafe", Version = "9.1.0.65", Description = "Sql Safe Backup", Publisher = "MELRETRO Inc.")]
    public class AddInPlugin : IPluginV2
    {
        private HostObject host;
        /// <summary>
        /// Created once with the add-in, so Initialize, StartREST and StopREST all act on this same
        /// object.
        /// </summary>
        SqlSafeAddIn sqlSafe = new SqlSafeAddIn();

        #region IPluginV2 Members

        /// <summary>
        /// Function called by to the host to initialize and establish contact with the product the plugin was authored for
        /// </summary>
        /// <param name="hostObj">A representative of the host that allows the plugin to have access to much of the underlying functionality of Cwf Web Services infrustructure</param>
        public void Initialize(HostObject hostObj)
        {
            host = hostObj;
            sqlSafe.InitializeHost(hostObj);

        }

        public string getWebUrl(string productId)
        {
            // The product id is not read, so every product gets this same relative path.
            return "/sqlsaferestservice";
        }


        public string getRESTUrl(string productId)
        {
            //We need to return the exposed Rest Endpoint to connect with.
            return "/SqlSafeRestService";
        }

        public void StartREST(string productId, string urlAuthority)
        {
            // Logged before the services start, so the entry is written even if StartWebServices
            // throws.
            WriteEvent("Starting service");
            this.sqlSafe.StartWebServices(productId, urlAuthority);

        }
        public void StopREST(string productId)
        {
            this.sqlSafe.StopWebServices(productId);
        }

        public void ManageDatabase(Product product, string status, Database database)
        { }
        public void ManageInstance(Product product, string status, Instance instance)
        { }

        public void OnElevatedLocalTag(PluginCommon.Product product, PluginCommon.Tag newTag)
        {
        }

        public void OnMigration(PluginCommon.Product product, MigrateProductResult result)
        {
            // The success sentence is always logged; only the details block below depends on
            // product being non-null, so a null product yields a one-sentence event.
            StringBuilder sb = new StringBuilder("SQLSafe product was successfully migrated.");
            if (product != null)
            {
                // A row of 60 '#' characters frames the details block above and below.
                var line = new string('#', 60);

                sb.AppendLine().AppendLine()
                    .Append(line)
                    .AppendLine()
                    .AppendLine()
                    .Append("P R O D U C T  I N F O:")
                    .AppendLine()
                    .AppendLine()
                    .Append("Description: ").Append(product.Description)
                    .AppendLine()
                    .Append("InstanceName: ").Append(product.InstanceName)
                    .AppendLine()
                    .Append("Name: ").Append(product.Name)
                    .AppendLine()
                    .Append("ShortName: ").AppendLine(product.ShortName)
                    .Append("Version: ").Append(product.Version)
                    .AppendLine()
                    .Append("ProductServicesHost: ").Append(product.ProductServicesHost)
                    .AppendLine()
                    .Append("ProductServicesPort: ").Append(product.ProductServicesPort)
                    .AppendLine()
                    .Append("RegistrationDateTime: ").Append(product.RegistrationDateTime)
                    .AppendLine()
                    .Append("Status: ").Append(product.Status)
                    .AppendLine()
                    .Append("RestURL: ").Append(product.RestURL)
                    .AppendLine()
                    .Append("WebURL: ").Append(product.WebURL)
                    .AppendLine()
                    .Append("JarFile: ").Append(product.JarFile)
                    .AppendLine()
                    .Append("RestFile: ").Append(product.RestFile)
                    .AppendLine().AppendLine().Append(line);
            }

            WriteEvent(sb.ToString());
        }

        /// <summary>
        /// Registering the source needs administrative rights; where the event log can't be
        /// written the message is dropped, so the caller (StartREST) goes on.
        /// </summary>
        void WriteEvent(string message)
        {
            try
            {
                // The source is registered in the Application log on first use, and later calls
                // find it and go straight to WriteEntry.
                if (!EventLog.SourceExists("SQLSafe"))
                {
                    EventLog.CreateEventSource("SQLSafe", "Application");
                }
                EventLog.WriteEntry("SQLSafe", message);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }

}
