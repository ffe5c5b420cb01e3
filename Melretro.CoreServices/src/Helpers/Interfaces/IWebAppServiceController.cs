using System;

namespace Melretro.CoreServices.Helpers.Interfaces
{
    /// <summary>
    /// Starts and stops the dashboard web application's Windows service.
    /// </summary>
    public interface IWebAppServiceController
    {
        void Run();

        void Stop();

        void RunActionBetweenStopAndRun(Action action);
    }
}
