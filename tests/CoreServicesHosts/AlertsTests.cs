/*
 * Drives the alert endpoints of a running core services process with JSON bodies: creating,
 * updating and filtering alerts, counting them by severity, metric and category for one instance,
 * and upserting and reading alert metadata. Each test takes a fresh product id and unique instance
 * names from Inventory, so alerts left by other tests do not change the counts. Calls go through
 * the shared process fixture, using a token fetched in the constructor.
 */
using System.Net.Http;
using Xunit;

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// The bus's alert operations through a running core services process, on a product of each test's own.
    /// </summary>
    [Collection("CoreServicesHosts")]
    public class AlertsTests : IClassFixture<CoreServicesProcess>
    {
        private readonly CoreServicesProcess _service;
        private readonly string _token;

        public AlertsTests(CoreServicesProcess service)
        {
            _service = service;
            _token = Inventory.Token(service);
        }

        /// <summary>
        /// Values are pasted in unescaped, so none may hold a quote or backslash. Dates use the
        /// /Date(milliseconds)/ form, with LastActiveTime 600000 ms (ten minutes) after StartTime.
        /// Value is always "1" and Database defaults to empty.
        /// </summary>
        private static string Alert(int product, string category, string metric, string severity, string instance, string database = "")
        {
            return "{\"ProductId\":" + product + ",\"AlertCategory\":\"" + category + "\",\"Metric\":\"" + metric + "\",\"Value\":\"1\",\"Severity\":\"" + severity
                + "\",\"StartTime\":\"/Date(1700000000000)/\",\"LastActiveTime\":\"/Date(1700000600000)/\",\"Instance\":\"" + instance + "\",\"Database\":\"" + database + "\"}";
        }

        [Fact]
        public void CreatedAlertsAreUpdatedAndFilteredByProductAndInstance()
        {
            int product = Inventory.Product();
            string one = Inventory.Name("A"), two = Inventory.Name("B");
            _service.Call(_token, HttpMethod.Post, "/Alerts", "[" + Alert(product, "Backup", "BackupFailed", "critical", one, "db1") + ","
                + Alert(product, "Space", "LowDisk", "Warning", two) + "]");
            // The update repeats the first alert's category, metric, instance and database, and
            // changes only the severity.
            _service.Call(_token, HttpMethod.Put, "/Alerts", "[" + Alert(product, "Backup", "BackupFailed", "Informational", one, "db1") + "]");

            // The instance is queried in lower case, so the filter must match without regard to
            // case.
            string body = _service.Call(_token, HttpMethod.Get, "/Alerts?productId=" + product + "&instance=" + one.ToLowerInvariant());
            // Informational is read back as Info.
            Assert.Contains("\"Metric\":\"BackupFailed\",\"Value\":\"1\",\"Severity\":\"Info\"", body);
            Assert.DoesNotContain(two, body);
            // Without the instance filter, the product's other alert appears.
            Assert.Contains(two, _service.Call(_token, HttpMethod.Get, "/Alerts?productId=" + product));

            // An update of an alert that is not stored: the procedure's error of class 11 is a conflict.
            _service.Call(_token, HttpMethod.Put, "/Alerts", "[" + Alert(product, "Backup", "Unknown", "Ok", one) + "]", 409);
        }

        [Fact]
        public void CountsByMetricAndByCategoryOfAnInstance()
        {
            int product = Inventory.Product();
            string instance = Inventory.Name("C");
            _service.Call(_token, HttpMethod.Post, "/Alerts", "[" + Alert(product, "Backup", "BackupFailed", "Critical", instance, "db1") + ","
                + Alert(product, "Backup", "BackupFailed", "Warning", instance, "db2") + "," + Alert(product, "Space", "LowDisk", "Warning", instance) + "]");

            // There are three alerts: one Critical and two Warning (BackupFailed on db2 and
            // LowDisk).
            Assert.Equal("{\"Critical\":1,\"Warning\":2,\"Info\":0,\"Ok\":0}", _service.Call(_token, HttpMethod.Get, "/GetAlertCounts?instance=" + instance));
            // With count=1 a single metric comes back, BackupFailed, which has two alerts against
            // LowDisk's one.
            Assert.Equal("[{\"Critical\":1,\"Warning\":1,\"Info\":0,\"Ok\":0,\"Metric\":\"BackupFailed\"}]",
                _service.Call(_token, HttpMethod.Get, "/GetAlertsByMetric?count=1&instance=" + instance));
            Assert.Equal("[{\"Category\":\"Backup\",\"Occurrences\":{\"Critical\":1,\"Warning\":1,\"Info\":0,\"Ok\":0}},"
                + "{\"Category\":\"Space\",\"Occurrences\":{\"Critical\":0,\"Warning\":1,\"Info\":0,\"Ok\":0}}]",
                _service.Call(_token, HttpMethod.Get, "/GetAlertsByCategory?count=5&instance=" + instance));
        }

        [Fact]
        public void MetadataIsCreatedUpdatedAndRead()
        {
            int product = Inventory.Product();
            _service.Call(_token, HttpMethod.Post, "/Alerts/CreateUpdateAlertsMetadata",
                "[{\"ProductId\":" + product + ",\"Metric\":\"BackupFailed\",\"Message\":\"A backup failed\",\"KB\":\"KB1\"},"
                + "{\"ProductId\":" + product + ",\"Metric\":\"LowDisk\",\"Message\":\"Disk low\"}]");
            // Posting BackupFailed again is expected to update its message and KB.
            _service.Call(_token, HttpMethod.Post, "/Alerts/CreateUpdateAlertsMetadata",
                "[{\"ProductId\":" + product + ",\"Metric\":\"BackupFailed\",\"Message\":\"Backups failed\",\"KB\":\"KB2\"}]");

            // Reading metadata is a POST whose body lists the product and metric keys wanted.
            string body = _service.Call(_token, HttpMethod.Post, "/AlertsMetadata", "[{\"ProductId\":" + product + ",\"Metric\":\"BackupFailed\"}]");
            Assert.StartsWith("[{\"ProductId\":" + product + ",\"Metric\":\"BackupFailed\",\"Message\":\"Backups failed\"", body);
            Assert.Contains("\"KB\":\"KB2\"", body);
            Assert.DoesNotContain("LowDisk", body);
        }
    }
}
