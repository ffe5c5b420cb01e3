/*
 * Tests product registration, local and remote listing, data import and migration against the
 * shared core services process. A nested Listener, built on HttpListener, answers with JSON chosen
 * per request and records each request as method, path and body, so tests check both the service's
 * answer and the calls it made. Products are created in the repository through StandInRepository
 * or RepositoryHelper with names from Unique. The migration test starts a second
 * CoreServicesProcess as the destination.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Melretro.CoreServices.Helpers;
using Melretro.Tests.Repository;
using PluginCommon;
using Xunit;

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// Product registration from a product's own services, discovery and migration between dashboards. An
    /// HttpListener stands in for the product's services (GET /Product, POST /{name}/CWF/Properties) and, for
    /// GetRemoteProducts, for the other dashboard; MigrateProduct goes to a second core services process (a call back
    /// into the same one waits behind the running request).
    /// </summary>
    [Collection("CoreServicesHosts")]
    public class MigrationTests : IClassFixture<CoreServicesProcess>
    {
        /// <summary>
        /// Spliced into request bodies; the doubled escapes leave one JSON-escaped backslash in the
        /// account name.
        /// </summary>
        private const string Admin = "\"User\":\"MELRETRO\\\\Administrator\",\"Password\":\"Admin#Passw0rd\"";

        private readonly CoreServicesProcess _service;
        private readonly string _token;

        public MigrationTests(CoreServicesProcess service)
        {
            _service = service;
            _token = Inventory.Token(service);
        }

        [Fact]
        public void AddProductRegistersWhatTheProductsServicesGiveAndTellsThem()
        {
            string name = StandInRepository.Unique("Added");
            // GET /Product gets the product's description, any other request an empty body.
            using (var product = new Listener(request => request.HttpMethod == "GET"
                ? "{\"Name\":\"" + name + "\",\"ShortName\":\"A\",\"Version\":\"1.0\",\"InstanceName\":\"I1\",\"IsSelfHosted\":true,\"MinCwfVersion\":\"1.0\"}" : ""))
            {
                // Only host and port are sent; the service fetches name, version and instance from
                // the listener.
                string added = _service.Call(_token, HttpMethod.Post, "/Products/Register", "{\"Host\":\"127.0.0.1\",\"Port\":" + product.Port + "," + Admin + "}");
                int id = int.Parse(Regex.Match(added, "\"Id\":(\\d+),\"Name\":\"" + name + "\"").Groups[1].Value);
                Assert.Contains("\"ProductServicesHost\":\"127.0.0.1\",\"ProductServicesPort\":" + product.Port + ",", added);
                // First the service reads GET /Product, then posts the credentials and the new
                // product id to /{name}/CWF/Properties.
                Assert.Equal("GET /Product", product.Requests[0]);
                Assert.StartsWith("POST /" + name + "/CWF/Properties {\"User\":\"MELRETRO\\\\Administrator\"", product.Requests[1]);
                Assert.Contains("\"ProductID\":" + id + ",\"DisplayName\":\"I1\",\"IsRegistered\":true", product.Requests[1]);
                RepositoryHelper.DeleteProduct(id);
            }
        }

        [Fact]
        public void LocalProductsAreTheRegisteredOnesWithTheirServices()
        {
            // Registered here with version 2.0 and instance L1; Products/Local shows it with Host
            // localhost and Port 9000.
            var product = StandInRepository.Register(StandInRepository.Unique("Local"), "2.0", "L1");
            Assert.Contains("{\"Name\":\"" + product.Name + "\",\"Version\":\"2.0\",\"InstanceName\":\"L1\",\"Host\":\"localhost\",\"Port\":9000}",
                _service.Call(_token, HttpMethod.Get, "/Products/Local"));
        }

        [Fact]
        public void RemoteProductsLeaveOutTheOnesRegisteredHere()
        {
            var here = StandInRepository.Register(StandInRepository.Unique("Here"), "1.0", "H1");
            string other = StandInRepository.Unique("Other");
            // The remote list holds one product already registered here, with the same name and
            // instance H1, and one new product.
            using (var remote = new Listener(request => "[{\"Name\":\"" + here.Name + "\",\"InstanceName\":\"H1\"},{\"Name\":\"" + other + "\",\"InstanceName\":\"O1\",\"Port\":7}]"))
            {
                string found = _service.Call(_token, HttpMethod.Post, "/Products/Remote",
                    "{\"Location\":\"127.0.0.1:" + remote.Port + "\",\"ConnectionUser\":\"MELRETRO\\\\Administrator\",\"ConnectionPassword\":\"Admin#Passw0rd\"}");
                // Only the new product remains, with the fields the remote left out as null.
                Assert.Equal("[{\"Name\":\"" + other + "\",\"Version\":null,\"InstanceName\":\"O1\",\"Host\":null,\"Port\":7}]", found);
                // The service fetched the other side's Products/Local under the core services
                // path.
                Assert.Equal("GET /MelretroCoreServices/v1/Products/Local", remote.Requests[0]);
            }
        }

        [Fact]
        public void MigratedDataIsImportedAndKeptWithTheAttempt()
        {
            int product = Inventory.Product();
            string instance = Inventory.Name("M");
            // Ids 71 and 72 are the exporting side's ids; the database refers to the instance
            // through InstanceID 71.
            string result = _service.Call(_token, HttpMethod.Post, "/Products/" + product + "/Migrate/Data", "{\"users\":[],\"instances\":[{\"Id\":71,\"Name\":\"" + instance
                + "\",\"UtcFirstSeen\":\"/Date(1700000000000)/\",\"UtcLastSeen\":\"/Date(1700000000000)/\",\"Status\":0}],\"license\":null,\"databases\":[{\"Id\":72,\"Name\":\"sales\","
                + "\"UtcFirstSeen\":\"/Date(1700000000000)/\",\"InstanceID\":71,\"Status\":0}],\"tags\":[]}");
            // An empty capture means no recorded attempt with Status 1.
            string attempt = Regex.Match(result, "\"AttemptID\":(\\d+),\"Status\":1,").Groups[1].Value;
            Assert.NotEqual("", attempt);
            // Each imported item is reported with its SourceID, and the attempt read back by id
            // still lists the database.
            Assert.Contains("\"instances\":[{\"SourceID\":71,", result);
            Assert.Contains("\"databases\":[{\"SourceID\":72,", result);
            Assert.Contains("\"databases\":[{\"SourceID\":72,", _service.Call(_token, HttpMethod.Get, "/Products/Migrations/" + attempt));
            // The instance was imported under the test's product.
            Assert.Contains("\"Name\":\"" + instance + "\"", _service.Call(_token, HttpMethod.Post, "/Instances/Search", "{\"ProductID\":" + product + "}"));
        }

        [Fact]
        public void MigrateProductRegistersItAtTheOtherDashboardSendsItsDataAndTellsTheProduct()
        {
            string name = StandInRepository.Unique("Moved");
            using (var services = new Listener(request => request.HttpMethod == "GET"
                ? "{\"Name\":\"" + name + "\",\"ShortName\":\"M\",\"Version\":\"1.0\",\"InstanceName\":\"M2\",\"IsSelfHosted\":true,\"MinCwfVersion\":\"1.0\"}" : ""))
            using (var destination = new CoreServicesProcess())
            {
                // Made directly in the repository, with ProductServicesHost and Port pointing at
                // the listener, so the migration calls it.
                var source = RepositoryHelper.CreateProduct(new CreateProduct
                {
                    Name = name, ShortName = "M", Version = "1.0", InstanceName = "M1", RegisteringUser = "tests", RegistrationDateTime = DateTime.UtcNow,
                    Location = "localhost", ConnectionUser = @"MELRETRO\Administrator", ConnectionPassword = "Admin#Passw0rd",
                    ProductServicesHost = "127.0.0.1", ProductServicesPort = services.Port, IsSelfHosted = true, MinCwfVersion = "1.0"
                });
                string instance = Inventory.Name("MV");
                // Gives the source an instance and a licence to carry over.
                _service.Call(_token, HttpMethod.Post, "/Instances?productId=" + source.Id, "[{\"Name\":\"" + instance + "\"}]");
                _service.Call(_token, HttpMethod.Post, "/Products/" + source.Id + "/Licenses?dryRun=false", "{\"KeyString\":\"" + Inventory.Name("key") + "\",\"Expiration\":\"/Date(1800000000000)/\"}");

                // A dry run answers with AttemptID -1 and the planned instance mapping; the
                // request count below shows it made no calls to the product's services.
                string dry = _service.Call(_token, HttpMethod.Post, "/Products/" + source.Id + "/Migrate?dryRun=true",
                    "{\"Host\":\"127.0.0.1\",\"Port\":" + new Uri(destination.BaseUrl).Port + "," + Admin + "}");
                Assert.Matches("\"AttemptID\":-1,\"Status\":1,.*\"instances\":\\[\\{\"SourceID\":\\d+,\"DestID\":\\d+,\"Name\":\"" + instance + "\"\\}\\]", dry);

                string result = _service.Call(_token, HttpMethod.Post, "/Products/" + source.Id + "/Migrate",
                    "{\"Host\":\"127.0.0.1\",\"Port\":" + new Uri(destination.BaseUrl).Port + "," + Admin + "}");

                Assert.Matches("\"instances\":\\[\\{\"SourceID\":\\d+,\"DestID\":\\d+,\"Name\":\"" + instance + "\"\\}\\]", result);
                string attempt = Regex.Match(result, "\"AttemptID\":(\\d+),").Groups[1].Value;
                // Three calls, all from the real migration: GET /Product first and, last, one
                // carrying the destination port and this attempt's id.
                Assert.Equal(3, services.Requests.Count);
                Assert.Equal("GET /Product", services.Requests[0]);
                Assert.Contains("\"Port\":" + new Uri(destination.BaseUrl).Port + ",\"MigrationAttemptID\":" + attempt + ",", services.Requests[2]);
            }
        }

        /// <summary>Answers every request with the JSON answer gives it and keeps "METHOD path[ body]" of each.</summary>
        private sealed class Listener : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public readonly List<string> Requests = new List<string>();
            public readonly int Port;

            public Listener(Func<HttpListenerRequest, string> answer)
            {
                // Port 0 finds a free port, released before HttpListener takes it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                _listener.Start();
                // Serves one request at a time on a thread-pool task until Dispose closes the
                // listener, which makes GetContext throw and the task return.
                Task.Run(() =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = _listener.GetContext(); }
                        catch (HttpListenerException) { return; }
                        catch (ObjectDisposedException) { return; }
                        string body;
                        using (var reader = new StreamReader(context.Request.InputStream))
                            body = reader.ReadToEnd();
                        // Locked because the task adds to Requests while the test thread reads it.
                        lock (Requests)
                            Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + (body.Length > 0 ? " " + body : ""));
                        // The body has already been read, so answer can look at the method and URL
                        // but not at the stream.
                        var bytes = Encoding.UTF8.GetBytes(answer(context.Request));
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }
    }
}
