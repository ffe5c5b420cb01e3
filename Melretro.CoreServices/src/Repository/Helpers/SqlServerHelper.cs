using System;
using System.Data;
using System.Data.SqlClient;

namespace Melretro.CoreServices.Repository.Helpers
{
    /// <summary>
    /// ADO.NET calls on a repository connection (the same shapes as the SQL safe SqlServerHelper,
    /// over SqlConnection). Commands use the SqlClient default timeout unless one is given.
    /// </summary>
    public static class SqlServerHelper
    {
        public static SqlParameter NewParameter(string name, SqlDbType dbType, object value)
        {
            return new SqlParameter(name, dbType) { Value = value };
        }

        /// <summary>
        /// DBNull for a null or empty string, the string otherwise.
        /// </summary>
        public static object ToDBNull(string value)
        {
            return string.IsNullOrEmpty(value) ? (object)DBNull.Value : value;
        }

        public static string BuildConnectionString(RepositoryConnectionInfo connectionInfo)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = connectionInfo.Host,
                InitialCatalog = connectionInfo.Database
            };
            if (connectionInfo.UserName != null)
            {
                builder.UserID = connectionInfo.UserName;
                builder.Password = connectionInfo.Password;
            }
            else
            {
                builder.IntegratedSecurity = true;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Runs the stored procedure and returns its reader; the caller disposes it. The parameters
        /// stay on the command, so OUTPUT values arrive once the reader has passed them.
        /// </summary>
        public static SqlDataReader ExecuteStoredProcedureQueryR(this SqlConnection connection, string procName, params SqlParameter[] parameters)
        {
            using (SqlCommand cmd = CreateCommand(connection, null, CommandType.StoredProcedure, procName, parameters))
            {
                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Runs the stored procedure and returns the number of rows affected.
        /// </summary>
        public static int ExecuteNonQueryStoredProc(SqlConnection connection, string procName, params SqlParameter[] parameters)
        {
            using (SqlCommand cmd = CreateCommand(connection, null, CommandType.StoredProcedure, procName, parameters))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs a T-SQL batch with the given timeout (seconds) and returns the number of rows affected.
        /// </summary>
        public static int ExecuteNonQuery(SqlConnection connection, SqlTransaction transaction, int commandTimeout, string tsql, params SqlParameter[] parameters)
        {
            using (SqlCommand cmd = CreateCommand(connection, transaction, CommandType.Text, tsql, parameters))
            {
                cmd.CommandTimeout = commandTimeout;
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the T-SQL and returns the first column of the first row (null when there is none).
        /// </summary>
        public static object ExecuteScalar(this SqlConnection connection, string tsql, params SqlParameter[] parameters)
        {
            using (SqlCommand cmd = CreateCommand(connection, null, CommandType.Text, tsql, parameters))
            {
                return cmd.ExecuteScalar();
            }
        }

        private static SqlCommand CreateCommand(SqlConnection connection, SqlTransaction transaction, CommandType type, string text, SqlParameter[] parameters)
        {
            SqlCommand cmd = connection.CreateCommand();
            cmd.CommandType = type;
            cmd.CommandText = text;
            cmd.Transaction = transaction;
            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }
            return cmd;
        }
    }
}
