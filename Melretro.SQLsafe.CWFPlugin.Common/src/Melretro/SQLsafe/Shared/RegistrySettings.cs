using Melretro.SQLsafe.CWFPlugin.Common;
using Microsoft.Win32;

namespace Melretro.SQLsafe.Shared
{
    /// <summary>
    /// SQL safe settings that its installer keeps in the registry (HKEY_LOCAL_MACHINE, keys in
    /// Constants). Each read goes to the registry, so a value changed meanwhile is seen.
    /// </summary>
    public static class RegistrySettings
    {
        /// <summary>
        /// Folder SQL safe is installed in (value InstallPath of the product key); null when SQL safe
        /// is not installed.
        /// </summary>
        public static string InstallPath
        {
            get { return ReadValue(Constants.SqlSafeProductKey, "InstallPath") as string; }
        }

        /// <summary>
        /// Port of SQL safe's REST service (value SqlSafeRestSerivePort of the management service
        /// key), as text; null when it is not set.
        /// </summary>
        public static string SqlSafeRestSerivePort
        {
            get
            {
                object value = ReadValue(Constants.SqlSafeManagementRegistryKeyPath, "SqlSafeRestSerivePort");
                return value == null ? null : value.ToString();
            }
        }

        private static object ReadValue(string keyPath, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                return key == null ? null : key.GetValue(valueName);
            }
        }
    }
}
