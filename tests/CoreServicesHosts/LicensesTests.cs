using System.Net.Http;
using Xunit;

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// The bus's licence operations through a running core services process. Mono's WCF reads a query variable
    /// that is left out as a second body (dryRun here): the request names it.
    /// </summary>
    [Collection("CoreServicesHosts")]
    public class LicensesTests : IClassFixture<CoreServicesProcess>
    {
        private readonly CoreServicesProcess _service;
        private readonly string _token;

        public LicensesTests(CoreServicesProcess service)
        {
            _service = service;
            _token = Inventory.Token(service);
        }

        [Fact]
        public void CreatedLicenceIsListedWithItsProduct()
        {
            int product = Inventory.Product();
            string key = Inventory.Name("key");
            string created = _service.Call(_token, HttpMethod.Post, "/Products/" + product + "/Licenses?dryRun=false",
                "{\"KeyString\":\"" + key + "\",\"Repository\":\"SRV1\",\"IsTrial\":true,\"Expiration\":\"/Date(1800000000000)/\",\"LicensedServers\":5}");
            Assert.Contains("\"ProductId\":" + product + ",\"KeyString\":\"" + key + "\"", created);

            string all = _service.Call(_token, HttpMethod.Get, "/Licenses");
            Assert.Contains("\"KeyString\":\"" + key + "\",\"Repository\":\"SRV1\",\"Status\":0,\"IsTrial\":true", all);
            Assert.Contains("\"LicensedServers\":5,", all.Substring(all.IndexOf(key)));
            Assert.Contains("\"Product\":{\"Id\":" + product + ",", all.Substring(all.IndexOf(key)));
        }
    }
}
