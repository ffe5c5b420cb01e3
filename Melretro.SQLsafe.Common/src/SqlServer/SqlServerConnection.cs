/*
 * Wraps one SqlConnection, built at construction from the connection info, and exposes open,
 * close, command creation and state queries over it. Open can run under an impersonated Windows
 * account and can retry timeouts with a growing pause. Each command created here gets the shared
 * default command timeout. The instance owns the SqlConnection and releases it in Dispose.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Threading;
using Melretro.SQLsafe.Common.Helpers;

namespace Melretro.SQLsafe.Common.SqlServer
{
    /// <summary>
    /// An <see cref="ISqlConnection"/> over a SqlConnection built from SqlServerHelper.BuildConnectionString.
    /// </summary>
    public class SqlServerConnection : ISqlConnection
    {
        /// <summary>
        /// Counts every attempt, the first included, so at most two retries follow a failed open.
        /// </summary>
        private const int MaxOpenAttempts = 3;
        private readonly SqlServerConnectionInfo connectionInfo;
        private readonly SqlConnection connection;

        public SqlServerConnection(SqlServerConnectionInfo connectionInfo)
        {
            this.connectionInfo = connectionInfo;
            connection = new SqlConnection(SqlServerHelper.BuildConnectionString(connectionInfo));
        }

        /// <summary>When true, an open that fails on a timeout or network error is tried again, up to three attempts.</summary>
        public bool RetryFailedConnections { get; set; }

        /// <summary>
        /// Opens the connection; with IntegratedWindowsImpersonation it is opened as the Windows
        /// account given as SqlUsername/SqlPassword.
        /// </summary>
        public void Open()
        {
            // Impersonation covers only the open; the finally below undoes it even when every
            // attempt throws.
            WindowsImpersonationContext context = null;
            if (connectionInfo.SecurityModel == SqlServerSecurityModel.IntegratedWindowsImpersonation)
                context = AuthenticationHelper.ImpersonateRemoteUser(connectionInfo.SqlUsername, connectionInfo.SqlPassword);
            try
            {
                // The loop has no exit test: it leaves by the return on success, or by the
                // exception once the catch filter no longer matches.
                for (int attempt = 1; ; attempt++)
                {
                    try
                    {
                        connection.Open();
                        return;
                    }
                    catch (SqlException x) when (RetryFailedConnections && attempt < MaxOpenAttempts && SqlServerHelper.IsTimeoutException(x))
                    {
                        // Clearing the pool makes the next attempt open a fresh physical
                        // connection instead of reusing a pooled one that may be broken.
                        SqlConnection.ClearPool(connection);
                        // The wait grows with the attempt: 1 s after the first failure and 2 s
                        // after the second, and a third failure propagates.
                        Thread.Sleep(1000 * attempt);
                    }
                }
            }
            finally
            {
                AuthenticationHelper.UndoImpersonation(ref context);
            }
        }

        public void Close()
        {
            connection.Close();
        }

        public SqlCommand CreateCommand()
        {
            SqlCommand command = connection.CreateCommand();
            // Without this, commands would use SqlClient's own default timeout instead of the
            // shared one.
            command.CommandTimeout = SqlServerHelper.DefaultCommandTimeout;
            return command;
        }

        public SqlCommand CreateCommand(string tsql)
        {
            SqlCommand command = CreateCommand();
            command.CommandText = tsql;
            return command;
        }

        public ConnectionState GetState()
        {
            return connection.State;
        }

        public string GetDataSource()
        {
            return connection.DataSource;
        }

        public string GetDatabase()
        {
            return connection.Database;
        }

        public string GetServerVersion()
        {
            return connection.ServerVersion;
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
