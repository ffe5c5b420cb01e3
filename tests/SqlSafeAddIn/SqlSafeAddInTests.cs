/*
 * Tests for the SQLsafe dashboard add-in. FindSqlSafe copies the built pipeline folders into a
 * per-test temp root, rebuilds the AddInStore there and expects exactly one IPlugin add-in. The
 * activation test starts the plugin's REST endpoint on a free port and uses a mocked host to check
 * the widgets it registers. The sync test serves canned WCF-style JSON from an HttpListener on a
 * background thread, reads it with RestClient and maps it through SyncronizerHelper. Dispose
 * deletes the temp root.
 */
using System;
using System.AddIn.Hosting;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CoreWebSynchronization;
using Melretro.SQLsafe.PluginAddin;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Instance;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Licensing;
using Moq;
using PluginCommon;
using Xunit;

namespace Melretro.Tests.SqlSafeAddIn
{
    /// <summary>
    /// The SQL safe add-in (Melretro.SQLsafe.PluginAddin + CoreWebSynchronization): found in the ProductPlugins layout the build made, started through the
    /// pipeline, and its synchronisation reading the management service's WCF JSON into the dashboard's types.
    /// </summary>
    public class SqlSafeAddInTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "sqlsafe-addin-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port. The port is read back and released so
        /// the plugin or listener can bind it.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A pipeline root copied from the core services' output, holding the add-in's own folder.</summary>
        private AddInToken FindSqlSafe()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            // Path.GetFileName(bin) picks the same configuration folder as the test output. If the
            // tests run from bin\Release, the DLLs come from
            // Melretro.CoreServices\bin\Release\ProductPlugins.
            string built = Path.Combine(bin, "..", "..", "..", "Melretro.CoreServices", "bin", Path.GetFileName(bin), "ProductPlugins");
            // The four pipeline segment folders plus the add-in's own folder, whose versioned name
            // must match what the token reports.
            foreach (string folder in new[] { "Contracts", "AddInViews", "AddInSideAdapters", "HostSideAdapters", Path.Combine("AddIns", "SQLSafe-9.1.0.65") })
            {
                Directory.CreateDirectory(Path.Combine(_root, folder));
                foreach (string dll in Directory.GetFiles(Path.Combine(built, folder), "*.dll"))
                    File.Copy(dll, Path.Combine(_root, folder, Path.GetFileName(dll)));
            }
            // Rebuild returns its warnings, so an empty result means the pipeline built without
            // problems. Single then requires exactly one IPlugin add-in.
            Assert.Empty(AddInStore.Rebuild(_root));
            return AddInStore.FindAddIns(typeof(PluginHVA.IPlugin), _root).Single();
        }

        [Fact]
        public void BuiltAddInFolderIsDiscovered()
        {
            AddInToken token = FindSqlSafe();

            Assert.Equal("SQLSafe", token.Name);
            Assert.Equal("9.1.0.65", token.Version);
        }

        [Fact]
        public void StartRestOpensTheProxyAndRegistersTheWidgets()
        {
            // The add-in is activated with the host's own security level.
            PluginHVA.IPlugin plugin = FindSqlSafe().Activate<PluginHVA.IPlugin>(AddInSecurityLevel.Host);
            var host = new Mock<PluginHVA.HostObject>();
            plugin.Initialize(host.Object);

            // The endpoint URL joins a free local port with the relative path the plugin reports
            // for id "7". StopREST releases it again.
            plugin.StartREST("7", "http://localhost:" + FreePort() + plugin.getRESTUrl("7"));
            plugin.StopREST("7");

            // The test expects exactly one AddWidgets call for "7" with five widgets. It checks
            // the second widget's data URI and the fifth widget's name and empty settings, and
            // expects null as the third argument.
            host.Verify(h => h.AddWidgets("7", It.Is<Widgets>(w => w.Count == 5
                && w[1].DataURI == "/IDatabasesService/GetBigestDatabasesBySize"
                && w[4].Name == "Safe Status Details | SQLSafe" && w[4].Settings == null), null));
        }

        [Fact]
        public void SyncReadsServiceJsonIntoDashboardAlertsInstancesAndLicence()
        {
            // Replies are keyed by request path. Dates use the WCF JSON "\/Date(milliseconds)\/"
            // form, and instance names carry an escaped backslash.
            var replies = new Dictionary<string, string>
            {
                { "/IAlertService/Alerts/GetAlerts", "[{\"AdditionalInfo\":[{\"Key\":\"k\",\"Value\":\"v\"}],\"AlertId\":1,\"DatabaseName\":\"db\"," +
                    "\"InstanceName\":\"SRV1\\\\INST\",\"Severity\":3,\"StatusType\":4,\"UtcLastUpdate\":\"\\/Date(1577934245000)\\/\",\"UtcStart\":\"\\/Date(1577934245000)\\/\"}]" },
                { "/IInstanceService/GetManagedInstances", "[{\"InstanceId\":7,\"InstanceName\":\"SRV1\\\\INST\",\"IsLicensed\":true,\"SQLServerVersion\":\"13.0.5026.0\"}]" },
                { "/ILicensingService/GetCentralizedLicenseInfo", "{\"Instances\":[{\"InstanceName\":\"SRV1\\\\INST\",\"Licensed\":true},{\"InstanceName\":\"SRV2\",\"Licensed\":false}]," +
                    "\"RepositoryInstance\":\"SRV1\",\"Tokens\":[{\"DaysToExpiration\":20,\"ExpirationDate\":\"\\/Date(1577934245000)\\/\",\"IsValid\":true,\"LicenseKey\":\"A\",\"Limit\":5}," +
                    "{\"ExpirationDate\":null,\"IsPermanent\":true,\"IsValid\":true,\"LicenseKey\":\"B\",\"Limit\":10}]}" }
            };
            string location = "http://localhost:" + FreePort();
            using (var service = new HttpListener())
            {
                service.Prefixes.Add(location + "/");
                service.Start();
                // This loop answers one request per GetContext call. It ends when GetContext
                // throws after the listener stops, or when an unknown path makes the dictionary
                // lookup throw. A background thread does not keep the test process alive.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext context = service.GetContext();
                            byte[] body = Encoding.UTF8.GetBytes(replies[context.Request.Url.AbsolutePath]);
                            context.Response.ContentType = "application/json; charset=utf-8";
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();

                List<AlertStatus> statuses = new RestClient(location + "/IAlertService/Alerts/GetAlerts", HttpVerb.GET).MakeRequest<List<AlertStatus>>();
                // The numeric severity and status type in the JSON must come out as the text
                // values checked below.
                Alert alert = SyncronizerHelper.MapFromStatuses(statuses.Single(), 5);
                Assert.Equal(new[] { "Backups", "Backups failed", "Critical", "db", @"SRV1\INST" },
                    new[] { alert.AlertCategory, alert.Metric, alert.Severity, alert.Database, alert.Instance });
                // StartTime is converted to UTC before comparing, so the test holds in any local
                // time zone.
                Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), alert.StartTime.ToUniversalTime());

                List<ManagedInstance> managed = new RestClient(location + "/IInstanceService/GetManagedInstances", HttpVerb.GET).MakeRequest<List<ManagedInstance>>();
                CreateInstance instance = SyncronizerHelper.MapToCoreInstance(managed.Single());
                Assert.Equal(@"SRV1\INST", instance.Name);
                Assert.Equal("13.0.5026.0", instance.Version);
                // IsLicensed true must map to the Licensed status.
                Assert.Equal(InstanceStatus.Licensed, instance.Status);

                // The highest limit wins; its token has no expiry date, which must stay within SQL datetime's range.
                var info = new RestClient(location + "/ILicensingService/GetCentralizedLicenseInfo", HttpVerb.GET).MakeRequest<CentralizedLicenseInfo>();
                License license = SyncronizerHelper.MapToCwfLicense(info);
                Assert.Equal("B", license.KeyString);
                // MonitoredServers counts both listed instances (2), and LicensedServers counts
                // only the one with Licensed true (1).
                Assert.Equal(new[] { 2, 1 }, new[] { license.MonitoredServers, license.LicensedServers });
                Assert.Equal(LicenseStatus.Good, license.Status);
                Assert.Equal(SqlDateTime.MaxValue.Value, license.Expiration);
                // Stopping the listener makes the pending GetContext throw, which ends the reply
                // thread.
                service.Stop();
            }
        }

        public void Dispose()
        {
            // Only tests that called FindSqlSafe create the folder, so its existence is checked
            // before the recursive delete.
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }
    }
}
