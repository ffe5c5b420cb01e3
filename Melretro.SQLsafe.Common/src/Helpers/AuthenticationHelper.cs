using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using Melretro.SQLsafe.Common.Security;
using TracerX;

namespace Melretro.SQLsafe.Common.Helpers
{
    /// <summary>
    /// Logs on users with LogonUserW, caches the identities keyed by credentials and logon mode,
    /// impersonates them and connects to UNC shares.
    /// </summary>
    public static class AuthenticationHelper
    {
        /// <summary>
        /// Win32 logon type, provider and impersonation-level values passed to LogonUserW and
        /// DuplicateToken.
        /// </summary>
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_WINNT50 = 3;
        private const int SECURITY_IMPERSONATION = 2;

        private static Logger logX = Logger.GetLogger("Melretro.SQLsafe.Common.Helpers.AuthenticationHelper");
        /// <summary>
        /// _lockIdentity serializes the whole lookup-or-logon sequence; _lockIdentityCache guards
        /// only the dictionary. GetCurrentIdentity takes them in that order, so keep that order
        /// everywhere to avoid deadlock.
        /// </summary>
        private static object _lockIdentity = new object();
        private static object _lockIdentityCache = new object();

        /// <summary>
        /// The key includes the password and the mode flag. The same user with another password or
        /// mode gets a separate entry.
        /// </summary>
        private static Dictionary<RemoteAuthToken, WindowsIdentity> _identityCache = new Dictionary<RemoteAuthToken, WindowsIdentity>();
        
        public static void RemoveFromCache(string fullUsername, string password, bool remote)
        {
            // Null or empty usernames are never cached, so their removal is a no-op.
            if (string.IsNullOrEmpty(fullUsername)) return;

            lock (_lockIdentityCache)
            {
                RemoteAuthToken authToken = new RemoteAuthToken(new AuthToken(fullUsername, password), remote);
                if (_identityCache.ContainsKey(authToken))
                {
                    _identityCache.Remove(authToken);
                }
            }
        }

        public static void AddToCache(string fullUsername, string password, bool remote, WindowsIdentity wi)
        {
            if (string.IsNullOrEmpty(fullUsername)) return;

            lock (_lockIdentityCache)
            {
                RemoteAuthToken authToken = new RemoteAuthToken(new AuthToken(fullUsername, password), remote);
                // The indexer overwrites any existing entry for the same key.
                _identityCache[authToken] = wi;
            }
        }
        
        public static WindowsIdentity GetFromCache(string fullUsername, string password, bool remote)
        {
            if (string.IsNullOrEmpty(fullUsername)) return null;

            lock (_lockIdentityCache)
            {
                WindowsIdentity wi = null;
                RemoteAuthToken authToken = new RemoteAuthToken(new AuthToken(fullUsername, password), remote);
                _identityCache.TryGetValue(authToken, out wi);
                return wi;
            }
        }

        public static WindowsIdentity GetCurrentIdentity(string fullUsername, string password)
        {
            return GetCurrentIdentity(fullUsername, password, true);
        }
        
