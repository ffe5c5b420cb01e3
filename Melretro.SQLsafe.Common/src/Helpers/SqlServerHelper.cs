using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Melretro.SQLsafe.Common.Scripts;
using Melretro.SQLsafe.Common.SqlServer;
using Microsoft.Win32;
using ExceptionLogger = Melretro.SQLsafe.Common.ExceptionLogger;

namespace Melretro.SQLsafe.Common.Helpers
{
	/// <summary>Provides utility methods for interacting with SQL Server.</summary>
	[CLSCompliant(false)]
	public static class SqlServerHelper {
		private static TracerX.Logger logX = TracerX.Logger.GetLogger("SqlServerHelper");
		private static volatile int defaultCommandTimeout = 30;
		private static volatile Converter<string, string> networkNameResolver;
		private static Converter<string, string> hostNameResolver;

		public static int DefaultCommandTimeout {
			get { return defaultCommandTimeout; }
			set { defaultCommandTimeout = value; logX.DebugFormat("Default SQL command timeout is {0:#,0} seconds.", defaultCommandTimeout); }
		}

		public static Converter<string, string> NetworkNameResolver
		{
			get { return networkNameResolver; }
			set { networkNameResolver = value; }
		}
		/// <summary>
		/// logs SQL Server and O/S version information to TracerX
		/// </summary>
		/// <param name="conn">SqlServerConnection with version info</param>
		public static void LogInstanceVersion(ISqlConnection conn)
		{
			// The version query below runs before anything else is logged. Each step here reports
			// its own failure, and only the xp_msver step is guarded by a try block.
			using (logX.InfoCall(string.Format("SQLHelper.LogInstanceVersion({0}, {1}, {2})", conn.GetDataSource(), conn.GetDatabase(), conn.GetServerVersion())))
			{
				// log the server details reported by xp_msver
				string msverSql = string.Format("EXEC master..xp_msver");
				try
				{
					using (SqlCommand cmd = conn.CreateCommand(msverSql))
					{
						cmd.CommandType = CommandType.Text;
						cmd.CommandTimeout = DefaultCommandTimeout;
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								// xp_msver rows have the property name in column 1 and its
								// character value in column 3.
								logX.Info(string.Format("{0}: {1}", reader[1].ToString(), reader[3].ToString()));
							}
						}
					}
				}
				catch (Exception x)
				{
					ExceptionLogger.Log(logX, string.Format("{0} Exception: ", msverSql), x);
				}

				// Log the Environment.MachineName, GetComputerNamePhysicalNetBIOS, and GetMachineName
				// these are useful if using an ALIAS
				logX.Info("Environment.MachineName:" + Environment.MachineName);
				logX.Info("GetComputerNamePhysicalNetBIOS:" + GetComputerNamePhysicalNetBIOS(conn));
				logX.Info("GetMachineName:" + GetMachineName(conn));

				// SELECT @@version gets us the OS Version
				// use a SELECT @@version command instead of property because property does not work from a job running username and password
				// such as one setup when SQLsafe is running using user defined security.
				string sqlVerion = GetSqlVersionString(conn);
				if (!string.IsNullOrEmpty(sqlVerion))
				{
					// log it as block text as it contains new lines, but clean line endings and tabs to spaces.
					logX.Info("SQLServer Version:\n", sqlVerion.Replace("\r\n", "\n").Replace("\t", "  "));
				}

