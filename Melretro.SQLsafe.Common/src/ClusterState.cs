using System;

namespace Melretro.SQLsafe.Common
{
    //===================================================================
    // Enum: ClusterState
    /// <summary>
    /// Indicates the state of cluster functionality on a machine.
    /// </summary>
    public enum ClusterState
    {
        /// <summary>
        /// Clustering is not installed on this machine.
        /// </summary>
        NotInstalled = 0,

        /// <summary>
        /// Clustering is installed, but it is not configured.
        /// </summary>
        NotConfigured = 1,

        /// <summary>
        /// Clustering is installed and configured, but not running.
        /// </summary>
        NotRunning = 3,

        /// <summary>
        /// Clustering is installed, configured and running.
        /// </summary>
        Running = 19,
    }

}//END namespace Melretro.SQLsafe.Common
