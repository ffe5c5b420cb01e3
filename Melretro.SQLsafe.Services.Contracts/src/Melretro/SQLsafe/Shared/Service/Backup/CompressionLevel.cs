namespace Melretro.SQLsafe.Shared.Service.Backup
{
    /// <summary>
    /// Sent as its number; the code names no member, and the numbers are the management service's.
    /// </summary>
    public enum CompressionLevel
    {
    }
}
