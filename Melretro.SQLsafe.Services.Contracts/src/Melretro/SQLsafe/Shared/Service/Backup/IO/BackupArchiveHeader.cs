namespace Melretro.SQLsafe.Shared.Service.Backup.IO
{
    /// <summary>
    /// Header of a backup archive; the snapshot only uses the kind of archive (BackupInfo.StorageType).
    /// </summary>
    public class BackupArchiveHeader
    {
        /// <summary>
        /// Sent as its number; the code names no member, and the numbers are the management service's.
        /// </summary>
        public enum BackupArchiveType
        {
        }
    }
}
