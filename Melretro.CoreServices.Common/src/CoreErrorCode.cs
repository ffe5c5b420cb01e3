namespace Melretro.CoreServices.Common
{
    /// <summary>
    /// Core contains services used by various services and clients, 
    /// such as repository connections, database connections, etc.
    /// </summary>
    public enum CoreErrorCode
    {
        /// <summary>Unspecfied general error</summary>
        GeneralError = CommonErrorCode.MaxErrorCode + 1,
        /// <summary>Destination network unreachable</summary>
        DestinationNetworkUnreachable = CommonErrorCode.MaxErrorCode + 2,
        /// <summary>Host unreachable</summary>
        HostUnreachable = CommonErrorCode.MaxErrorCode + 3,
        /// <summary>This instance already exists in the SQL CM Repository</summary>
        InstanceAlreadyExists = CommonErrorCode.MaxErrorCode + 4,
        /// <summary>Failure to connect to the database instance</summary>
        SqlServerConnectionFailure = CommonErrorCode.MaxErrorCode + 5,
        /// <summary>Failed to get the connected-to SQL server version</summary>
        SqlServerVersionReadFailure = CommonErrorCode.MaxErrorCode + 6,
        /// <summary>The version of SQL Server is either not supported OR could not be determined.</summary>
        SqlVersionNotSupported = CommonErrorCode.MaxErrorCode + 7,
        /// <summary>Failed to authenticate with the database</summary>
        SqlServerAuthFailure = CommonErrorCode.MaxErrorCode + 8,
        /// <summary>Sql server exception</summary>
        SqlServerException = CommonErrorCode.MaxErrorCode + 9,
        /// <summary>Failed to locate the instance of SQL server</summary>
        FailedToFindInstance = CommonErrorCode.MaxErrorCode + 10,
        /// <summary>The instance has already been removed from the repository</summary>
        InstanceHasAlreadyBeenRemoved = CommonErrorCode.MaxErrorCode + 11,
        /// <summary>The instance is not currently registered with the repository</summary>
        InstanceIsNotRegistered = CommonErrorCode.MaxErrorCode + 12,
        /// <summary>The session for the repository has not been opened</summary>
        RepositoryConnectionPending = CommonErrorCode.MaxErrorCode + 13,
        /// <summary>The database pointed to by the license is not a valid SQL DM Repsitory</summary>
        RepositoryIncorrect = CommonErrorCode.MaxErrorCode + 14,
        /// <summary>The database version is not compatible with the current version of SQL DM</summary>
        RepositoryIncompatibleVersion = CommonErrorCode.MaxErrorCode + 15,
        /// <summary>The database server is unavailable</summary>
        RepositoryConnectionTimeout = CommonErrorCode.MaxErrorCode + 16,
        /// <summary>Destination network unreachable</summary>
        RepositoryNetworkUnreachable = CommonErrorCode.MaxErrorCode + 17,
        /// <summary>Destination host unreachable</summary>
        RepositoryHostUnreachable = CommonErrorCode.MaxErrorCode + 18,
        /// <summary>The repository state is unknown</summary>
        RepositoryUnknown = CommonErrorCode.MaxErrorCode + 19,
        /// <summary>The repository server or database is not set in the configuration file</summary>
        RepositoryNotConfigured = CommonErrorCode.MaxErrorCode + 20,
        /// <summary>Incorrect access credentials to access the selected repository</summary>
        RepositoryAuthFailure = CommonErrorCode.MaxErrorCode + 21,
        /// <summary>Repository maintenance job is running</summary>
        RepositoryMaintenanceRunning = CommonErrorCode.MaxErrorCode + 22,
        /// <summary>The repository database status is not in a valid state</summary>
        RepositoryUnknownStatus = CommonErrorCode.MaxErrorCode + 23,
        /// <summary>Expired license</summary>
        ExpiredLicense = 10100,
        /// <summary>License usage count exceeded</summary>
        LicenseCountExceeded = 10101,
        /// <summary>Failed to locate the database</summary>
        FailedToFindDatabase = 10200,
        /// <summary>
        /// This is the maximum error code to ever use within common&lt;br/&gt;
        /// Add your own secondary enumeration to the CoreErrorCode . This
        /// has been provided as a convinience to assist in creating
        /// derived error code geneated for automated testing scripts. This
        /// example above is for Core error codes and this value is used to
        /// generate further error numbers for compound code spaces.
        /// </summary>
        MaxErrorCode = 20000,
    }
}
