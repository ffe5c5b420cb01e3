namespace Melretro.SQLsafe.Common.Helpers
{
    /// <summary>
    /// Describes whether the SQL Server Agent service is running or stopped
    /// </summary>
    public enum SqlAgentState
    {
        /// <summary>
        /// Indicates that the SQL Server Agent is stopped
        /// </summary>
        Stopped = 0,

        /// <summary>
        /// Indicates that the SQL Server Agent is running
        /// </summary>
        Running = 1,

        /// <summary>
        /// Indicates that the SQL Server Agent is currently stopping
        /// </summary>
        Stopping = 2,

        /// <summary>
        /// Indicates that the SQL Server Agent is currently starting
        /// </summary>
        Starting = 3,

        /// <summary>
        /// The SQL Server Agent state is unknown
        /// </summary>
        Unknown = 4,

        /// <summary>
        /// The SQL Server Agent start failed
        /// </summary>
        Failed = 5
    }
}
