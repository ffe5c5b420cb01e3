namespace Melretro.SQLsafe.Common.SqlServer
{
    /// <summary>
    /// A SQL Server instance found on a host; the default instance has an empty instance name.
    /// </summary>
    public class SqlServerInstanceInfo
    {
        public SqlServerInstanceInfo(string hostName, string instanceName, bool isClustered, SqlServerVersion version)
        {
            HostName = hostName;
            InstanceName = instanceName;
            IsClustered = isClustered;
            Version = version;
        }

        public string HostName { get; private set; }
        public string InstanceName { get; private set; }
        public bool IsClustered { get; private set; }
        public SqlServerVersion Version { get; private set; }
    }
}
