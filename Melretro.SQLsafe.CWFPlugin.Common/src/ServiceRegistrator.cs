/*
 * Installs and starts Windows services from the install path read from the registry, under the
 * account given to the constructor. Each Register method builds a WindowsServiceManager for one
 * executable and display name, returns true when installation raised no exception, and logs the
 * full exception and returns false otherwise. IsSafeInstalled is a separate check that the install
 * path value exists in the registry.
 */
using System;
using Melretro.SQLsafe.Common.Helpers;
using Melretro.SQLsafe.Shared;
using TracerX;

namespace Melretro.SQLsafe.CWFPlugin.Common
{
    public class ServiceRegistrator
    {
        private int _port;
        private string _userName;
        private string _password;
        private Logger _logX;

        /// <summary>
        /// The port is only written to the log by RegisterRestService; the credentials are passed
        /// to every service install.
        /// </summary>
        public ServiceRegistrator(int port, string userName, string password, Logger logX)
        {
            _port = port;
            _userName = userName;
            _password = password;
            _logX = logX;
        }

        public bool IsSafeInstalled()
        {
            return !(RegistrySettings.InstallPath == null);
        }

        public bool RegisterRestService()
        {
            using (_logX.InfoCall())
            {
                try
                {
                    _logX.InfoFormat("Trying to register rest service on port {0}", _port);
                    _logX.InfoFormat("Path {0} ", RegistrySettings.InstallPath);
                    const string REST_SERVICE_EXE = ("SqlSafeRestService.exe");
                    const string SERVICE_DISPLAY_NAME = ("SQLsafe Rest Service");
                    WindowsServiceManager serviceManager = new WindowsServiceManager(_logX, REST_SERVICE_EXE, SERVICE_DISPLAY_NAME);
                    // Installs the REST service executable from the install path under the stored
                    // user name and password; any exception is logged in full and turns into
                    // false.
                    serviceManager.InstallAndRunService(_userName, _password, RegistrySettings.InstallPath);
                    return true;
                }
                catch (Exception exception)
                {
                    _logX.Error(ExceptionHelper.GetFullException(exception));
                }
                return false;
            }
        }

        public bool RegisterCollectionService()
        {
            using (_logX.InfoCall())
            {
                try
                {
                    _logX.InfoFormat("Trying to register collection service ");
                    _logX.InfoFormat("Path {0} ", RegistrySettings.InstallPath);
                    const string COLLECTION_SERVICE_EXE = ("SqlSafeCollectionService.exe");
                    const string SERVICE_DISPLAY_NAME = ("SQLSafe Collection Service");
                    WindowsServiceManager serviceManager = new WindowsServiceManager(_logX, COLLECTION_SERVICE_EXE, SERVICE_DISPLAY_NAME);
                    // Same sequence as RegisterRestService, for the collection service executable
                    // with its own display name.
                    serviceManager.InstallAndRunService(_userName, _password, RegistrySettings.InstallPath);
                    return true;
                }
                catch (Exception exception)
                {
                    _logX.Error(ExceptionHelper.GetFullException(exception));
                }
                return false;
            }
        }
    }
}