        // This method allows us to return a named WindowsIdentity when we are already impersonating.
        // It handles impersonation, but ONLY during the call to this method.
        public static WindowsIdentity GetCurrentIdentity(string fullUsername, string password, bool network)
        {
            lock (_lockIdentity)
            {
                // A cached identity is returned as the same shared instance to every caller.
                WindowsIdentity wi = GetFromCache(fullUsername, password, network);
                if (wi != null)
                {
                    return wi;
                }

                // Only null selects the current identity. An empty string goes through LogonUserW.
                if (fullUsername != null)
                {
                    IntPtr handle = IntPtr.Zero;
                    IntPtr handleDupe = IntPtr.Zero;
                    try
                    {
                        // Get the user token for the specified user and domain, using the supplied password
                        string domain = ParseDomainFromFullUsername(fullUsername);
                        string username = ParseUsernameFromFullUsername(fullUsername);
                        
                        logX.Debug(string.Format("Authenticating username {0}\\{1}", domain, username));
                        // network true uses NEW_CREDENTIALS: the local identity is kept and the
                        // supplied credentials are used for outbound connections. false uses a
                        // NETWORK logon.
                        if (NativeMethods.LogonUserW(username, domain, password, network ? LOGON32_LOGON_NEW_CREDENTIALS : LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_WINNT50, ref handle) == false)
                        {
                            // Read the error right after the failed call, before any other call
                            // can overwrite it.
                            int lastError = Marshal.GetLastWin32Error();
                            // A missing privilege raises ApplicationException with setup guidance.
                            // Every other logon failure raises SecurityException.
                            if (lastError == 0x522)  //  ERROR_PRIVILEGE_NOT_HELD
                            {
                                // If this user needs advanced permissions in order to impersonate.  
                                // ERROR_PRIVILEGE_NOT_HELD
                                // An attempt to impersonate a client identity failed.
                                // One of the following privileges is required:
                                // 1) SE_IMPERSONATE_NAME, 2) SE_CHANGE_NOTIFY_NAME, or 3) SE_ASSIGNPRIMARYTOKEN_NAME.

                                // Windows 2000: The SE_ASSIGNPRIMARYTOKEN_NAME and SE_CHANGE_NOTIFY_NAME privileges are not used.
                                // Windows XP/2000:  The LookupPrivilegeValue function fails if the current process does not 
                                // hold the required privileges.This is possible even if the process is running in a context 
                                // that has such privileges enabled. To avoid failure, start the process with the required 
                                // privileges, for example, by using the CreateProcessAsUser function.

                                string msg = string.Format(string.Format("Could not impersonate user {0}; confirm that the service user account has the 'Impersonate a client after authentication' privilege and the 'Act as part of the operating system' privilege (if on Windows 2000 or earlier).", fullUsername) + " Error message: {0}", NativeMethods.GetErrorMessage(lastError));
                                logX.Error(msg);
                                throw new ApplicationException(msg);
                            }
                            else
                            {
                                string msg = string.Format("Could not logon user, error message: {0}", NativeMethods.GetErrorMessage(lastError));
                                logX.Error(msg);
                                throw new SecurityException(msg);
                            }
                        }

                        // Duplicate the token obtained from LogonUserW to allow us to use it for impersonation
                        if (NativeMethods.DuplicateToken(handle, SECURITY_IMPERSONATION, ref handleDupe) == false)
                        {
                            int lastError = Marshal.GetLastWin32Error();
                            throw new SecurityException(string.Format("Could not logon user (with impersonation token), error message: {0}", NativeMethods.GetErrorMessage(lastError)));
                        }

                        // The WindowsIdentity constructor duplicates the token, so closing
                        // handleDupe in the finally block does not invalidate wi.
                        wi = new NamedWindowsIdentity(handleDupe, fullUsername);

                        // Only successful logons are cached; failures are thrown and retried on
                        // the next call.
                        AddToCache(fullUsername, password, network, wi);
                    }
                    finally
                    {
                        // Both handles are closed on every path; either may still be IntPtr.Zero
                        // if it was never obtained.
                        NativeMethods.CloseHandle(handle);
                        NativeMethods.CloseHandle(handleDupe);
                    }
                }
                else
                {
                    // Prefers the thread principal and falls back to the current Windows token.
                    // This result is not cached.
                    wi = Thread.CurrentPrincipal.Identity as WindowsIdentity;
                    if (wi == null)
                    {
                        wi = WindowsIdentity.GetCurrent(false);
                    }
                }

                return wi;
            }
        }

        public static bool InitWNet(string path, string username, string password)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("path cannot be empty.", "path");
            }
            
