using System;
using System.Data;
using System.Data.SqlClient;

namespace Melretro.SQLsafe.Common.SqlServer
{
    //===========================================================================
    // Interface: ISqlConnection
    /// <summary>
    /// Represents an open connection to a SQL Server database.
    /// </summary>
    public interface ISqlConnection : IDisposable
    {
        //===================================================================
        // Method: Open
        /// <summary>
        /// Opens this connection.
        /// </summary>
        void Open();

        //===================================================================
        // Method: Close
        /// <summary>
        /// Closes this connection.
        /// </summary>
        void Close();

        //===================================================================
        // Method: CreateCommand
        /// <summary>
        /// Creates a command object and associates it with this connection.
        /// </summary>
        /// <returns>This connection's command object.</returns>
        SqlCommand CreateCommand();

        //===================================================================
        // Method: CreateCommand
        /// <summary>
        /// Creates a command object with the specified TSQL statement and 
        /// associates it with this connection.
        /// </summary>
        /// <param name="tsql">The TSQL statement for the command.</param>
        /// <returns>This connection's command object.</returns>
        SqlCommand CreateCommand(string tsql);

        //===================================================================
        // Method: GetState
        /// <summary>
        /// Gets the current state of this connection.
        /// </summary>
        /// <returns>The state of this connection.</returns>
        ConnectionState GetState();

        //===================================================================
        // Method: GetDataSource
        /// <summary>
        /// Gets the name of the SQL Server instance of this connection.
        /// </summary>
        /// <returns>The name of the SQL Server instance.</returns>
        string GetDataSource();

        //===================================================================
        // Method: GetDatabase
        /// <summary>
        /// Gets the name of the database for this connection.
        /// </summary>
        /// <returns>The name of the database.</returns>
        string GetDatabase();

        //===================================================================
        // Method: GetServerVersion
        /// <summary>
        /// Gets the version of the SQL Server instance.
        /// </summary>
        /// <returns>Version.</returns>
        string GetServerVersion();
    }
}
