namespace PluginCommon
{
    /// <summary>
    /// Data contract namespace of every PluginCommon type on the wire. Internal, so that it does not
    /// clash with the core services' own Constants where both namespaces are imported.
    /// </summary>
    internal static class Constants
    {
        public const string ContractURI = "http://www.melretro.com/CoreServices/PluginCommon";
    }

    /// <summary>
    /// Role names held in the repository's Roles table. The add-ins check the same two
    /// administrator names (SQL safe: "DashboardAdministrator", "ProductAdministrator").
    /// </summary>
    public static class PluginConstants
    {
        public const string CWF_ADMIN_ROLE = "DashboardAdministrator";
        public const string CWF_GUEST_ROLE = "DashboardGuest";
        public const string PRODUCT_ADMIN_ROLE = "ProductAdministrator";
        public const string PRODUCT_RW_ROLE = "ProductUser";
        /// <summary>
        /// Same name MigrateUser falls back to for a user without permissions.
        /// </summary>
        public const string PRODUCT_READ_ROLE = "ProductGuest";
    }
}