            // Non-UNC paths, such as local drives, are reported as available without connecting.
            if (path.StartsWith(@"\\"))
            {
                // Keeps only the server and share. Example: \\srv\share\dir\f.bak becomes
                // \\srv\share.
                string trimmedResource = path.TrimStart(new char[] { '\\' } );
                string[] splits = trimmedResource.Split(new char[] { '\\' });
                // A path naming only a server, such as \\srv, returns false.
                if (splits.Length >= 2)
                {
                    string connection = string.Format(@"\\{0}\{1}", splits[0], splits[1]);
                    try
                    {
                        // Probes for existing access; any exception is treated as not connected.
                        Directory.GetCreationTime(connection);
                        return true;   // if we can get a creation time, we are already connected
                    }
                    catch
                    {
                        // otherwise, we are not connected at all....
                        logX.DebugFormat("Initializing Windows Networking for share: \"{0}\"", connection);
                        NativeMethods.NETRESOURCE r = new NativeMethods.NETRESOURCE();
                        r.dwScope = NativeMethods.RESOURCE_GLOBALNET;
                        r.dwUsage = NativeMethods.RESOURCEUSAGE_CONNECTABLE;
                        r.dwType = NativeMethods.RESOURCETYPE_DISK;
                        r.LocalName = null;
                        r.RemoteName = connection;
                        r.Provider = null;
                        // No local drive letter is mapped and the flags are 0. Only ERROR_SUCCESS
                        // counts as connected; any other code just returns false.
                        int rc = NativeMethods.WNetAddConnection2W(ref r, password, username, 0);
                        return rc == NativeMethods.ERROR_SUCCESS;
                    }
                }
                else
                    return false;
            }
            else
                return true;
        }

        public static WindowsImpersonationContext ImpersonateRemoteUser()
        {
            return ImpersonateRemoteUser(true);
        }

        public static WindowsImpersonationContext ImpersonateRemoteUser(bool network)
        {
            return ImpersonateRemoteUser(null, null, network);
        }

        public static WindowsImpersonationContext ImpersonateRemoteUser(string windowsUsername, string windowsPassword)
        {
            return ImpersonateRemoteUser(windowsUsername, windowsPassword, true);
        }

        public static WindowsImpersonationContext ImpersonateRemoteUser(string windowsUsername, string windowsPassword, bool network)
        {
            WindowsImpersonationContext impersonationContext = null;

            // The loop runs at most twice. The first failure evicts the cached identity and
            // retries with a fresh logon; the second failure throws.
            bool retry = false;
            do
            {
                impersonationContext = null;

                // Looked up inside the loop so the retry logs on again after the eviction.
                WindowsIdentity wi = AuthenticationHelper.GetCurrentIdentity(windowsUsername, windowsPassword, network);
                if (wi != null)
                {
                    try
                    {
                        // Used only for the log line.
                        string before = WindowsIdentity.GetCurrent().Name;

                        impersonationContext = wi.Impersonate();

                        logX.DebugFormat("Impersonated \"{0}\".  Prior user was \"{1}\".", wi.Name, before);
                        break;
                    }
                    catch (Exception ex)
                    {
                        AuthenticationHelper.RemoveFromCache(windowsUsername, windowsPassword, network);

                        if (retry)
                            throw new ApplicationException(string.Format("Could not impersonate user {0}; confirm that the service user account has the 'Impersonate a client after authentication' privilege and the 'Act as part of the operating system' privilege (if on Windows 2000 or earlier).", wi.Name), ex);

                        // Try once more after we have just refreshed the cache.
                        retry = true;
                    }
                }
                else
                {
                    throw new SecurityException("A valid Windows username and password must be provided.");
                }
            } while (retry);    // here only to retry once.

            // The caller owns the context and must release it through UndoImpersonation.
            return impersonationContext;
        }

        public static void UndoImpersonation(ref WindowsImpersonationContext impersonationContext)
        {
            if (impersonationContext != null)
            {
                // Name is captured before Undo so the log shows who was impersonated.
                string before = Thread.CurrentPrincipal.Identity.Name;
                impersonationContext.Undo();
                logX.DebugFormat("Unimpersonated \"{0}\".  Current user is \"{1}\".", before, WindowsIdentity.GetCurrent().Name);

                impersonationContext.Dispose();

                // Clearing through ref makes a repeated call a no-op.
                impersonationContext = null;
            }
        }

        /// <summary>
        /// Parses just the domain name from the fullUsername.
        /// </summary>
        /// <param name="fullUsername">"domain\username"</param>
        /// <returns>just the domain name [.] if the full username contained no domain prefix (entered without a domain)</returns>
        private static string ParseDomainFromFullUsername(string fullUsername)
        {
            // pos > 0 means a leading backslash also yields "." (local machine). Example:
            // "CORP\bob" gives "CORP".
            int pos = fullUsername.IndexOf("\\");

            if (pos > 0)
                return fullUsername.Substring(0, pos);
            else
                return ".";
        }

        private static string ParseUsernameFromFullUsername(string fullUsername)
        {
            // With no backslash, IndexOf gives -1 and pos becomes 0, so the whole name is
            // returned. Example: "CORP\bob" gives pos 5 and "bob".
            int pos = fullUsername.IndexOf("\\") + 1;

            if (pos > 0)
                return fullUsername.Substring(pos, fullUsername.Length - pos);
            else
                return fullUsername;
        }

        /// <summary>
        /// Internal class for supplying a specific Name to the WindowsIdentity class.  The name is needed for doing notification
        /// of the username, as the Impersonated token would not normally have the username available to it.
        /// </summary>
        private sealed class NamedWindowsIdentity : WindowsIdentity
        {
            private string name;

            /// <summary>
            /// Accepts a name supplied by the caller (the caller may do a LogonUser function before doing this, and will know the
            /// user's actual name).
            /// </summary>
            /// <param name="userToken">from LogonUserW/DuplicateToken</param>
            /// <param name="knownName">name of the user (prior to LogonUserW)</param>
            public NamedWindowsIdentity(IntPtr userToken, string knownName)
                : base(userToken)
            {
                // The name is stored upper-cased. Null or empty falls back to the token's own
                // name.
                name = string.IsNullOrEmpty(knownName) ? null : knownName.ToUpper();
            }

            public override string Name
            {
                get
                {
                    return name ?? base.Name;
                }
            }
        }

        /// <summary>
        /// Cache key combining the credentials with the logon mode. Equality compares both parts.
        /// </summary>
        private class RemoteAuthToken : IEquatable<RemoteAuthToken>
        {
            private RemoteAuthToken() { }
            public RemoteAuthToken(AuthToken token, bool remote)
            {
                AuthToken = token;
                Remote = remote;
            }

            public AuthToken AuthToken { get; private set; }
            public bool Remote { get; private set; }

            public bool Equals(RemoteAuthToken other)
            {
                if (other == null)
                    return false;
                return AuthToken.Equals(other.AuthToken) && Remote.Equals(other.Remote);
            }

            public override int GetHashCode()
            {
                return ArgumentHelper.GetHashCode(AuthToken, Remote);
            }
        }
    }
}
