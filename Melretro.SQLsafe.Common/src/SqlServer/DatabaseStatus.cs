using System;

namespace Melretro.SQLsafe.Common.SqlServer
{
    //===========================================================================
    // Enum: DatabaseStatus
    /// <summary>
    /// Status of a database.
    /// </summary>
    [Flags]
    public enum DatabaseStatus
    {
        /// <summary>
        /// Available for read and write
        /// </summary>
        Online = 0x0,
        /// <summary>
        /// Automatically closed after last connection is closed
        /// </summary>
        AutoClose = 0x00000001,
        /// <summary>
        /// Don't know what this does
        /// </summary>
        Undocumented2 = 0x00000002,
        /// <summary>
        /// Will support non-logged operations for select/into and bulk insert
        /// </summary>
        SelectInto_BulkCopy = 0x00000004,
        /// <summary>
        /// Operations on transaction log will be lost on checkpoint event
        /// </summary>
        TruncateLogOnCheckPoint = 0x00000008,
        /// <summary>
        /// Write half pages to log file, allow transaction recovery
        /// </summary>
        TornPageDetection = 0x00000010,
        /// <summary>
        /// Database is being loaded
        /// </summary>
        Loading = 0x00000020,
        /// <summary>
        /// Database is waiting for recovery
        /// </summary>
        RecoveryPending = 0x00000040,
        /// <summary>
        /// Database is executing recovery on open
        /// </summary>
        Recovering = 0x00000080,
        /// <summary>
        /// Recovery was not successful
        /// </summary>
        Suspect = 0x00000100,
        /// <summary>
        /// Unavailable for read and write
        /// </summary>
        Offline = 0x00000200,
        /// <summary>
        /// Only system command can change the database
        /// </summary>
        ReadOnly = 0x00000400,
        /// <summary>
        /// Used in upgrades
        /// </summary>
        DboUseOnly = 0x00000800,
        /// <summary>
        /// Only one connection can access the database
        /// </summary>
        SingleUser = 0x00001000,
        /// <summary>
        /// Don't know what this does
        /// </summary>
        Undocumented14 = 0x00002000,
        /// <summary>
        /// Don't know what this does
        /// </summary>
        Undocumented15 = 0x00004000,
        /// <summary>
        /// Allows system admin to access the database
        /// </summary>
        EmergencyMode = 0x00008000,
        /// <summary>
        /// Don't know what this does
        /// </summary>
        Undocumented17 = 0x00010000,
        /// <summary>
        /// Don't know what this does
        /// </summary>
        Undocumented18 = 0x00020000,
        /// <summary>
        /// Don't know what this does
        /// </summary>
        Undocumented19 = 0x00040000,
        /// <summary>
        /// Don't know what this does
        /// </summary>
        Undocumented20 = 0x00080000,
        /// <summary>
        /// Database is sucking in content replication published from source db (for read-only presumably)
        /// </summary>
        Undocumented21 = 0x00100000,
        /// <summary>
        /// Database is in log shipping mode and supports restore log from master
        /// </summary>
        Standby = 0x00200000,
        /// <summary>
        /// Database shrinks files after releasing space
        /// </summary>
        AutoShrink = 0x00400000,
        /// <summary>
        /// Don't know what this does
        /// </summary>
        Undocumented24 = 0x00800000,
        /// <summary>
        /// Don't know what this does
        /// </summary>
        Undocumented25 = 0x01000000,
        /// <summary>
        /// Database is shut down and can't be restarted (failure during shrink etc)
        /// </summary>
        Undocumented26 = 0x02000000,
        /// <summary>
        /// Don't know what this does
        /// </summary>
        Undocumented27 = 0x04000000,
        /// <summary>
        /// Don't know what this does
        /// </summary>
        Undocumented28 = 0x08000000,
        /// <summary>
        /// Don't know what this does
        /// </summary>
        Undocumented29 = 0x10000000,
        /// <summary>
        /// Don't know what this does
        /// </summary>
        Undocumented30 = 0x20000000,
        /// <summary>
        /// Database was shut down cleanly on close. No recovery will be needed on next open -non-bit dependent check
        /// </summary>
        CleanlyShutdown = 0x40000000
    }
}
