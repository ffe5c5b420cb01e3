/*
 * Starts the CWF Services host process. The static constructor opens the TracerX binary log file,
 * and if that fails Main writes one Application event log entry and stops. Otherwise Main takes a
 * named mutex so only one process runs, hooks the last-chance exception handlers, copies the
 * settings into Constants, loads the product minimum-CWF JSON and, outside console mode, writes
 * port, account and password into the CWF registry key. HOST and DATABASE arguments then override
 * the repository settings before CoreServices runs either in the console or through
 * ServiceBase.Run.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Common.Diagnostics;
using Melretro.CoreServices.Common.Helpers;
using Microsoft.Win32;
using TracerX;
using EnvironmentInfoLogger = Melretro.CoreServices.Common.Diagnostics.EnvironmentInfoLogger;
using ExceptionLogger = Melretro.CoreServices.Common.ExceptionLogger;
using EncryptionHelper = Melretro.CoreServices.Helpers.EncryptionHelper;
using EventLog = System.Diagnostics.EventLog;
using EventLogEntryType = System.Diagnostics.EventLogEntryType;

namespace Melretro.CoreServices
{
    /// <summary>
    /// Entry point for the CoreServices executable.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Registry value names under CWF_REGISTRY_PATH that UpdateCWFRegistryValues keeps equal to
        /// the loaded settings.
        /// </summary>
        private const string SERVICE_PORT_KEY = "CorePort";
        private const string SERVICE_USER_ACCOUNT_KEY = "Account";
        private const string SERVICE_USER_PASSWORD_KEY = "Password";
        private const string CWF_REGISTRY_PATH = @"Software\Melretro\CWF";
        /// <summary>
        /// One name with three uses: the mutex name for the single-instance check, the event log
        /// source, and the label passed to MiniDump. Changing it changes all three.
        /// </summary>
        private const string SERVICE_DISPLAY_NAME = "CWF Services";

        /// <summary>
        /// Stays null when the log file could not be opened. Main returns before using it in that
        /// case, and the methods and handlers it uses come after that check.
        /// </summary>
        private static readonly Logger Log = null;
        private static readonly bool _logFileOpened;

        /// <summary>
        /// Runs before Main. InitLogging turns its own failures into false, so this initializer
        /// does not throw a type initialization exception.
        /// </summary>
        static Program()
        {
            _logFileOpened = InitLogging();

            if (_logFileOpened)
            {
                Log = Logger.GetLogger(typeof(Program).FullName);
            }
        }

        /// <summary>
        /// Main entry point for the application that hosts the CoreServices service.
        /// </summary>
        public static void Main(string[] args)
        {

            // With no logger available, the failure is reported through the Windows Application
            // event log instead.
            if (!_logFileOpened)
            {
                LogInitFailed();
                return;
            }

            bool isNew;

            // initiallyOwned is true, so a newly created mutex is owned at once. If the mutex
            // already exists, isNew is false and ownership must be won by waiting below.
            using (var ender = Log.InfoCall())
            using (var serviceLock = new Mutex(true, SERVICE_DISPLAY_NAME, out isNew))
            {
                try
                {
                    Log.Info("grantedInitialOwnership = ", isNew);
                    // Waits up to 30 seconds for another process to release the mutex. If the
                    // other owner exited without releasing it, WaitOne throws
                    // AbandonedMutexException, which reaches the catch at the end of Main.
                    if (!isNew && !serviceLock.WaitOne(TimeSpan.FromSeconds(30.0)))
                    {
                        Log.Error("Another instance of the Service is already running. Only one instance may be run at a time. Aborting service startup.");
                        return;
                    }

                    // Registered only after the single-instance check, so a second instance that
                    // gives up never installs them.
                    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                    TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

                    // Environment details are logged on a thread-pool task that nobody waits for.
                    // Any exception it throws therefore surfaces through
                    // TaskScheduler_UnobservedTaskException.
                    var _ = Task.Factory.StartNew(() => { EnvironmentInfoLogger.Log(); });

                    // Only the text before the first colon is compared, in upper case, so
                    // "console", "-Console" and "CONSOLE:x" all match.
                    if (args != null && args.Any(a => { var c = a.Split(':')[0].ToUpper(); return c == "CONSOLE" || c == "-CONSOLE"; }))
                    {
                        // Console mode needs both the argument and an interactive session. When
                        // UserInteractive is false, as under the service control manager, the flag
                        // is set to false even with CONSOLE given.
                        Constants.runInteractive = Environment.UserInteractive;
                    }

                    // LoadProperties has already logged the reason for a false result, so Main
                    // only leaves here.
                    if (!LoadProperties())
                    {
                        return;
                    }
                    // Not wrapped in its own try, so a missing file or bad JSON throws into Main's
                    // catch and the service does not start.
                    LoadProductMinCwfConfigurations();
                    // In console mode the registry is left untouched.
                    if (!Constants.runInteractive)
                    {
                        UpdateCWFRegistryValues();
                    }

                    Log.Info("Init CoreServices()");

                    // The console branch below casts element 0 back to CoreServices, so that
                    // element must stay a CoreServices instance.
                    var ServicesToRun = new ServiceBase[] { new CoreServices() };

                    // Arguments are applied after LoadProperties, so a host or database given here
                    // replaces the configured value. runInteractive is set from CONSOLE before
                    // LoadProperties, so DecryptPasswords and the registry step above see it.
                    if (args != null)
                    {
                        Log.InfoFormat("Processing {0} command line arguments", args.Count<string>());
                        foreach (string argument in args)
                        {
                            // For "HOST:server" this gives ["HOST", "server"]. A value containing
                            // more colons is cut at the second one: "HOST:a:b" sets the host to
                            // "a".
                            string[] commandline = argument.Split(':');
                            switch (commandline[0].ToUpper())
                            {
                                case "HOST":
                                case "-HOST":
                                case "REPOSITORYHOST":
                                case "-REPOSITORYHOST":
                                    // An argument with no colon, such as plain "HOST", leaves the
                                    // configured value unchanged.
                                    if (commandline.Count() > 1)
                                    {
                                        Constants.RepositoryHost = commandline[1];
                                        Log.InfoFormat("CLI override of RepositoryHost option: {0}", commandline[1]);
                                    }
                                    break;
                                case "DATABASE":
                                case "-DATABASE":
                                case "REPOSITORYDATABASE":
                                case "-REPOSITORYDATABASE":
                                    if (commandline.Count() > 1)
                                    {
                                        Constants.RepositoryDatabase = commandline[1];
                                        Log.InfoFormat("CLI override of RepositoryDatabase option: {0}",
                                                       commandline[1]);
                                    }
                                    break;
                            }
                        }
                    }

                    if (Constants.runInteractive)
                    {
                        // Sets the root logger's console trace level to Message so output also
                        // shows in the console window.
                        Logger.GetLogger("Root").ConsoleTraceLevel = TraceLevel.Message;
                        ((CoreServices)ServicesToRun[0]).RunFromConsole();
                    }
                    else
                    {
                        Log.Info("ServiceBase.Run(servicesToRun) request...");
                        // Blocks until the service control manager stops the service. The
                        // following log line marks that return.
                        ServiceBase.Run(ServicesToRun);
                        Log.Info("ServiceBase.Run(servicesToRun) exit.");
                    }
                }
                catch (Exception e)
                {
                    // Any startup failure is logged here, and Main then returns normally instead
                    // of crashing.
                    ExceptionLogger.Log(Log, "Failed to start service!", e);
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Last-chance handler to ensure logging is done and prevent crash dumps in UI Apps.")]
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception. In that case only the dump or the error
            // line below records it. When IsTerminating is true the process is about to end, so a
            // crash dump is written; otherwise the object is only logged.
            using (Log.InfoCall())
            {
                var ex = e.ExceptionObject as Exception;
                if (ex != null)
                {
                    ExceptionLogger.Log(Log, "UnhandledException:", ex);
                }

                if (e.IsTerminating)
                {
                    MiniDump.FatalCrashDump(Log, SERVICE_DISPLAY_NAME, e.ExceptionObject);
                }
                else
                {
                    Log.ErrorFormat("An unhandled exception occured in {0}.  Diagnostic information follows.\n{1}", SERVICE_DISPLAY_NAME, e.ExceptionObject);
                }
            }
        }

        /// <summary>
        /// Opens HKLM in the view that matches the OS bitness, so a 32-bit process on 64-bit
        /// Windows reads the 64-bit hive rather than the redirected one. The inner try covers work
        /// on the open base key and always closes it. The outer try catches failures in OpenBaseKey
        /// itself. Registry problems are only logged, and startup carries on.
        /// </summary>
        private static void UpdateCWFRegistryValues()
        {
            using (Log.InfoCall())
            {
                try
                {
                    var localMachine = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem == true ? RegistryView.Registry64 : RegistryView.Registry32);
                    Log.DebugFormat("User: {0} have access to Registry", Constants.ServiceAdminAccount);
                    if (localMachine != null)
                    {
                        try
                        {
                            Log.DebugFormat("CWF Registry path: {0} ", CWF_REGISTRY_PATH);
                            // The second argument opens the key writable, which SetValue in
                            // updateCWFRegistryKeyValue needs.
                            RegistryKey regKey = localMachine.OpenSubKey(CWF_REGISTRY_PATH, true);
                            if (regKey != null)
                            {
                                // Every value is written as a string; the port is converted with
                                // ToString, so 9292 becomes "9292". The password written is
                                // ServiceAdminPassword as stored in the settings, not
                                // ServiceDecryptedAdminPassword.
                                updateCWFRegistryKeyValue(regKey, SERVICE_PORT_KEY,
                                                          regKey.GetValue(SERVICE_PORT_KEY), Constants.ServicePort.ToString());
                                updateCWFRegistryKeyValue(regKey, SERVICE_USER_ACCOUNT_KEY, regKey.GetValue(SERVICE_USER_ACCOUNT_KEY), Constants.ServiceAdminAccount);
                                updateCWFRegistryKeyValue(regKey, SERVICE_USER_PASSWORD_KEY,
                                                          regKey.GetValue(SERVICE_USER_PASSWORD_KEY), Constants.ServiceAdminPassword);
                                regKey.Close();
                            }
                            else
                            {
                                Log.ErrorFormat("CWF Registry key not found in path: {0}", CWF_REGISTRY_PATH);
                                // The finally block below still closes localMachine on this early
                                // return.
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WarnFormat("Error while updating registry. Exception: {0}", ex.Message);
                            Log.Debug(ex);
                        }
                        finally
                        {
                            localMachine.Close();
                        }
                    }
                    else
                    {
                        Log.Error("Error while opening registry");
                    }
                }
                catch (Exception ex)
                {
                    Log.WarnFormat("Error while accessing registry. Exception:{0}", ex.Message);
                    Log.Debug(ex);
                }
            }
        }

        /// <summary>
        /// Writes newValue only when the registry lacks the value or its string form differs. When
        /// the key is the password key, both values are logged as asterisks instead of their
        /// contents.
        /// </summary>
        private static void updateCWFRegistryKeyValue(RegistryKey registryKey, String subKey, object oldValue, String newValue)
        {
            using (Log.InfoCall())
            {
                bool isSecret = String.Equals(subKey, SERVICE_USER_PASSWORD_KEY);
                object loggedOldValue = isSecret ? "*****" : oldValue;
                object loggedNewValue = isSecret ? "*****" : newValue;
                Log.DebugFormat("Parameters - Key: {0},  Registry value : {1} , Config file value: {2}", subKey, loggedOldValue,
                                loggedNewValue);
                // Comparing string forms makes a stored DWORD 9292 equal to "9292", so it is not
                // rewritten. A null oldValue, meaning the value is absent, is always written.
                if (oldValue == null || !(String.Equals(oldValue.ToString(), newValue)))
                {
                    registryKey.SetValue(subKey, newValue);
                    Log.DebugFormat("{0} key value updated to {1}", subKey, loggedNewValue);
                }
            }
        }

        /// <summary>
        /// Raised when a faulted task is finalized without its exception having been observed.
        /// Observed is false unless a handler has called SetObserved, so the crash-dump branch is
        /// the usual one.
        /// </summary>
        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            using (Log.ErrorCall())
            {
                var ex = e.Exception;
                if (ex != null)
                {
                    ExceptionLogger.Log(Log, "UnobservedTaskException:", ex);
                }

                if (!e.Observed)
                {
                    MiniDump.FatalCrashDump(Log, SERVICE_DISPLAY_NAME, e.Exception);
                }
                else
                {
                    Log.ErrorFormat("A task exception occured in {0}.  Diagnostic information follows.\n{1}", SERVICE_DISPLAY_NAME, e.Exception);
                }
            }
        }

        /// <summary>
        /// Registers the event source under the Application log on first use. InitLogging points
        /// TracerX's event logging at this same source.
        /// </summary>
        private static void LogInitFailed()
        {
            var eventSourceName = SERVICE_DISPLAY_NAME;
            const string eventLogName = "Application";
            if (!EventLog.SourceExists(eventSourceName))
            {
                EventLog.CreateEventSource(eventSourceName, eventLogName);
            }

            EventLog.WriteEntry(eventSourceName, "Failed to open application log file!", EventLogEntryType.Error);
        }

        /// <summary>
        /// Returns false on any failure instead of throwing, because it runs inside the static
        /// constructor.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to handle initialization failure.")]
        private static bool InitLogging()
        {
            try
            {
                Thread.CurrentThread.Name = "Main";

                // Before anything else so that config file errors get caught and reported.
                Logger.Xml.Configure();

                // Turn on event logging for TracerX messages. Give it a custom source so our events are easy to find.
                Logger.EventLogging.EventLog = new EventLog("Application", ".", SERVICE_DISPLAY_NAME);
                // Don't include logger name in event log messages; too much info to be of value.
                Logger.EventLogging.FormatString = "{msg}";

                // Open the logging file.
                string logFileTimeStamp = Assembly.GetExecutingAssembly().GetName().Name + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                // The file name is the assembly name, an underscore and the local time in
                // yyyyMMddHHmmss form. Each start therefore gets a new file, unless two starts
                // fall within the same second.
                Logger.DefaultBinaryFile.Name = logFileTimeStamp;
                if (!Logger.FileLogging.Open())
                {
                    return false;
                }
            }
            catch
            {
                // Catches everything, including configuration errors from Configure, so the static
                // constructor only records false.
                return false;
            }
            return true;
        }

        private static void LoadProductMinCwfConfigurations()
        {
            using (Log.InfoCall())
            {
                // Reads the whole file at the path held in Constants.
                var json = File.ReadAllText(Constants.ProductMinCwfConfigFile);
                Log.DebugFormat("ProductsMinCwfMigrationConfig json : {0}", json);
                Constants.ProductsMinCwfMigrationConfig = JsonHelper.FromJSONToDictionary(json);
            }
        }

        private static bool LoadProperties()
        {
            using (Log.InfoCall())
            {
                try
                {
                    // Drops cached values so the reads below come fresh from the configuration.
                    Properties.Settings.Default.Reload();

                    Constants.RepositoryDatabase = Properties.Settings.Default.RepositoryDatabase;
                    Constants.RepositoryHost = Properties.Settings.Default.RepositoryHost;
                    Constants.ServicePort = Properties.Settings.Default.ServicePort;
                    Constants.ServiceAdminPassword = Properties.Settings.Default.ServiceAdminPassword;
                    Constants.ServiceAdminAccount = Properties.Settings.Default.ServiceAdminAccount;
                    Constants.SmtpServerName = Properties.Settings.Default.SmtpServerName;
                    Constants.SmtpServerPort = Properties.Settings.Default.SmtpServerPort;
                    Constants.UseSSL = Properties.Settings.Default.UseSSL;
                    Constants.EmailUserName = Properties.Settings.Default.EmailUserName;
                    Constants.EmailPassword = Properties.Settings.Default.EmailPassword;
                    Constants.GroomingPeriod = Properties.Settings.Default.GroomingPeriod;
                    Constants.InstanceDeletionInterval = Properties.Settings.Default.InstanceDeletionInterval;
                    Constants.InitialUsers = Properties.Settings.Default.InitialUsers;
                    Constants.CacheExpiryInMinutes = Properties.Settings.Default.CacheExpiryInMinutes;
                    Constants.WebApplicationRestartPort = Properties.Settings.Default.WebApplicationRestartPort;
                    // SqlSaEnabled is an int setting; Convert.ToBoolean maps 0 to false and any
                    // other value to true.
                    Constants.SqlSaEnabled = Convert.ToBoolean(Properties.Settings.Default.SqlSaEnabled);
                    Constants.SqlSaUsername = Properties.Settings.Default.SqlSaUserName;
                    Constants.SSRSEnabled = Properties.Settings.Default.SSRSEnabled;
                    Constants.SSRSWebserviceUrl = Properties.Settings.Default.SSRSWebserviceUrl;
                    Constants.SSRSReportManagerUrl = Properties.Settings.Default.SSRSReportManagerUrl;
                    Constants.SSRSUsername = Properties.Settings.Default.SSRSUsername;
                    Constants.SSRSPassword = Properties.Settings.Default.SSRSPassword;

                    // Depends on Constants.runInteractive, which Main sets before calling
                    // LoadProperties.
                    DecryptPasswords();

                    // Logs the application- and user-scoped settings one level deep. The last
                    // argument lists the password and signing key property names.
                    ObjectLogger.Dump(Log, Properties.Settings.Default, 1, ObjectLogger.SelectApplicationAndUserScopedProperties,
                                  new[] { "ServiceAdminPassword", "EmailPassword", "SSRSPassword", "SqlSaPassword", "TokenSigningKey" });
                }
                catch (Exception e)
                {
                    ExceptionLogger.Log(Log, "An error occurred reading the Service settings.", e);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// In console mode the stored values are used unchanged. As a service they pass through
        /// QuickDecrypt. Either way, ServiceAdminPassword keeps the stored form and the result goes
        /// to ServiceDecryptedAdminPassword.
        /// </summary>
        private static void DecryptPasswords()
        {
            if (Constants.runInteractive)
            {
                Constants.ServiceDecryptedAdminPassword = Properties.Settings.Default.ServiceAdminPassword;
                Constants.SqlSaPassword = Properties.Settings.Default.SqlSaPassword;
            }
            else
            {
                Constants.ServiceDecryptedAdminPassword = EncryptionHelper.QuickDecrypt(Properties.Settings.Default.ServiceAdminPassword);
                Constants.SqlSaPassword = EncryptionHelper.QuickDecrypt(Properties.Settings.Default.SqlSaPassword);
            }
        }
    }
}
