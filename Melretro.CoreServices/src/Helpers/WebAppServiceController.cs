/*
 * Stops and starts one Windows service by a fixed name, polling its status until it reaches the
 * wanted state. The constructor looks the service up once, and Run and Stop do nothing beyond
 * logging if it was not found. RunActionBetweenStopAndRun stops the service, runs the caller's
 * action, and restarts the service even if the action throws. Each wait checks the status up to
 * CheckIterations times with a Timeout-millisecond sleep between checks, then returns without
 * error.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using Melretro.CoreServices.Helpers.Interfaces;
using TracerX;

namespace Melretro.CoreServices.Helpers
{
    public class WebAppServiceController : IWebAppServiceController
    {
        /// <summary>
        /// Together with Timeout this bounds each wait: 300 checks with 200 ms sleeps is about 60
        /// seconds, plus the time spent on status queries.
        /// </summary>
        private const int CheckIterations = 300;
        private const int Timeout = 200;
        private const string WebAppServiceName = "MelretroDashboardWebAppService";
        private readonly Logger _logger;
        private readonly ServiceController _webAppService;

        private bool IsServiceRunning
        {
            get
            {
                // Refresh drops the cached status, so each read of this property queries the
                // service again.
                _webAppService.Refresh();
                _logger.InfoFormat("WebAppServiceController.IsServiceRunning. Current status: {0}", _webAppService.Status);
                return _webAppService.Status.Equals(ServiceControllerStatus.Running);
            }
        }

        private bool IsServiceStopped
        {
            get
            {
                _webAppService.Refresh();
                _logger.InfoFormat("WebAppServiceController.IsServiceStopped. Current status: {0}", _webAppService.Status);
                return _webAppService.Status == ServiceControllerStatus.Stopped;
            }
        }

        public WebAppServiceController(Logger logger)
        {
            _logger = logger;
            // If the lookup throws, the field stays null and every public call returns after
            // IsServiceAvailable logs an error.
            try
            {
                var webAppService = new ServiceController(WebAppServiceName);
                // Reading Status throws InvalidOperationException when the service is not installed.
                _logger.InfoFormat("{0} service found. Current status: {1}", WebAppServiceName, webAppService.Status);
                _webAppService = webAppService;
            }
            catch (Exception e)
            {
                _logger.WarnFormat("{0} service is not found ({1}).", WebAppServiceName, e.Message);
                _logger.Debug(e);
            }
        }

        private bool IsServiceAvailable()
        {
            if (_webAppService == null)
            {
                _logger.Error("Trying to controll service that was not found.");
                return false;
            }
            return true;
        }

        public void Run()
        {
            _logger.Info("WebAppServiceController.Run.");
            if (!IsServiceAvailable()) return;
            StartWebApplicationService();
        }

        public void Stop()
        {
            _logger.Info("WebAppServiceController.Stop.");
            if (!IsServiceAvailable()) return;
            StopWebApplicationService();            
        }

        public void RunActionBetweenStopAndRun(Action action)
        {
            // Stop runs outside the try, so if stopping throws, the action is skipped and Run is
            // never called.
            Stop();
            try
            {
                _logger.Info("WebAppServiceController.RunActionBetweenStopAndRun. Executing action.");
                action();
            }
            finally
            {
                // Run starts the service only if it is fully Stopped, so a service still stopping
                // after the wait timed out is not restarted.
                Run();
            }        
        }

        private void StopWebApplicationService()
        {
            // Only a Running service is stopped; any other state, such as StartPending or Paused,
            // is left as it is and no wait happens.
            if (!IsServiceRunning)
            {
                _logger.Info("WebAppServiceController.StopWebApplicationService Service is not Started.");
                return;
            }

            _webAppService.Stop();
            WaitUntilStopped();
        }

        private void StartWebApplicationService()
        {
            // Any state other than Stopped, including StopPending, skips the start.
            if (!IsServiceStopped)
            {
                _logger.Info("WebAppServiceController.StartWebApplicationService Service is not stopped.");
                return;
            }

            _logger.Info("WebAppServiceController.StartWebApplicationService Service is stopped. Attempt to start.");
            _webAppService.Start();
            // The wait gives up silently after its iteration limit, and LogServiceStatus then
            // records the final state as info or as an error.
            WaitUntilRunning();
            LogServiceStatus();
        }

        private void LogServiceStatus()
        {
            if (IsServiceRunning)
            {
                _logger.Info("Windows web app service has been restarted");
            }
            else
            {
                _logger.Error("Windows web app service was not restarted, state = <" + _webAppService.Status + ">");
            }
        }

        private void WaitUntilRunning()
        {
            for (int i = 0; i < CheckIterations; i++)
            {
                if (IsServiceRunning) break;
                // Each failed check also queries the status once more for the log line, then
                // sleeps 200 ms before the next check.
                RefreshServiceStatus();
            }
        }

        private void WaitUntilStopped()
        {
            for (int i = 0; i < CheckIterations; i++)
            {
                if (IsServiceStopped) break;
                RefreshServiceStatus();
            }
        }

        private void RefreshServiceStatus()
        {
            _logger.InfoFormat("WebAppServiceController.RefreshServiceStatus. Is running: {0}", IsServiceRunning);
            Thread.Sleep(Timeout);
            _webAppService.Refresh();
        }
    }
}
