namespace Melretro.SQLsafe.Services.Contracts
{
    /// <summary>
    /// Error codes returned to clients. Values are part of the wire contract and must not be
    /// renumbered. Groups leave gaps, e.g. license codes start at 10100 and restore codes at 10200,
    /// so new codes belong in their group's range.
    /// </summary>
    public enum CoreErrorCode
    {
        #region General Error Codes
        
        /// <summary>
        /// A generic error.
        /// </summary>
        GeneralError = 10001,

        /// <summary>
        /// The target network is unreachable by the Management Service-Service-SQL Server network route.
        /// </summary>
        DestinationNetworkUnreachable = 10002,

        /// <summary>
        /// Windows RPC services are not running or are unreachable on the target SQL Server instance.
        /// </summary>
        HostUnreachable = 10003,
        
        #endregion
        
        #region SQL Server Error Codes

        /// <summary>
        /// The SQL Server instance to be added has already been added to the product.
        /// </summary>
        InstanceAlreadyExists = 10004,

        /// <summary>
        /// A connection could not be made to the target SQL Server instance.
        /// </summary>
        SqlServerConnectionFailure = 10005,

        /// <summary>
        /// The version string of SQL server was not successfully read from SQL server.
        /// </summary>
        SqlServerVersionReadFailure = 10006,

        /// <summary>
        /// The SQL Server version is not supported by the product.
        /// </summary>
        SqlVersionNotSupported = 10007,

        /// <summary>
        /// SQL Server rejected the provided credentials.
        /// </summary>
        SqlServerAuthFailure = 10008,

        /// <summary>
        /// An otherwise unclassified error was thrown by SQL Server.
        /// </summary>
        SqlServerException = 10009,

        /// <summary>
        /// The server to be added could not be located by the product.
        /// </summary>
        FailedToFindInstance = 10010,

        /// <summary>
        /// The server to be added has already been added to the product and subsequently removed.
        /// </summary>
        InstanceHasAlreadyBeenRemoved = 10011,

        #endregion
        
        #region Repository Error Codes

        /// <summary>
        /// The selected server is not registered at the target Management Server
        /// </summary>
        InstanceIsNotRegistered = 10012,

        /// <summary>
        /// Management Server is unable to connect to the repository.
        /// </summary>
        RepositoryConnectionPending = 10013,

        /// <summary>
        /// The selected database is not a repository database.
        /// </summary>
        RepositoryIncorrect = 10014,

        /// <summary>
        /// The selected repository database version is incompatible with localized software.
        /// </summary>
        RepositoryIncompatibleVersion = 10015,

        /// <summary>
        /// The connection attempt to the selected repository database timed out.
        /// </summary>
        RepositoryConnectionTimeout = 10016,

        /// <summary>
        /// The selected repository database is unreachable by the network route detected between the Management Console and the database.
        /// </summary>
        RepositoryNetworkUnreachable = 10017,

        /// <summary>
        /// The target system has rejected the connection attempt to the selected repository database.
        /// </summary>
        RepositoryHostUnreachable = 10018,

        /// <summary>
        /// The selected repository database is unknown, likely a de-registered repository.
        /// </summary>
        RepositoryUnknown = 10019,

        /// <summary>
        /// No associated repository was configured for this instance.
        /// </summary>
        RepositoryNotConfigured = 10020,

        /// <summary>
        /// A password couldn't be found to log into the repository server.
        /// </summary>
        RepositoryAuthFailure = 10021,

        /// <summary>
        /// Maintenance is running against the repository.
        /// </summary>
        RepositoryMaintenanceRunning = 10022,

        /// <summary>
        /// The status of the repository is currently unknown.
        /// </summary>
        RepositoryUnknownStatus = 10023,

        #endregion

        #region License Management Error Codes

        /// <summary>
        /// The license was unable to be applied as it had expired.
        /// </summary>
        ExpiredLicense = 10100,

        /// <summary>
        /// The license was unable to be applied as it would exceed the allowed number of server licenses.
        /// </summary>
        LicenseCountExceeded = 10101,

        #endregion

        #region Restore Error Codes

        /// <summary>
        /// A database could not be located in the restore wizard.
        /// </summary>
        FailedToFindDatabase = 10200,

        #endregion

		/// <summary>
		/// Upper bound of the range; codes above it are outside this enum's range.
		/// </summary>
		MaxErrorCode = 20000,
    }
}
