using System;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Melretro.SQLsafe.Common.Extensions;
using Melretro.SQLsafe.Common.Helpers;
using Melretro.SQLsafe.Common.Security;

namespace Melretro.SQLsafe.Common.Helpers
{
    /// <summary>
    /// Basic utility class for WMI connections.
    /// </summary>
    public class WmiHelper
    {
        /// <summary>
        /// WMI Namespace root.
        /// </summary>
        public static readonly string WMI_Namespace_root =
          @"\\.\root\";

        /// <summary>
        /// CIM V2 Wmi namespace.
        /// </summary>
        public static readonly string WMI_Namespace_CIMV2 = WMI_Namespace_root + "CIMV2";

        /// <summary>
        /// Wmi Cluster namespace.
        /// </summary>
        public static readonly string WMI_Namespace_MSCluster = WMI_Namespace_root + "MSCluster";

        /// <summary>
        /// Namespace for Windows BitLocker Drive Encryption.
        /// </summary>
        public static readonly string WMI_Namespace_MicrosoftVolumeEncryption =
          WMI_Namespace_CIMV2 + @"\Security\MicrosoftVolumeEncryption";

        /// <summary>
        /// Represents CPU type of the machine.
        /// </summary>
        public enum CpuFamily
        {
            /// <summary>
            /// In some cases, OS version reported by the machine cannot be identified (if new OS has been released).
            /// </summary>
            Unsupported = 0,
            /// <summary>
            /// x86 processor.
            /// </summary>
            x86,
            /// <summary>
            /// Itanium processor.
            /// </summary>
            ia64,
            /// <summary>
            /// AMD/Intel 64-bit processor.
            /// </summary>
            x64
        };

        private AuthToken authToken;
        private bool? use64BitRegistry;

        /// <summary>
        /// This property is used to get or set authentication information
        /// </summary>
        public AuthToken Authentication
        {
            get { return authToken; }
            set { authToken = value; }
        }

        /// <summary>
        /// This property is used to get or set registry access
        /// </summary>
        public bool? Use64BitRegistry
        {
            get { return use64BitRegistry; }
            set { use64BitRegistry = value; }
        }

