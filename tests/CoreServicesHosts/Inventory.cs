using System.Net.Http;
using System.Text.RegularExpressions;
using Melretro.Tests.Repository;
using Xunit;

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// Shared by the alert, instance, database and licence tests: the administrator's bus token, a product of the
    /// test's own, and requests that must succeed. The product needs no add-in, so it is registered the way the
    /// Repository tests do it, through RepositoryHelper.CreateProduct in the repository that the service runs on.
    /// </summary>
    internal static class Inventory
    {
        static Inventory()
        {
            new StandInRepository();
        }

        public static string Token(CoreServicesProcess service)
        {
            string body;
            Assert.Equal(200, service.Send(HttpMethod.Get, "/authenticate/basic/?emit_token=true",
                CoreServicesProcess.Basic(@"MELRETRO\Administrator", "Admin#Passw0rd"), null, out body));
            return Regex.Match(body, "\"AuthorizationHeader\":\"(ICSToken [^\"]+)\"").Groups[1].Value;
        }

        public static int Product()
        {
            return StandInRepository.Register(StandInRepository.Unique("Inv"), "1.0").Id;
        }

        /// <summary>A name no other test uses (instance names are stored upper-cased).</summary>
        public static string Name(string prefix)
        {
            return StandInRepository.Unique(prefix).ToUpperInvariant();
        }

        /// <summary>The answer's body; fails unless the status is the expected one.</summary>
        public static string Call(this CoreServicesProcess service, string token, HttpMethod method, string path, string json = null, int status = 200)
        {
            string body;
            Assert.Equal(status, service.Send(method, path, token, json, out body));
            return body;
        }

        /// <summary>The id of the instance or database of that name in the body.</summary>
        public static int IdOf(string body, string name)
        {
            return int.Parse(Regex.Match(body, "\"Id\":(\\d+),\"Name\":\"" + name + "\"").Groups[1].Value);
        }
    }
}
