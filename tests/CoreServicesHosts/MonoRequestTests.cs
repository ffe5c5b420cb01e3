/*
 * Sends requests to a running core services process, shared by the class, and checks how it
 * handles empty POST bodies, DELETE bodies, a query value left out of a POST, and methods with no
 * operation at an address. The constructor gets a token once, and every call passes it as the
 * Authorization header. Each test names its data through Inventory with its own letter, so its
 * assertions can look for that name in the answers.
 */
using System.Net.Http;
using Xunit;

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// Requests that Mono's WCF reads unlike .NET (Diagnostics/Web/MonoRequestReading), through a running core services process.
    /// </summary>
    [Collection("CoreServicesHosts")]
    public class MonoRequestTests : IClassFixture<CoreServicesProcess>
    {
        private readonly CoreServicesProcess _service;
        private readonly string _token;

        public MonoRequestTests(CoreServicesProcess service)
        {
            _service = service;
            _token = Inventory.Token(service);
        }

        [Fact]
        public void AnEmptyPostIsAnsweredAndTheServiceGoesOn()
        {
            int product = Inventory.Product();
            string name = Inventory.Name("E");
            // The instance is created as a one-element JSON array under the product, and IdOf
            // picks out the id of that name in the answer.
            int id = Inventory.IdOf(_service.Call(_token, HttpMethod.Post, "/Instances?productId=" + product, "[{\"Name\":\"" + name + "\"}]"), name);
            string status = "/Products/" + product + "/Instances/" + id + "/Status/";

            // This POST goes through Call with an empty string body.
            _service.Call(_token, HttpMethod.Post, status + "Unmanaged", "");
            // This POST is built by hand so that it carries a zero-length ByteArrayContent, not
            // the string content Call would send.
            var request = new HttpRequestMessage(HttpMethod.Post, _service.BaseUrl + status + "Managed") { Content = new ByteArrayContent(new byte[0]) };
            request.Headers.TryAddWithoutValidation("Authorization", _token);
            Assert.Equal(200, (int)CoreServicesProcess.Http.SendAsync(request).Result.StatusCode);
            // A body the operation needs and does not get is a bad request.
            _service.Call(_token, HttpMethod.Post, "/Alerts", "", 400);

            // The process must still be alive after the empty bodies and the 400.
            Assert.False(_service.Process.HasExited);
            // The search still finds the instance by product and status, so the service keeps
            // answering.
            Assert.Contains(name, _service.Call(_token, HttpMethod.Post, "/Instances/Search", "{\"ProductID\":" + product + ",\"InstanceStatus\":\"2\"}"));
        }

        [Fact]
        public void ADeleteReadsItsBody()
        {
            int product = Inventory.Product();
            string instance = Inventory.Name("F");
            // Dates use the /Date(milliseconds)/ form of WCF JSON.
            string alert = "{\"ProductId\":" + product + ",\"AlertCategory\":\"Space\",\"Metric\":\"LowDisk\",\"Value\":\"1\",\"Severity\":\"Warning\","
                + "\"StartTime\":\"/Date(1700000000000)/\",\"LastActiveTime\":\"/Date(1700000600000)/\",\"Instance\":\"" + instance + "\",\"Database\":\"\"}";
            _service.Call(_token, HttpMethod.Post, "/Alerts", "[" + alert + "]");

            // The DELETE sends the same alert array as its body.
            _service.Call(_token, HttpMethod.Delete, "/Alerts", "[" + alert + "]");
            // The instance name is gone from the product's alerts, so the DELETE body was read and
            // matched.
            Assert.DoesNotContain(instance, _service.Call(_token, HttpMethod.Get, "/Alerts?productId=" + product));
        }

        [Fact]
        public void AQueryValueLeftOutOfAPostTakesItsDefault()
        {
            string name = Inventory.Name("G");
            // No productId is given in the query, and the instance is still created and echoed
            // back.
            Assert.Contains("\"Name\":\"" + name + "\"", _service.Call(_token, HttpMethod.Post, "/Instances", "[{\"Name\":\"" + name + "\"}]"));
        }

        [Fact]
        public void AMethodWithNoOperationAtTheAddressIsNotAllowed()
        {
            // Each path has an operation for some other method, so the expected status is 405 and
            // not 404.
            _service.Call(_token, HttpMethod.Get, "/Instances/7", null, 405);
            _service.Call(_token, HttpMethod.Delete, "/Version", null, 405);
            _service.Call(_token, HttpMethod.Get, "/Dashboard/TabOrder", null, 405);
        }
    }
}
