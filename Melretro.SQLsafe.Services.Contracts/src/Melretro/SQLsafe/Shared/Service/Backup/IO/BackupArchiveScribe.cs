using System;

namespace Melretro.SQLsafe.Shared.Service.Backup.IO
{
    /// <summary>
    /// Reads backup archive details.
    /// </summary>
    public static class BackupArchiveScribe
    {
        /// <summary>
        /// Turns a one-byte archive version code into a version: the hundreds give the major part
        /// and the rest the minor part, so 212 is 2.12 (the "Sq212" of
        /// InstantRestoreFeatureStatus.BackupVersionAtLeastSq212IsRequired) and 7 is 0.7.
        /// </summary>
        public static Version GetVersion(byte code)
        {
            return new Version(code / 100, code % 100);
        }
    }
}
