using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// The SQL safe add-in inside running core services: its product uploaded with its Location at the SQL safe
    /// management stand-in (stubs/SqlSafeManagementService), its proxy called through the product's URL.
    /// </summary>
    [Collection("CoreServicesHosts")]
    public class SqlSafeAddInHostTests : IClassFixture<CoreServicesProcess>
    {
        private readonly CoreServicesProcess _service;
        private readonly string _root;

        public SqlSafeAddInHostTests(CoreServicesProcess service)
        {
            _service = service;
            _root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(_root, "Melretro.CoreServices")))
                _root = Path.GetDirectoryName(_root.TrimEnd('/'));
        }

        [Fact]
        public void ProxyForbidsAnUnknownSchemeThenForwardsToTheManagementService()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var standIn = Process.Start(new ProcessStartInfo("mono", "SqlSafeManagementService.exe " + port)
            {
                WorkingDirectory = Path.Combine(_root, "stubs", "SqlSafeManagementService", "bin", "Debug"), UseShellExecute = false
            });
            string token = Inventory.Token(_service);
            try
            {
                int id = Register("http://127.0.0.1:" + port + "/SqlSafeRestService");
                string body;
                try
                {
                    Assert.Equal(403, Proxy(id, "Bearer none", out body));
                    Assert.Equal(200, Proxy(id, token, out body));
                    Assert.Contains("\"InstanceName\":\"SRV1\\\\INST\"", body);
                    Assert.Contains("\"SQLServerVersion\":\"13.0.5026.0\"", body);
                    // Once the product's address is cached, a request still needs the caller's own token.
                    Assert.Equal(403, Proxy(id, "Bearer none", out body));
                }
                finally
                {
                    // The add-in serves one product per RestURL: wait until it is gone.
                    _service.Call(token, HttpMethod.Delete, "/Products/" + id + "?notify=false");
                    for (int i = 0; i < 50 && Proxy(id, token, out body) == 200; i++)
                        Thread.Sleep(200);
                }
            }
            finally
            {
                standIn.Kill();
            }
        }

        /// <summary>Uploads the SQL safe product (as Melretro.SQLsafe.CWFPlugin.Common's client does) with that Location; its id.</summary>
        private int Register(string location)
        {
            string json = "{\"Name\":\"SQLSafe\",\"ShortName\":\"SQLsafe\",\"Version\":\"9.1.0.65\",\"Location\":\"" + location + "\","
                + "\"ConnectionUser\":\"MELRETRO\\\\Administrator\",\"ConnectionPassword\":\"Admin#Passw0rd\",\"RestURL\":\"/SqlSafeRestService\",\"WebURL\":\"/sqlsafe\",\"JarFile\":\"SQLSafe.jar\",\"IsTaggable\":1}";
            return ProductRegistrationTests.Id(ProductRegistrationTests.Upload(_service, "/RegisterProduct/?displayName=" + Inventory.Name("safe"), json));
        }

        /// <summary>The status of GET GetManagedInstances through the product's proxy (0 when nothing answers).</summary>
        private int Proxy(int id, string authorization, out string body)
        {
            return ProductRegistrationTests.AddIn(_service, authorization, "/SqlSafeRestService/" + id + "/IInstanceService/GetManagedInstances", out body);
        }
    }
}
