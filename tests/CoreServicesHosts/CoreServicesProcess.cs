/*
 * Runs the built core services under mono-service from a private temporary folder and gives tests
 * an HTTP client onto them. The constructor walks up from the test's base directory to the build
 * output, copies it without Logs, takes a free loopback port, and rewrites ServicePort and any
 * given settings in the exe.config. It then starts the process through /bin/sh, with output in
 * out.txt, and polls GET /Version until anything answers. Send and Get address BaseUrl and report
 * transport failures as 0; Stop sends SIGTERM, and Dispose ends the process and deletes the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// The built core services run as a service under Mono (mono-service --no-daemon), from a copy of their output
    /// folder set to a free ServicePort, over the SQL Server stand-in that test.sh starts (SQLSERVER_STANDIN_PORT).
    /// </summary>
    public sealed class CoreServicesProcess : IDisposable
    {
        /// <summary>
        /// Static, so every instance shares one client and its connections; a timeout surfaces from
        /// .Result as AggregateException, which Send turns into 0.
        /// </summary>
        public static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>
        /// A new GUID-named folder per instance, so two processes never share the app copy, lock
        /// file, registry or out.txt.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "coreservices-test-" + Guid.NewGuid().ToString("N"));

        public CoreServicesProcess() : this(null)
        {
        }

        /// <summary>
        /// With these settings (name to value) replaced in the service's exe.config; without waitUntilUp it returns
        /// as soon as the process is started.
        /// </summary>
        internal CoreServicesProcess(IDictionary<string, string> settings, bool waitUntilUp = true)
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one directory at a time until a Melretro.CoreServices folder sits beside it;
            // TrimEnd('/') makes GetDirectoryName drop a whole directory rather than just the
            // trailing slash.
            while (!Directory.Exists(Path.Combine(root, "Melretro.CoreServices")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            var app = Path.Combine(_dir, "app");
            Copy(Path.Combine(root, "Melretro.CoreServices", "bin", "Debug"), app);

            // Port 0 lets the OS pick a free loopback port, which is read and released so the
            // service can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var config = Path.Combine(app, "Melretro.CoreServices.exe.config");
            // Group 1 keeps everything from the setting's name up to its <value>, so only the
            // digits change, e.g. <value>N</value> becomes <value>51234</value> when 51234 was
            // picked.
            var text = Regex.Replace(File.ReadAllText(config), "(name=\"ServicePort\"[^>]*>\\s*<value>)\\d+", "${1}" + port);
            foreach (var setting in settings ?? new Dictionary<string, string>())
                text = Regex.Replace(text, "(name=\"" + setting.Key + "\"[^>]*>\\s*<value)(?: />|>[^<]*</value>)", "${1}>" + setting.Value + "</value>");
            File.WriteAllText(config, text);
            BaseUrl = "http://127.0.0.1:" + port + "/MelretroCoreServices/v1";

            var sqlPort = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PORT") ?? "14330";
            var database = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_DATABASE") ?? "MelretroCWFRepository";
            // exec lets mono-service replace the shell, so Process.Id is the service's own pid,
            // which Stop signals; --no-daemon keeps it in the foreground, and stdout and stderr
            // both go to out.txt.
            var start = new ProcessStartInfo("/bin/sh", string.Format(
                "-c \"exec mono-service --no-daemon -l:{0}/lock -d:{1} Melretro.CoreServices.exe -HOST:127.0.0.1,{2} -DATABASE:{3} > {0}/out.txt 2>&1\"",
                _dir, app, sqlPort, database)) { UseShellExecute = false };
            // MONO_IOMAP=all lets Mono resolve Windows-style paths case-insensitively, and the
            // registry path keeps the service's registry writes inside the temp folder.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_dir, "registry");
            Process = Process.Start(start);

            // Up once the bus answers at all (403 without an Authorization header).
            for (var i = 0; waitUntilUp && Get("/Version", null) == 0; i++)
            {
                // Gives up after 120 failed polls, about a minute of sleeps plus request time, or
                // at once if the process has exited; Dispose runs first, since a constructor that
                // throws leaves the caller nothing to dispose.
                if (Process.HasExited || i == 120)
                {
                    var output = File.Exists(Path.Combine(_dir, "out.txt")) ? File.ReadAllText(Path.Combine(_dir, "out.txt")) : "";
                    Dispose();
                    throw new InvalidOperationException("The core services did not start: " + output);
                }
                Thread.Sleep(500);
            }
        }

        public string BaseUrl { get; private set; }

        public Process Process { get; private set; }

        public static string Basic(string account, string password)
        {
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(account + ":" + password));
        }

        /// <summary>The status of GET BaseUrl+path (0 when nothing answers).</summary>
        public int Get(string path, string authorization)
        {
            string body;
            return Send(HttpMethod.Get, path, authorization, null, out body);
        }

        public int Send(HttpMethod method, string path, string authorization, string json, out string body)
        {
            var request = new HttpRequestMessage(method, BaseUrl + path);
            if (authorization != null)
                request.Headers.TryAddWithoutValidation("Authorization", authorization);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            try
            {
                // Blocks on .Result; refused connections and timeouts arrive as AggregateException
                // and become status 0 with a null body, which the startup poll relies on.
                using (var response = Http.SendAsync(request).Result)
                {
                    body = response.Content.ReadAsStringAsync().Result;
                    return (int)response.StatusCode;
                }
            }
            catch (AggregateException)
            {
                body = null;
                return 0;
            }
        }

        /// <summary>What the service has written to its log (Logs/*.log in its folder) so far.</summary>
        public string ReadLog()
        {
            var logs = Path.Combine(_dir, "app", "Logs");
            // Concatenates every *.log file in the order GetFiles lists them; empty when the
            // service has not created Logs yet.
            return Directory.Exists(logs) ? string.Concat(Directory.GetFiles(logs, "*.log").Select(File.ReadAllText)) : "";
        }

        /// <summary>Sends SIGTERM, as a service manager stops it; true when it has exited within the time.</summary>
        public bool Stop(int milliseconds)
        {
            // Waits for the kill command itself to finish, then times only the service's exit.
            Process.Start("kill", "-TERM " + Process.Id).WaitForExit();
            return Process.WaitForExit(milliseconds);
        }

        public void Dispose()
        {
            // SIGTERM is tried first, and Kill follows only when the process is still running
            // after 30 s; the folder is deleted once the process has ended.
            if (!Process.HasExited && !Stop(30000))
                Process.Kill();
            Directory.Delete(_dir, true);
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            // Recursive, and skips every directory named Logs at any depth, so ReadLog sees only
            // what this run writes.
            foreach (var dir in Directory.GetDirectories(from).Where(d => Path.GetFileName(d) != "Logs"))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
