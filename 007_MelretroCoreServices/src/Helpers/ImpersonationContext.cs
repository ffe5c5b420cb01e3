using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;

namespace Melretro.CoreServices.Helpers
{
    /// <summary>
    /// A Windows logon of domain\user with its password (Win32 LogonUser, network logon), and code
    /// run while impersonating it. The token is closed on Dispose.
    /// </summary>
    internal sealed class ImpersonationContext : IDisposable
    {
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        private readonly string _domain;
        private readonly string _userName;
        private readonly string _password;
        private IntPtr _token = IntPtr.Zero;

        public ImpersonationContext(string domain, string userName, string password)
        {
            _domain = domain;
            _userName = userName;
            _password = password;
        }

        /// <summary>
        /// Checks the password by logging the user on. A wrong password or unknown account throws
        /// SecurityException with the system's reason.
        /// </summary>
        public void LogonUser()
        {
            if (!LogonUserW(_userName, _domain, _password, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, out _token))
            {
                var error = Marshal.GetLastWin32Error();
                _token = IntPtr.Zero;
                throw new SecurityException(string.Format("Logon of {0}\\{1} failed: {2}", _domain, _userName, new Win32Exception(error).Message));
            }
        }

        /// <summary>
        /// Runs the action as the logged-on user (LogonUser first); the impersonation ends when it
        /// returns or throws.
        /// </summary>
        public void RunAs(Action action)
        {
            using (var identity = new WindowsIdentity(_token))
            using (identity.Impersonate())
            {
                action();
            }
        }

        public void Dispose()
        {
            if (_token != IntPtr.Zero)
            {
                CloseHandle(_token);
                _token = IntPtr.Zero;
            }
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUserW(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
