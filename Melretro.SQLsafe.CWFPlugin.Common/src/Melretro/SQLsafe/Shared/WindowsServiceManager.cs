using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using TracerX;

namespace Melretro.SQLsafe.Shared
{
    /// <summary>
    /// Installs one of SQL safe's Windows services from its executable and starts it. The service
    /// name is the executable's name without extension (SqlSafeRestService.exe gives
    /// SqlSafeRestService). Windows only: installing goes through sc.exe.
    /// </summary>
    public class WindowsServiceManager
    {
        private static readonly TimeSpan StartTimeout = TimeSpan.FromMinutes(1);

        private readonly Logger _logX;
        private readonly string _exeName;
        private readonly string _displayName;

        public WindowsServiceManager(Logger logX, string exeName, string displayName)
        {
            _logX = logX;
            _exeName = exeName;
            _displayName = displayName;
        }

        private string ServiceName
        {
            get { return Path.GetFileNameWithoutExtension(_exeName); }
        }

        /// <summary>
        /// Installs the service from installPath to run as userName (automatic start) unless a
        /// service of that name exists, then starts it unless it runs already. Throws when sc.exe
        /// fails or the service does not reach Running within a minute.
        /// </summary>
        public void InstallAndRunService(string userName, string password, string installPath)
        {
            using (_logX.InfoCall())
            {
                if (!IsInstalled())
                {
                    string exePath = Path.Combine(installPath, _exeName);
                    _logX.InfoFormat("Installing service {0} from {1} as {2}", ServiceName, exePath, userName);
                    string account = string.IsNullOrEmpty(userName)
                        ? string.Empty
                        : string.Format(" obj= \"{0}\" password= \"{1}\"", userName, password);
                    RunSc(string.Format("create \"{0}\" binPath= \"{1}\" DisplayName= \"{2}\" start= auto{3}",
                        ServiceName, exePath, _displayName, account));
                }

                using (var controller = new ServiceController(ServiceName))
                {
                    if (controller.Status == ServiceControllerStatus.Stopped)
                    {
                        _logX.InfoFormat("Starting service {0}", ServiceName);
                        controller.Start();
                    }
                    controller.WaitForStatus(ServiceControllerStatus.Running, StartTimeout);
                }
            }
        }

        private bool IsInstalled()
        {
            foreach (ServiceController service in ServiceController.GetServices())
            {
                using (service)
                {
                    if (string.Equals(service.ServiceName, ServiceName, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }

        private static void RunSc(string arguments)
        {
            var startInfo = new ProcessStartInfo("sc.exe", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(string.Format("sc.exe failed with exit code {0}: {1}", process.ExitCode, output.Trim()));
            }
        }
    }
}
