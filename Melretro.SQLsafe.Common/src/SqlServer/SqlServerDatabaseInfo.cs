namespace Melretro.SQLsafe.Common.SqlServer
{
    /// <summary>
    /// A database on a SQL Server instance ("host" or "host\instance").
    /// </summary>
    public class SqlServerDatabaseInfo
    {
        public SqlServerDatabaseInfo(string server, string database)
        {
            InstanceName = server;
            DatabaseName = database;
        }

        public string InstanceName { get; private set; }
        public string DatabaseName { get; private set; }
    }
}
