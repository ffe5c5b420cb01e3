/*
 * Gathers machine, operating system, CLR, process and application details from SystemMetrics and
 * WindowsVersion, and writes each group as one info line inside a single call scope. A group whose
 * SystemMetrics object is null is skipped rather than logged empty. Log never lets an exception
 * escape: the first failure stops the remaining lines and goes to ExceptionLogger.
 */
using System;
using TracerX;

namespace Melretro.CoreServices.Common.Diagnostics
{
    /// <summary>
    /// Logs a snapshot of the machine, operating system, CLR and process once at start. Parts
    /// that could not be gathered (SystemMetrics logs why) are left out.
    /// </summary>
    public static class EnvironmentInfoLogger
    {
        private static readonly Logger LogX = Logger.GetLogger("EnvironmentInfo");

        public static void Log()
        {
            try
            {
                // The using opens a TracerX call scope for this method and closes it when the
                // block ends, so the lines below are written inside it.
                using (LogX.InfoCall())
                {
                    SystemMetrics metrics = SystemMetrics.Current;
                    SystemMetrics.SystemInfo system = SystemMetrics.GetSystemInfo();

                    LogX.InfoFormat("Machine: {0} ({1}), Manufacturer: {2}, Model: {3}, CPU: {4}, Cores: {5}, Logical processors: {6}",
                        Environment.MachineName, metrics.MachineName, system.Manufacturer, system.Model, system.CPU,
                        system.NumberOfCores, system.NumberOfLogicalProcessors);
                    LogX.InfoFormat("Windows: {0} {1}, Version: {2}, Service pack: {3}",
                        WindowsVersion.Name, WindowsVersion.Edition, WindowsVersion.Version, WindowsVersion.ServicePack);

                    var os = metrics.OperatingSystem;
                    // The operating system, CLR and process details may each be null; a null one
                    // drops only its own line.
                    if (os != null)
                        LogX.InfoFormat("OS: Architecture: {0}, .NET Framework: {1}, Cluster: {2} {3}, Memory in use: {4}%, Physical: {5}/{6}, Page file: {7}/{8}, Virtual: {9}/{10} bytes available",
                            os.Architecture, os.DotNetFxVersion, os.ClusterState, string.Join(",", os.ClusterNodes), os.MemPhysicalInUsePercent,
                            SystemMetrics.GetSizeString(os.MemPhysicalAvailable), SystemMetrics.GetSizeString(os.MemPhysicalTotal),
                            SystemMetrics.GetSizeString(os.MemPageFileAvailable), SystemMetrics.GetSizeString(os.MemPageFileTotal),
                            SystemMetrics.GetSizeString(os.MemVirtualAvailable), SystemMetrics.GetSizeString(os.MemVirtualTotal));

                    var clr = metrics.CLR;
                    if (clr != null)
                        LogX.InfoFormat("CLR: {0}, {1}-bit", clr.Version, clr.Is64Bit ? 64 : 32);

                    var proc = metrics.Process;
                    if (proc != null)
                        LogX.InfoFormat("Process: Id {0}, User: {1}\\{2}, Working set: {3}, Peak working set: {4}, Private bytes: {5}",
                            proc.Id, proc.UserDomainName, proc.UserName, proc.MemTotalBytes, proc.MemPeakTotalBytes, proc.MemPrivateBytes);

                    // A missing time zone is passed as null, so this line is still written, with
                    // that field blank.
                    LogX.InfoFormat("Application: {0}, Version: {1}, Time zone: {2}",
                        metrics.ApplicationFolder, metrics.ApplicationVersion,
                        metrics.ApplicationTimeZone == null ? null : metrics.ApplicationTimeZone.StandardName);
                }
            }
            catch (Exception e)
            {
                // Everything above is covered, including the SystemMetrics reads, so a failing
                // probe is logged here and never reaches the caller.
                ExceptionLogger.Log(LogX, "Error occured while logging the environment information.", e);
            }
        }
    }
}
