/*
 * Checks database creation, listing and registration through a shared core services process. The
 * test creates an instance on a fresh product, posts two databases on it, lists them by
 * instanceID, and registers one of them with a second product, expecting the answer to show both
 * products.
 */
using System.Net.Http;
using Xunit;

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// The bus's database operations through a running core services process.
    /// </summary>
    [Collection("CoreServicesHosts")]
    public class DatabasesTests : IClassFixture<CoreServicesProcess>
    {
        private readonly CoreServicesProcess _service;
        private readonly string _token;

        public DatabasesTests(CoreServicesProcess service)
        {
            _service = service;
            _token = Inventory.Token(service);
        }

        [Fact]
        public void DatabasesAddedToAProductAreListedPerInstanceAndRegistered()
        {
            int product = Inventory.Product(), other = Inventory.Product();
            string instance = Inventory.Name("S");
            // productId is named in the query; the new instance's id is found by its name in the
            // answer.
            int instanceId = Inventory.IdOf(_service.Call(_token, HttpMethod.Post, "/Instances?productId=" + product, "[{\"Name\":\"" + instance + "\"}]"), instance);
            string added = _service.Call(_token, HttpMethod.Post, "/Products/" + product + "/Databases",
                "[{\"Name\":\"sales\",\"UtcFirstSeen\":\"/Date(1700000000000)/\",\"Owner\":\"sa\",\"InstanceID\":" + instanceId + "},"
                + "{\"Name\":\"hr\",\"UtcFirstSeen\":\"/Date(1700000000000)/\",\"InstanceID\":" + instanceId + "}]");
            Assert.Contains("\"Action\":\"Created\"", added);
            // Names come back upper-cased: sales is stored and listed as SALES, hr as HR.
            int sales = Inventory.IdOf(added, "SALES");

            string ofInstance = _service.Call(_token, HttpMethod.Get, "/Databases?instanceID=" + instanceId);
            Assert.Contains("\"Name\":\"SALES\"", ofInstance);
            Assert.Contains("\"Name\":\"HR\"", ofInstance);

            // Registering the database with the other product keeps its link to the first: the
            // answer lists both product ids.
            string registered = _service.Call(_token, HttpMethod.Post, "/Products/" + other + "/Databases/Register", "[{\"DatabaseId\":" + sales + ",\"Status\":0}]");
            Assert.Contains("\"Id\":" + sales + ",\"Name\":\"SALES\"", registered);
            Assert.Contains("{\"Id\":" + product + ",", registered);
            Assert.Contains("{\"Id\":" + other + ",", registered);
        }
    }
}
