using System;
using System.Data.SqlClient;
using System.Threading;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Repository.Helpers;
using TracerX;

namespace Melretro.CoreServices.Repository
{
    /// <summary>
    /// Knows the repository database and opens connections to it.
    /// </summary>
    public static class RepositoryManager
    {
        private static readonly Logger LogX = Logger.GetLogger("RepositoryManager");

        public static RepositoryConnectionInfo ConnectionInfo { get; private set; }

        /// <summary>
        /// Records the repository's host and database with the service's login: the SQL login of
        /// the settings when Constants.SqlSaEnabled, integrated security otherwise. With
        /// waitForRepository, tries to connect every 10 seconds until the repository answers; a
        /// cancelled token ends the wait with OperationCanceledException.
        /// </summary>
        public static void Initialize(string host, string database, CancellationToken token, bool waitForRepository)
        {
            var info = new RepositoryConnectionInfo { Host = host, Database = database };
            if (Constants.SqlSaEnabled)
            {
                info.UserName = Constants.SqlSaUsername;
                info.Password = Constants.SqlSaPassword;
            }
            ConnectionInfo = info;

            while (waitForRepository)
            {
                token.ThrowIfCancellationRequested();
                try
                {
                    using (OpenConnection())
                    {
                        LogX.InfoFormat("Repository {0} on {1} is available.", database, host);
                        return;
                    }
                }
                catch (SqlException ex)
                {
                    LogX.WarnFormat("Repository {0} on {1} is not available yet: {2}", database, host, ex.Message);
                }
                token.WaitHandle.WaitOne(TimeSpan.FromSeconds(10));
            }
        }

        /// <summary>
        /// Returns an open connection to the repository; the caller disposes it.
        /// </summary>
        public static SqlConnection OpenConnection()
        {
            var connection = new SqlConnection(SqlServerHelper.BuildConnectionString(ConnectionInfo));
            try
            {
                connection.Open();
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }
    }
}
