using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// Mono's configuration system fails when two threads read it for the first time at once (a DataContract serializer
// reads its section): the test collections run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// One core services process at a time: they share the repository, and each start initializes it.
    /// </summary>
    [CollectionDefinition("CoreServicesHosts", DisableParallelization = true)]
    public class CoreServicesHostsCollection
    {
    }

    /// <summary>
    /// Sign-in and authorization through the three hosts of a running core services process. The accounts are
    /// those of the stand-in account store (stubs/WindowsAccounts/accounts.txt); MELRETRO\Administrator is the
    /// initial user, a dashboard administrator.
    /// </summary>
    [Collection("CoreServicesHosts")]
    public class CoreServicesHostsTests : IClassFixture<CoreServicesProcess>
    {
        private static readonly string Admin = CoreServicesProcess.Basic(@"MELRETRO\Administrator", "Admin#Passw0rd");
        private readonly CoreServicesProcess _service;

        public CoreServicesHostsTests(CoreServicesProcess service)
        {
            _service = service;
        }

        [Fact]
        public void BasicSignInGivesATokenThatTheBusAccepts()
        {
            string body;
            Assert.Equal(200, _service.Send(HttpMethod.Get, "/authenticate/basic/?emit_token=true", Admin, null, out body));
            var token = Regex.Match(body, "\"AuthorizationHeader\":\"(ICSToken [^\"]+)\"").Groups[1].Value;

            Assert.Equal(200, _service.Get("/Version", token));
            Assert.Equal(200, _service.Send(HttpMethod.Get, "/Products", token, null, out body));
            Assert.Contains("\"Name\":\"Dashboard\"", body);
            Assert.Equal(200, _service.Send(HttpMethod.Get, "/Users", token, null, out body));
            Assert.Contains(@"""Account"":""melretro\\administrator""", body);
            Assert.Equal(200, _service.Get("/Dashboard/Widgets", token));
        }

        [Fact]
        public void WrongPasswordIsUnauthorized()
        {
            Assert.Equal(401, _service.Get("/authenticate/basic/?emit_token=true", CoreServicesProcess.Basic(@"MELRETRO\Administrator", "wrong")));
        }

        [Fact]
        public void MissingAuthorizationHeaderIsForbidden()
        {
            Assert.Equal(403, _service.Get("/Users", null));
            Assert.Equal(403, _service.Get("/Dashboard/Widgets", null));
        }

        [Fact]
        public void UserWithoutAnyPermissionIsRefused()
        {
            // The code answers "User has no permissions in any product" with 400.
            string body;
            Assert.Equal(400, _service.Send(HttpMethod.Get, "/Users", CoreServicesProcess.Basic(@"MELRETRO\visitor", "Visitor#Passw0rd"), null, out body));
            Assert.Contains("no permissions", body);
        }

        [Fact]
        public void ReadOnlyUserCanGetButNotPost()
        {
            // The administrator adds MELRETRO\reader as a guest of the dashboard (product 1) through the bus.
            string body;
            Assert.Equal(200, _service.Send(HttpMethod.Post, "/Users", Admin, @"{""UserType"":""U"",""Account"":""MELRETRO\\reader""}", out body));
            var userId = Regex.Match(body, "\"Id\":(\\d+)").Groups[1].Value;
            Assert.Equal(200, _service.Send(HttpMethod.Get, "/Products/1/Roles", Admin, null, out body));
            var guestRole = Regex.Match(body, "\"RoleID\":(\\d+),\"RoleName\":\"DashboardGuest\"").Groups[1].Value;
            Assert.Equal(200, _service.Send(HttpMethod.Post, "/Permissions?hasReportPermissions=false", Admin,
                "{\"UserID\":" + userId + ",\"ProductID\":1,\"RoleID\":" + guestRole + "}", out body));

            var reader = CoreServicesProcess.Basic(@"MELRETRO\reader", "Reader#Passw0rd");
            Assert.Equal(200, _service.Get("/Users", reader));
            Assert.Equal(403, _service.Send(HttpMethod.Post, "/Users", reader, @"{""UserType"":""U"",""Account"":""MELRETRO\\visitor""}", out body));
        }
    }

    [Collection("CoreServicesHosts")]
    public class CoreServicesStopTests
    {
        [Fact]
        public void StopsCleanlyOnSigterm()
        {
            using (var service = new CoreServicesProcess())
            {
                Assert.Equal(403, service.Get("/Version", null));
                Assert.True(service.Stop(30000), "still running 30 s after SIGTERM");
                Assert.Equal(0, service.Process.ExitCode);
                Assert.Equal(0, service.Get("/Version", null));
            }
        }

        [Fact]
        public void StopsCleanlyOnSigtermAfterItsHostsFailedToOpen()
        {
            // Another listener holds the service's port.
            var taken = new TcpListener(IPAddress.Any, 0);
            taken.Start();
            try
            {
                var port = ((IPEndPoint)taken.LocalEndpoint).Port.ToString();
                using (var service = new CoreServicesProcess(new Dictionary<string, string> { { "ServicePort", port } }, false))
                {
                    for (var i = 0; i < 60 && !service.ReadLog().Contains("} OnStart: exiting"); i++)
                        Thread.Sleep(1000);
                    Assert.Contains("Error while starting REST services.", service.ReadLog());
                    // mono-service takes SIGTERM to OnStop only once OnStart has returned and it waits for signals.
                    Thread.Sleep(2000);
                    Assert.True(service.Stop(30000), "still running 30 s after SIGTERM");
                    Assert.Equal(0, service.Process.ExitCode);
                }
            }
            finally
            {
                taken.Stop();
            }
        }
    }
}
