using System;

namespace Melretro.SQLsafe.Application.ManagementCommands
{
    /// <summary>
    /// Reasons why instant restore cannot be used, one bit each (RestRestoreDatabase.GetInstantRestoreFeatureStatus).
    /// </summary>
    [Flags]
    public enum InstantRestoreFeatureStatus
    {
        None = 0,
        OneOfDatabasesInTroubledState = 1,
        CrossBladeNotConfigured = 2,
        BackupOnTsm = 4,
        BackupVersionAtLeastSq212IsRequired = 8
    }
}