				// write SqlServerVersion to the log
				SqlServerVersion sqlVersionInfo;
				if (SqlServerVersion.TryRead(conn, out sqlVersionInfo))
				{
					ObjectLogger.Dump(logX, sqlVersionInfo, 1);
				}
			}
		}
		/// <summary>
		/// Runs SELECT @@version on master database
		/// </summary>
		/// <param name="conn">connection</param>
		/// <returns>a multi-line string is returned. If an error occured and ingored
		/// an empty string is returned.</returns>
		public static string GetSqlVersionString(ISqlConnection conn)
		{
			try
			{
				// use a SELECT @@version command instead of property because property
				// does not work from a job running username and password
				// such as one setup when SQLsafe is running using user defined security.
				using (SqlCommand cmd = conn.CreateCommand("SELECT @@VERSION"))
				{
					// A non-string result or any failure produces an empty string, never an
					// exception.
					return (cmd.ExecuteScalar() as string);
				}
			}
			catch
			{
				// If we have an exception just return an empty string.
				return string.Empty;
			}
		}
		/// <summary>
		/// Gets the value of the serverproperty - ComputerNamePhysicalNetBIOS property.
		/// </summary>
		public static string GetComputerNamePhysicalNetBIOS(ISqlConnection conn)
		{
			string tsql = "select SERVERPROPERTY('ComputerNamePhysicalNetBIOS')";
			using (SqlCommand cmd = conn.CreateCommand(tsql))
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = DefaultCommandTimeout;
				return Convert.ToString(cmd.ExecuteScalar());
			}
		}
		/// <summary>
		/// Gets the Node Names that are part of a cluster. Columns
		/// are returned from the stored procedure.
		/// column[0] is a String NodeName
		/// </summary>
		public static List<string> GetClusterNodes(ISqlConnection conn)
		{
			List<string> nodes = new List<string>();
			try
			{
				string tsql = string.Format(ScriptsReader.GetScript("GetClusterNodes"));
				using (SqlCommand cmd = conn.CreateCommand(tsql))
				{
					cmd.CommandType = CommandType.Text;
					cmd.CommandTimeout = DefaultCommandTimeout;
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							nodes.Add(reader[0].ToString());
						}
					}
				}
			}
			catch (Exception x)
			{
				ExceptionLogger.Log("GetClusterNodes() Exception:", x);
				throw;
			}
			return nodes;
		}

		/// <summary>
		/// Gets the value of the serverproperty - MachineName property.
		/// </summary>
		public static string GetMachineName(ISqlConnection conn)
		{
			string tsql = "select SERVERPROPERTY('MachineName')";
			using (SqlCommand cmd = conn.CreateCommand(tsql))
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = DefaultCommandTimeout;
				return Convert.ToString(cmd.ExecuteScalar());
			}
		}

		/// <summary>
		/// Gets the value of the serverproperty - ProcessID property
		/// </summary>
		public static int GetProcessID(ISqlConnection conn)
        {
            string tsql = "select SERVERPROPERTY('ProcessID')";
            using (SqlCommand cmd = conn.CreateCommand(tsql))
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = DefaultCommandTimeout;
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

		/// <summary>Opens a new connection according to the given connection information.</summary>
		/// <param name="connectionInfo">The connectionInfo parameter is expected to be non-null.</param>
		/// <returns>The open connection.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo is null.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs trying to connect.</exception>
		public static ISqlConnection OpenConnection(SqlServerConnectionInfo connectionInfo) {
			// By default, failed connections are retried.
			return OpenConnection(connectionInfo, true);
		}

		/// <summary>Opens a new connection according to the given connection information.</summary>
		/// <param name="connectionInfo">The connectionInfo parameter is expected to be non-null.</param>
		/// <returns>The open connection.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo is null.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs trying to connect.</exception>
		public static ISqlConnection OpenConnection(SqlServerConnectionInfo connectionInfo, bool retry) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");

			SqlServerConnection connection = null;
			try {
				connection = new SqlServerConnection(connectionInfo);
				connection.RetryFailedConnections = retry;
				connection.Open();

				return connection;
			}
			catch (Exception)
			{
				// The connection is disposed if Open fails, so a failed open never leaks it. The
				// original exception is rethrown.
				if (connection != null)
				{
					connection.Dispose();
				}
				throw;
			}
		}

		/// <summary>Executes the given SQL and returns the value from the first column of the result set.</summary>
		/// <param name="connectionInfo">The connectionInfo parameter is expected to be non-null.</param>
		/// <param name="tsql">
		/// 	<para>The tsql parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of SQL parameters.</para>
		/// </param>
		/// <returns>The value in the first column of the first row of the result set.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo or tsql is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when tsql is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static object ExecuteScalar(SqlServerConnectionInfo connectionInfo, string tsql, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");
			ArgumentHelper.AssertNotNullOrEmpty(tsql, "tsql");

			using (ISqlConnection conn = OpenConnection(connectionInfo)) {
				return ExecuteScalar(conn, tsql, parameters);
			}
		}

		/// <summary>Executes the given SQL and returns the value from the first column of the result set.</summary>
		/// <param name="connection">The connection parameter is expected to be non-null.</param>
		/// <param name="tsql">
		/// 	<para>The tsql parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of SQL parameters.</para>
		/// </param>
		/// <returns>The value in the first column of the first row of the result set.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or tsql is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when tsql is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static object ExecuteScalar(ISqlConnection connection, string tsql, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(tsql, "tsql");

			using(SqlCommand cmd = connection.CreateCommand(tsql)) {
				cmd.CommandTimeout = defaultCommandTimeout;
				cmd.Parameters.AddRange(parameters);
				return cmd.ExecuteScalar();
			}
		}

		/// <summary>
		/// A conversion that raises InvalidCastException returns default(T). A DBNull result takes
		/// this path, so a missing value reads as 0 or null. Other conversion failures, such as
		/// FormatException, still propagate.
		/// </summary>
		public static T ExecuteScalar<T>(ISqlConnection connection, string tsql, params SqlParameter[] parameters) where T : IConvertible {
			try {
				return (T) Convert.ChangeType(ExecuteScalar(connection, tsql, parameters), typeof(T));
			}
			catch (InvalidCastException) {
				return default(T);
			}
		}

		public static T ExecuteScalarStoredProc<T>(ISqlConnection connection, string procName, params SqlParameter[] parameters) where T : IConvertible {
			try {
				return (T) Convert.ChangeType(ExecuteScalarStoredProc(connection, procName, parameters), typeof(T));
			}
			catch (InvalidCastException) {
				return default(T);
			}
		}

		/// <summary>Executes the given stored procedure and returns the value from the first column of the result set.</summary>
		/// <param name="connectionInfo">The connectionInfo parameter is expected to be non-null.</param>
		/// <param name="procName">
		/// 	<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of stored procedure parameters.</para>
		/// </param>
		/// <returns>The value in the first column of the first row of the result set.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the stored procedure.</exception>
		public static object ExecuteScalarStoredProc(SqlServerConnectionInfo connectionInfo, string procName, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");
			ArgumentHelper.AssertNotNullOrEmpty(procName, "procName");

			using(ISqlConnection conn = OpenConnection(connectionInfo)) {
				return ExecuteScalarStoredProc(conn, procName, parameters);
			}
		}

		/// <summary>Executes the given stored procedure and returns the value from the first column of the result set.</summary>
		/// <param name="connectionInfo">The connectionInfo parameter is expected to be non-null.</param>
		/// <param name="transaction">
		/// 	<para>The transaction in which to run the statement.</para>
		/// </param>
		/// <param name="commandTimeout">
		/// 	<para>The timeout to use.</para>
		/// </param>
		/// <param name="procName">
		///		<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of stored procedure parameters.</para>
		/// </param>
		/// <returns>The value in the first column of the first row of the result set.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the stored procedure.</exception>
		public static object ExecuteScalarStoredProc(SqlServerConnectionInfo connectionInfo, SqlTransaction transaction, int commandTimeout, string procName, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");
			ArgumentHelper.AssertNotNullOrEmpty(procName, "procName");
			ArgumentHelper.AssertNotOutOfRange(commandTimeout, 0, int.MaxValue, "commandTimeout");

			using(ISqlConnection conn = OpenConnection(connectionInfo)) {
				return ExecuteScalarStoredProc(conn, transaction, commandTimeout, procName, parameters);
			}
		}

		/// <summary>Executes the given stored procedure and returns the value from the first column of the result set.</summary>
		/// <param name="connection">The connection parameter is expected to be non-null.</param>
		/// <param name="procName">
		/// 	<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of stored procedure parameters.</para>
		/// </param>
		/// <returns>The value in the first column of the first row of the result set.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the stored procedure.</exception>
		public static object ExecuteScalarStoredProc(ISqlConnection connection, string procName, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(procName, "procName");

			using(SqlCommand cmd = connection.CreateCommand()) {
				cmd.CommandTimeout = defaultCommandTimeout;
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = procName;
				if(parameters != null)
					cmd.Parameters.AddRange(parameters);
				return cmd.ExecuteScalar();
			}
		}

		/// <summary>Executes the given stored procedure and returns the value from the first column of the result set.</summary>
		/// <param name="connection">The connection parameter is expected to be non-null.</param>
		/// <param name="transaction">
		/// 	<para>The transaction in which to run the statement.</para>
		/// </param>
		/// <param name="commandTimeout">
		/// 	<para>The timeout to use.</para>
		/// </param>
		/// <param name="procName">
		///		<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of stored procedure parameters.</para>
		/// </param>
		/// <returns>The value in the first column of the first row of the result set.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the stored procedure.</exception>
		public static object ExecuteScalarStoredProc(ISqlConnection connection, SqlTransaction transaction, int commandTimeout, string procName, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(procName, "procName");
			ArgumentHelper.AssertNotOutOfRange(commandTimeout, 0, int.MaxValue, "commandTimeout");

			using(SqlCommand cmd = connection.CreateCommand()) {
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = commandTimeout;
				cmd.Transaction = transaction;
				cmd.CommandText = procName;
				if(parameters != null)
					cmd.Parameters.AddRange(parameters);
				return cmd.ExecuteScalar();
			}
		}

		/// <summary>Executes the given SQL and returns the number of rows affected.</summary>
		/// <param name="connectionInfo">The connectionInfo parameter is expected to be non-null.</param>
		/// <param name="tsql">
		/// 	<para>The tsql parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of SQL parameters.</para>
		/// </param>
		/// <returns>The number of rows affected.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo or tsql is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when tsql is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static int ExecuteNonQuery(SqlServerConnectionInfo connectionInfo, string tsql, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");
			ArgumentHelper.AssertNotNullOrEmpty(tsql, "tsql");

			using(ISqlConnection conn = OpenConnection(connectionInfo)) {
				return ExecuteNonQuery(conn, tsql, parameters);
			}
		}

		/// <summary>Executes the given SQL and returns the number of rows affected.</summary>
		/// <param name="connection">The connection parameter is expected to be non-null.</param>
		/// <param name="tsql">
		/// 	<para>The tsql parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of SQL parameters.</para>
		/// </param>
		/// <returns>The number of rows affected.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or tsql is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when tsql is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static int ExecuteNonQuery(ISqlConnection connection, string tsql, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(tsql, "tsql");

			using(SqlCommand cmd = connection.CreateCommand(tsql)) {
				cmd.CommandTimeout = defaultCommandTimeout;
				cmd.Parameters.AddRange(parameters);
				return cmd.ExecuteNonQuery();
			}
		}

		/// <summary>Executes the given SQL and returns the number of rows affected.</summary>
		/// <param name="connectionInfo">The connectionInfo parameter is expected to be non-null.</param>
		/// <param name="transaction">
		/// 	<para>The transaction in which to run the statement.</para>
		/// </param>
		/// <param name="commandTimeout">
		/// 	<para>The timeout to use.</para>
		/// </param>
		/// <param name="tsql">
		/// 	<para>The tsql parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of SQL parameters.</para>
		/// </param>
		/// <returns>The number of rows affected.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo or tsql is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when tsql is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static int ExecuteNonQuery(SqlServerConnectionInfo connectionInfo, SqlTransaction transaction, int commandTimeout, string tsql, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");
			ArgumentHelper.AssertNotNullOrEmpty(tsql, "tsql");
			ArgumentHelper.AssertNotOutOfRange(commandTimeout, 0, int.MaxValue, "commandTimeout");

			using (ISqlConnection conn = OpenConnection(connectionInfo)) {
				return ExecuteNonQuery(conn, transaction, commandTimeout, tsql, parameters);
			}
		}

		/// <summary>Executes the given SQL and returns the number of rows affected.</summary>
		/// <param name="connection">The connection parameter is expected to be non-null.</param>
		/// <param name="transaction">
		/// 	<para>The transaction in which to run the statement.</para>
		/// </param>
		/// <param name="commandTimeout">
		/// 	<para>The timeout to use.</para>
		/// </param>
		/// <param name="tsql">
		/// 	<para>The tsql parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of SQL parameters.</para>
		/// </param>
		/// <returns>The number of rows affected.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or tsql is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when tsql is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static int ExecuteNonQuery(ISqlConnection connection, SqlTransaction transaction, int commandTimeout, string tsql, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(tsql, "tsql");
			ArgumentHelper.AssertNotOutOfRange(commandTimeout, 0, int.MaxValue, "commandTimeout");

			using(SqlCommand cmd = connection.CreateCommand(tsql)) {
				cmd.CommandTimeout = commandTimeout;
				cmd.Transaction = transaction;
				cmd.Parameters.AddRange(parameters);
				return cmd.ExecuteNonQuery();
			}
		}

		/// <summary>Executes the given stored procedure and returns the number of rows affected.</summary>
		/// <param name="connectionInfo">The connectionInfo parameter is expected to be non-null.</param>
		/// <param name="procName">
		/// 	<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of stored procedure parameters.</para>
		/// </param>
		/// <returns>The number of rows affected.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the stored procedure.</exception>
		public static int ExecuteNonQueryStoredProc(SqlServerConnectionInfo connectionInfo, string procName, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");

			using(ISqlConnection conn = OpenConnection(connectionInfo)) {
				return ExecuteNonQueryStoredProc(conn, procName, parameters);
			}
		}

		/// <summary>Executes the given stored procedure and returns the number of rows affected.</summary>
		/// <param name="connection">The connection parameter is expected to be non-null.</param>
		/// <param name="procName">
		/// 	<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of stored procedure parameters.</para>
		/// </param>
		/// <returns>The number of rows affected.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the stored procedure.</exception>
		public static int ExecuteNonQueryStoredProc(ISqlConnection connection, int commandTimeout, string procName, params SqlParameter[] parameters) {
			return ExecuteNonQueryStoredProc(connection, null, commandTimeout, procName, parameters);
		}

		/// <summary>Executes the given stored procedure and returns the number of rows affected.</summary>
		/// <param name="connection">The connection parameter is expected to be non-null.</param>
		/// <param name="commandTimeout">The command timeout.</param>
		/// <param name="transaction">The current transaction.</param>
		/// <param name="procName">
		/// 	<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of stored procedure parameters.</para>
		/// </param>
		/// <returns>The number of rows affected.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the stored procedure.</exception>
		public static int ExecuteNonQueryStoredProc(ISqlConnection connection, SqlTransaction transaction, int commandTimeout, string procName, params SqlParameter[] parameters) {
			// Validate arguments and state
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(procName, "procName");
			ArgumentHelper.AssertNotOutOfRange(commandTimeout, 0, int.MaxValue, "commandTimeout");

			// Create command, set options, and run.
			using(SqlCommand cmd = connection.CreateCommand(procName)) {
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = commandTimeout;
				cmd.Transaction = transaction;
				if(parameters != null)
					cmd.Parameters.AddRange(parameters);
				return cmd.ExecuteNonQuery();
			}
		}

		/// <summary>Executes the given stored procedure and returns the number of rows affected.</summary>
		/// <param name="connection">The connection parameter is expected to be non-null.</param>
		/// <param name="procName">
		///		<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of stored procedure parameters.</para>
		/// </param>
		/// <returns>The number of rows affected.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the stored procedure.</exception>
		public static int ExecuteNonQueryStoredProc(ISqlConnection connection, string procName, params SqlParameter[] parameters) {
			return ExecuteNonQueryStoredProc(connection, DefaultCommandTimeout, procName, parameters);
		}

		/// <summary>Executes the given SQL and returns the result in a DataTable.</summary>
		/// <param name="connectionInfo">
		/// 	<para>The connectionInfo parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="tsql">
		/// 	<para>The tsql parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of query parameters.</para>
		/// </param>
		/// <returns>The result of the query, or null if it contains no rows.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo or tsql is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when tsql is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static DataTable ExecuteQuery(SqlServerConnectionInfo connectionInfo, string tsql, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");
			ArgumentHelper.AssertNotNullOrEmpty(tsql, "tsql");

			using (ISqlConnection conn = OpenConnection(connectionInfo)) {
				return ExecuteQuery(conn, tsql, parameters);
			}
		}

		/// <summary>Executes the given SQL and returns the result in a DataTable.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="tsql">
		/// 	<para>The tsql parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of query parameters.</para>
		/// </param>
		/// <returns>The result of the query, or null if it contains no rows.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or tsql is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when tsql is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static DataTable ExecuteQuery(ISqlConnection connection, string tsql, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(tsql, "tsql");

			using (SqlCommand cmd = connection.CreateCommand(tsql)) {
				cmd.CommandTimeout = defaultCommandTimeout;
				cmd.Parameters.AddRange(parameters);
				using (SqlDataReader reader = cmd.ExecuteReader()) {
					// No rows returns null instead of an empty table. Callers such as TableExists
					// and StoredProcedureExists depend on null meaning "not found".
					if (!reader.HasRows) {
						return null;
					}

					// "clone" the reader's schema into our result's schema
					DataTable result = new DataTable();
					for (int i = 0; i < reader.FieldCount; i++) {
						DataColumn c = new DataColumn(reader.GetName(i), reader.GetFieldType(i));
						// Duplicate column names keep only the first column in the schema.
						// Rows.Add still receives every field value, so a duplicate-named result
						// has more values than columns.
						if (!result.Columns.Contains(c.ColumnName)) {
							result.Columns.Add(c);
						}
					}

					// read out the data
					foreach (DbDataRecord record in reader) {
						object[] objects = new object[record.FieldCount];
						record.GetValues(objects);
						result.Rows.Add(objects);
					}

					return result;
				}
			}
		}

		/// <summary>Executes the given SQL and returns the result in a DataTable.</summary>
		/// <param name="connectionInfo">
		/// 	<para>The connectionInfo parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="commandTimeout">
		/// 	<para>The timeout to use.</para>
		/// </param>
		/// <param name="tsql">
		/// 	<para>The tsql parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of query parameters.</para>
		/// </param>
		/// <returns>The result of the query, or null if it contains no rows.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo or tsql is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when tsql is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static DataTable ExecuteQuery(SqlServerConnectionInfo connectionInfo, int commandTimeout, string tsql, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");
			ArgumentHelper.AssertNotNullOrEmpty(tsql, "tsql");
			ArgumentHelper.AssertNotOutOfRange(commandTimeout, 0, int.MaxValue, "commandTimeout");

			using (ISqlConnection conn = OpenConnection(connectionInfo)) {
				return ExecuteQuery(conn, commandTimeout, tsql, parameters);
			}
		}

		/// <summary>Executes the given SQL and returns the result in a DataTable.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="commandTimeout">
		/// 	<para>The timeout to use.</para>
		/// </param>
		/// <param name="tsql">
		/// 	<para>The tsql parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of query parameters.</para>
		/// </param>
		/// <returns>The result of the query, or null if it contains no rows.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or tsql is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when tsql is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static DataTable ExecuteQuery(ISqlConnection connection, int commandTimeout, string tsql, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(tsql, "tsql");
			ArgumentHelper.AssertNotOutOfRange(commandTimeout, 0, int.MaxValue, "commandTimeout");

			using (SqlCommand cmd = connection.CreateCommand(tsql)) {
				cmd.CommandTimeout = commandTimeout;
				cmd.Parameters.AddRange(parameters);
				using (SqlDataReader reader = cmd.ExecuteReader()) {
					if (!reader.HasRows) {
						return null;
					}

					// "clone" the reader's schema into our result's schema
					DataTable result = new DataTable();
					for (int i = 0; i < reader.FieldCount; i++) {
						DataColumn c = new DataColumn(reader.GetName(i), reader.GetFieldType(i));
						if (!result.Columns.Contains(c.ColumnName)) {
							result.Columns.Add(c);
						}
					}

					// read out the data
					foreach (DbDataRecord record in reader) {
						object[] objects = new object[record.FieldCount];
						record.GetValues(objects);
						result.Rows.Add(objects);
					}

					return result;
				}
			}
		}

		/// <summary>Executes the given SQL and returns the SqlDataReader containing the result.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="tsql">
		/// 	<para>The tsql parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of query parameters.</para>
		/// </param>
		/// <returns>The result of the query in a SqlDataReader.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or tsql is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when tsql is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static SqlDataReader ExecuteQueryR(ISqlConnection connection, string tsql, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(tsql, "tsql");

			using (SqlCommand cmd = connection.CreateCommand(tsql)) {
				cmd.CommandTimeout = defaultCommandTimeout;
				cmd.Parameters.AddRange(parameters);
				// The command is disposed on return, but the reader it produced stays open. The
				// caller owns the reader and must dispose it.
				SqlDataReader reader = cmd.ExecuteReader();
				// Parameters are cleared so the SqlParameter objects can be added to another
				// command later. A parameter can belong to only one collection at a time.
				cmd.Parameters.Clear();
				return reader;
			}
		}

		/// <summary>Executes the given SQL and returns the SqlDataReader containing the result.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="tsql">
		/// 	<para>The tsql parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of query parameters.</para>
		/// </param>
		/// <param name="commandTimeout">
		/// 	<para>CommandTimeout property for the C# SqlCommand object</para>
		/// </param>
		/// <returns>The result of the query in a SqlDataReader.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or tsql is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when tsql is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static SqlDataReader ExecuteQueryR(ISqlConnection connection, int commandTimeout, string tsql, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(tsql, "tsql");
			ArgumentHelper.AssertNotOutOfRange(commandTimeout, 0, int.MaxValue, "commandTimeout");

			using (SqlCommand cmd = connection.CreateCommand(tsql)) {
				cmd.CommandTimeout = commandTimeout;
				cmd.Parameters.AddRange(parameters);
				SqlDataReader reader = cmd.ExecuteReader();
				cmd.Parameters.Clear();
				return reader;
			}
		}

		/// <summary>Executes the given stored procedure and returns the result in a DataTable.</summary>
		/// <param name="connectionInfo">
		/// 	<para>The connectionInfo parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="procName">
		/// 	<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <returns>The result of the stored procedure, or null if it contains no rows.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static DataTable ExecuteStoredProcedureQuery(SqlServerConnectionInfo connectionInfo, string procName) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");
			ArgumentHelper.AssertNotNullOrEmpty(procName, "procName");

			using (ISqlConnection conn = OpenConnection(connectionInfo)) {
				return ExecuteStoredProcedureQuery(conn, procName);
			}
		}

		/// <summary>Executes the given stored procedure and returns the result in a DataTable.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="procName">
		/// 	<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <returns>The result of the stored procedure, or null if it contains no rows.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static DataTable ExecuteStoredProcedureQuery(ISqlConnection connection, string procName) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(procName, "procName");

			return ExecuteStoredProcedureQuery(connection, procName, null);
		}

		/// <summary>Executes the given stored procedure and returns the result in a DataTable.</summary>
		/// <param name="connectionInfo">
		/// 	<para>The connectionInfo parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="procName">
		/// 	<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of stored procedure parameters.</para>
		/// </param>
		/// <returns>The result of the stored procedure, or null if it contains no rows.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static DataTable ExecuteStoredProcedureQuery(SqlServerConnectionInfo connectionInfo, string procName, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");
			ArgumentHelper.AssertNotNullOrEmpty(procName, "procName");

			using (ISqlConnection conn = OpenConnection(connectionInfo)) {
				return ExecuteStoredProcedureQuery(conn, procName, parameters);
			}
		}

		/// <summary>Executes the given stored procedure and returns the result in a DataTable.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="procName">
		/// 	<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of stored procedure parameters.</para>
		/// </param>
		/// <returns>The result of the stored procedure, or null if it contains no rows.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static DataTable ExecuteStoredProcedureQuery(ISqlConnection connection, string procName, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(procName, "procName");

			return ExecuteStoredProcedureQuery(connection, null, procName, parameters);
		}

		/// <summary>Executes the given stored procedure and returns the result in a DataTable.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="transaction">
		/// 	<para>The transaction this statement is being run in.</para>
		/// </param>
		/// <param name="procName">
		/// 	<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of stored procedure parameters.</para>
		/// </param>
		/// <returns>The result of the stored procedure, or null if it contains no rows.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static DataTable ExecuteStoredProcedureQuery(ISqlConnection connection, SqlTransaction transaction, string procName, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(procName, "procName");

			using (SqlCommand cmd = connection.CreateCommand()) {
				cmd.CommandTimeout = defaultCommandTimeout;
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = procName;
				cmd.Transaction = transaction;
				cmd.CommandTimeout = defaultCommandTimeout;
				if (parameters != null) {
					cmd.Parameters.AddRange(parameters);
				}
				using (SqlDataReader reader = cmd.ExecuteReader()) {
					if (!reader.HasRows) {
						// Parameters are cleared on both return paths so the caller's SqlParameter
						// instances can be reused on another command.
						cmd.Parameters.Clear();
						return null;
					}

					// "clone" the reader's schema into our result's schema
					DataTable result = new DataTable();
					for (int i = 0; i < reader.FieldCount; i++) {
						DataColumn c = new DataColumn(reader.GetName(i), reader.GetFieldType(i));
						if (!result.Columns.Contains(c.ColumnName)) {
							result.Columns.Add(c);
						}
					}

					// read out the data
					foreach (DbDataRecord record in reader) {
						object[] objects = new object[record.FieldCount];
						record.GetValues(objects);
						result.Rows.Add(objects);
					}

					cmd.Parameters.Clear();
					return result;
				}
			}
		}

		/// <summary>Executes the given stored procedure and returns a SqlDataReader containing the result.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="procName">
		/// 	<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <returns>The result of the stored procedure in a SqlDataReader</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static SqlDataReader ExecuteStoredProcedureQueryR(ISqlConnection connection, string procName) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(procName, "procName");

			return ExecuteStoredProcedureQueryR(connection, procName, null);
		}

		/// <summary>Executes the given stored procedure and returns a SqlDataReader containing the result.</summary>
		/// <param name="connectionInfo">
		/// 	<para>The connectionInfo parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="procName">
		/// 	<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of stored procedure parameters.</para>
		/// </param>
		/// <returns>The result of the stored procedure in a SqlDataReader.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static SqlDataReader ExecuteStoredProcedureQueryR(SqlServerConnectionInfo connectionInfo, string procName, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");
			ArgumentHelper.AssertNotNullOrEmpty(procName, "procName");

			// The reader closes the connection when the caller disposes it.
			ISqlConnection conn = OpenConnection(connectionInfo);
			try {
				using (SqlCommand cmd = conn.CreateCommand()) {
					cmd.CommandTimeout = defaultCommandTimeout;
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = procName;
					if (parameters != null) {
						cmd.Parameters.AddRange(parameters);
					}
					SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
					cmd.Parameters.Clear();
					return reader;
				}
			}
			catch (Exception) {
				conn.Dispose();
				throw;
			}
		}

		/// <summary>Executes the given stored procedure and returns a SqlDataReader containing the result.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="procName">
		/// 	<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of stored procedure parameters.</para>
		/// </param>
		/// <returns>The result of the stored procedure in a SqlDataReader.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static SqlDataReader ExecuteStoredProcedureQueryR(ISqlConnection connection, string procName, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(procName, "procName");

			return ExecuteStoredProcedureQueryR(connection, null, procName, parameters);
		}

		/// <summary>Executes the given stored procedure and returns a SqlDataReader containing the result.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="transaction">
		/// 	<para>The transaction that this statement is running under.</para>
		/// </param>
		/// <param name="procName">
		/// 	<para>The procName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="parameters">
		/// 	<para>The collection of stored procedure parameters.</para>
		/// </param>
		/// <returns>The result of the stored procedure in a SqlDataReader.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or procName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when procName is empty or all whitespace.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs executing the query.</exception>
		public static SqlDataReader ExecuteStoredProcedureQueryR(ISqlConnection connection, SqlTransaction transaction, string procName, params SqlParameter[] parameters) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(procName, "procName");

			using (SqlCommand cmd = connection.CreateCommand()) {
				cmd.CommandTimeout = defaultCommandTimeout;
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = procName;
				cmd.Transaction = transaction;
				cmd.CommandTimeout = defaultCommandTimeout;
				if (parameters != null) {
					cmd.Parameters.AddRange(parameters);
				}
				// The caller owns the returned reader and must dispose it. Parameters are cleared
				// for the same reuse reason as in ExecuteQueryR.
				SqlDataReader reader = cmd.ExecuteReader();
				cmd.Parameters.Clear();
				return reader;
			}
		}

		/// <summary>Creates a new SqlParameter according to the given information.</summary>
		/// <param name="name">
		/// 	<para>The name of the parameter.</para>
		/// </param>
		/// <param name="dbType">
		/// 	<para>The SqlDbType of the parameter.</para>
		/// </param>
		/// <param name="value">The value that the parameter holds.</param>
		/// <returns>The SqlParameter.</returns>
		public static SqlParameter NewParameter(string name, SqlDbType dbType, object value) {
			return new SqlParameter(name, dbType) {Value = value};
		}

		/// <summary>Creates a new SqlParameter according to the given information.</summary>
		/// <param name="name">
		/// 	<para>The name of the parameter.</para>
		/// </param>
		/// <param name="dbType">
		/// 	<para>The SqlDbType of the parameter.</para>
		/// </param>
		/// <param name="value">
		/// 	<para>The value that the parameter holds.</para>
		/// </param>
		/// <param name="direction">
		/// 	<para>The ParameterDirection that the parameter holds.</para>
		/// </param>
		/// <returns>The SqlParameter.</returns>
		public static SqlParameter NewParameter(string name, SqlDbType dbType, object value, ParameterDirection direction) {
			return new SqlParameter(name, dbType) {Direction = direction, Value = value};
		}

		/// <summary>Creates a new SqlParameter according to the given information.</summary>
		/// <param name="name">
		/// 	<para>The name of the parameter.</para>
		/// </param>
		/// <param name="dbType">
		/// 	<para>The SqlDbType of the parameter.</para>
		/// </param>
		/// <param name="size">
		/// 	<para>The max size of the parameter.</para>
		/// </param>
		/// <param name="value">The value that the parameter holds.</param>
		/// <returns>The SqlParameter.</returns>
		public static SqlParameter NewParameter(string name, SqlDbType dbType, int size, object value) {
			return new SqlParameter(name, dbType, size) {Value = value};
		}

		/// <summary>Creates a new SqlParameter according to the given information.</summary>
		/// <param name="name">
		/// 	<para>The name of the parameter.</para>
		/// </param>
		/// <param name="dbType">
		/// 	<para>The SqlDbType of the parameter.</para>
		/// </param>
		/// <param name="size">
		/// 	<para>The max size of the parameter.</para>
		/// </param>
		/// <param name="value">
		/// 	<para>The value that the parameter holds.</para>
		/// </param>
		/// <param name="direction">
		/// 	<para>The ParameterDirection that the parameter holds.</para>
		/// </param>
		/// <returns>The SqlParameter.</returns>
		public static SqlParameter NewParameter(string name, SqlDbType dbType, int size, object value, ParameterDirection direction) {
			return new SqlParameter(name, dbType, size) {Direction = direction, Value = value};
		}

		/// <summary>
		/// Gets the typed value for the given column in the given data row object. This method
		/// allows the column to be specified by ordinal position. If the row could not be found
		/// or the value is DBNull, null is returned.
		/// </summary>
		/// <typeparam name="T">The expected column type.</typeparam>
		/// <param name="ordinal">The column name.</param>
		/// <param name="row">A valid IO row.</param>
		/// <returns>The value stored in the given column, if found in the row; otherwise null.</returns>
		public static T GetColumnValue<T>(int ordinal, DataRow row) {
			ArgumentHelper.AssertNotNull(row, "row");
			// An out-of-range ordinal or a DBNull value gives default(T). A value of the wrong
			// type still throws InvalidCastException.
			return row.Table.Columns.Count > ordinal && ordinal >= 0 && !row.IsNull(ordinal) ? (T) row[ordinal] : default(T);
		}

		/// <summary>
		/// Gets the typed value for the given column in the given data row object. This method
		/// allows the column to be specified by ordinal position. If the row could not be found
		/// or the value is DBNull, null is returned. If the column at the specified ordinal does
		/// not contain a value of the requested type, an InvalidCastException will be thrown.
		/// </summary>
		/// <typeparam name="T">The expected column type.</typeparam>
		/// <param name="ordinal">The column name.</param>
		/// <param name="row">A valid IO row.</param>
		/// <returns>The value stored in the given column, if found in the row; otherwise null.</returns>
		public static T GetColumnValue<T>(int ordinal, IDataRecord row) {
			ArgumentHelper.AssertNotNull(row, "row");

			try {
				// An out-of-range ordinal is caught and gives default(T). A wrong type still
				// throws.
				return !row.IsDBNull(ordinal) ? (T) row.GetValue(ordinal) : default(T);
			}
			catch (IndexOutOfRangeException) {
				return default(T);
			}
		}

		/// <summary>
		/// 	<para>Helper function to get a column from a data reader by ordinal position number.</para>
		/// </summary>
		/// <typeparam name="T">The expected column type.</typeparam>
		/// <param name="reader">The reader.</param>
		/// <param name="ordinal">The ordinal position of the field.</param>
		/// <returns>The value stored in the given column</returns>
		public static T GetColumnValue<T>(int ordinal, SqlDataReader reader) {
			ArgumentHelper.AssertNotNull(reader, "reader");

			try {
				return !reader.IsDBNull(ordinal) ? (T) reader.GetValue(ordinal) : default(T);
			}
			catch (IndexOutOfRangeException) {
				return default(T);
			}
		}

		/// <summary>
		/// Gets the typed value for the given column in the given data row object. This method
		/// allows the column to be specified by name. If the column could not be found or the
		/// value is DBNull, null is returned.
		/// </summary>
		/// <typeparam name="T">The expected column type.</typeparam>
		/// <param name="columnName">The column name.</param>
		/// <param name="row">A valid IO row.</param>
		/// <returns>The value stored in the given column, if found in the row; otherwise null.</returns>
		public static T GetColumnValue<T>(string columnName, DataRow row) {
			ArgumentHelper.AssertNotNullOrEmpty(columnName, "columnName");
			ArgumentHelper.AssertNotNull(row, "row");
			return row.Table.Columns.Contains(columnName) && !row.IsNull(columnName) ? (T) row[columnName] : default(T);
		}

		/// <summary>
		/// Gets the typed value for the given column in the given data reader object. This method
		/// allows the column to be specified by name. If the column could not be found or the
		/// value is DBNull, null is returned.
		/// </summary>
		/// <typeparam name="T">The expected column type.</typeparam>
		/// <param name="columnName">The column name.</param>
		/// <param name="reader">An open IDataReader.</param>
		/// <returns>The value stored in the given column, if found in the reader; otherwise null.</returns>
		public static T GetColumnValue<T>(string columnName, IDataRecord reader) {
			return GetColumnValue(columnName, reader, default(T));
		}

		/// <summary>
		/// Gets the typed value for the given column in the given data reader object. This method
		/// allows the column to be specified by name. If the column could not be found or the
		/// value is DBNull, the default value is returned. If the column's value in the reader is
		/// not of the correct type, an InvalidCastException will be thrown.
		/// </summary>
		/// <typeparam name="T">The expected column type.</typeparam>
		/// <param name="columnName">The column name.</param>
		/// <param name="reader">An open IDataReader.</param>
		/// <param name="defaultValue">The value to use in the case that no value could be obtained from the reader.</param>
		/// <returns>The value stored in the given column, if found in the reader; otherwise the default value.</returns>
		public static T GetColumnValue<T>(string columnName, IDataRecord reader, T defaultValue) {
			ArgumentHelper.AssertNotNullOrEmpty(columnName, "columnName");
			ArgumentHelper.AssertNotNull(reader, "reader");

			try
			{
				int ordinal = reader.GetOrdinal(columnName);
				return !reader.IsDBNull(ordinal) ? (T)reader.GetValue(ordinal) : defaultValue;
			}
			catch (IndexOutOfRangeException)
			{
				// An unknown column name also falls back to defaultValue, as DBNull does.
				return defaultValue;
			}
		}

		/// <summary>Gets the ordinal location of a named column in a data reader.</summary>
		/// <param name="reader">
		/// 	<para>The reader parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="name">
		/// 	<para>The name parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <returns>
		/// 	<para>If found the returned location will be the zero-based ordinal location
		/// of the column, otherwise -1.</para>
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when reader is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when name is empty or all whitespace.</para>
		/// </exception>
		public static int GetColumnIndex(IDataRecord reader, string name) {
			ArgumentHelper.AssertNotNull(reader, "reader");
			ArgumentHelper.AssertNotNullOrEmpty(name, "name");

			for (int i = 0; i < reader.FieldCount; i++) {
				// The name comparison is exact and case-sensitive, unlike IDataRecord.GetOrdinal.
				if(name == reader.GetName(i))
					return i;
			}

			return -1;
		}

		/// <summary>Attempts to open a connection to the server.</summary>
		/// <param name="connectionInfo">The connectionInfo parameter is expected to be non-null.</param>
		/// <returns>True if the connection attempt succeeds, otherwise false.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo is null.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs trying to connect.</exception>
		public static bool Ping(SqlServerConnectionInfo connectionInfo) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");

			Exception ex;
			return Ping(connectionInfo, out ex);
		}

		/// <summary>Attempts to open a connection to the server.</summary>
		/// <param name="connectionInfo">The connectionInfo parameter is expected to be non-null.</param>
		/// <param name="e">The exception if one occured otherwise null.</param>
		/// <returns>True if the connection attempt succeeds, otherwise false.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo is null.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs trying to connect.</exception>
		public static bool Ping(SqlServerConnectionInfo connectionInfo, out Exception e) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");

			try {
				// The connection is only opened and then closed. Every failure, not only
				// SqlException, returns false and is handed back through e.
				using (OpenConnection(connectionInfo)) {
					e = null;
					return true;
				}
			}
			catch (Exception ex) {
				e = ex;
				return false;
			}
		}

		/// <summary>
		/// 	<para>Indicates whether the given version is a supported version of SQL Server.</para>
		/// </summary>
		/// <param name="version">The version to check.</param>
		/// <param name="message">An explanation about why an unsupported version of SQL was detected.</param>
		/// <returns>True if the version is supported, otherwise false.</returns>
		public static bool IsSqlServerSupported(SqlServerVersion version, out string message) {
			ArgumentHelper.AssertNotNull(version, "version");

			if (version < SqlServerVersion.SQL7) {
				message = string.Format("{0} is not supported.", version);
				return false;
			}

			if (version.Platform != string.Empty) {
				string pattern = @"Windows NT (\d+)\.(\d+) \(Build (\d+)";
				// Every "Windows NT x.y (Build n" match in Platform is checked. Any build above
				// 5.1.2600 combined with a version from SQL2000 up to, but not including,
				// SQL2000SP3 is rejected. For example, "Windows NT 5.2 (Build 3790" with SQL2000
				// SP2 fails.
				for (Match m = Regex.Match(version.Platform, pattern); m.Success; m = m.NextMatch()) {
					GroupCollection groups = m.Groups;
					Version windowsVersion = new Version(string.Format("{0}.{1}.{2}", groups[1].Value, groups[2].Value, groups[3].Value));
					if (windowsVersion > new Version(5, 1, 2600) && version >= SqlServerVersion.SQL2000 && version < SqlServerVersion.SQL2000SP3) {
						message = string.Format("For Windows Server 2003 and later, {0} must be upgraded to at least {1} or greater.", version, SqlServerVersion.SQL2000SP3.ServiceLevel);
						return false;
					}
				}
			}

			message = string.Empty;
			return true;
		}

		/// <summary>
		/// 	<para>Indicates whether the version of SQL Server that the given connection is
		/// pointing to is a supported version.</para>
		/// </summary>
		/// <param name="connection">The connection to validate.</param>
		/// <param name="message">An explanation about why an unsupported version of SQL was detected.</param>
		/// <returns>True if the connected server is supported, otherwise false.</returns>
		public static bool IsSqlServerSupported(ISqlConnection connection, out string message) {
			ArgumentHelper.AssertNotNull(connection, "connection");

			SqlServerVersion version;
			if(SqlServerVersion.TryRead(connection, out version))
				return IsSqlServerSupported(version, out message);

			message = "Cannot determine SQL Server version.";
			return false;
		}

		/// <summary>Gets the instances of SQL Server that reside on the local SQL Server.</summary>
		/// <returns>An array of SqlServerInstanceInfo objects describing the local server instances.</returns>
		public static SqlServerInstanceInfo[] GetLocalServerInstances() {
			// we will use a sorted list since we don't want duplicates
			SortedList<string, SqlServerInstanceInfo> localInstances = new SortedList<string, SqlServerInstanceInfo>(StringComparer.CurrentCultureIgnoreCase);

			// ensure blank instance names are added
			Converter<string, string> convertBlanks = delegate(string input) {
				// The registry lists the default instance as MSSQLSERVER. It is mapped to an empty
				// instance name so it matches the default-instance form.
				return input.Equals("MSSQLSERVER", StringComparison.CurrentCultureIgnoreCase) ? string.Empty : input;
			};

			// attempt to find the installed instances on the local system
			// check the native path first follows by the 32-32 bit path
			try {
				// sqlserver 2000
				using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server")) {
					if (rootKey != null) {
						string[] instances = (string[]) rootKey.GetValue("InstalledInstances");
						if (instances != null) {
							foreach (string instanceName in ListHelper.Map(instances, convertBlanks))
								if (!localInstances.ContainsKey(instanceName)) {
									localInstances.Add(instanceName, new SqlServerInstanceInfo(Environment.MachineName, instanceName, false, SqlServerVersion.Unknown));
								}
						}
					}
				}
			}
			catch (Exception) {
			}
			
			// sqlserver 2000
			try
			{
				using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Microsoft SQL Server"))
				{
					if (rootKey != null) {
						string[] instances = (string[])rootKey.GetValue("InstalledInstances");
						if (instances != null)
						{
							foreach (string instanceName in ListHelper.Map(instances, convertBlanks))
								if (!localInstances.ContainsKey(instanceName)) {
									localInstances.Add(instanceName, new SqlServerInstanceInfo(Environment.MachineName, instanceName, false, SqlServerVersion.Unknown));
								}
						}
					}
				}
			}
			catch (Exception) {
			}

			// sqlserver 7.0 and SQL CE
			if (localInstances.Count == 0)
				try
				{
					using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSSQLServer\Setup"))
					{
						// OpenSubKey returns null when the key is absent. The resulting
						// NullReferenceException is absorbed by the catch below.
						string path = rootKey.GetValue("SQLPath") as string;
						if (path != null && path.Length > 0 && !localInstances.ContainsKey("MSSQLSERVER"))
						{
							// The key is "MSSQLSERVER", but the stored instance name is empty, so
							// it denotes the default instance.
							localInstances.Add("MSSQLSERVER", new SqlServerInstanceInfo(Environment.MachineName, string.Empty, false, SqlServerVersion.Unknown));
						}    
					}
				}
				catch (Exception) {
				}

			if (localInstances.Count == 0)
				try {
					using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\MSSQLServer\Setup")) {
						string path = rootKey.GetValue("SQLPath") as string;
						if (path != null && path.Length > 0 && !localInstances.ContainsKey("MSSQLSERVER")) {
							localInstances.Add("MSSQLSERVER", new SqlServerInstanceInfo(Environment.MachineName, string.Empty, false, SqlServerVersion.Unknown));
						}
					}
				}
				catch (Exception) {
				}
			SqlServerInstanceInfo[] results = new SqlServerInstanceInfo[localInstances.Count];
			for(int i = 0; i < localInstances.Count; i++) {
				results[i] = localInstances.Values[i];
			}
			return results;
		}

		/// <summary>Gets the instanes of SQL Server on the network.</summary>
		/// <returns>An array of SqlServerInstanceInfo objects describing the SQL Servers.</returns>
		public static SqlServerInstanceInfo[] GetServerInstances() {

			List<SqlServerInstanceInfo> serverInfo = new List<SqlServerInstanceInfo>();

			DataTable dt = SqlDataSourceEnumerator.Instance.GetDataSources();

			foreach (DataRow row in dt.Rows) {
				// Column 3 is the version string. Columns 0 to 2 are server name, instance name
				// and "Yes" for clustered.
				SqlServerVersion version = row[3] is DBNull ? SqlServerVersion.Unknown : SqlServerVersion.FromVersion(new Version((string)row[3]));
				bool isClustered = row[2].ToString().Equals("Yes", StringComparison.CurrentCultureIgnoreCase);
				serverInfo.Add(new SqlServerInstanceInfo(row[0].ToString(), row[1].ToString(), isClustered, version));
			}

			return serverInfo.ToArray();
		}

		/// <summary>Gets the instanes of SQL Server on the network.</summary>
		/// <returns>An array of SqlServerInstanceInfo objects describing the SQL Servers.</returns>
		public static SqlServerInstanceInfo[] GetServerInstances(string hostname) {
			ArgumentHelper.AssertNotNull(hostname, "hostname");

			List<SqlServerInstanceInfo> serverInfo = new List<SqlServerInstanceInfo>();

			DataTable dt  = SqlDataSourceEnumerator.Instance.GetDataSources();
			// The host name is upper-cased and inserted into the filter text unescaped. A name
			// containing a single quote breaks the filter expression.
			DataRow[] rows = dt.Select(string.Format("ServerName = '{0}'", hostname.ToUpper()));

			foreach (DataRow row in rows) {
				SqlServerVersion version = row[3] is DBNull ? SqlServerVersion.Unknown : SqlServerVersion.FromVersion(new Version((string)row[3]));
				bool isClustered = row[2].ToString().Equals("Yes", StringComparison.CurrentCultureIgnoreCase);
				serverInfo.Add(new SqlServerInstanceInfo(row[0].ToString(), row[1].ToString(), isClustered, version));
			}

			return serverInfo.ToArray();
		}

		public static SqlServerInstanceInfo[] GetServerInstancesWmi(string hostname)
		{
			WmiHelper wmi = new WmiHelper();
			wmi.Use64BitRegistry = true;
			List<string> instanceNames = new List<string>();
			try
			{
				// sqlserver 2000
				string[] instances =
					wmi.GetRegistryMultiStringValue(hostname, RegistryHive.LocalMachine,
					                               @"SOFTWARE\Microsoft\Microsoft SQL Server",
					                               "InstalledInstances");
				if (instances != null)
				{
					foreach (string inst in instances)
					{
						if (!instanceNames.Contains(inst))
							instanceNames.Add(inst);
					}
				}
			}
			catch (Exception x)
			{
				Console.WriteLine(x);
			}
			try
			{
				// sqlserver 2000
				string[] instances =
					wmi.GetRegistryMultiStringValue(hostname, RegistryHive.LocalMachine,
											   @"SOFTWARE\Wow6432Node\Microsoft\Microsoft SQL Server",
											   "InstalledInstances");
				if (instances != null)
				{
					foreach (string inst in instances)
					{
						if (!instanceNames.Contains(inst))
							instanceNames.Add(inst);
					}
				}
			}
			catch (Exception)
			{
			}

			try
			{
				// sqlserver 7.0
				if (instanceNames.Count == 0)
				{
					string path =
						wmi.GetRegistryStringValue(hostname, RegistryHive.LocalMachine,
													   @"SOFTWARE\Microsoft\MSSQLServer\Setup",
													   "SQLPath");
					if (path != null && path.Length > 0 && !instanceNames.Contains("MSSQLSERVER"))
					{
						instanceNames.Add("MSSQLSERVER");
					}
				}
			}
			catch (Exception)
			{
			}

			try
			{
				// sqlserver 7.0
				if (instanceNames.Count == 0)
				{
					string path =
						wmi.GetRegistryStringValue(hostname, RegistryHive.LocalMachine,
						                           @"SOFTWARE\Wow6432Node\Microsoft\MSSQLServer\Setup",
						                           "SQLPath");
					if (path != null && path.Length > 0 && !instanceNames.Contains("MSSQLSERVER"))
					{
						instanceNames.Add("MSSQLSERVER");
					}
				}
			}
			catch (Exception)
			{
			}


			List<SqlServerInstanceInfo> instanceInfos = new List<SqlServerInstanceInfo>();
			instanceInfos.AddRange(ListHelper.Map(instanceNames, delegate(string instance)
			{
				// The MSSQLSERVER entry becomes the default instance, which has an empty instance
				// name. The comparison ignores case.
				if (string.Compare(instance, "MSSQLSERVER", true)!= 0)
					return new SqlServerInstanceInfo(hostname, instance, false, SqlServerVersion.Unknown);
				else
					return new SqlServerInstanceInfo(hostname, string.Empty, false, SqlServerVersion.Unknown);
			}));

			return instanceInfos.ToArray();
		}
		/// <summary>Gets the name of the host from the server name.</summary>
		/// <param name="sqlServerName">
		/// 	<para>The sqlServerName is expected to be valid SQL Server name.</para>
		/// </param>
		/// <returns>The host name.</returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when sqlServerName is empty or all whitespace.</para>
		/// </exception>
		public static string GetHostName(string sqlServerName) {
			ArgumentHelper.AssertNotNullOrEmpty(sqlServerName, "sqlServerName");

			int i = sqlServerName.IndexOf('\\');
			// Text before the first '\' is trimmed. A name without '\' is returned whole and
			// untrimmed.
			return i > -1 ? sqlServerName.Substring(0, i).Trim() : sqlServerName;
		}

		/// <summary>Gets the name of the instance from the server name.</summary>
		/// <param name="sqlServerName">
		/// 	<para>The sqlServerName is expected to be valid SQL Server name.</para>
		/// </param>
		/// <returns>The instance name.</returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when sqlServerName is empty or all whitespace.</para>
		/// </exception>
		public static string GetInstanceName(string sqlServerName) {
			ArgumentHelper.AssertNotNullOrEmpty(sqlServerName, "sqlServerName");

			// Everything after the first '\' is the instance name. No '\' gives an empty string.
			string instance = sqlServerName.IndexOf('\\') > -1 ? sqlServerName.Substring(sqlServerName.IndexOf('\\') + 1).Trim() : string.Empty;

			return instance.Length > 0 ? instance : string.Empty;
		}

		/// <summary>
		/// 	<para>Gets the server instance name from a given connection.</para>
		/// </summary>
		/// <param name="connection">The connection to get the server name from.</param>
		/// <returns>The server instance name.</returns>
		public static string GetSqlServerName(ISqlConnection connection) {
			if (!string.IsNullOrEmpty(connection.GetServerVersion()))
			{
				Version version = new Version(connection.GetServerVersion());
				// Major versions below 8 report the connection's DataSource. Newer servers are
				// asked for SERVERPROPERTY('servername').
				if (version.Major < 8)
					return connection.GetDataSource();
				else
					return ExecuteScalar(connection, "SELECT SERVERPROPERTY('servername')") as string;

			}
			else
				return  ExecuteScalar(connection, "SELECT SERVERPROPERTY('servername')") as string;
		}

		/// <summary>Gets the name of the SQL Server instance from the host name and instance name.</summary>
		/// <remarks>
		/// 	<para>If the instanceName is empty or all whitespace then it is assumed that
		/// the default instance is being referenced.</para>
		/// </remarks>
		/// <param name="hostName">
		/// 	<para>The hostName is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="instanceName">
		/// 	<para>The instanceName may be null, empty or blank for the default instance.</para>
		/// </param>
		/// <returns>The SQL Server name.</returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when hostName is null or empty.</para>
		/// </exception>
		public static string GetSqlServerName(string hostName, string instanceName) {
			ArgumentHelper.AssertNotNullOrEmpty(hostName, "hostName");

			return (instanceName != null && instanceName.Trim().Length > 0) ?
				string.Format("{0}\\{1}", hostName.Trim(), instanceName.Trim()) :
				hostName.Trim();
		}

		[Obsolete("Use SqlUtil.Bracket")]
		public static string CreateSafeString(string propName) {
			return CreateSafeString(propName, int.MaxValue);
		}

		[Obsolete("Use SqlUtil.Bracket")]
		public static string CreateSafeString(string propName, int limit) {
			StringBuilder safeName;
			if(propName == null) {
				safeName = new StringBuilder("null");
			}
			else {
				safeName = new StringBuilder("'"); // start with one single-quote
				string s = propName.Replace("'", "''"); // protect against single-quotes
				if(s.Length > limit) { // don't exceed limit
					// If cutting at limit would end on a quote, it may split a doubled '' pair.
					// One or two more characters are dropped so the literal never ends on an
					// unpaired quote. With s = "ab''" and limit 3, limit falls to 2 and "ab"
					// remains.
					if(s[limit - 1] == '\'') { // if the last character was a single-quote
						limit--; // remove one more character to make sure we don't have
						if(s[limit - 1] == '\'') {
							limit--; // just barely chopped off one of a '' so get rid of the 2nd '
						}
					}
					s = s.Remove(limit, s.Length - limit);
				}
				safeName.Append(s);
				safeName.Append("'");
			}
			return safeName.ToString();
		}

		/// <summary>
		/// 	<para>Protects single-quotes from being used in sql injection attacks.</para>
		/// </summary>
		/// <param name="value">The string to format.</param>
		/// <returns>The SQL-safe string.</returns>
		public static string EscapeQuotes(string value) {
			if(value == null)
				return string.Empty;
			StringBuilder format = new StringBuilder(value);
			format.Replace("'", "''");
			return format.ToString();
		}

		/// <summary>
		/// 	<para>Appends to the string builder a SQL object name, embedding it in bracket-quotes. Any
		/// closing brackets in the string are doubled up to maintain safety.</para>
		/// </summary>
		/// <param name="builder">The string builder to append to.</param>
		/// <param name="s1">The first object name.</param>
		public static void AppendBracketed(StringBuilder builder, string s1) {
			builder.Append("[");
			builder.Append(s1.Replace("]", "]]"));
			builder.Append("]");
		}

		/// <summary>
		/// 	<para>Appends to the string builder a SQL name in the form of schema.object, embedding
		/// each object name (in a multi-part name) in bracket-quotes.</para>
		/// </summary>
		/// <param name="builder">The string builder to append to.</param>
		/// <param name="s1">The first object name.</param>
		/// <param name="s2">The second object name.</param>
		public static void AppendBracketed(StringBuilder builder, string s1, string s2) {
			if(!string.IsNullOrEmpty(s1)) {
				builder.Append("[");
				builder.Append(s1.Replace("]", "]]"));
				builder.Append("]");
			}
			builder.Append(".");
			if(!string.IsNullOrEmpty(s2)) {
				builder.Append("[");
				builder.Append(s2.Replace("]", "]]"));
				builder.Append("]");
			}
		}

		/// <summary>Wraps the given string in bracket-quotes and returns it.</summary>
		/// <h1>IMPORTANT!!! Use SqlUtil.Bracket</h1>
		/// <param name="s">
		/// 	<para>The string to bracket-quote.</para>
		/// </param>
		/// <returns>The bracket-quoted string.</returns>
		[Obsolete("Use SqlUtil.Bracket")]
		public static string Bracket(string s) {
			return !string.IsNullOrEmpty(s) ? CreateBracketedString(s) : string.Empty;
		}

		/// <summary>Wraps the given strings in bracket-quotes and returns it as a qualified name.</summary>
		/// <h1>IMPORTANT!!! Use SqlUtil.Bracket</h1>
		/// <param name="database">The db name to bracket-quote.</param>
		/// <param name="schema">The schema to bracket-quote.</param>
		/// <param name="table">The table to bracket-quote.</param>
		/// <returns>The bracket-quoted qualified name.</returns>
		[Obsolete("Use SqlUtil.Bracket")]
		public static string Bracket(string database, string schema, string table) {
			return string.Format(@"{0}.{1}.{2}", Bracket(database), Bracket(schema), Bracket(table));
		}

		/// <summary>Wraps the given strings in bracket-quotes and returns it.</summary>
		/// <h1>IMPORTANT!!! Use SqlUtil.Bracket</h1>
		/// <param name="schema">The schema to bracket-quote.</param>
		/// <param name="table">The table to bracket-quote.</param>
		/// <returns>The bracket-quoted qualified name.</returns>
		[Obsolete("Use SqlUtil.Bracket")]
		public static string Bracket(string schema, string table) {
			StringBuilder builder = new StringBuilder();
			if(!string.IsNullOrEmpty(schema)) {
				builder.Append("[");
				builder.Append(schema.Replace("]", "]]"));
				builder.Append("]");
			}

			builder.Append(".");
			if(!string.IsNullOrEmpty(table)) {
				builder.Append("[");
				builder.Append(table.Replace("]", "]]"));
				builder.Append("]");
			}

			return builder.ToString();
		}

		/// <summary>Builds the full bracketed string.</summary>
		/// <h1>IMPORTANT!!! Use SqlUtil.Bracket</h1>
		/// <param name="dbName">The DB name to bracket-quote.</param>
		/// <returns>The bracket-quoted string.</returns>
		[Obsolete("Use SqlUtil.Bracket")]
		public static string CreateBracketedString(string dbName) {
			StringBuilder safeName = new StringBuilder("[");
			safeName.Append(dbName.Replace("]", "]]")); // protect against ending brackets
			safeName.Append("]");
			return safeName.ToString();
		}

		/// <summary>
		/// 	<para>Adds a USE clause to the front of the given SQL statement.</para>
		/// </summary>
		/// <param name="databaseName">The db to switch to.</param>
		/// <param name="sql">The sql statement to send to SQL Server.</param>
		/// <returns>The USE clause and sql batch combined.</returns>
		public static string PrependUse(string databaseName, string sql) {
			if(string.IsNullOrEmpty(databaseName))
				return sql;

			StringBuilder builder = new StringBuilder();
			builder.AppendFormat("USE [{0}]; ", databaseName.Replace("]", "]]"));
			builder.Append(sql);

			return builder.ToString();
		}

		/// <summary>
		/// 	<para>Normalizes a list of SQL Servers and instance names into a standard format for displaying or string comparison.</para>
		/// </summary>
		public static IEnumerable<string> NormalizeSqlServerInstanceNames(IEnumerable<string> names, bool resolveIPAddress) {
			List<string> list = new List<string>();
			string normalizedName = string.Empty;
			foreach(string name in names) {
				// Names are upper-cased before the duplicate check, so entries differing only in
				// case appear once. First-seen order is kept.
				normalizedName = NormalizeSqlServerInstanceName(name, resolveIPAddress).ToUpper();
				if(!list.Contains(normalizedName))
					list.Add(normalizedName);
			}
			return list;
		}

		/// <summary>Validates the SQL Server name.</summary>
		/// <param name="name">
		/// 	<para>The name is expected to be valid SQL Server name.</para>
		/// </param>
		/// <param name="resolveIPAddress">
		/// 	<para>The resolveIPAddress is expected to be true to resolve a valid IP address to a named host, otherwise, false.</para>
		/// </param>
		/// <returns>The SQL Server name validated.</returns>
		public static string NormalizeSqlServerInstanceName(string name, bool resolveIPAddress) {
			if (string.IsNullOrEmpty(name))
				return name;

			string machine = GetHostName(name);
			string instance = GetInstanceName(name);
			IPAddress ipAddr;
			// When an IP resolves, only the first label of the host name is kept ("db1.corp.local"
			// becomes "db1"). Resolution failures leave the IP unchanged.
			if (resolveIPAddress && IPAddress.TryParse(machine, out ipAddr)) {
				try {
					IPHostEntry entry = Dns.GetHostEntry(ipAddr);
					machine = entry.HostName;
					int i = machine.IndexOf('.');
					if (i > -1)
						machine = machine.Remove(i);
				}
				catch (Exception) {
				}
			}

			// fix .
			if (machine.Trim().Equals(@"."))
				machine = Environment.MachineName;

			// fix (local)
			if (machine.Trim().ToLower().Equals("(local)"))
				machine = Environment.MachineName;

			// fix localhost
			if (machine.Trim().ToLower().Equals("localhost"))
				machine = Environment.MachineName;

			// This always uses a single backslash between host and instance. An empty instance
			// gives the host alone.
			name = instance.Length > 0 ? string.Format(@"{0}\{1}", machine, instance) : machine;

			return name;
		}

		/// <summary>
		/// 	<para>Indicates whether the instance name passed in is a local instance or not.</para>
		/// </summary>
		/// <param name="name">The instance name to test.</param>
		/// <returns>True if the instance name is the same as the local machine's, otherwise false.</returns>
		public static bool IsLocalInstance(string name)
		{
			string machine = GetHostName(name);

			if (string.IsNullOrEmpty(machine))
				return false;

			// fix .
			if (machine.Trim().Equals(@"."))
				machine = Environment.MachineName;

			// fix (local)
			if (machine.Trim().ToLower().Equals("(local)"))
				machine = Environment.MachineName;

			// fix localhost
			if (machine.Trim().ToLower().Equals("localhost"))
				machine = Environment.MachineName;

			// Case is ignored. Only ".", "(local)", "localhost" or this machine's name count as
			// local. A resolvable IP does not count.
			return 0 == string.Compare(machine, Environment.MachineName, true);
		}

		/// <summary>
		/// This overload always tries to resolve an IP. Local aliases map to the given machineName
		/// instead of this machine. A null name is returned as null.
		/// </summary>
		public static string NormalizeSqlServerInstanceName(string name, string machineName)
		{
			ArgumentHelper.AssertNotNullOrEmpty(machineName, "machineName");
			if (name != null)
			{
				string machine = GetHostName(name);
				string instance = GetInstanceName(name);
				IPAddress ipAddr;
				if (IPAddress.TryParse(machine, out ipAddr))
				{
					try
					{
						IPHostEntry entry = Dns.GetHostEntry(ipAddr);
						machine = entry.HostName;
						int i = machine.IndexOf('.');
						if (i > -1)
							machine = machine.Remove(i);
					}
					catch (Exception)
					{
					}
				}

				// fix .
				if (machine.Trim().Equals(@"."))
					machine = machineName;

				// fix (local)
				if (machine.Trim().ToLower().Equals("(local)"))
					machine = machineName;

				// fix localhost
				if (machine.Trim().ToLower().Equals("localhost"))
					machine = machineName;

				return instance.Length > 0 ? string.Format(@"{0}\{1}", machine, instance) : machine;
			}

			return name;
		}

		public static bool IsAuthError(int number) {
			// This is a membership test on SQL Server error numbers that are treated as permission
			// or login failures.
			int[] errCodes = new int[]{229, 233, 3265, 4019, 4060, 4064, 7413, 7416, 14076, 15067, 15198, 15201, 15202, 15203, 15204, 17832, 18450, 18451, 18452, 18456, 18457, 18458, 18459, 18460, 18461, 21142};
			return Array.IndexOf(errCodes, number) > -1;
		}

		/// <summary>
		/// Reports whether the given exception is related to SQL Server authentication.
		/// </summary>
		/// <param name="sql">The exception to examine.</param>
		/// <returns>True if it is an authentication exception, otherwise false.</returns>
		public static bool IsAuthException(SqlException sql) {
			ArgumentHelper.AssertNotNull(sql, "sql");

			return IsAuthError(sql.Number);
		}

		/// <summary>Determines in the experienced <see cref="SqlException"/> resulted from a connection timeout.</summary>
		/// <param name="errorNumber">A <see cref="SqlError.Number"/> value from a <see cref="SqlException"/>.</param>
		/// <returns><c>true</c> if the exception is timeout related; <c>false</c> if not.</returns>
		public static bool IsTimeoutError(int errorNumber) {
			// Only these error numbers count as timeout-related. The -1 entry is included.
			int[] errCodes = new int[]{-2, -1, 2, 53, 10061};
			return Array.IndexOf(errCodes, errorNumber) > -1;
		}

		/// <summary>Determines in the experienced <see cref="SqlException"/> resulted from a connection timeout.</summary>
		/// <param name="sqlException">An instance of SqlException.</param>
		/// <returns><c>true</c> if the exception is timeout related; <c>false</c> if not;</returns>
		public static bool IsTimeoutException(SqlException sqlException) {
			ArgumentHelper.AssertNotNull(sqlException, "sqlException");
			return (IsTimeoutError(sqlException.Number));
		}

		/// <summary>
		/// 	<para>Determines if the given SqlException is related to a suspected database.</para>
		/// </summary>
		/// <param name="sqlException">The exception to check.</param>
		/// <returns>True if the exception is due to a suspected database.</returns>
		public static bool IsSuspectDatabaseException(SqlException sqlException) {
			ArgumentHelper.AssertNotNull(sqlException, "sqlException");
			// Only errors 926 and 963 count as a suspect database.
			return (sqlException.Number == 926 || sqlException.Number == 963); // 926 = opening db, 963 = trying to access
		}

		/// <summary>Builds a connection string based on given connection information.</summary>
		/// <param name="connectionInfo">The connectionInfo parameter is expected to be non-null.</param>
		/// <returns>A connection string for SQL Server.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo is null.</para>
		/// </exception>
		public static string BuildConnectionString(SqlServerConnectionInfo connectionInfo) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");
			StringBuilder connectionString = new StringBuilder();

			// resolve the instance name if we can
			string instance = connectionInfo.InstanceName;
			// Instance names starting with "BULKTESTING" that contain '-' use only the text after
			// the first '-' as the data source. For example, "BULKTESTING-SRV1\A" becomes
			// "SRV1\A".
			if(instance.StartsWith("BULKTESTING", StringComparison.InvariantCultureIgnoreCase) && instance.Contains("-")) {
				instance = instance.Substring(instance.IndexOf('-') + 1);
			}
			// The resolver is applied only when one is set and the connection has not opted out.
			// Either way, the value is quote-escaped and wrapped in single quotes.
			if(networkNameResolver != null && !connectionInfo.DisableNetworkResolution) {
				connectionString.AppendFormat("Data Source = '{0}';", EscapeQuotes(networkNameResolver(instance)));
			}
			else {
				connectionString.AppendFormat("Data Source = '{0}';", EscapeQuotes(instance));
			}

			if (connectionInfo.DatabaseName.Trim().Length > 0)
				connectionString.AppendFormat("Database = '{0}';", EscapeQuotes(connectionInfo.DatabaseName));

			// Windows and IntegratedWindowsImpersonation both use SSPI. User adds credentials. Any
			// other model adds no security keys at all.
			if (connectionInfo.SecurityModel == SqlServerSecurityModel.Windows || connectionInfo.SecurityModel == SqlServerSecurityModel.IntegratedWindowsImpersonation)
			{
				connectionString.Append("Integrated Security = 'SSPI';");
			}
			else if (connectionInfo.SecurityModel == SqlServerSecurityModel.User)
			{
				connectionString.AppendFormat("User ID = '{0}';", EscapeQuotes(connectionInfo.SqlUsername));
				connectionString.AppendFormat("Password = '{0}';", EscapeQuotes(connectionInfo.SqlPassword));
			}

			connectionString.AppendFormat("Application Name = '{0}';", EscapeQuotes(connectionInfo.ApplicationName));
			// Pooling is written as the bool's text ("True" or "False"). Max Pool Size is added
			// only when pooling is on.
			connectionString.AppendFormat("Pooling = '{0}';", connectionInfo.Pooled);
			if (connectionInfo.Pooled)
				connectionString.AppendFormat("Max Pool Size = {0};", connectionInfo.MaxPoolSize);
			connectionString.AppendFormat("Connection Timeout = '{0}';", connectionInfo.ConnectionTimeout);
			
			return connectionString.ToString();
		}

		/// <summary>
		/// 	<para>Counts the number of user objects in a given database.</para>
		/// </summary>
		/// <param name="connectionInfo">The connection information to use.</param>
		/// <returns>The total number of user objects in the database.</returns>
		public static int CountUserObjects(SqlServerConnectionInfo connectionInfo) {
			using(ISqlConnection connection = OpenConnection(connectionInfo))
				return CountUserObjects(connection);
		}

		/// <summary>
		/// 	<para>Counts the number of user objects in a given database.</para>
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <returns>The total number of user objects in the database.</returns>
		public static int CountUserObjects(ISqlConnection connection) {
			return ExecuteScalar<int>(connection, "select count(so.object_id) from sys.objects so where so.type = 'U'");
		}

		/// <summary>
		/// 	<para>Reports whether the given extended stored procedure has been installed.</para>
		/// </summary>
		/// <param name="connection">An open connection to a SQL Server instance.</param>
		/// <param name="procName">The name of a SQL extended-stored procedure.</param>
		/// <returns>True if the extended-stored procedure exists in the instance, otherwise false.</returns>
		public static bool ExtendedStoredProcedureExists(ISqlConnection connection, string procName) {
			return (null != ExecuteQuery(connection, string.Format("select name from dbo.sysobjects with (nolock) where type ='X' and name = N'{0}'", EscapeQuotes(procName))));
		}

		/// <summary>
		/// 	<para>Reports whether the given extended stored procedure has been installed.</para>
		/// </summary>
		/// <param name="connectionInfo">The connection info for an instance of SQL Server.</param>
		/// <param name="procName">The name of a SQL extended-stored procedure.</param>
		/// <returns>True if the extended-stored procedure exists in the instance, otherwise false.</returns>
		public static bool ExtendedStoredProcedureExists(SqlServerConnectionInfo connectionInfo, string procName) {
			return (null != ExecuteQuery(connectionInfo, string.Format("select name from dbo.sysobjects with (nolock) where type ='X' and name = N'{0}'", EscapeQuotes(procName))));
		}

		/// <summary>
		/// 	<para>Reports whether the given stored procedure has been installed.</para>
		/// </summary>
		/// <param name="connection">An open connection to a SQL Server instance.</param>
		/// <param name="procName">The name of a SQL stored procedure.</param>
		/// <returns>True if the stored procedure exists in the instance, otherwise false.</returns>
		public static bool StoredProcedureExists(ISqlConnection connection, string procName) {
			return (null != ExecuteQuery(connection, string.Format("select name from dbo.sysobjects with (nolock) where type ='P' and name = N'{0}'", EscapeQuotes(procName))));
		}

		/// <summary>
		/// 	<para>Reports whether the given stored procedure has been installed.</para>
		/// </summary>
		/// <param name="connectionInfo">The connection info for an instance of SQL Server.</param>
		/// <param name="procName">The name of a SQL stored procedure.</param>
		/// <returns>True if the stored procedure exists in the instance, otherwise false.</returns>
		public static bool StoredProcedureExists(SqlServerConnectionInfo connectionInfo, string procName) {
			return (null != ExecuteQuery(connectionInfo, string.Format("select name from dbo.sysobjects with (nolock) where type ='P' and name = N'{0}'", EscapeQuotes(procName))));
		}

		/// <summary>
		/// 	<para>Reports whether the given table exists in the current database.</para>
		/// </summary>
		/// <param name="connection">An open connection to a SQL Server instance.</param>
		/// <param name="tableName">The name of the table to test.</param>
		/// <returns>True if the table exists in the current database context, otherwise false.</returns>
		public static bool TableExists(ISqlConnection connection, string tableName) {
			return (null != ExecuteQuery(connection, "select 1 from dbo.sysobjects with (nolock) where xtype = 'U' AND name = N'" + EscapeQuotes(tableName) + "'"));
		}

		/// <summary>
		/// 	<para>Reports whether the given table exists in the current database.</para>
		/// </summary>
		/// <param name="connectionInfo">The connection info for an instance of SQL Server.</param>
		/// <param name="tableName">The name of the table to test.</param>
		/// <returns>True if the table exists in the current database context, otherwise false.</returns>
		public static bool TableExists(SqlServerConnectionInfo connectionInfo, string tableName) {
			return (null != ExecuteQuery(connectionInfo, "select 1 from dbo.sysobjects with (nolock) where xtype = 'U' AND name = N'" + EscapeQuotes(tableName) + "'"));
		}

		/// <summary>
		/// 	<para>Reports whether the given table exists in the current database.</para>
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="tableName">The name of the table to test.</param>
		/// <param name="schemaName">The name of the schema where the table is defined.</param>
		/// <returns>True if the table exists in the current database context, otherwise false.</returns>
		public static bool TableExists(ISqlConnection connection, string tableName, string schemaName) {
			Version version = new Version(connection.GetServerVersion());
			// On major version 9 and above, the schema is looked up in sys.schemas. Older servers
			// match the owner in sysusers.
			if (version.Major >= 9)
				return (null != ExecuteQuery(connection, string.Format("SELECT * FROM [dbo].[sysobjects] WITH (NOLOCK) WHERE [dbo].[sysobjects].[xtype] = 'U' AND [dbo].[sysobjects].[name] = N'{1}' AND [dbo].[sysobjects].[uid] IN (SELECT [schema_id] FROM [sys].[schemas] WITH (NOLOCK) WHERE [name] = N'{0}')", EscapeQuotes(schemaName), EscapeQuotes(tableName))));
			else
				return (null != ExecuteQuery(connection, string.Format("SELECT * FROM [dbo].[sysobjects] WITH (NOLOCK) WHERE [dbo].[sysobjects].[xtype] = 'U' AND [dbo].[sysobjects].[name] = N'{1}' AND [dbo].[sysobjects].[uid] IN (SELECT [uid] FROM [dbo].[sysusers] WITH (NOLOCK) WHERE [name] = N'{0}')", EscapeQuotes(schemaName), EscapeQuotes(tableName))));

		}

		/// <summary>
		/// 	<para>Reports whether the given table exists in the current database.</para>
		/// </summary>
		/// <param name="connectionInfo">The connection info for an instance of SQL Server.</param>
		/// <param name="tableName">The name of the table to test.</param>
		/// <param name="schemaName">The name of the schema where the table is defined.</param>
		/// <returns>True if the table exists in the current database context, otherwise false.</returns>
		public static bool TableExists(SqlServerConnectionInfo connectionInfo, string tableName, string schemaName) {
			using (ISqlConnection connection = OpenConnection(connectionInfo)) {
				return TableExists(connection, tableName, schemaName);
			}
		}

		/// <summary>
		/// 	<para>Determines if the given database exists on the server.</para>
		/// </summary>
		/// <param name="connection">An open connection to a SQL Server instance.</param>
		/// <param name="databaseName">The database name to check for.</param>
		/// <returns>True if the database exists on the encountered SQL instance, otherwise false.</returns>
		public static bool DatabaseExists(ISqlConnection connection, string databaseName) {
			string tsql = string.Format("SELECT db.name FROM [master].[dbo].[sysdatabases] db WITH (NOLOCK) WHERE db.name = '{0}' ORDER BY db.name", EscapeQuotes(databaseName));
			using (SqlCommand cmd = connection.CreateCommand(tsql)) {
				cmd.CommandTimeout = DefaultCommandTimeout;
				return (null != cmd.ExecuteScalar());
			}
		}

		/// <summary>
		/// 	<para>Gets the state of the database</para>
		/// </summary>
		/// <param name="connectionInfo">The connection info for the database</param>
		/// <param name="databaseName">The name of the database to check for.</param>
		/// <returns>An instance of DatabaseState</returns>
		public static DatabaseState GetDatabaseState(SqlServerConnectionInfo connectionInfo, string databaseName)
		{
			using (ISqlConnection conn = OpenConnection(connectionInfo))
			{
				return GetDatabaseState(conn, databaseName);
			}
		}

		/// <summary>
		/// 	<para>Gets the state of the database</para>
		/// </summary>
		/// <param name="connection">An open connection to a SQL Server instance</param>
		/// <param name="databaseName">The name of the database to check for.</param>
		/// <returns>An instance of DatabaseState</returns>
		public static DatabaseState GetDatabaseState(ISqlConnection connection, string databaseName)
		{
			string tsql = string.Format("SELECT db.name, db.state, db.state_desc FROM [master].[sys].[databases] db WITH (NOLOCK) WHERE db.name = '{0}' ORDER BY db.name", EscapeQuotes(databaseName));
			using (SqlCommand cmd = connection.CreateCommand(tsql))
			{
				cmd.CommandTimeout = DefaultCommandTimeout;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						return new DatabaseState(reader);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// 	<para>Determines if the given database exists on the server.</para>
		/// </summary>
		/// <param name="connectionInfo">The SQL connection information.</param>
		/// <param name="databaseName">The database name to check for.</param>
		/// <returns>True if the database exists on the encountered SQL instance, otherwise false.</returns>
		public static bool DatabaseExists(SqlServerConnectionInfo connectionInfo, string databaseName) {
			using(ISqlConnection connection = OpenConnection(connectionInfo))
				return DatabaseExists(connection, databaseName);
		}

		/// <summary>Determines if OLE is currently enabled on the given instance.</summary>
		/// <param name="conn">
		/// 	<para>The conn parameter is expected to be non-null.</para>
		/// </param>
		/// <returns>True if OLE is enabled on the server, otherwise false.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when conn is null.</para>
		/// </exception>
		public static bool IsOleEnabled(ISqlConnection conn) {
			try {
				string sql = String.Format(ScriptsReader.GetScript("IsOleEnabled"));
				using (SqlCommand cmd = conn.CreateCommand(sql)) {
					cmd.CommandType = CommandType.Text;
					cmd.CommandTimeout = DefaultCommandTimeout;
					return System.Convert.ToBoolean(cmd.ExecuteScalar());
				}
			}
			catch (Exception x) {
				ExceptionLogger.Log("IsOleEnabled() Exception:", x);
				throw;
			}
		
		}

		/// <summary>Determines the current connection has SysAdmin rights.</summary>
		/// <param name="conn">
		/// 	<para>The conn parameter is expected to be non-null.</para>
		/// </param>
		/// <returns>True if the connection has SysAdmin rights, otherwise false.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when conn is null.</para>
		/// </exception>
		public static bool IsSysAdmin(ISqlConnection conn) {
			try {
				string sql = String.Format(ScriptsReader.GetScript("IsSysAdmin"));
				using (SqlCommand cmd = conn.CreateCommand(sql)) {
					cmd.CommandType = CommandType.Text;
					cmd.CommandTimeout = DefaultCommandTimeout;
					return System.Convert.ToBoolean(cmd.ExecuteScalar());
				}
			}
			catch (Exception x) {
				ExceptionLogger.Log("IsSysAdmin() Exception:", x);
				throw;
			}
		}

		/// <summary>Determines if the current database is a snapshot database.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="databaseName">
		/// 	<para>The databaseName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <returns>True if the database is currently a snapshot database, otherwise false.</returns>
		/// <exception cref="SqlException">If an error occurs trying to determine the answer.</exception>
		public static bool IsSnapshotDatabase(ISqlConnection connection, string databaseName) {
			Version version = new Version(connection.GetServerVersion());
			// Servers before major version 9 always report false. A non-null source_database_id
			// marks a snapshot.
			if(version.Major >= 9) {
				object result = ExecuteScalar(connection, "SELECT [source_database_id] FROM sys.databases db WHERE db.name = @DATABASE_NAME", NewParameter("@DATABASE_NAME", SqlDbType.NVarChar, databaseName));
				if(result != null && result != DBNull.Value) {
					return true;
				}
			}
			return false;
		}

		public static bool IsDatabaseInSimpleRecoveryMode(ISqlConnection connection, string databaseName) {
			Version version = new Version(connection.GetServerVersion());
			// Major version 8 and above reads the Recovery property. Older servers use IsTruncLog
			// = 1 as the simple-mode test.
			if (version.Major >= 8) {
				string result = ExecuteScalar(connection, string.Format("SELECT DATABASEPROPERTYEX('{0}', 'Recovery')", EscapeQuotes(databaseName))) as string;
				return !string.IsNullOrEmpty(result) && result.Trim().ToLower().Equals("simple");
			}

			int isTruncLog = (int) ExecuteScalar(connection, string.Format("SELECT DATABASEPROPERTY('{0}', 'IsTruncLog')", EscapeQuotes(databaseName)));
			return (isTruncLog == 1);
		}
		/// <summary>
		/// Determines if the given database is in simple recovery mode.
		/// </summary>
		/// <param name="connectionInfo">The typing information for the instance.</param>
		/// <param name="databaseName">The database name to test.</param>
		/// <returns>True if the database is in simple recovery mode, otherwise false.</returns>
		public static bool IsDatabaseInSimpleRecoveryMode(SqlServerConnectionInfo connectionInfo, string databaseName) {
			using (ISqlConnection connection = OpenConnection(connectionInfo)) {
				return IsDatabaseInSimpleRecoveryMode(connection, databaseName);
			}
		}

		/// <summary>Determines if the given database is accessible.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="databaseName">
		/// 	<para>The databaseName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <returns>True if the database is accessible, otherwise false.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when databaseName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when databaseName is empty.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs trying to determine the answer.</exception>
		public static bool IsDatabaseAccessible(ISqlConnection connection, string databaseName) {
			ArgumentHelper.AssertNotNullOrEmpty(databaseName, "databaseName");

			string sql = string.Format("SELECT CAST(HAS_DBACCESS('{0}') AS BIT)", EscapeQuotes(databaseName));
			using(SqlCommand cmd = connection.CreateCommand(sql)) {
				cmd.CommandTimeout = DefaultCommandTimeout;
				return (bool) cmd.ExecuteScalar();
			}
		}

		public static bool IsDatabaseOnline(ISqlConnection connection, string databaseName)
		{
			ArgumentHelper.AssertNotNullOrEmpty(databaseName, "databaseName");

			// Only a version string starting with "07.00" is rejected. An empty or null version
			// string is allowed through.
			if (!string.IsNullOrEmpty(connection.GetServerVersion()) && connection.GetServerVersion().StartsWith("07.00"))
			{
				throw new InvalidOperationException("This function does not support SQL Server 7.0");
			}

			string sql = string.Format("SELECT DATABASEPROPERTYEX(N'{0}', 'Status')", EscapeQuotes(databaseName));
			using (SqlCommand cmd = connection.CreateCommand(sql))
			{
				cmd.CommandTimeout = DefaultCommandTimeout;
				string result = cmd.ExecuteScalar() as string;
				// The comparison with "ONLINE" is case-sensitive. A null result, such as for an
				// unknown database, gives false.
				return result != null && result.Equals("ONLINE");
			}
		}
		/// <summary>
		/// 	<para>Determines if the given database is accessible.</para>
		/// </summary>
		/// <param name="connectionInfo">The typing information for the instance.</param>
		/// <param name="databaseName">The database name to test.</param>
		/// <returns>True if the database is accessible, otherwise false.</returns>
		public static bool IsDatabaseAccessible(SqlServerConnectionInfo connectionInfo, string databaseName) {
			ArgumentHelper.AssertNotNullOrEmpty(databaseName, "databaseName");

			using(ISqlConnection connection = OpenConnection(connectionInfo))
				return IsDatabaseAccessible(connection, databaseName);
		}

		/// <summary>
		/// 	<para>Reports whether the SQL Server instance is case-sensitive or not.</para>
		/// </summary>
		/// <param name="connection">The connection attached to the SQL Server instance.</param>
		/// <returns>True if the SQL instance is case-sensitive, otherwise false.</returns>
		public static bool IsSqlServerCaseSensitive(ISqlConnection connection) {
			ArgumentHelper.AssertNotNull(connection, "connection");

			// This compares 'x' and 'X' under master's collation, which decides the result.
			string sql = "USE [master]; SELECT CAST(CASE WHEN 'x' <> 'X' THEN 1 ELSE 0 END AS BIT)";
			using(SqlCommand cmd = connection.CreateCommand(sql)) {
				cmd.CommandTimeout = DefaultCommandTimeout;
				return (bool) cmd.ExecuteScalar();
			}
		}

		/// <summary>
		/// 	<para>Reports whether the SQL Server instance is case-sensitive or not.</para>
		/// </summary>
		/// <param name="connectionInfo">The connection info for an instance of SQL Server.</param>
		/// <returns>True if the SQL instance is case-sensitive, otherwise false.</returns>
		public static bool IsSqlServerCaseSensitive(SqlServerConnectionInfo connectionInfo) {
			using(ISqlConnection connection = OpenConnection(connectionInfo))
				return IsSqlServerCaseSensitive(connection);
		}

		/// <summary>
		/// 	<para>Gets the DatabaseStatus that corresponds with the given database in SQL Server.</para>
		/// </summary>
		/// <param name="connection">An open connection to a SQL Server instance.</param>
		/// <param name="databaseName">The database name of the database to retrieve information on.</param>
		/// <returns>An integer representation of the database status in SQL Server.</returns>
		public static DatabaseStatus GetDatabaseStatus(ISqlConnection connection, string databaseName) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(databaseName, "databaseName");

			string sql = "SELECT db.status FROM [master].[dbo].[sysdatabases] db WHERE db.name = @DATABASE_NAME";
			using(SqlCommand cmd = connection.CreateCommand(sql)) {
				cmd.CommandTimeout = DefaultCommandTimeout;
				cmd.Parameters.AddWithValue("@DATABASE_NAME", databaseName);
				return (DatabaseStatus) cmd.ExecuteScalar();
			}
		}

		/// <summary>
		/// 	<para>Gets the DatabaseStatus that corresponds with the given database in SQL Server.</para>
		/// </summary>
		/// <param name="connectionInfo">The connection info for an instance of SQL Server.</param>
		/// <param name="databaseName">The database name of the database to retrieve information on.</param>
		/// <returns>An integer representation of the database status in SQL Server.</returns>
		public static DatabaseStatus GetDatabaseStatus(SqlServerConnectionInfo connectionInfo, string databaseName) {
			using(ISqlConnection connection = OpenConnection(connectionInfo))
				return GetDatabaseStatus(connection, databaseName);
		}

		/// <summary>Sets the recovery model for the given database in SQL Server.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="databaseName">
		/// 	<para>The databaseName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="recoveryModel">
		/// 	<para>The recoveryModel parameter is expected to be a valid <see cref="RecoveryModel"/> value.</para>
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or databaseName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when databaseName is empty.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs trying to alter the recovery model.</exception>
		public static void SetDatabaseRecoveryModel(ISqlConnection connection, string databaseName, RecoveryModel recoveryModel) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(databaseName, "databaseName");

			// The name is bracket-quoted with ']' doubled, so a name like "a]b" becomes [a]]b].
			string sql = string.Format("ALTER DATABASE [{0}] SET RECOVERY ", databaseName.Replace("]", "]]"));

			switch (recoveryModel) {
				case RecoveryModel.Simple:
					sql += "SIMPLE";
					break;
				case RecoveryModel.Full:
					sql += "FULL";
					break;
				case RecoveryModel.BulkLogged:
					sql += "BULK_LOGGED";
					break;
				// Enum values other than these three are rejected before any SQL runs.
				default:
					throw new ArgumentOutOfRangeException("recoveryModel");
			}

			using(SqlCommand cmd = connection.CreateCommand(sql)) {
				cmd.CommandTimeout = DefaultCommandTimeout;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>Drops the given database in SQL Server.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="databaseName">
		/// 	<para>The databaseName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection or databaseName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when databaseName is empty.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs trying to drop the database.</exception>
		public static void DropDatabase(ISqlConnection connection, string databaseName)  {
			ArgumentHelper.AssertNotNull(connection, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(databaseName, "databaseName");

			string sql = string.Format("USE [master]; DROP DATABASE [{0}]", databaseName.Replace("]", "]]"));
			ExecuteNonQuery(connection, sql);
		}

		/// <summary>Determines if the SQL Server instance is a Microsoft Cluster.</summary>
		/// <param name="connectionInfo">
		/// 	<para>The connectionInfo parameter is expected to be non-null.</para>
		/// </param>
		/// <returns>True if the server is a cluster, otherwise false.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo is null.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs trying to determine the answer.</exception>
		public static bool IsSqlServerClustered(SqlServerConnectionInfo connectionInfo) {
			using(ISqlConnection connection = OpenConnection(connectionInfo))
				return IsSqlServerClustered(connection);
		}

		/// <summary>Determines if the SQL Server instance is a Microsoft Cluster.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <returns>True if the server is a cluster, otherwise false.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection is null.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs trying to determine the answer.</exception>
		public static bool IsSqlServerClustered(ISqlConnection connection) {
			ArgumentHelper.AssertNotNull(connection, "connection");

			if (!string.IsNullOrEmpty(connection.GetServerVersion()) && connection.GetServerVersion().StartsWith("07.00")) {
				throw new InvalidOperationException("This function does not support SQL Server 7.0");
			}

			string sql = "SELECT SERVERPROPERTY('IsClustered')";
			using(SqlCommand cmd = connection.CreateCommand(sql)) {
				cmd.CommandTimeout = DefaultCommandTimeout;
				// The direct cast assumes an int result. A null or DBNull result throws here.
				int result = (int) cmd.ExecuteScalar();
				return (result == 1);
			}
		}

		/// <summary>Kills all spids in a database.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="databaseName">
		/// 	<para>The databaseName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <exception cref="SqlException">If an error occurs trying to kill the spids.</exception>
		public static void KillDatabaseSpids(ISqlConnection connection, string databaseName) {
			string tsql =
				"USE [master]; SELECT DISTINCT req_spid FROM master.dbo.syslockinfo WITH (NOLOCK) WHERE rsc_type = 2 AND rsc_dbid = db_id(@database) AND req_spid > 50";
			using (DataTable result = ExecuteQuery(connection, tsql, NewParameter("@database", SqlDbType.NVarChar, 250, databaseName))) {
				// ExecuteQuery returns null when there are no rows, so there is nothing to kill.
				if (result == null)
					return;
				foreach (DataRow row in result.Rows) {
					long spid = System.Convert.ToInt64(row[0]);
					ExecuteNonQuery(connection, string.Format("KILL {0}", spid));
				}
			}
		}

		/// <summary>Performs an action while the given database is in single-user mode.</summary>
		/// <param name="connectionInfo">
		/// 	<para>The connectionInfo parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="databaseName">
		/// 	<para>The databaseName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="disconnectOthers">
		/// 	<para>The disconnectOthers parameter is expected to be true to disconnect all spids for the database, otherwise, false.</para>
		/// </param>
		/// <param name="action">
		/// 	<para>The action parameter is expected to non-null.</para>
		/// </param>
		/// <exception cref="SqlException">If an error occurs trying to alter the database.</exception>
		public static void ExecuteAsSingleUser(SqlServerConnectionInfo connectionInfo, string databaseName, bool disconnectOthers, Action<ISqlConnection> action) {
			// This is set only after SINGLE_USER has actually been issued. The catch block uses it
			// to decide whether a MULTI_USER restore is needed.
			bool switched = false; // if anything goes wrong we need to be sure and return the db back to multiuser mode

			using(ISqlConnection conn = OpenConnection(connectionInfo)) {
				if (disconnectOthers) {
					Version version = new Version(conn.GetServerVersion());
					// Versions above 7 switch the database to single-user with immediate rollback.
					// Version 7 instead kills the database's spids and never sets switched.
					if (version.Major > 7) {
						ExecuteNonQuery(conn, string.Format("USE [master]; IF (EXISTS (SELECT * FROM master.dbo.sysdatabases WHERE name = @dbname) AND HAS_DBACCESS(@dbname) = 1) ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE", databaseName.Replace("]", "]]")), NewParameter("@dbname", SqlDbType.NVarChar, 128, databaseName));
						switched = true;
					}
					else {
						// SQL7 can't set singleser mode and allow the BAckupIO connection
						KillDatabaseSpids(conn, databaseName);
					}
				}

				// On success the database is left in single-user mode. MULTI_USER is restored only
				// when the action throws.
				try {
					action(conn);
				}
				catch (Exception x) {
					ExceptionLogger.Log(logX, "SqlServerHelper.ExecuteAsSingleUser() Exception", x);
					if (switched) {
						try {
							// If the action closed or broke the connection, a fresh connection is
							// opened to restore MULTI_USER. Any failure in that restore is logged
							// but not thrown, so the original exception is always the one
							// rethrown.
							if (conn.GetState() == ConnectionState.Open) {
								ExecuteNonQuery(conn, string.Format("USE [master]; IF (EXISTS (SELECT * FROM master.dbo.sysdatabases WHERE name = @dbname) AND HAS_DBACCESS(@dbname) = 1) ALTER DATABASE [{0}] SET MULTI_USER WITH ROLLBACK IMMEDIATE", databaseName.Replace("]", "]]")), NewParameter("@dbname", SqlDbType.NVarChar, 128, databaseName));	
							} else {
								ExecuteNonQuery(connectionInfo, string.Format("USE [master]; IF (EXISTS (SELECT * FROM master.dbo.sysdatabases WHERE name = @dbname) AND HAS_DBACCESS(@dbname) = 1) ALTER DATABASE [{0}] SET MULTI_USER WITH ROLLBACK IMMEDIATE", databaseName.Replace("]", "]]")), NewParameter("@dbname", SqlDbType.NVarChar, 128, databaseName));
							}
						}
						catch(Exception innerX) {
							ExceptionLogger.Log(logX, "SqlServerHelper.ExecuteAsSingleUser() Inner Exception", innerX);
						}
					}
					throw;
				}
			}
		}
		/// <summary>Sets the recovery model for the given database.</summary>
		/// <param name="connectionInfo">
		/// 	<para>The connectionInfo parameter is expected to be non-null.</para>
		/// </param>
		/// <param name="databaseName">
		/// 	<para>The databaseName parameter is expected to be non-null and non-empty.</para>
		/// </param>
		/// <param name="recoveryModel">
		/// 	<para>The recoveryModel parameter is expected to be a valid <see cref="RecoveryModel"/> value.</para>
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo or databaseName is null.</para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// 	<para>Thrown when databaseName is empty.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs trying to alter the recovery model.</exception>
		public static void SetDatabaseRecoveryModel(SqlServerConnectionInfo connectionInfo, string databaseName, RecoveryModel recoveryModel) {
			using (ISqlConnection conn = OpenConnection(connectionInfo)) {
				SetDatabaseRecoveryModel(conn, databaseName, recoveryModel);
			}
		}

		/// <summary>Gets the signed time zone offset of the given server.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <returns>A TimeSpan containing the UTC offset of the server.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection is null.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs trying to gather the information.</exception>
		public static TimeSpan GetUtcOffset(ISqlConnection connection) {
			ArgumentHelper.AssertNotNull(connection, "connection");

			// A positive value means the server is ahead of UTC. The offset is in whole minutes.
			string sql = "SELECT DATEDIFF(minute, GETUTCDATE(), GETDATE())";
			using(SqlCommand cmd = connection.CreateCommand(sql)) {
				cmd.CommandTimeout = DefaultCommandTimeout;
				int minutesOffset = (int) cmd.ExecuteScalar();

				return TimeSpan.FromMinutes(minutesOffset);
			}
		}

		/// <summary>Gets the signed time zone offset of the given server.</summary>
		/// <param name="connectionInfo">
		/// 	<para>The connectionInfo parameter is expected to be non-null.</para>
		/// </param>
		/// <returns>A TimeSpan containing the UTC offset of the server.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connectionInfo is null.</para>
		/// </exception>
		/// <exception cref="SqlException">If an error occurs trying to gather the information.</exception>
		public static TimeSpan GetUtcOffset(SqlServerConnectionInfo connectionInfo) {
			using(ISqlConnection connection = OpenConnection(connectionInfo)) {
				return GetUtcOffset(connection);
			}
		}

		/// <summary>
		/// 	<para>Determines if the given SQL object name is valid or not.</para>
		/// </summary>
		/// <param name="identifier">The name to test.</param>
		/// <returns>True if the name is valid, otherwise false.</returns>
		public static bool IsValidIdentifier(string identifier) {
			if(!string.IsNullOrEmpty(identifier)) {
				// first character may be a letter or '_', '@', '!', '$', ' '
				if(char.IsLetter(identifier, 0))
					return true;

				switch(identifier[0]) {
					case '@':
					case '!':
					case '_':
					case '$':
					case ' ':
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 	<para>Determines the current state of Sql Agent on the instance as it is currently operating.</para>
		/// </summary>
		/// <param name="connectionInfo">The settings for connecting to the SQL Server instance.</param>
		/// <returns>An enumerated value denoting the state of Sql Agent.</returns>
		public static SqlAgentState GetSqlAgentState(SqlServerConnectionInfo connectionInfo) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");
			using (ISqlConnection conn = OpenConnection(connectionInfo)) {
				try {
					string state = ExecuteScalar(conn, @"EXEC master.dbo.xp_servicecontrol N'QUERYSTATE', N'SQLSERVERAGENT'") as string;
					// The agent state text may end with '.', which is trimmed before matching. A
					// null result throws and is reported as Failed.
					state = state.TrimEnd('.');
					if (string.Compare(state, "Stopped", true) == 0) {
						return SqlAgentState.Stopped; //the service is there, but yet to be started manually
					}
					else if (string.Compare(state, "Running", true) == 0) {
						return SqlAgentState.Running; //SQL Agent running.
					}
					else if (string.Compare(state, "Stopping", true) == 0) {
						return SqlAgentState.Stopping;
					}
					else if (string.Compare(state, "Starting", true) == 0) {
						return SqlAgentState.Starting;
					}
					else {
						return SqlAgentState.Unknown;
					}
				}
				catch (Exception x) {
					ExceptionLogger.Log(logX, "Error: Could not determine SQL Agent state on " + connectionInfo.InstanceName, x);
					return SqlAgentState.Failed;
				}
			}
		}

		/// <summary>
		/// 	<para>Attempts to start Sql Agent on the instance.</para>
		/// </summary>
		/// <param name="connectionInfo">The settings for connecting to the SQL Server instance.</param>
		/// <param name="exception">If an exception occured trying to start SQL Agent then it will returned as an out parameter, otherwise null.</param>
		/// <returns>True if the start succeeds, otherwise false.</returns>
		public static bool StartSqlAgent(SqlServerConnectionInfo connectionInfo, out Exception exception) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");
			using (ISqlConnection conn = OpenConnection(connectionInfo)) {
				try {
					ExecuteNonQuery(conn, @"EXEC master.dbo.xp_servicecontrol N'START', N'SQLSERVERAGENT'");
					exception = null;
					return true;
				}
				catch (Exception x) {
					ExceptionLogger.Log(logX, "Error: Could not start Sql Agent on " + connectionInfo.InstanceName, x);
					exception = x;
					return false;
				}
			}
		}

		/// <summary>Enumerates the databases visible on the given SQL Server, except tempdb.</summary>
		/// <param name="connection">
		/// 	<para>The connection parameter is expected to be non-null.</para>
		/// </param>
		/// <returns>A list of database names.</returns>
		/// <exception cref="ArgumentNullException">
		/// 	<para>Thrown when connection is null.</para>
		/// </exception>
		public static List<string> EnumerateDatabases(ISqlConnection connection, Dictionary<string, bool> isDistributionList) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			List<string> dbNames = new List<string>();

			string sql = "SELECT db.name, cast(db.category & 16 as bit) as IsDistribution FROM [master].[dbo].[sysdatabases] db WITH (NOLOCK) WHERE db.dbid NOT IN (SELECT sd.database_id FROM [master].[sys].[databases] sd WITH (NOLOCK) WHERE sd.source_database_id IS NOT NULL) ORDER BY db.name";
			using (SqlCommand cmd = connection.CreateCommand(sql)) {
				cmd.CommandTimeout = DefaultCommandTimeout;
				using (SqlDataReader reader = cmd.ExecuteReader()) {
					while (reader.Read()) {
						string dbname = reader.GetString(0);
						if (string.Compare(dbname, "tempdb", true) != 0) {
							dbNames.Add(dbname);
							// Dictionary.Add throws on a repeated name, so the caller must pass an
							// empty dictionary. tempdb and snapshots are skipped.
							isDistributionList.Add(dbname, reader.GetBoolean(1));
						}
					}
				}
			}

			return dbNames;
		}

		/// <summary>
		/// 	<para>Enumerates all the databases on the server as visible to the connecting user.</para>
		/// </summary>
		/// <param name="connectionInfo">The settings for connecting to the SQL Server instance.</param>
		/// <returns>A list of strings containing the names of the databases.</returns>
		public static List<string> EnumerateDatabases(SqlServerConnectionInfo connectionInfo) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");
			using(ISqlConnection connection = OpenConnection(connectionInfo)) {
				//we don't really care about isDistributon here, so we will just create an empty
				//dictionary and pass that
				Dictionary<string, bool> ignored = new Dictionary<string, bool>();
				return EnumerateDatabases(connection, ignored);
			}
		}

		/// <summary>
		/// 	<para>Enumerates all the databases on the server as visible to the connecting user.</para>
		/// </summary>
		/// <param name="connectionInfo">The connection information.</param>
		/// <param name="isDistributionList">An empty dictionary [string name, bool isDist]</param>
		/// <returns>A list of strings containing the names of the databases.</returns>
		public static List<string> EnumerateDatabases(SqlServerConnectionInfo connectionInfo, Dictionary<string, bool> isDistributionList) {
			ArgumentHelper.AssertNotNull(connectionInfo, "connectionInfo");

			using(ISqlConnection connection = OpenConnection(connectionInfo))
				return EnumerateDatabases(connection, isDistributionList);
		}

		/// <summary>
		/// 	<para>Enumerates all the local SQLsafe configured instances.</para>
		/// </summary>
		/// <returns>A list of strings containing the names of the instances.</returns>
		public static List<string> EnumerateInstances(ISqlConnection connection) {
			ArgumentHelper.AssertNotNull(connection, "connection");
			List<string> instNames = new List<string>();
			string sql = null;

			sql = string.Format("SELECT CASE WHEN LEN(b.name) > 0 THEN a.name + '\\' + b.name ELSE a.name END AS [Instance Name] FROM servers a INNER JOIN instances b ON a.server_id = b.server_id where b.deleted <> 1");
			using (SqlCommand cmd = connection.CreateCommand(sql)) {
				cmd.CommandTimeout = DefaultCommandTimeout;
				using (SqlDataReader reader = cmd.ExecuteReader()) {
					while (reader.Read()) {
						// Names are upper-cased for case-insensitive comparison elsewhere. Deleted
						// instances are excluded by the query.
						string instance = reader.GetString(0).ToUpper();
						instNames.Add(instance);
					}
				}
			}

			return instNames;
		}

		/// <summary>
		/// 	<para>Gets the numeric identifier for the named object in SQL Server.</para>
		/// </summary>
		/// <param name="conn">The open connection to SQL Server.</param>
		/// <param name="database">The SQL name of the database that contains the object</param>
		/// <param name="objName">The name of the object to fetch the identifier for.</param>
		/// <returns>The numeric identifier if found, otherwise 0.</returns>
		public static int GetObjectId(ISqlConnection conn, string database, string objName)
		{
			ArgumentHelper.AssertNotNull(conn, "connection");
			ArgumentHelper.AssertNotNullOrEmpty(database, "database");
			ArgumentHelper.AssertNotNullOrEmpty(objName, "objName");

			// The USE is prepended so OBJECT_ID resolves in the target database. A missing object
			// returns 0.
			string tsql = PrependUse(database,
				string.Format("SELECT OBJECT_ID(N'{0}')", EscapeQuotes(objName)));

			using (SqlCommand cmd = conn.CreateCommand(tsql))
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = DefaultCommandTimeout;
				return System.Convert.ToInt32(cmd.ExecuteScalar());
			}
		}

		#region Network Name Resolution
		/// <summary>
		/// Resolves a network name.
		/// <remarks>If no network name resolver is set, the name is returned unchanged.</remarks>
		/// </summary>
		/// <param name="sqlServerName">A SQL Server name.</param>
		/// <returns>The resolved network name.</returns>
		public static string ResolveNetworkName(string sqlServerName)
		{
			if (networkNameResolver != null)
			{
				return networkNameResolver(sqlServerName);
			}
			else
			{
				return sqlServerName;
			}
		}
		#endregion

		public static Version GetSqlVDIVersion() {
			try {
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\{40700425-0080-11d2-851f-00c04fc21759}\InprocServer32", false)) {
					string file = key.GetValue(null) as string;
					FileVersionInfo info = FileVersionInfo.GetVersionInfo(file);
					// Only the text before the first space of FileVersion is parsed. Any failure,
					// including an absent key, returns null.
					return new Version(info.FileVersion.Split(' ')[0]);
				}
			}
			catch (Exception) {
			}
			return null;
		}

		/// <summary>
		/// Reports whether the given SQL Server connect string is using a non-TCP transport.
		/// </summary>
		/// <param name="server">A valid SQL Server name or IP address string.</param>
		/// <returns>True if a connect string was found that indicates a non-TCP transport is used, otherwise false.</returns>
		public static bool IsNonTcpProtocol(string server) {
			return !string.IsNullOrEmpty(server) && (server.StartsWith("np:", StringComparison.CurrentCultureIgnoreCase) || server.StartsWith("ipc:", StringComparison.CurrentCultureIgnoreCase) || server.StartsWith("via:", StringComparison.CurrentCultureIgnoreCase));
		}

		/// <summary>
		/// Removes the SQL Server protocol prefix, "np:", "tcp:", "lpc:" or "via:".
		/// </summary>
		/// <param name="server">The SQL Server name, which may or may not include the protocol prefix.</param>
		/// <returns>The same server name passed into the function with the prefix removed, if present.</returns>
		public static string RemoveProtocolPrefix(string server) {
			if(!string.IsNullOrEmpty(server)) {
				int i = -1;
				i = server.IndexOf("np:", 0, StringComparison.CurrentCultureIgnoreCase);
				// A prefix is removed only at the start, and only the first matching one.
				if(i == 0) // needs to be at the beginning
					return server.Remove(0, 3);
				i = server.IndexOf("tcp:", 0, StringComparison.CurrentCultureIgnoreCase);
				if(i == 0)
					return server.Remove(0, 4);
				i = server.IndexOf("lpc:", 0, StringComparison.CurrentCultureIgnoreCase);
				if(i == 0)
					return server.Remove(0, 4);
				i = server.IndexOf("via:", 0, StringComparison.CurrentCultureIgnoreCase);
				if(i == 0)
					return server.Remove(0, 4);
			}
			return server;
		}

		/// <summary>
		/// Splits a SQL Server object name into its components and strips any brackets.
		/// </summary>
		/// <param name="objectName">Any valid SQL Server object name.</param>
		/// <returns>A list of the object's components with brackets removed.</returns>
		public static List<string> ParseSqlObjectName(string objectName) {
			// Assumption: The incoming object name will be correctly formatted.

			// remove all escaped close brackets
			objectName = objectName.Replace("]]", "\x0");

			StringBuilder sb = new StringBuilder(objectName.Length);
			List<string> results = new List<string>();
			bool inBrackets = false;

			// This walks the name character by character. A '.' splits parts only outside
			// brackets, so "[x.y].z" gives "x.y" and "z". A '[' seen while already inside brackets
			// is kept as text. A ']' seen outside brackets is kept as text.
			for(int i = 0; i < objectName.Length; i++) {
				char c = objectName[i];
				if(c == '[') {
					if(inBrackets) {
						sb.Append(c);
					}
					inBrackets = true;
				} else if(c == ']') {
					if(inBrackets) {
						inBrackets = false;
					} else {
						sb.Append(c);
					}
				} else if(c == '.') {
					if(inBrackets) {
						sb.Append(c);
					} else {
						sb.Replace('\x0', ']');
						results.Add(sb.ToString());
						sb.Length = 0;
					}
				} else {
					sb.Append(c);
				}
			}

			// The last part has no trailing '.', so it is flushed here. An empty input or a
			// trailing '.' therefore adds an empty string.
			sb.Replace('\x0', ']');
			results.Add(sb.ToString());
			sb.Length = 0;

			return results;
		}
	}
}