        /// <summary>
        /// Gets the <see cref="ManagementScope"/> for specified <paramref name="wmiNamespace"/> and <paramref name="hostname"/>.       
        /// </summary>
        /// <param name="wmiNamespace">The WMI namespace.</param>
        /// <param name="hostname">The hostname.</param>
        /// <param name="isPktPrivacy">True, if PktPrivacy authentication level</param>
        /// <returns></returns>
        public ManagementScope GetManagementScope(string wmiNamespace, string hostname, bool isPktPrivacy)
        {
            string managementPath = wmiNamespace;

            // Only paths that begin with the local root prefix are rewritten for a remote host;
            // any other namespace string is used as given, and a null or empty hostname keeps the
            // local machine.
            if (!string.IsNullOrEmpty(hostname) && managementPath.StartsWith(WMI_Namespace_root))
            {
                // Swaps the local prefix for the host name, so "\\.\root\CIMV2" on host "db01"
                // becomes "\\db01\root\CIMV2".
                managementPath = string.Format(@"\\{0}\root\", hostname) + managementPath.Substring(WMI_Namespace_root.Length);
            }

            ManagementScope scope;
            var options = new ConnectionOptions();

            if (isPktPrivacy)
            {
                options.Authentication = AuthenticationLevel.PacketPrivacy;
            }
            // Without credentials the connection runs as the calling process identity, so no
            // impersonation or privilege settings are applied.
            if (AuthToken.IsNullOrEmpty(authToken))
            {
                scope = new ManagementScope(managementPath, options);
            }
            else
            {
                // Explicit credentials come with impersonation and enabled privileges, so the
                // remote provider acts as that user.
                options.Impersonation = ImpersonationLevel.Impersonate;
                options.Username = authToken.Username;
                options.Password = authToken.Password;
                options.EnablePrivileges = true;
                
                scope = new ManagementScope(managementPath, options);
            }
            // Connects eagerly, so an unreachable host or bad credentials fail here as a
            // COMException, which public callers wrap as InvalidOperationException.
            scope.Connect();
            return scope;
        }

        /// <param name="hostname"></param>
        /// <returns></returns>
        private ManagementScope GetManagementScopeCimV2(string hostname)
        {
            return GetManagementScopeCimV2(hostname, false);
        }

        /// <summary>
        /// Gets the <see cref="ManagementScope"/> for the CIMV2 namespace and the specified <paramref name="hostname"/>.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="isPktPrivacy">True, if PktPrivacy authentication level</param>
        /// <returns></returns>
        private ManagementScope GetManagementScopeCimV2(string hostname, bool isPktPrivacy)
        {
            return GetManagementScope(WMI_Namespace_CIMV2, hostname, isPktPrivacy);
        }

        /// <summary>
        /// Gets the <see cref="ManagementScope"/> for the MSCluster namespace and the specified <paramref name="hostname"/>.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="isPktPrivacy">True, if PktPrivacy authentication level</param>
        /// <returns></returns>
        private ManagementScope GetManagementScopeMSCluster(string hostname, bool isPktPrivacy)
        {
            // Always builds a remote-style path, unlike GetManagementScope, and does not call
            // Connect, so connection errors only show up when the query runs.
            string path = string.Format(@"\\{0}\root\MSCluster", hostname);
            var options = new ConnectionOptions();
            if (isPktPrivacy)
            {
                options.Authentication = AuthenticationLevel.PacketPrivacy;
            }
            if (AuthToken.IsNullOrEmpty(authToken))
            {
                return new ManagementScope(path, options);
            }
            else
            {
                options.Impersonation = ImpersonationLevel.Impersonate;
                options.Username = authToken.Username;
                options.Password = authToken.Password;
                options.EnablePrivileges = true;
                
                return new ManagementScope(path, options);
            }
        }

        /// <summary>
        /// Scope for the DEFAULT namespace, where StdRegProv lives, used by every registry read in
        /// this class.
        /// </summary>
        private ManagementScope GetManagementScopeDefault(string hostname)
        {
            string path = string.Format(@"\\{0}\root\DEFAULT", hostname);
            var options = new ConnectionOptions();

            // A null Use64BitRegistry is treated the same as false.
            if (use64BitRegistry != null && use64BitRegistry.Value)
            {
                // The provider architecture hint is added only when this process is 32-bit (4-byte
                // pointers), so a 32-bit caller can reach the 64-bit registry view; a 64-bit
                // process already sees that view.
                if (IntPtr.Size == 4)
                {
                    options.Context.Add("__ProviderArchitecture", 64);
                }
            }

            if (!AuthToken.IsNullOrEmpty(authToken))
            {
                options.Impersonation = ImpersonationLevel.Impersonate;
                options.Username = authToken.Username;
                options.Password = authToken.Password;
                options.EnablePrivileges = true;
            }

            return new ManagementScope(path, options);          
        }


        /// <summary>
        /// Checks if the specified <paramref name="path"/> exists on the specified <paramref name="hostname"/>.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public bool DirectoryExists(string hostname, string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            try
            {
                // WQL string literals need single quotes doubled and backslashes doubled, so
                // "C:\a'b" becomes "C:\\a''b".
                path = path.Replace("'", "''").Replace(@"\", @"\\");

                var managementScope = GetManagementScopeCimV2(hostname);

                var query = new ObjectQuery(string.Format("select Name from CIM_Directory where Name = '{0}'", path));

                using (var searcher = new ManagementObjectSearcher(managementScope, query))
                {
                    // Any matching instance counts as existing; the count is all that is used.
                    if (searcher.ForEachAndDispose() > 0)
                    {
                        return true;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }

            return false;
        }

        /// <summary>
        /// Gets the windows temp directory on the specified <paramref name="hostname"/>
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <returns></returns>
        public string GetWindowsTempDirectory(string hostname)
        {
            // TEMP for SYSTEM usually holds %SYSTEMROOT%, so the Windows directory is read first
            // to expand it; if it can't be read, the method returns null without querying TEMP.
            string systemroot = this.GetWindowsDirectory(hostname);
            if (systemroot != null)
            {
                try
                {
                    var managementScope = GetManagementScopeCimV2(hostname);

                    var query = new ObjectQuery("select VariableValue from Win32_Environment WHERE Name = 'TEMP' AND UserName = '<SYSTEM>'");

                    using (var searcher = new ManagementObjectSearcher(managementScope, query))
                    {
                        string environmentString = null;
                        // If several rows match, the last one wins.
                        searcher.ForEachAndDispose(result =>
                        {
                            environmentString = result["VariableValue"].ToString();
                        });
                        if (environmentString != null)
                        {
                            // Only %SYSTEMROOT% is expanded, with case ignored; any other variable
                            // in the value is left as it is.
                            return Regex.Replace(environmentString, "%SYSTEMROOT%", systemroot, RegexOptions.IgnoreCase);
                        }
                    }
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the windows directory on the specified <paramref name="hostname"/>
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <returns></returns>
        public string GetWindowsDirectory(string hostname)
        {
            try
            {
                var managementScope = GetManagementScopeCimV2(hostname);

                var query = new ObjectQuery("select WindowsDirectory from Win32_OperatingSystem");

                using (var searcher = new ManagementObjectSearcher(managementScope, query))
                {
                    string directory = null;
                    searcher.ForEachAndDispose(result =>
                    {
                        // Win32_OperatingSystem normally has one instance; if there is none, null
                        // is returned.
                        directory = result["WindowsDirectory"].ToString();
                    });
                    return directory;
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }
        }

        /// <summary>
        /// Gets the system directory on the specified <paramref name="hostname"/>.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <returns></returns>
        public string GetSystemDirectory(string hostname)
        {
            try
            {
                var managementScope = GetManagementScopeCimV2(hostname);

                var query = new ObjectQuery("select SystemDirectory from Win32_OperatingSystem");

                using (var searcher = new ManagementObjectSearcher(managementScope, query))
                {
                    string directory = null;
                    searcher.ForEachAndDispose(result =>
                    {
                        directory = result["SystemDirectory"].ToString();
                    });
                    return directory;
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }
        }

        /// <summary>
        /// Gets the share path.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="shareName">Name of the share.</param>
        /// <returns></returns>
        public string GetSharePath(string hostname, string shareName)
        {
            if (shareName == null)
            {
                throw new ArgumentNullException("shareName");
            }

            try
            {
                // The share name is escaped the same way as paths before it goes into the WQL
                // literal.
                shareName = shareName.Replace("'", "''").Replace(@"\", @"\\");

                var managementScope = GetManagementScopeCimV2(hostname);

                var query = new ObjectQuery(string.Format("select path from Win32_Share where name = '{0}'", shareName));

                using (var searcher = new ManagementObjectSearcher(managementScope, query))
                {
                    string path = null;
                    searcher.ForEachAndDispose(result =>
                    {
                        // Uses "as string", so a missing or non-string value becomes null instead
                        // of throwing.
                        path = result.GetPropertyValue("path") as string;
                    });
                    return path;
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }
        }

        /// <summary>
        /// Gets the version of the specified file.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public Version GetFileVersion(string hostname, string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            try
            {

                path = path.Replace("'", "''").Replace(@"\", @"\\");

                var managementScope = GetManagementScopeCimV2(hostname);

                var query = new ObjectQuery(string.Format("select Version from CIM_DataFile where Name = '{0}'", path));

                using (var searcher = new ManagementObjectSearcher(managementScope, query))
                {
                    Version version = null;
                    searcher.ForEachAndDispose(result =>
                    {
                        var versionValue = result["Version"];
                        // A file with no version resource gives null, which becomes empty here, so
                        // the method returns null.
                        string versionString = versionValue != null ? versionValue.ToString() : string.Empty;

                        //make it parseable
                        versionString = versionString.Replace(", ", ".");

                        if (!string.IsNullOrEmpty(versionString))
                        {
                            // Text after the first space is dropped, so "6.1.7601.1 (build)"
                            // parses as 6.1.7601.1; a string that still can't be parsed throws
                            // FormatException, which the COM catch does not handle.
                            int versionDelimiter = versionString.IndexOf(' ');
                            version = versionDelimiter == -1 ? new Version(versionString) : new Version(versionString.Substring(0, versionDelimiter));
                        }
                    });
                    return version;
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }
        }

        /// <summary>
        /// Copies a file from one location to another.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="source">The source path.</param>
        /// <param name="destination">The destination path.</param>
        /// <returns></returns>
        public uint CopyFile(string hostname, string source, string destination)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            try
            {
                source = source.Replace("'", "''").Replace(@"\", @"\\");

                var managementScope = this.GetManagementScopeCimV2(hostname);

                var query = new ObjectQuery(string.Format("select * from CIM_DataFile where Name = '{0}'", source));
                // Stays 0 if the source is not found, which callers cannot tell apart from a
                // successful Copy return code.
                uint result = 0;
                
                using (var searcher = new ManagementObjectSearcher(managementScope, query))
                {   
                    searcher.ForEachAndDispose(file =>
                    {
                        // Returns the provider's result code for Copy; nonzero means failure. If
                        // several files match, the last code is kept.
                        result = (uint)file.InvokeMethod("Copy", new object[] { destination });
                    });
                }
                
                return result;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }
        }

        /// <summary>
        /// Deletes the file for the specified <paramref name="hostname"/> and <paramref name="path"/>.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="path">The file path.</param>
        /// <returns></returns>
        public uint DeleteFile(string hostname, string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            try
            {
                path = path.Replace("'", "''").Replace(@"\", @"\\");

                var managementScope = GetManagementScopeCimV2(hostname);

                var query = new ObjectQuery(string.Format("select * from CIM_DataFile where Name = '{0}'", path));
                
                // Stays 0 when no file matches, so a missing file looks the same as a successful
                // delete.
                uint result = 0;
                using (var searcher = new ManagementObjectSearcher(managementScope, query))
                {
                    searcher.ForEachAndDispose(file =>
                    {
                        result = (uint)file.InvokeMethod("Delete", new object[0]);
                    });
                }
                
                return result;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }
        }

        /// <summary>
        /// Gets the windows cpu family from the specified <paramref name="hostname"/>.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <returns></returns>
        public CpuFamily GetWindowsCpuFamily(string hostname)
        {
            // Reads PROCESSOR_ARCHITECTURE from the SYSTEM environment, which reports the OS
            // architecture rather than the processor model.
            try
            {
                var managementScope = GetManagementScopeCimV2(hostname);

                var query = new ObjectQuery("select VariableValue from Win32_Environment WHERE Name = 'PROCESSOR_ARCHITECTURE' AND UserName = '<SYSTEM>'");

                using (var searcher = new ManagementObjectSearcher(managementScope, query))
                { 
                    var cf = CpuFamily.Unsupported;
                    searcher.ForEachAndDispose(result =>
                    {
                        var type = result["VariableValue"];
                        string processorArch = type != null ? type.ToString() : string.Empty;
                        if (string.Compare(processorArch, "x86", true) == 0)
                        {
                            cf = CpuFamily.x86;
                        }
                        else if (string.Compare(processorArch, "ia64", true) == 0)
                        {
                            cf = CpuFamily.ia64;
                        }
                        else if (string.Compare(processorArch, "amd64", true) == 0)
                        {
                            cf = CpuFamily.x64;
                        }
                        else if (string.Compare(processorArch, "em64t", true) == 0)
                        {
                            cf = CpuFamily.x64;
                        }
                        else
                        {
                            cf = CpuFamily.Unsupported;
                        }
                    });
                    return cf;
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }
        }

        /// <summary>
        /// Gets the cpu family from the specified <paramref name="hostname"/>.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <returns></returns>
        public CpuFamily GetCpuFamily(string hostname)
        {
            // Unlike GetWindowsCpuFamily, this uses the processor's Architecture property, so a
            // 64-bit CPU running a 32-bit OS may report x64 here.
            try
            {
                var managementScope = GetManagementScopeCimV2(hostname);

                var query = new ObjectQuery("select Architecture from Win32_Processor");

                using (var searcher = new ManagementObjectSearcher(managementScope, query))
                {
                    var cf = CpuFamily.Unsupported;
                    searcher.ForEachAndDispose(result =>
                    {
                        // Architecture codes 0, 6 and 9 are the x86, Itanium and x64 values of
                        // Win32_Processor; with several processors, the last one wins.
                        switch (int.Parse(result["Architecture"].ToString()))
                        {
                            case 0:
                                cf = CpuFamily.x86;
                                break;
                            case 6:
                                cf = CpuFamily.ia64;
                                break;
                            case 9:
                                cf = CpuFamily.x64;
                                break;
                            default:
                                cf = CpuFamily.Unsupported;
                                break;
                        }
                    });
                    return cf;
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }
        }

        /// <summary>
        /// Checks if the specified <paramref name="hostname"/> is part of a cluster.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <returns></returns>
        public bool IsClustered(string hostname)
        {
            // Never throws: any failure in either attempt is logged and the result is false.
            bool isClustered = false;
            try
            {
                //connect with the default Authentication Level
                var managementScope = GetManagementScopeMSCluster(hostname, isPktPrivacy: false);

                var query = new ObjectQuery("select * from MSCluster_Cluster");

                using (var searcher = new ManagementObjectSearcher(managementScope, query))
                {
                    // Any MSCluster_Cluster instance means the host belongs to a cluster.
                    isClustered = searcher.ForEachAndDispose() > 0;
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.Log("Failed to query MSCluster_Cluster objects", e);
                try
                {
                    //Maybe the SOURCE is running on Local Service (Windows) and the query needs to run with PktPrivacy Authentication Level

                    var managementScope = GetManagementScopeMSCluster(hostname, isPktPrivacy: true);

                    var query = new ObjectQuery("select * from MSCluster_Cluster");

                    using (var searcher = new ManagementObjectSearcher(managementScope, query))
                    {
                        isClustered = searcher.ForEachAndDispose() > 0;
                    }
                }
                catch (Exception e2)
                {
                    //Whatever happened at this point, isClustered = false
                    ExceptionLogger.Log("Failed to query MSCluster_Cluster objects using PktPrivacy", e2);
                    isClustered = false;
                }

            }
            return isClustered;
        }

        /// <summary>
        /// Gets the max .NET version installed on the specified <paramref name="hostname"/>.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <returns></returns>
        public Version GetMaxDotNetVersion(string hostname)
        {
            // Can return null when the key is missing, which leaves the result at 0.0.
            var subKeys = EnumRegistryKeys(hostname, RegistryHive.LocalMachine, @"Software\Microsoft\NET Framework Setup\NDP");
            var maxVersion = new Version(0, 0);
            if (subKeys != null)
            {
                foreach (var val in subKeys)
                {
                    try
                    {
                        Version ndpVersion;
                        // Subkeys look like "v4.0.30319"; the leading "v" is removed before
                        // parsing.
                        if (val.StartsWith("v"))
                        {
                            ndpVersion = new Version(val.TrimStart('v'));
                        }
                        else
                        {
                            ndpVersion = new Version(val);
                        }
                        if (ndpVersion > maxVersion)
                        {
                            maxVersion = ndpVersion;
                        }
                    }
                    catch (Exception e)
                    {
                        ExceptionLogger.Log("Failed to query 'NET Framework Setup NDP'", e);
                    }
                }
            }
            // 0.0 means that no version could be found.
            return maxVersion;
        }

        /// <summary>
        /// Gets basic hardware information of the current machine.
        /// </summary>
        /// <returns></returns>
        public static SystemInfo GetSystemInfo()
        {
            // Always runs against the local machine and ignores authToken; each query fails on its
            // own and is only logged, so partial data is returned.
            var retval = new SystemInfo();

            //Get the manufacturer  and the machine model name from Win32_ComputerSystem
            try
            {
                var managementClass = new ManagementClass("Win32_ComputerSystem");
                foreach (ManagementObject instance in managementClass.GetInstances())
                {
                    foreach (PropertyData data in instance.Properties)
                    {
                        //Get the manufacturer name from Win32_ComputerSystem instance
                        if (data.Name.Equals("Manufacturer", StringComparison.CurrentCultureIgnoreCase))
                        {
                            retval.Manufacturer = data.Value as string;
                        }

                        if (data.Name.Equals("Model", StringComparison.CurrentCultureIgnoreCase))
                        {
                            retval.Model = data.Value as string;
                        }
                    }
                    // Only the first Win32_ComputerSystem instance is read.
                    break;
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.Log("Failed to query 'Win32_ComputerSystem'", e);
            }

            //Get the cpu info from Win32_Processor
            try
            {
                var managementClass = new ManagementClass("Win32_Processor");
                foreach (ManagementObject instance in managementClass.GetInstances())
                {
                    foreach (PropertyData data in instance.Properties)
                    {
                        if (data.Name.Equals("Name", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // With several sockets the name of the last processor is kept, while
                            // core and logical processor counts are added up across sockets.
                            retval.CPU = data.Value as string;
                        }
                        if (data.Name.Equals("NumberOfCores", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Convert.ToInt32 turns a null value into 0, so a missing count adds
                            // nothing.
                            retval.NumberOfCores += Convert.ToInt32(data.Value);
                        }
                        if (data.Name.Equals("NumberOfLogicalProcessors", StringComparison.CurrentCultureIgnoreCase))
                        {
                            retval.NumberOfLogicalProcessors += Convert.ToInt32(data.Value);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.Log("Failed to query 'Win32_Processor'", e);
            }

            return retval;
        }

        /// <summary>
        /// Checks if the specified <paramref name="serviceName"/> exists on the specified <paramref name="hostname"/>.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns></returns>
        public bool ServiceExists(string hostname, string serviceName)
        {
            if (serviceName == null)
            {
                throw new ArgumentNullException("serviceName");
            }

            try
            {
                var managementScope = GetManagementScopeCimV2(hostname);

                // Only quotes are escaped here, without doubling backslashes as the path methods
                // do.
                var query = new ObjectQuery(string.Format("select Name from Win32_Service where Name = '{0}'", serviceName.Replace("'", "''")));

                using (var searcher = new ManagementObjectSearcher(managementScope, query))
                {
                    if (searcher.ForEachAndDispose() > 0)
                    {
                        return true;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }

            return false;
        }

        /// <summary>
        /// Gets full executable path of the specified service.
        /// </summary>
        /// <param name="hostname">Name of the machine</param>
        /// <param name="serviceName">Name of the service</param>
        /// <returns></returns>
        public string GetServiceExecutablePath(string hostname, string serviceName)
        {
            if (serviceName == null)
            {
                throw new ArgumentNullException("serviceName");
            }

            try
            {
                var managementScope = GetManagementScopeCimV2(hostname);

                var query = new ObjectQuery(string.Format("select PathName from Win32_Service where Name = '{0}'", serviceName.Replace("'", "''")));

                using (var searcher = new ManagementObjectSearcher(managementScope, query))
                {
                    string servicePath = null;

                    searcher.ForEachAndDispose(result =>
                    {
                        servicePath = result.GetPropertyValue("PathName") as string;
                    });

                    // PathName may be quoted and may include arguments; only the surrounding
                    // quotes are removed, so any arguments stay in the result.
                    return servicePath == null ? null : servicePath.Trim('"');
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }
        }

        /// <summary>
        /// Returns the process ID of the specified process.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="processName">THe process name.</param>
        /// <param name="processId">The process ID</param>
        /// <returns>True if the process ID was retrieved, false if no process can be found.</returns>
        public bool TryGetProcessID(string hostname, string processName, out uint processId)
        {
            // processId is set before the argument check because an out parameter must be assigned
            // before the method throws.
            processId = 0;

            if (processName == null)
            {
                throw new ArgumentNullException("processName");
            }

            try
            {
                var managementScope = GetManagementScopeCimV2(hostname);
                var query = new ObjectQuery(string.Format("SELECT ProcessId FROM Win32_Process WHERE Name = '{0}'",
                    processName.Replace("'", "''")));
                using (var searcher = new ManagementObjectSearcher(managementScope, query))
                {
                    var pid = (uint) 0;
                    // With several processes of the same name, the PID of the last one is
                    // returned.
                    searcher.ForEachAndDispose(mo => pid = uint.Parse(mo["ProcessId"].ToString()));
                    processId = pid;
                    // A PID of 0 stands for "not found".
                    return processId != 0;
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }
        }

        /// <summary>
        /// Creates the specified process.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="commandLine">The command line to execute.</param>
        /// <param name="processId">The process ID of the created process.</param>
        /// <returns></returns>
        public bool CreateProcess(string hostname, string commandLine, out uint processId)
        {
            try
            {
                var scope = GetManagementScopeCimV2(hostname);
                
                using (
                    ManagementClass classInstance = new ManagementClass(scope, new ManagementPath("Win32_Process"), null))
                {
                    using (var inParams = classInstance.GetMethodParameters("Create"))
                    {
                        inParams["CommandLine"] = commandLine;

                        // Invoke Process creation.
                        using (var outParams = classInstance.InvokeMethod("Create", inParams, null))
                        {
                            // returnValue is 0 on success; any other value is a
                            // Win32_Process.Create error code.
                            var retVal = (uint) outParams["returnValue"];
                            processId = outParams["processId"] != null
                                ? (uint) outParams["processId"]
                                : 0;

                            // Success needs both a zero return code and a reported process id.
                            return retVal == 0 && outParams["processId"] != null;
                        }
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }
        }

        /// <summary>
        /// Waits for the specified process to complete. 
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="processId">The process ID.</param>
        /// <param name="timeout">The waiting timeout. Process checks are performed every 2 seconds.</param>
        /// <returns>True if the process ended, false if the process timed out.</returns>
        public bool WaitForProcessToComplete(string hostname, uint processId, TimeSpan timeout)
        {
            try
            {
                var managementScope = GetManagementScopeCimV2(hostname);
                var query = new ObjectQuery(string.Format("SELECT Name FROM Win32_Process WHERE ProcessId = {0}",
                    processId));
                using (var searcher = new ManagementObjectSearcher(managementScope, query))
                {
                    // Uses local time, so a clock change while waiting can shorten or lengthen the
                    // timeout.
                    DateTime endTime = DateTime.Now.Add(timeout);
                    while (true)
                    {
                        // When the process is finally done, this call will return 0 because the process has ended (and we can stop waiting).
                        if (searcher.ForEachAndDispose() == 0)
                        {
                            return true;
                        }

                        // If it is not done in a reasonable period, cancel the operation.
                        if (DateTime.Now >= endTime)
                        {
                            return false;
                        }

                        System.Threading.Thread.Sleep(2000); // 2 second delay before we check again.
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }
        }


        /// <summary>
        /// Enumerates all the registry keys
        /// </summary>
        /// <param name="hostname"></param>
        /// <param name="hive"></param>
        /// <param name="keyPath"></param>
        /// <returns></returns>
        public string[] EnumRegistryKeys(string hostname, RegistryHive hive, string keyPath)
        {
            try
            {
                var managementScope = GetManagementScopeDefault(hostname);

                using (var managementClass = new ManagementClass(managementScope, new ManagementPath("StdRegProv"), null))
                {
                    // The last slot is the out parameter that InvokeMethod fills with the subkey
                    // names; it stays null if the key does not exist.
                    var methodParams = new object[] {(uint) hive, keyPath, null};
                    managementClass.InvokeMethod("EnumKey", methodParams);
                    return (string[])methodParams[methodParams.Length - 1];
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }
        }

        ///  <summary>
        /// Gets a string registry value.
        ///  </summary>
        ///  <param name="hostname"></param>
        /// <param name="hive"></param>
        /// <param name="keyPath"></param>
        /// <param name="valueName"></param>
        ///  <returns></returns>
        public string GetRegistryStringValue(string hostname, RegistryHive hive, string keyPath, string valueName)
        {
            return GetRegistryValue<string>(hostname, hive, keyPath, valueName, "GetStringValue");
        }

        ///  <summary>
        /// Gets a multi-string registry value.
        ///  </summary>
        ///  <param name="hostname"></param>
        /// <param name="hive"></param>
        /// <param name="keyPath"></param>
        /// <param name="valueName"></param>
        ///  <returns></returns>
        public string[] GetRegistryMultiStringValue(string hostname, RegistryHive hive, string keyPath, string valueName)
        {
            return GetRegistryValue<string[]>(hostname, hive, keyPath, valueName, "GetMultiStringValue");
            
        }

        ///  <summary>
        /// Gets an expanded string registry value.
        ///  </summary>
        ///  <param name="hostname"></param>
        /// <param name="hive"></param>
        /// <param name="keyPath"></param>
        /// <param name="valueName"></param>
        ///  <returns></returns>
        public string GetRegistryExpandedStringValue(string hostname, RegistryHive hive, string keyPath, string valueName)
        {
            return GetRegistryValue<string>(hostname, hive, keyPath, valueName, "GetExpandedStringValue");
        }

        ///  <summary>
        /// Gets a DWord registry value.
        ///  </summary>
        ///  <param name="hostname"></param>
        /// <param name="hive"></param>
        /// <param name="keyPath"></param>
        /// <param name="valueName"></param>
        ///  <returns></returns>
        public uint GetRegistryDWordValue(string hostname, RegistryHive hive, string keyPath, string valueName)
        {
            return GetRegistryValue<uint>(hostname, hive, keyPath, valueName, "GetDWORDValue");
        }

        ///  <summary>
        /// Gets a QWord registry value.
        ///  </summary>
        ///  <param name="hostname"></param>
        /// <param name="hive"></param>
        /// <param name="keyPath"></param>
        /// <param name="valueName"></param>
        ///  <returns></returns>
        public ulong GetRegistryQWordValue(string hostname, RegistryHive hive, string keyPath, string valueName)
        {
            return GetRegistryValue<ulong>(hostname, hive, keyPath, valueName, "GetQWORDValue");
        }

        ///  <summary>
        /// Gets a binary registry value.
        ///  </summary>
        ///  <param name="hostname"></param>
        /// <param name="hive"></param>
        /// <param name="keyPath"></param>
        /// <param name="valueName"></param>
        ///  <returns></returns>
        public byte[] GetRegistryBinaryValue(string hostname, RegistryHive hive, string keyPath, string valueName)
        {
            return GetRegistryValue<byte[]>(hostname, hive, keyPath, valueName, "GetBinaryValue");
        }

        /// <summary>
        /// Gets a registry value for the specified hive, keypath, and valuename.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="hostname"></param>
        /// <param name="hive"></param>
        /// <param name="keyPath"></param>
        /// <param name="valueName"></param>
        /// <param name="readMethod"></param>
        /// <returns></returns>
        private T GetRegistryValue<T>(string hostname, RegistryHive hive, string keyPath, string valueName, string readMethod)
        {
            try
            {
                var managementScope = GetManagementScopeDefault(hostname);

                using (var managementClass = new ManagementClass(managementScope, new ManagementPath("StdRegProv"), null))
                {
                    // As with EnumKey, the value is returned in the last array slot.
                    var methodParams = new object[] {(uint) hive, keyPath, valueName, null};
                    managementClass.InvokeMethod(readMethod, methodParams);
                    // A missing value leaves null there, which comes back as default(T): null for
                    // reference types, 0 for value types (uint, ulong).
                    return (T)(methodParams[methodParams.Length - 1] ?? default(T));
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new InvalidOperationException(string.Format("Could not connect to {0}.", hostname), ex);
            }
        }
    }

    /// <summary>
    /// Basic host system information
    /// </summary>
    public struct SystemInfo
    {
        private string manufacturer;
        private string model;
        private string cpu;
        private int numberOfLogicalProcessors;
        private int numberOfCores;

        /// <summary>
        /// Manufacturer name
        /// </summary>
        public string Manufacturer
        {
            get { return manufacturer ?? "Unknown"; }
            internal set { manufacturer = value; }
        }

        /// <summary>
        /// Model name
        /// </summary>
        public string Model
        {
            get { return model ?? "Unknown"; }
            internal set { model = value; }
        }

        /// <summary>
        /// CPU name
        /// </summary>
        public string CPU
        {
            get { return cpu ?? "Unknown"; }
            internal set { cpu = value; }
        }

        /// <summary>
        /// Number of Logical Processors in the system
        /// </summary>
        public int NumberOfLogicalProcessors
        {
            get { return numberOfLogicalProcessors; }
            internal set { numberOfLogicalProcessors = value; }
        }

        /// <summary>
        /// Number of Cores in the System
        /// </summary>
        public int NumberOfCores
        {
            get { return numberOfCores; }
            // The setter is internal so that GetSystemInfo can add up counts across processors.
            internal set { numberOfCores = value; }
        }
    }
} 
