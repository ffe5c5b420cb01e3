using System;
using System.Security;
using WindowsAccounts;

namespace Melretro.CoreServices.Helpers
{
    /// <summary>
    /// A Windows logon of domain\user with its password, and code run as that user. There is no Windows
    /// sign-in here: the password is checked against the stand-in account store (stubs/WindowsAccounts), and
    /// the code runs as this process.
    /// </summary>
    internal sealed class ImpersonationContext : IDisposable
    {
        private readonly string _domain;
        private readonly string _userName;
        private readonly string _password;

        public ImpersonationContext(string domain, string userName, string password)
        {
            _domain = domain;
            _userName = userName;
            _password = password;
        }

        /// <summary>
        /// Checks the password by logging the user on. A wrong password or unknown account throws
        /// SecurityException.
        /// </summary>
        public void LogonUser()
        {
            if (!AccountStore.LogonUser(_domain, _userName, _password))
                throw new SecurityException(string.Format("Logon of {0}\\{1} failed: unknown user name or bad password.", _domain, _userName));
        }

        public void RunAs(Action action)
        {
            action();
        }

        public void Dispose()
        {
        }
    }
}
