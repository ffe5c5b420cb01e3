/*
 * Takes a one-time snapshot of runtime, operating-system, cluster, process and application details
 * when a SystemMetrics is constructed. The values come from Environment, the current Process,
 * Win32 calls made through P/Invoke, and the registry. Each value is stored in a readonly field.
 * CLRMetrics, OSMetrics and ProcessMetrics are views that read those fields through a reference to
 * the owning instance. If the constructor throws, the error is logged and every field not yet
 * assigned keeps its default; the three views may then be null. GetSystemInfo is separate from the
 * snapshot: it queries WMI on each call for the hardware maker, model and processor counts.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using Microsoft.Win32;
using TracerX;
using System.IO;

namespace Melretro.CoreServices.Common.Diagnostics
{
    /// <summary>
    /// Gets system performance and capability metrics for the current environment.
    /// </summary>
    public class SystemMetrics
    {
        #region Struct/Enum Definitions
        /// <summary>
        /// Field order and sizes must match the native structure. Length must hold the structure
        /// size before it is passed to GlobalMemoryStatusEx.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MEMORYSTATUSEX
        {
            public int Length;
            public int MemoryLoad;
            public ulong TotalPhysical;
            public ulong AvailablePhysical;
            public ulong TotalPageFile;
            public ulong AvailablePageFile;
            public ulong TotalVirtual;
            public ulong AvailableVirtual;
            public ulong AvailableExtendedVirtual;
        }

        /// <summary>
        /// Read from the buffer that NetWkstaGetInfo returns at level 100. The two strings are
        /// marshalled from native pointers into managed strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct WKSTA_INFO_100
        {
            public uint wki100_platform_id;
            public string wki100_computername;
            public string wki100_langroup;
            public uint wki100_ver_major;
            public uint wki100_ver_minor;
        }

        /// <summary>
        /// Each state includes the flags of the states before it; for example, Running is 0x1 | 0x2
        /// | 0x10 = 0x13.
        /// </summary>
        public enum ClusterState
        {
            NotInstalled = 0,
            NotConfigured = CLUSTER_INSTALLED,
            NotRunning = CLUSTER_INSTALLED | CLUSTER_CONFIGURED,
            Running = CLUSTER_INSTALLED | CLUSTER_CONFIGURED | CLUSTER_RUNNING,
        }
        #endregion

        #region P-Invoke Definition
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);
        [DllImport("netapi32.dll", CharSet = CharSet.Auto, SetLastError = false)]
        static extern int NetWkstaGetInfo(IntPtr name, int level, ref IntPtr ptr);
        [DllImport("netapi32.dll")]
        static extern int NetApiBufferFree(IntPtr ptr);
        /// <summary>
        /// LoadLibrary, GetProcAddress and FreeLibrary let getNodeClusterState load Clusapi.dll at
        /// run time. A machine without that library gives a zero handle instead of a load failure
        /// at the call.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern IntPtr LoadLibrary(string dllToLoad);
        [DllImport("kernel32.dll")]
        static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);
        [DllImport("kernel32.dll")]
        static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Matches GetNodeClusterState, which takes a wide-string node name and writes the state as
        /// a 4-byte unsigned value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        private delegate int PCLUSAPI_GET_NODE_CLUSTER_STATE(
        [MarshalAs(UnmanagedType.LPWStr)] string nodeName,
        [MarshalAs(UnmanagedType.U4)] out ClusterState clusterState);
        #endregion

        /// <summary>
        /// The three flag constants below are combined in ClusterState.
        /// </summary>
        private static TracerX.Logger logX = TracerX.Logger.GetLogger("SystemMetrics");

        internal const Int32 CLUSTER_INSTALLED = 0x00000001;
        internal const Int32 CLUSTER_CONFIGURED = 0x00000002;
        internal const Int32 CLUSTER_RUNNING = 0x00000010;

        private readonly Version clrVersion;
        private readonly int clrIntSize;
        private readonly Version osVersion;
        private readonly string osServicePack;
        private readonly string osArchitecture;
        private readonly int osMemLoad;
        private readonly ulong osMemTotalPhysical;
        private readonly ulong osMemAvailPhysical;
        private readonly ulong osMemTotalPageFile;
        private readonly ulong osMemAvailPageFile;
        private readonly ulong osMemTotalVirtual;
        private readonly ulong osMemAvailVirtual;
        [OptionalField]
        private readonly Version osDotNetFxVersion;
        [OptionalField]
        private readonly ClusterState osClusterState;
        [OptionalField]
        private readonly string[] osClusterNodeNames;
        private readonly string procUserName;
        private readonly string procUserDomainName;
        private readonly long procMemPeakWorkingSet;
        private readonly long procMemPrivateBytes;
        private readonly long procMemWorkingSet;
        private readonly int procId;
        private readonly string applicationFolder;
        private readonly Version applicationVersion;
        private readonly TimeZone applicationTimeZone;
        private readonly DateTime timeStamp;
        private readonly string machineName;

        /// <summary>
        /// These are assigned last in the constructor, after every field they read has been set.
        /// </summary>
        private readonly CLRMetrics clr;
        private readonly OSMetrics os;
        private readonly ProcessMetrics proc;

        #region Constructors
        public SystemMetrics()
        {
            try
            {
                System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                MEMORYSTATUSEX memStatus = new MEMORYSTATUSEX();
                // Length must be set before the call, as required by the native structure.
                memStatus.Length = Marshal.SizeOf(memStatus);
                GlobalMemoryStatusEx(ref memStatus);

                StringBuilder stbMachineName = new StringBuilder();
                IntPtr ptrWkstaInfo = IntPtr.Zero;
                // A zero name pointer queries the local machine, and a result of 0 is success. The
                // machine name then becomes "langroup\computername", such as "WORKGROUP\HOST1". If
                // the call fails, the machine name stays empty.
                int result = NetWkstaGetInfo(IntPtr.Zero, 100, ref ptrWkstaInfo);
                if (result == 0 && ptrWkstaInfo != IntPtr.Zero)
                {
                    WKSTA_INFO_100 wksta_info_100 = (WKSTA_INFO_100)Marshal.PtrToStructure(ptrWkstaInfo, typeof(WKSTA_INFO_100));
                    stbMachineName.Append(wksta_info_100.wki100_langroup);
                    stbMachineName.Append("\\");
                    stbMachineName.Append(wksta_info_100.wki100_computername);
                    // The native buffer is freed only after PtrToStructure has copied its strings
                    // into managed strings.
                    NetApiBufferFree(ptrWkstaInfo);
                }

                // CLR Metrics
                this.clrVersion = Environment.Version;
                this.clrIntSize = IntPtr.Size;

                // Operating System Metrics (gathered from CLR/WinAPI)
                this.osVersion = Environment.OSVersion.Version;
                // An empty or null service pack string is reported as "RTM".
                this.osServicePack = !string.IsNullOrEmpty(Environment.OSVersion.ServicePack) ? Environment.OSVersion.ServicePack : "RTM";
                // PROCESSOR_ARCHITEW6432 is set for a 32-bit process on 64-bit Windows. Preferring
                // it reports the operating system's architecture rather than the process's. If
                // neither variable is set, the value is null.
                this.osArchitecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432") ?? Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                this.osMemLoad = memStatus.MemoryLoad;
                this.osMemTotalPhysical = memStatus.TotalPhysical;
                this.osMemAvailPhysical = memStatus.AvailablePhysical;
                this.osMemTotalPageFile = memStatus.TotalPageFile;
                this.osMemAvailPageFile = memStatus.AvailablePageFile;
                this.osMemTotalVirtual = memStatus.TotalVirtual;
                this.osMemAvailVirtual = memStatus.AvailableVirtual;

                // Operating System Metrics (gathered from Win32 API)
                this.osDotNetFxVersion = getDotNetFxVersion();
                // A null node name asks about the local node.
                this.osClusterState = getNodeClusterState(null);
                this.osClusterNodeNames = getNodeClusterNodeNames();

                // Process Metrics                
                this.procUserName = Environment.UserName;
                this.procUserDomainName = Environment.UserDomainName;
                this.procMemPeakWorkingSet = currentProcess.PeakWorkingSet64;
                this.procMemPrivateBytes = currentProcess.PrivateMemorySize64;
                this.procMemWorkingSet = currentProcess.WorkingSet64;
                this.procId = currentProcess.Id;

                // Application Metrics
                var application = Assembly.GetExecutingAssembly();
                // This is the folder of the assembly that contains this class, not necessarily the
                // host executable.
                this.applicationFolder = Path.GetDirectoryName(application.Location);
                this.applicationVersion = application.GetName().Version;
                this.applicationTimeZone = getCurrentTimeZone();
                // Stored in UTC. getUtcOffset converts it to local time before looking up the
                // offset.
                this.timeStamp = DateTime.UtcNow;
                this.machineName = stbMachineName.ToString();

                // Metric Objects
                this.clr = new CLRMetrics(this);
                this.os = new OSMetrics(this);
                this.proc = new ProcessMetrics(this);
            }
            catch (Exception e)
            {
                // Any exception stops the collection here, so fields assigned after the failing
                // step keep their default values.
                LogError(e, "Error occured while collecting System Metrics.");
            }
        }
        #endregion

        #region Error Logging

        private static void LogError(Exception e, string msg)
        {
            ExceptionLogger.Log(logX, msg, e);
        }
        #endregion

        #region Properties

        /// <summary>
        /// A new snapshot is built on every read, so each access repeats all the native and
        /// registry calls, and two reads can differ.
        /// </summary>
        public static SystemMetrics Current
        {
            get { return new SystemMetrics(); }
        }

        public CLRMetrics CLR
        {
            get { return clr; }
        }

        public OSMetrics OperatingSystem
        {
            get { return os; }
        }

        public ProcessMetrics Process
        {
            get { return proc; }
        }

        /// <summary>
        /// If the constructor failed before the folder was assigned, it is recomputed from the
        /// executing assembly.
        /// </summary>
        public string ApplicationFolder
        {
            get
            {
                if (string.IsNullOrEmpty(this.applicationFolder))
                {
                    return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }
                return this.applicationFolder;
            }
        }

        public Version ApplicationVersion
        {
            get { return this.applicationVersion; }
        }

        public TimeZone ApplicationTimeZone
        {
            get { return this.applicationTimeZone; }
        }

        public DateTime TimeStamp
        {
            get { return this.timeStamp; }
        }

        public string MachineName
        {
            get { return this.machineName; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Only the first Win32_ComputerSystem instance is read. Core and logical processor counts
        /// are summed over all Win32_Processor instances, while CPU holds the name of the last
        /// instance read. For example, two processors with 4 cores and 8 logical processors each
        /// give 8 and 16. Each query has its own try block, so a failure in one still returns what
        /// the other found.
        /// </summary>
        public static SystemInfo GetSystemInfo()
        {
            SystemInfo result = new SystemInfo();
            try
            {
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    foreach (PropertyData pdata in mo.Properties)
                    {
                        if (pdata.Name.Equals("Manufacturer", StringComparison.CurrentCultureIgnoreCase))
                            result.Manufacturer = pdata.Value as string;
                        if (pdata.Name.Equals("Model", StringComparison.CurrentCultureIgnoreCase))
                            result.Model = pdata.Value as string;
                    }
                    // Stops after the first instance.
                    break;
                }
            }
            catch (Exception e)
            {
                LogError(e, "Error occured while collecting Win32_ComputerSystem.");
            }

            try
            {
                ManagementClass mc = new ManagementClass("Win32_Processor");
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    foreach (PropertyData pdata in mo.Properties)
                    {
                        if (pdata.Name.Equals("Name", StringComparison.CurrentCultureIgnoreCase))
                            result.CPU = pdata.Value as string;
                        if (pdata.Name.Equals("NumberOfCores", StringComparison.CurrentCultureIgnoreCase))
                            result.NumberOfCores += Convert.ToInt32(pdata.Value);
                        if (pdata.Name.Equals("NumberOfLogicalProcessors", StringComparison.CurrentCultureIgnoreCase))
                            result.NumberOfLogicalProcessors += Convert.ToInt32(pdata.Value);
                    }
                }
            }
            catch (Exception e)
            {
                LogError(e, "Error occured while collecting Win32_Processor.");
            }

            return result;
        }

        /// <summary>
        /// Returns the plain decimal number with no unit; for example, 8589934592 becomes
        /// "8589934592".
        /// </summary>
        public static string GetSizeString(ulong size)
        {
            return size.ToString();
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Takes the offset that applies at the snapshot time expressed in local time, so a
        /// daylight-saving period is reflected.
        /// </summary>
        private TimeSpan getUtcOffset()
        {
            return this.applicationTimeZone.GetUtcOffset(this.applicationTimeZone.ToLocalTime(this.timeStamp));
        }

        /// <summary>
        /// Starts from the running CLR version and raises it to the highest parseable version found
        /// among the NDP subkeys, so the result is never lower than Environment.Version.
        /// </summary>
        private static Version getDotNetFxVersion()
        {
            try
            {
                // If the key is missing, ndp is null and GetSubKeyNames throws. The outer catch
                // then logs a warning and the CLR version is returned.
                using (RegistryKey ndp = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\NET Framework Setup\NDP"))
                {
                    string[] versions = ndp.GetSubKeyNames();
                    Version maxNetFxVersion = Environment.Version; // Default CLR version

                    if (versions != null)
                    {
                        foreach (var currVersion in versions)
                        {
                            try
                            {
                                // Only subkeys starting with a digit after any leading 'v' are
                                // tried.
                                string trimmedVersion = currVersion.TrimStart('v');
                                if (trimmedVersion.Length > 0 && Char.IsNumber(trimmedVersion[0]))
                                {
                                    // The Version constructor needs at least major and minor
                                    // parts, so a subkey such as "v4" throws here. It is logged
                                    // and skipped.
                                    Version v = new Version(trimmedVersion);
                                    if (v > maxNetFxVersion)
                                        maxNetFxVersion = v;
                                }
                            }
                            catch (Exception e)
                            {
                                LogError(e, "Error occured while collecting .NET version.");
                            }
                        }
                    }

                    return maxNetFxVersion;
                }
            }
            catch (Exception ex)
            {
                logX.WarnFormat("Error occured in getDotNetFxVersion. We'll be returning {0}. Exception: {1}", Environment.Version, ex.Message);
                logX.Debug(ex);
            }
            return Environment.Version; // if all else fails default CLR version
        }

        /// <summary>
        /// Calls the non-public parameterless constructor of the current time zone's runtime type,
        /// giving a separate instance. If no such constructor exists, the resulting exception
        /// reaches the SystemMetrics constructor's catch.
        /// </summary>
        private static TimeZone getCurrentTimeZone()
        {
            return (TimeZone) TimeZone.CurrentTimeZone
                .GetType().GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[0], null)
                .Invoke(null);
        }

        private static ClusterState getNodeClusterState(string nodeName)
        {
            // The library is loaded and freed on every call. A missing library or missing export
            // gives NotInstalled.
            IntPtr hModule = LoadLibrary("Clusapi.dll");
            if (hModule != IntPtr.Zero)
            {
                try
                {
                    IntPtr getClusterNodeStatePtr = GetProcAddress(hModule, "GetNodeClusterState");
                    if (getClusterNodeStatePtr != IntPtr.Zero)
                    {
                        PCLUSAPI_GET_NODE_CLUSTER_STATE getClusterNodeStateDelegate = (PCLUSAPI_GET_NODE_CLUSTER_STATE)
                            Marshal.GetDelegateForFunctionPointer(getClusterNodeStatePtr, typeof(PCLUSAPI_GET_NODE_CLUSTER_STATE));

                        ClusterState state;
                        int result = getClusterNodeStateDelegate(nodeName, out state);
                        // A non-zero return code is treated as NotInstalled rather than trusting
                        // the output value.
                        return result == 0 ? state : ClusterState.NotInstalled;
                    }
                }
                finally
                {
                    FreeLibrary(hModule);
                }
            }
            return ClusterState.NotInstalled;
        }

        /// <summary>
        /// Collects the NodeName value of each subkey under HKLM\Cluster\Nodes, skipping empty
        /// names. If the key is absent, the result is an empty array. On an exception, the names
        /// gathered so far are returned.
        /// </summary>
        private static string[] getNodeClusterNodeNames()
        {
            List<string> nodeNames = new List<string>();
            try
            {
                using (RegistryKey cluster = Registry.LocalMachine.OpenSubKey(@"Cluster\Nodes"))
                {
                    if (cluster != null)
                    {
                        foreach (string currNode in cluster.GetSubKeyNames())
                        {
                            using (RegistryKey node = cluster.OpenSubKey(currNode))
                            {
                                if (node != null)
                                {
                                    string name = node.GetValue("NodeName") as string;
                                    if (!string.IsNullOrEmpty(name))
                                        nodeNames.Add(name);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logX.WarnFormat("Error in getNodeClusterNodeNames. Exception: {0}", ex.Message);
                logX.Debug(ex);
            }

            return nodeNames.ToArray();
        }
        #endregion

        #region Type-Specific Metric Declarations
        /// <summary>
        /// Read-only view of the runtime fields of the snapshot that created it.
        /// </summary>
        public sealed class CLRMetrics
        {
            private readonly SystemMetrics metrics;

            internal CLRMetrics(SystemMetrics metrics)
            {
                this.metrics = metrics;
            }

            public Version Version
            {
                get { return this.metrics.clrVersion; }
            }

            public bool Is32Bit
            {
                // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so these two checks
                // describe the process, not the operating system.
                get { return this.metrics.clrIntSize == 4; }
            }

            public bool Is64Bit
            {
                get { return this.metrics.clrIntSize == 8; }
            }

            public Version DotNetFxVersion
            {
                get { return this.metrics.osDotNetFxVersion; }
            }
        }

        /// <summary>
        /// Read-only view of the operating-system, memory and cluster fields.
        /// </summary>
        public sealed class OSMetrics
        {
            private readonly SystemMetrics metrics;

            internal OSMetrics(SystemMetrics metrics)
            {
                this.metrics = metrics;
            }

            public Version Version
            {
                get { return this.metrics.osVersion; }
            }

            /// <summary>
            /// Gets the service pack of the OS, if installed. Otherwise, returns "RTM" value indicating no service pack has been installed.
            /// </summary>
            public string ServicePack
            {
                get { return this.metrics.osServicePack; }
            }

            /// <summary>
            /// Gets the architecture of the operating system and/or CPU on which the OS is installed.
            /// Will most likely return 'x86', 'amd64', 'ia64', 'em64t'.
            /// </summary>
            public string Architecture
            {
                get { return this.metrics.osArchitecture; }
            }

            public int MemPhysicalInUsePercent
            {
                get { return this.metrics.osMemLoad; }
            }

            public ulong MemPhysicalTotal
            {
                get { return this.metrics.osMemTotalPhysical; }
            }

            public ulong MemPhysicalAvailable
            {
                get { return this.metrics.osMemAvailPhysical; }
            }

            public ulong MemPageFileTotal
            {
                get { return this.metrics.osMemTotalPageFile; }
            }

            public ulong MemPageFileAvailable
            {
                get { return this.metrics.osMemAvailPageFile; }
            }

            public ulong MemVirtualTotal
            {
                get { return this.metrics.osMemTotalVirtual; }
            }

            public ulong MemVirtualAvailable
            {
                get { return this.metrics.osMemAvailVirtual; }
            }

            public bool Is32Bit
            {
                // Compares the stored architecture string; it throws if neither architecture
                // variable was set, because the field is then null.
                get { return this.metrics.osArchitecture.Equals("x86", StringComparison.OrdinalIgnoreCase); }
            }

            public bool Is64Bit
            {
                get
                {
                    // Any other value, such as "ARM64", makes both Is32Bit and Is64Bit false.
                    return
                        this.metrics.osArchitecture.Equals("amd64", StringComparison.OrdinalIgnoreCase) ||
                        this.metrics.osArchitecture.Equals("em64t", StringComparison.OrdinalIgnoreCase) ||
                        this.metrics.osArchitecture.Equals("ia64", StringComparison.OrdinalIgnoreCase);
                }
            }

            public Version DotNetFxVersion
            {
                get { return this.metrics.osDotNetFxVersion; }
            }

            public ClusterState ClusterState
            {
                get { return this.metrics.osClusterState; }
            }

            public string[] ClusterNodes
            {
                // Never returns null; if no names were collected, the result is an empty array.
                get { return this.metrics.osClusterNodeNames ?? new string[0]; }
            }
        }

        /// <summary>
        /// Read-only view of the process fields captured at construction.
        /// </summary>
        public sealed class ProcessMetrics
        {
            private readonly SystemMetrics metrics;

            internal ProcessMetrics(SystemMetrics metrics)
            {
                this.metrics = metrics;
            }

            public string UserName
            {
                get { return this.metrics.procUserName; }
            }

            public string UserDomainName
            {
                get { return this.metrics.procUserDomainName; }
            }

            public Int64 MemPeakTotalBytes
            {
                get { return this.metrics.procMemPeakWorkingSet; }
            }

            public Int64 MemPrivateBytes
            {
                get { return this.metrics.procMemPrivateBytes; }
            }

            public Int64 MemTotalBytes
            {
                get { return this.metrics.procMemWorkingSet; }
            }

            public Int32 Id
            {
                get { return this.metrics.procId; }
            }
        }

        /// <summary>
        /// A value type whose string properties report "Unknown" while unset, and whose counts
        /// start at 0. The setters are internal, so only this assembly fills them in.
        /// </summary>
        public struct SystemInfo
        {
            private string manufacturer;
            public string Manufacturer
            {
                get { return this.manufacturer ?? "Unknown"; }
                internal set { this.manufacturer = value; }
            }

            private string model;
            public string Model
            {
                get { return this.model ?? "Unknown"; }
                internal set { this.model = value; }
            }

            private string cpu;
            public string CPU
            {
                get { return this.cpu ?? "Unknown"; }
                internal set { this.cpu = value; }
            }

            private int numberOfLogicalProcessors;
            public int NumberOfLogicalProcessors
            {
                get { return this.numberOfLogicalProcessors; }
                internal set { this.numberOfLogicalProcessors = value; }
            }

            private int numberOfCores;
            public int NumberOfCores
            {
                get { return this.numberOfCores; }
                internal set { this.numberOfCores = value; }
            }
        }
        #endregion
    }
}
