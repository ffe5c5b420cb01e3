using System;

namespace Melretro.SQLsafe.Shared
{
    /// <summary>
    /// Tells which product features a backup written by a given SQL safe version supports.
    /// </summary>
    public static class SQLsafeVersion
    {
        /// <summary>
        /// Oldest backup version that instant restore accepts. The snapshot names it only through
        /// InstantRestoreFeatureStatus.BackupVersionAtLeastSq212IsRequired ("Sq212"), read here as
        /// version 2.12, the same reading BackupArchiveScribe gives the version code 212.
        /// </summary>
        private static readonly Version InstantRestoreMinimumVersion = new Version(2, 12);

        public static bool IsFeatureSupported(ProductFeature feature, Version backupVersion)
        {
            if (backupVersion == null)
            {
                return false;
            }

            switch (feature)
            {
                case ProductFeature.InstantRestore:
                    return backupVersion >= InstantRestoreMinimumVersion;
                default:
                    return false;
            }
        }
    }
}
