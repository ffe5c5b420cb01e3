/*
 * Shared literals for the plugin: an installer argument template, registry key paths, a
 * duplicate-registration message, the product version and the relative API paths that CwfUrlHelper
 * appends to its base URL.
 */
namespace Melretro.SQLsafe.CWFPlugin.Common
{
    public class Constants
    {
        /// <summary>
        /// Placeholders in order: {0} port, {1} host name, {2} service user name, {3} service
        /// password.
        /// </summary>
        public const string InstallationCommandArgs = "/v\"CWF_PORT={0} CWF_HOSTNAME=\"{1}\" CWF_SERVICE_USER_NAME=\"{2}\" CWF_SERVICE_PASSWORD=\"{3}\"";
        public const string SqlSafeManagementRegistryKeyPath = "SOFTWARE\\Melretro\\SQLsafe\\Management Service";
        public const string SqlSafeProductKey = @"SOFTWARE\Melretro\SQLSafe\";
        public const string SqlSafeServiceAlreadyRegistered = "SQL Safe service with provided name already registered";
        public static string CwfApiStatusPath = "/Status";
        public static string CwfApiIsAvailablePath = "/Products/IsAvailable";
        public static string CwfApiProductsPath = "/Products";
        public const string ProductVersion = "8.0.0.9";
    }
}
