using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Ionic.Zip;
using Melretro.SQLsafe.CWFPlugin.Common;
using Xunit;

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// Product upload through a running core services process, sent as Melretro.SQLsafe.CWFPlugin.Common's client sends it
    /// (HttpWrapper.MultipartFormDataPost): the product's JSON and its bundle, the SQL safe add-in as the build lays it
    /// out, zipped as DirectoryOperations.ProductExtracter takes it. The add-in answers at ProductBaseUrl + RestURL
    /// with a server error, as no SQL safe management service runs. Each test unregisters its product: the add-in
    /// serves one product per RestURL.
    /// </summary>
    [Collection("CoreServicesHosts")]
    public class ProductRegistrationTests : IClassFixture<CoreServicesProcess>
    {
        private const string Bundle = "Melretro_SQLSafe-9.1.0.65";
        private const string Product = "{\"Name\":\"SQLSafe\",\"ShortName\":\"SQLsafe\",\"Version\":\"9.1.0.65\",\"Location\":\"127.0.0.1\","
            + "\"ConnectionUser\":\"MELRETRO\\\\Administrator\",\"ConnectionPassword\":\"Admin#Passw0rd\",\"RestURL\":\"/SqlSafeRestService\","
            + "\"WebURL\":\"/sqlsafe\",\"JarFile\":\"SQLSafe.jar\",\"Description\":\"first\",\"IsTaggable\":1}";

        private readonly CoreServicesProcess _service;
        private readonly string _token;

        public ProductRegistrationTests(CoreServicesProcess service)
        {
            _service = service;
            _token = Inventory.Token(service);
        }

        [Fact]
        public void UploadedProductIsRegisteredAndItsAddInStarts()
        {
            string name = Inventory.Name("safe");
            int id = Id(Upload("/RegisterProduct/?displayName=" + name, Product));
            try
            {
                Assert.Contains("\"Id\":" + id + ",\"Name\":\"SQLSafe\"", _service.Call(_token, HttpMethod.Get, "/Products"));
                Assert.Contains("\"InstanceName\":\"" + name + "\"", _service.Call(_token, HttpMethod.Get, "/Product/" + id));
                Assert.InRange(AddIn(id), 500, 599);
            }
            finally
            {
                Unregister(id);
            }
        }

        [Fact]
        public void UpgradeReplacesTheDefinitionAndRestartsTheAddIn()
        {
            int id = Id(Upload("/RegisterProduct/?displayName=" + Inventory.Name("safe"), Product));
            try
            {
                string upgraded = Upload("/RegisterProduct/Upgrade/" + id, "{\"Name\":\"SQLSafe\",\"ShortName\":\"SQLsafe\",\"Version\":\"9.1.0.65\","
                    + "\"JarFile\":\"SQLSafe.jar\",\"Description\":\"upgraded\",\"Location\":\"127.0.0.1\",\"IsTaggable\":-1}");
                Assert.Contains("\"Id\":" + id + ",", upgraded);
                Assert.Contains("\"Description\":\"upgraded\"", upgraded);
                Assert.InRange(AddIn(id), 500, 599);
            }
            finally
            {
                Unregister(id);
            }
        }

        private string Upload(string path, string json)
        {
            return Upload(_service, path, json);
        }

        /// <summary>The answer to the upload (a Product) of the product JSON and the bundle, as Melretro.SQLsafe.CWFPlugin.Common's client sends it.</summary>
        internal static string Upload(CoreServicesProcess service, string path, string json)
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "Melretro.CoreServices")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            byte[] zip;
            using (var file = new ZipFile())
            using (var stream = new MemoryStream())
            {
                file.AddDirectory(Path.Combine(root, "Melretro.CoreServices", "bin", "Debug", "ProductPlugins", "AddIns", "SQLSafe-9.1.0.65"),
                    Bundle + "/AddIns/SQLSafe-9.1.0.65");
                file.AddEntry(Bundle + "/Jars/SQLSafe.jar", new byte[] { 1 });
                file.Save(stream);
                zip = stream.ToArray();
            }
            var form = new Dictionary<string, object> { { "product", json }, { "file", new FileParameter(zip, Bundle + ".zip", "application/zip") } };
            using (var response = HttpWrapper.MultipartFormDataPost(service.BaseUrl + path, "tests", form, @"MELRETRO\Administrator", "Admin#Passw0rd"))
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
        }

        internal static int Id(string product)
        {
            return int.Parse(Regex.Match(product, "^\\{\"Id\":(\\d+),").Groups[1].Value);
        }

        private int AddIn(int id)
        {
            string body;
            return AddIn(_service, _token, "/SqlSafeRestService/" + id + "/Instances", out body);
        }

        /// <summary>The status of a GET of that path on the products' address, where add-ins serve (0 when nothing answers).</summary>
        internal static int AddIn(CoreServicesProcess service, string authorization, string path, out string body)
        {
            body = null;
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(service.BaseUrl).GetLeftPart(UriPartial.Authority) + path);
            request.Headers.TryAddWithoutValidation("Authorization", authorization);
            try
            {
                using (var response = CoreServicesProcess.Http.SendAsync(request).Result)
                {
                    body = response.Content.ReadAsStringAsync().Result;
                    return (int)response.StatusCode;
                }
            }
            catch (AggregateException)
            {
                return 0;
            }
        }

        /// <summary>Unregisters the product and waits until its add-in no longer answers.</summary>
        private void Unregister(int id)
        {
            _service.Call(_token, HttpMethod.Delete, "/Products/" + id + "?notify=false");
            for (int i = 0; i < 50 && AddIn(id) >= 500; i++)
                Thread.Sleep(200);
        }
    }
}
