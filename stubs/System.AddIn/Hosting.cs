// Stand-in for System.AddIn.Hosting (absent from Mono). AddInStore finds add-ins under a pipeline root
// (Contracts, AddInViews, AddInSideAdapters, HostSideAdapters, AddIns/<add-in>) by the pipeline attributes:
// add-in -> its add-in view -> an add-in-side adapter built from that view that implements a contract -> a
// host-side adapter built from that contract that is the host view. AddInToken.Activate builds that chain in
// the caller's AppDomain (no isolation, so the security level is not enforced).
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.AddIn.Hosting
{
    public enum AddInSecurityLevel
    {
        /// <summary>
        /// Host is the only level in this stub, while the public System.AddIn enum also has
        /// Internet, Intranet and FullTrust.
        /// </summary>
        Host
    }

    public static class AddInStore
    {
        private static readonly string[] Segments = { "Contracts", "AddInViews", "AddInSideAdapters", "HostSideAdapters" };
        /// <summary>
        /// This stub keeps scan results only in this process's memory, keyed by the full root path.
        /// The public AddInStore.Rebuild writes what it finds to store files under the pipeline
        /// root instead.
        /// </summary>
        private static readonly Dictionary<string, List<AddInToken>> Stores = new Dictionary<string, List<AddInToken>>();
        private static bool _resolving;

        /// <summary>Scans the pipeline root again; returns warnings about what could not be used.</summary>
        public static string[] Rebuild(string addInsRoot)
        {
            string root = Path.GetFullPath(addInsRoot);
            var warnings = new List<string>();
            lock (Stores)
            {
                if (!_resolving)
                {
                    AppDomain.CurrentDomain.AssemblyResolve += Resolve;
                    _resolving = true;
                }
                Stores[root] = new List<AddInToken>();
            }

            var contracts = Types(Path.Combine(root, "Contracts"), warnings).Where(t => t.IsInterface && t.IsDefined(typeof(AddInContractAttribute), false)).ToList();
            var views = Types(Path.Combine(root, "AddInViews"), warnings).Where(t => t.IsDefined(typeof(AddInBaseAttribute), false)).ToList();
            var addInAdapters = Types(Path.Combine(root, "AddInSideAdapters"), warnings).Where(t => t.IsDefined(typeof(AddInAdapterAttribute), false)).ToList();
            var hostAdapters = Types(Path.Combine(root, "HostSideAdapters"), warnings).Where(t => t.IsDefined(typeof(HostAdapterAttribute), false)).ToList();

            var tokens = new List<AddInToken>();
            string addInsDir = Path.Combine(root, "AddIns");
            string[] addInDirs = Directory.Exists(addInsDir) ? Directory.GetDirectories(addInsDir) : new string[0];
            foreach (Type addIn in addInDirs.SelectMany(d => Types(d, warnings)).Where(t => !t.IsAbstract && t.IsDefined(typeof(AddInAttribute), false)))
            {
                var attribute = (AddInAttribute)addIn.GetCustomAttributes(typeof(AddInAttribute), false)[0];
                int before = tokens.Count;
                foreach (Type view in views.Where(v => v.IsAssignableFrom(addIn)))
                    foreach (Type addInAdapter in addInAdapters.Where(a => TakesOne(a, view)))
                        foreach (Type contract in contracts.Where(c => c.IsAssignableFrom(addInAdapter)))
                            foreach (Type hostAdapter in hostAdapters.Where(h => TakesOne(h, contract)))
                                tokens.Add(new AddInToken(attribute, addIn, addInAdapter, hostAdapter));
                if (tokens.Count == before)
                    warnings.Add("No pipeline connects add-in " + addIn.FullName + " to a host view.");
            }
            lock (Stores)
                Stores[root] = tokens;
            return warnings.ToArray();
        }

        /// <summary>Scans the root only if it has not been scanned yet.</summary>
        public static string[] Update(string addInsRoot)
        {
            // In this stub, a root that has been scanned once is never scanned again, even after
            // its segment or add-in files change. The public Update rebuilds the store when it
            // finds new or changed pipeline files.
            lock (Stores)
                if (Stores.ContainsKey(Path.GetFullPath(addInsRoot))) return new string[0];
            return Rebuild(addInsRoot);
        }

        /// <summary>The add-ins found by the last scan of the root whose pipeline ends in hostViewOfAddIn.</summary>
        public static Collection<AddInToken> FindAddIns(Type hostViewOfAddIn, string addInsRoot)
        {
            List<AddInToken> tokens;
            lock (Stores)
                Stores.TryGetValue(Path.GetFullPath(addInsRoot), out tokens);
            return new Collection<AddInToken>((tokens ?? new List<AddInToken>()).Where(t => hostViewOfAddIn.IsAssignableFrom(t.HostAdapter)).ToList());
        }

        private static bool TakesOne(Type adapter, Type parameter)
        {
            return adapter.GetConstructors().Any(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType == parameter);
        }

        private static IEnumerable<Type> Types(string folder, List<string> warnings)
        {
            var types = new List<Type>();
            if (!Directory.Exists(folder)) return types;
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                try
                {
                    types.AddRange(Load(file).GetTypes());
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types.AddRange(ex.Types.Where(t => t != null));
                    warnings.Add("Some types of " + file + " could not be loaded: " + ex.LoaderExceptions.FirstOrDefault()?.Message);
                }
                catch (Exception ex)
                {
                    warnings.Add("Could not load " + file + ": " + ex.Message);
                }
            }
            return types;
        }

        // One copy of each assembly: a pipeline dll the host has already loaded (e.g. a shared view) is reused.
        private static Assembly Load(string file)
        {
            return Loaded(AssemblyName.GetAssemblyName(file).Name) ?? Assembly.LoadFrom(file);
        }

        private static Assembly Loaded(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
        }

        // Pipeline assemblies reference each other across the segment folders, which the loader does not probe.
        private static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            Assembly loaded = Loaded(name);
            if (loaded != null) return loaded;
            List<string> roots;
            lock (Stores)
                roots = Stores.Keys.ToList();
            foreach (string root in roots)
            {
                string addIns = Path.Combine(root, "AddIns");
                var folders = Segments.Select(s => Path.Combine(root, s))
                    .Concat(Directory.Exists(addIns) ? Directory.GetDirectories(addIns) : new string[0]);
                string file = folders.Select(f => Path.Combine(f, name + ".dll")).FirstOrDefault(File.Exists);
                if (file != null) return Assembly.LoadFrom(file);
            }
            return null;
        }
    }

    /// <summary>One add-in reachable through one pipeline.</summary>
    public sealed class AddInToken
    {
        private readonly AddInAttribute _attribute;
        private readonly Type _addIn;
        private readonly Type _addInAdapter;

        internal AddInToken(AddInAttribute attribute, Type addIn, Type addInAdapter, Type hostAdapter)
        {
            _attribute = attribute;
            _addIn = addIn;
            _addInAdapter = addInAdapter;
            HostAdapter = hostAdapter;
        }

        internal Type HostAdapter { get; }

        public string Name => _attribute.Name;

        public string Version => _attribute.Version;

        /// <summary>Creates the add-in, wraps it in its add-in-side adapter, then in the host-side adapter.</summary>
        public T Activate<T>(AddInSecurityLevel trustLevel)
        {
            object addIn = Activator.CreateInstance(_addIn);
            var contract = (IContract)Activator.CreateInstance(_addInAdapter, addIn);
            object hostView = Activator.CreateInstance(HostAdapter, contract);
            new AddInController(this, contract, hostView);
            return (T)hostView;
        }
    }

    /// <summary>Ties an activated host view to its token; Shutdown releases the add-in.</summary>
    public sealed class AddInController
    {
        private static readonly ConditionalWeakTable<object, AddInController> Controllers = new ConditionalWeakTable<object, AddInController>();
        private readonly ContractHandle _handle;
        private readonly object _hostView;

        internal AddInController(AddInToken token, IContract contract, object hostView)
        {
            Token = token;
            _handle = new ContractHandle(contract);
            _hostView = hostView;
            Controllers.Add(hostView, this);
        }

        public AddInToken Token { get; }

        public static AddInController GetAddInController(object addInView)
        {
            if (addInView == null) throw new ArgumentNullException(nameof(addInView));
            AddInController controller;
            if (Controllers.TryGetValue(addInView, out controller)) return controller;
            throw new ArgumentException("The object is not an activated add-in.", nameof(addInView));
        }

        public void Shutdown()
        {
            _handle.Dispose();
            Controllers.Remove(_hostView);
        }
    }
}
