namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Restore
{
    /// <summary>
    /// Kind of restore asked for by RestRestoreModel. Sent as its number; the code names no member, and the numbers are the management service's.
    /// </summary>
    public enum RestoreType
    {
    }
}
