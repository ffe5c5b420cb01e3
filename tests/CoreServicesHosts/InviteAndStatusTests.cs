/*
 * Starts its own core services process in each test, with the settings that test needs, instead of
 * sharing a fixture. The invite test points SmtpServerPort at a local TcpListener, lets ReceiveOne
 * take one message on a background task, posts InviteUser, and then checks the captured SMTP
 * transcript. The status test puts the body of GET /Version into the expected GET /Status answer.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// InviteUser (mail through the SMTP settings) and GetServiceStatus of a running core services process, each
    /// started with the settings it needs.
    /// </summary>
    [Collection("CoreServicesHosts")]
    public class InviteAndStatusTests
    {
        /// <summary>
        /// A Basic header, used directly with Send, since these tests hold no token.
        /// </summary>
        private static readonly string Admin = CoreServicesProcess.Basic(@"MELRETRO\Administrator", "Admin#Passw0rd");

        [Fact]
        public async Task InviteUserMailsTheMessageOfTheSettingsWithTheConsoleAddress()
        {
            var smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            try
            {
                // ReceiveOne blocks in its accept on the thread pool while this thread starts the
                // service and posts the invite.
                var received = Task.Run(() => ReceiveOne(smtp));
                var settings = new Dictionary<string, string> { { "SmtpServerPort", ((IPEndPoint)smtp.LocalEndpoint).Port.ToString() }, { "EmailUserName", "cwf@melretro.test" } };
                using (var service = new CoreServicesProcess(settings))
                {
                    string body;
                    Assert.Equal(200, service.Send(HttpMethod.Post, "/InviteUser", Admin, @"{""To"":""new.user@melretro.test"",""ConsoleUrl"":""http://console.melretro.test/""}", out body));
                }
                // Fails after 30 s without a complete message, instead of hanging on the accept.
                Assert.Same(received, await Task.WhenAny(received, Task.Delay(30000)));
                var mail = await received;
                Assert.Contains("RCPT TO:<new.user@melretro.test>", mail);
                Assert.Contains("From: cwf@melretro.test", mail);
                Assert.Contains("Subject: Welcome to Melretro CWF", mail);
                Assert.Contains("You can start accessing the console at http://console.melretro.test/.", mail);
            }
            finally
            {
                smtp.Stop();
            }
        }

        [Fact]
        public void StatusIsRunningWithTheVersionsOfTheServiceAndTheRepository()
        {
            using (var service = new CoreServicesProcess())
            {
                string version, status;
                // The Version body goes into the expected status text unchanged, so both answers
                // must render the version the same way.
                Assert.Equal(200, service.Send(HttpMethod.Get, "/Version", Admin, null, out version));
                Assert.Equal(200, service.Send(HttpMethod.Get, "/Status", Admin, null, out status));
                // The stand-in's repository is version 1.0.0.0 (stubs/SqlServer/sql/schema.sql).
                Assert.Equal("{\"Status\":\"Running\",\"Version\":" + version + ",\"RepositoryVersion\":\"1.0.0.0\"}", status);
            }
        }

        /// <summary>Enough SMTP to take one message: every command is answered 250, DATA is read up to its ".".</summary>
        private static string ReceiveOne(TcpListener listener)
        {
            using (var client = listener.AcceptTcpClient())
            {
                // ASCII with CRLF line ends, as SMTP uses; AutoFlush sends each reply as soon as
                // it is written.
                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                var mail = new StringBuilder();
                writer.WriteLine("220 localhost");
                string line;
                // Records each command until QUIT or end of stream; every command, and the end of
                // DATA, is answered 250.
                while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT"))
                {
                    mail.AppendLine(line);
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 end with .");
                        // After DATA, headers and body lines alike go into the transcript, up to
                        // the lone dot.
                        for (line = reader.ReadLine(); line != null && line != "."; line = reader.ReadLine())
                            mail.AppendLine(line);
                    }
                    writer.WriteLine("250 ok");
                }
                // line is null only when the stream ended without QUIT; then no goodbye is sent.
                if (line != null)
                    writer.WriteLine("221 bye");
                return mail.ToString();
            }
        }
    }
}
