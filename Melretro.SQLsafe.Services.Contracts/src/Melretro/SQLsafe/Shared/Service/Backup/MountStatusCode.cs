namespace Melretro.SQLsafe.Shared.Service.Backup
{
    /// <summary>
    /// Status of a virtual database mount (MountOperationConfig.MountStatusCode), sent to clients as its
    /// number. The code names no member, and the numbers are the management service's.
    /// </summary>
    public enum MountStatusCode
    {
    }
}
