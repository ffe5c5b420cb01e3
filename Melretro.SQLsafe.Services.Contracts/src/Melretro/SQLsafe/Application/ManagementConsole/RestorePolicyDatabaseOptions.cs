using System;

namespace Melretro.SQLsafe.Application.ManagementConsole
{
    /// <summary>
    /// Restore options of a restore policy, one bit each (RestoreTarget.RestoreOptions).
    /// </summary>
    [Flags]
    public enum RestorePolicyDatabaseOptions
    {
        RestoreDatabaseLogins = 1,
        IgnoreChecksumError = 2,
        PreserveReplication = 4,
        KeepChangeDataCapture = 8,
        ForceDisconnection = 16
    }
}
