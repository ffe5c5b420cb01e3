namespace Melretro.SQLsafe.Application.ManagementCommands
{
    /// <summary>
    /// Recovery state of a database to restore; anything but Normal blocks instant restore.
    /// </summary>
    public enum RestorableDatabaseRecoveryState
    {
        Normal
    }
}
