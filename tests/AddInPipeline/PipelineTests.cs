/*
 * Builds a throwaway add-in pipeline directory from the core services' built segments and this
 * test assembly, rebuilds and queries the add-in store for it, and activates the single add-in
 * found through the host view. The two tests then drive calls in each direction: host to add-in
 * through getRESTUrl, and add-in back to a mocked host object through StartREST. Each test gets
 * its own root under the temp folder, which Dispose removes.
 */
using System;
using System.AddIn;
using System.AddIn.Hosting;
using System.IO;
using System.Linq;
using Moq;
using PluginAddInView;
using PluginCommon;
using Xunit;

namespace Melretro.Tests.AddInPipeline
{
    /// <summary>
    /// Lays out a pipeline root from the segments the build copied under the core services' output
    /// (ProductPlugins/Contracts, AddInViews, AddInSideAdapters, HostSideAdapters) plus AddIns/ holding this
    /// test assembly, whose TestAddIn stands for a V2 add-in, then discovers and activates it as Melretro.CoreServices does.
    /// </summary>
    public class PipelineTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test lays out and deletes
        /// its own pipeline root.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "addin-pipeline-" + Guid.NewGuid().ToString("N"));

        private PluginHVA.IPlugin Activate()
        {
            // Trimming the trailing separator lets GetFileName return the configuration folder
            // (.../bin/Debug/ gives Debug), which then picks the core services' output built under
            // the same name.
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            // Three levels up from bin/<config> is the folder that holds both projects.
            string built = Path.Combine(bin, "..", "..", "..", "Melretro.CoreServices", "bin", Path.GetFileName(bin), "ProductPlugins");
            foreach (string segment in new[] { "Contracts", "AddInViews", "AddInSideAdapters", "HostSideAdapters" })
            {
                Directory.CreateDirectory(Path.Combine(_root, segment));
                foreach (string dll in Directory.GetFiles(Path.Combine(built, segment), "*.dll"))
                    File.Copy(dll, Path.Combine(_root, segment, Path.GetFileName(dll)));
            }
            string addIn = Path.Combine(_root, "AddIns", "PipelineTestAddIn-1.0");
            Directory.CreateDirectory(addIn);
            File.Copy(typeof(TestAddIn).Assembly.Location, Path.Combine(addIn, "Melretro.Tests.dll"));

            // Rebuild returns the warnings it found while building the store's cache, and the test
            // wants none.
            Assert.Empty(AddInStore.Rebuild(_root));
            // Single fails unless exactly one add-in matches the host view.
            AddInToken token = AddInStore.FindAddIns(typeof(PluginHVA.IPlugin), _root).Single();
            return token.Activate<PluginHVA.IPlugin>(AddInSecurityLevel.Host);
        }

        [Fact]
        public void HostViewCallReachesAddIn()
        {
            PluginHVA.IPlugin plugin = Activate();

            Assert.Equal("rest/7", plugin.getRESTUrl("7"));
            Assert.Equal("PipelineTestAddIn", AddInController.GetAddInController(plugin).Token.Name);
        }

        [Fact]
        public void AddInCallOnHostObjectReachesHost()
        {
            PluginHVA.IPlugin plugin = Activate();
            var host = new Mock<PluginHVA.HostObject>();
            // Initialize must come first, because TestAddIn keeps the host object it is given and
            // StartREST calls through it.
            plugin.Initialize(host.Object);

            plugin.StartREST("7", "http://localhost:1/sqlsafe");

            // Verify passes if the mock saw at least one GetPrincipal call with this exact URL.
            host.Verify(h => h.GetPrincipal("http://localhost:1/sqlsafe"));
        }

        public void Dispose()
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }
    }

    /// <summary>A V2 add-in that answers getRESTUrl itself and calls back into the host on StartREST.</summary>
    [AddIn("PipelineTestAddIn", Version = "1.0")]
    public class TestAddIn : IPluginV2
    {
        private HostObject _host;
        public void Initialize(HostObject hostObj) { _host = hostObj; }
        public string getWebUrl(string productId) => null;
        public string getRESTUrl(string productId) => "rest/" + productId;
        public void StartREST(string productId, string urlAuthority) { _host.GetPrincipal(urlAuthority); }
        public void StopREST(string productId) { }
        public void ManageInstance(Product product, string status, Instance instance) { }
        public void ManageDatabase(Product product, string status, Database database) { }
        public void OnElevatedLocalTag(Product product, Tag newTag) { }
        public void OnMigration(Product product, MigrateProductResult result) { }
    }
}
