using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Melretro.CoreServices.Helpers;
using Melretro.Tests.Repository;
using PluginCommon;
using Xunit;

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// The core services' own background jobs, each observed in a process of its own started with the settings it
    /// needs; what a job reads at start is put into the repository (through its own code) before the process starts.
    /// </summary>
    [Collection("CoreServicesHosts")]
    public class BackgroundTests : IClassFixture<StandInRepository>
    {
        private static readonly string Admin = CoreServicesProcess.Basic(@"MELRETRO\Administrator", "Admin#Passw0rd");

        [Fact]
        public void GroomingDeletesInstancesUnseenForTheInstanceDeletionInterval()
        {
            // Unmanaged and unseen for 3 days: kept under the default interval (60 days), groomed under 1 day.
            string action;
            var stale = RepositoryHelper.CreateInstance(new CreateInstance { Name = StandInRepository.Unique("GROOM"), UtcLastSeen = DateTime.UtcNow.AddDays(-3).ToString("o") }, out action);
            using (new CoreServicesProcess(new Dictionary<string, string> { { "GroomingPeriod", "1" }, { "InstanceDeletionInterval", "1" } }))
                Assert.True(Until(90, () => RepositoryHelper.GetInstance(stale.Id) == null), "not groomed within 90 s");
        }

        [Fact]
        public void GroupCacheIsReloadedEveryCacheExpiryInMinutesAfterOneInitialize()
        {
            var member = CoreServicesProcess.Basic(@"MELRETRO\operator", "Operator#Passw0rd");
            using (var service = new CoreServicesProcess(new Dictionary<string, string> { { "CacheExpiryInMinutes", "1" } }))
            {
                // A dashboard group added after the start counts for its members once the cache is reloaded.
                string body;
                Assert.Equal(200, service.Send(HttpMethod.Post, "/Users", Admin, @"{""UserType"":""G"",""Account"":""MELRETRO\\Operators""}", out body));
                var groupId = Regex.Match(body, "\"Id\":(\\d+)").Groups[1].Value;
                Assert.Equal(200, service.Send(HttpMethod.Get, "/Products/1/Roles", Admin, null, out body));
                var guestRole = Regex.Match(body, "\"RoleID\":(\\d+),\"RoleName\":\"DashboardGuest\"").Groups[1].Value;
                Assert.Equal(200, service.Send(HttpMethod.Post, "/Permissions?hasReportPermissions=false", Admin,
                    "{\"UserID\":" + groupId + ",\"ProductID\":1,\"RoleID\":" + guestRole + "}", out body));
                Assert.Equal(400, service.Get("/Users", member));

                Assert.True(Until(90, () => service.Get("/Users", member) == 200), "group cache not reloaded within 90 s");
                Assert.Equal(1, Regex.Matches(service.ReadLog(), "CoreInitializationHelper.Initialize: entered").Count);
                Assert.Equal(200, service.Send(HttpMethod.Delete, "/Users/" + groupId, Admin, null, out body));
            }
        }

        [Fact]
        public void FilesLeftToDeleteAreDeletedAtStart()
        {
            var file = Path.GetTempFileName();
            var repository = new Melretro.CoreServices.Helpers.Repository();
            repository.AddDeleteFileLater(file);
            using (new CoreServicesProcess())
            {
                Assert.False(File.Exists(file));
                Assert.DoesNotContain(file, repository.GetDeleteFilePathsFromActionsPool());
            }
        }

        [Fact]
        public void RegisteredProductsAreToldTheDashboardPort()
        {
            // A listener on this machine stands in for the services of a registered product.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var name = StandInRepository.Unique("Notified");
            var product = RepositoryHelper.CreateProduct(new CreateProduct
            {
                Name = name, ShortName = name, Version = "1.0", InstanceName = "INST", RegisteringUser = "tests", RegistrationDateTime = DateTime.UtcNow,
                Location = "localhost", ConnectionUser = @"MELRETRO\svc", ConnectionPassword = "Svc#Passw0rd", ProductServicesHost = "127.0.0.1",
                ProductServicesPort = port, MinCwfVersion = "1.0"
            });
            try
            {
                var notification = listener.GetContextAsync();
                using (var service = new CoreServicesProcess())
                {
                    Assert.True(notification.Wait(60000), "no notification within 60 s");
                    var request = notification.Result.Request;
                    string body;
                    using (var reader = new StreamReader(request.InputStream))
                        body = reader.ReadToEnd();
                    notification.Result.Response.Close();

                    Assert.Equal("POST /" + name + "/CWF/Properties", request.HttpMethod + " " + request.Url.AbsolutePath);
                    Assert.Equal(CoreServicesProcess.Basic(@"MELRETRO\svc", "Svc#Passw0rd"), request.Headers["Authorization"]);
                    Assert.Contains("\"Port\":" + new Uri(service.BaseUrl).Port + ",", body);
                }
            }
            finally
            {
                listener.Close();
                RepositoryHelper.DeleteProduct(product.Id);
            }
        }

        [Fact]
        public void InitializeCreatesTheReportFoldersWhenSsrsIsEnabled()
        {
            // The start is not waited for: a registered product without an instance name (other tests leave such) gets
            // no folder from the report server, which ends Initialize and closes the hosts after the dashboard's
            // folders are made. Two are registered, as on a repository that no start has loaded yet the first takes
            // the dashboard's id and becomes the dashboard.
            StandInRepository.Register(StandInRepository.Unique("NoInstance"), "1.0");
            StandInRepository.Register(StandInRepository.Unique("NoInstance"), "1.0");
            using (var service = new CoreServicesProcess(new Dictionary<string, string>
            {
                { "SSRSEnabled", "True" }, { "SSRSWebserviceUrl", "http://127.0.0.1/ReportServer" },
                { "SSRSReportManagerUrl", "http://127.0.0.1/Reports" }, { "SSRSUsername", @"MELRETRO\Administrator" }
            }, false))
            {
                // /Melretro, /Melretro/<host>, then the dashboard's /Melretro/<host>/Dashboard/<host>.
                var host = Regex.Escape(Environment.MachineName);
                var folders = new Regex("Creating folder:Melretro\\s.*Creating folder:" + host + "\\s.*Creating folder:Dashboard\\s.*Creating folder:" + host + "\\s", RegexOptions.Singleline);
                Assert.True(Until(30, () => folders.IsMatch(service.ReadLog())), "report folders not created within 30 s");

                // Run has rethrown the failure of Initialize; the stop still ends cleanly.
                Assert.True(Until(30, () => service.ReadLog().Contains("Caught an AggregateException")), "Initialize did not fail within 30 s");
                Assert.True(service.Stop(30000), "still running 30 s after SIGTERM");
                Assert.DoesNotContain("Failed to start service!", service.ReadLog());
            }
        }

        private static bool Until(int seconds, Func<bool> condition)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); !condition(); Thread.Sleep(2000))
            {
                if (DateTime.Now > end)
                    return false;
            }
            return true;
        }
    }
}
