namespace Melretro.SQLsafe.Common.SqlServer
{
    /// <summary>
    /// Everything SqlServerHelper.BuildConnectionString needs to connect to a database.
    /// Pooling, pool size and timeout default to the SqlClient defaults.
    /// </summary>
    public class SqlServerConnectionInfo
    {
        public SqlServerConnectionInfo(SqlServerDatabaseInfo databaseInfo, SqlServerAuthToken authToken)
        {
            InstanceName = databaseInfo.InstanceName;
            DatabaseName = databaseInfo.DatabaseName;
            SecurityModel = authToken.SecurityModel;
            SqlUsername = authToken.SqlUsername;
            SqlPassword = authToken.SqlPassword;
        }

        public string InstanceName { get; set; }
        public string DatabaseName { get; set; }
        public SqlServerSecurityModel SecurityModel { get; set; }
        public string SqlUsername { get; set; }
        public string SqlPassword { get; set; }

        /// <summary>When true, SqlServerHelper.NetworkNameResolver is not applied to the instance name.</summary>
        public bool DisableNetworkResolution { get; set; }
        public string ApplicationName { get; set; } = "SQLsafe";
        public bool Pooled { get; set; } = true;
        public int MaxPoolSize { get; set; } = 100;
        /// <summary>Seconds to wait for a connection to open.</summary>
        public int ConnectionTimeout { get; set; } = 15;
    }
}
