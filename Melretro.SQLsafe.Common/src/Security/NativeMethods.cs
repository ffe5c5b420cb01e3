/*
 * Declares the Win32 entry points and constants used to log a Windows account on, duplicate its
 * token for impersonation, close handles and connect to network disk shares. It also provides a
 * helper that turns a Win32 error code into the system's message. LogonUserW, DuplicateToken and
 * CloseHandle report failure through their bool result and the thread's last error.
 * WNetAddConnection2W instead returns its error code, which is ERROR_SUCCESS on success.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Melretro.SQLsafe.Common.Security
{
    /// <summary>
    /// Win32 calls used for logon, impersonation and connecting to network shares
    /// (advapi32, kernel32, mpr). Windows only: elsewhere they fail when called.
    /// </summary>
    internal static class NativeMethods
    {
        internal const int RESOURCE_GLOBALNET = 2;
        internal const int RESOURCETYPE_DISK = 1;
        internal const int RESOURCEUSAGE_CONNECTABLE = 1;
        internal const int ERROR_SUCCESS = 0;

        /// <summary>
        /// The layout is sequential with Unicode strings so that the struct marshals as the wide
        /// NETRESOURCE of WNetAddConnection2W, so the field order must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }

        /// <summary>
        /// SetLastError lets a caller read the failure code with Marshal.GetLastWin32Error after a
        /// false result; phToken receives a handle that must later go to CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool LogonUserW(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool DuplicateToken(IntPtr existingTokenHandle, int securityImpersonationLevel, ref IntPtr duplicateTokenHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// There is no SetLastError here because the error code is the return value; note the Win32
        /// order, password before username.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        internal static extern int WNetAddConnection2W(ref NETRESOURCE netResource, string password, string username, int flags);

        /// <summary>The system's text for a Win32 error code.</summary>
        internal static string GetErrorMessage(int win32Error)
        {
            // Win32Exception looks up the message text for the code it is given.
            return new Win32Exception(win32Error).Message;
        }
    }
}
