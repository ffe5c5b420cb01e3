/*
 * Exercises instance creation, registration with a product, filtering, status change and deletion
 * through a shared core services process. Names come from Inventory.Name, unique and upper-cased,
 * so tests never see each other's instances and lower-case input can be checked against the stored
 * form. Each test finds the ids it needs by name in the answers.
 */
using System.Net.Http;
using Xunit;

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// The bus's instance operations through a running core services process. Mono's WCF reads a query variable
    /// that is left out as a second body (productId here): the requests name it.
    /// </summary>
    [Collection("CoreServicesHosts")]
    public class InstancesTests : IClassFixture<CoreServicesProcess>
    {
        private readonly CoreServicesProcess _service;
        private readonly string _token;

        public InstancesTests(CoreServicesProcess service)
        {
            _service = service;
            _token = Inventory.Token(service);
        }

        [Fact]
        public void CreatedInstancesAreRegisteredAndFiltered()
        {
            int product = Inventory.Product(), other = Inventory.Product();
            string owner = Inventory.Name("owner"), one = Inventory.Name("I"), two = Inventory.Name("J"), free = Inventory.Name("K");
            string created = _service.Call(_token, HttpMethod.Post, "/Instances?productId=" + product,
                "[{\"Name\":\"" + one.ToLowerInvariant() + "\",\"Owner\":\"" + owner + "\",\"Status\":2},{\"Name\":\"" + two + "\",\"Owner\":\"" + owner + "\"}]");
            // one was sent lower-cased; the answer holds it upper-cased.
            Assert.Contains("\"Name\":\"" + one + "\"", created);
            // free is created under productId 0 and is expected in the unmanaged list below, while
            // one, sent with Status 2, is not.
            _service.Call(_token, HttpMethod.Post, "/Instances?productId=0", "[{\"Name\":\"" + free + "\",\"Owner\":\"" + owner + "\"}]");
            int twoId = Inventory.IdOf(created, two);

            // The answer of the registration lists the product, so the other product's id shows
            // up.
            Assert.Contains("\"Id\":" + other + ",", _service.Call(_token, HttpMethod.Post, "/Products/" + other + "/RegisterInstances",
                "[{\"InstanceId\":" + twoId + ",\"Status\":2}]"));

            string unmanaged = _service.Call(_token, HttpMethod.Get, "/Instances?owner=" + owner + "&managed=false");
            Assert.Contains(free, unmanaged);
            Assert.DoesNotContain(one, unmanaged);
            // Search takes a JSON filter; by the other product it finds two, which was registered
            // with it, but not one.
            string ofOther = _service.Call(_token, HttpMethod.Post, "/Instances/Search", "{\"ProductID\":" + other + "}");
            Assert.Contains(two, ofOther);
            Assert.DoesNotContain(one, ofOther);
        }

        [Fact]
        public void OnlyAnUnmanagedInstanceIsDeleted()
        {
            int product = Inventory.Product();
            string name = Inventory.Name("D");
            int id = Inventory.IdOf(_service.Call(_token, HttpMethod.Post, "/Instances?productId=" + product, "[{\"Name\":\"" + name + "\",\"Status\":2}]"), name);
            // While the instance has Status 2, its delete is answered 500.
            _service.Call(_token, HttpMethod.Delete, "/Instances/" + id, null, 500);

            // The status operation takes no body.
            string status = "/Products/" + product + "/Instances/" + id + "/Status/";
            // An unknown status name is answered 400; Unmanaged is accepted, and the search with
            // InstanceStatus 1 finds the instance afterwards.
            _service.Call(_token, HttpMethod.Post, status + "Bogus", "", 400);
            _service.Call(_token, HttpMethod.Post, status + "Unmanaged", "");
            Assert.Contains(name, _service.Call(_token, HttpMethod.Post, "/Instances/Search", "{\"ProductID\":" + product + ",\"InstanceStatus\":\"1\"}"));

            // After the switch the delete succeeds, and a lookup by name gives an empty array.
            _service.Call(_token, HttpMethod.Delete, "/Instances/" + id);
            Assert.Equal("[]", _service.Call(_token, HttpMethod.Get, "/Instances?name=" + name));
        }
    }
}
