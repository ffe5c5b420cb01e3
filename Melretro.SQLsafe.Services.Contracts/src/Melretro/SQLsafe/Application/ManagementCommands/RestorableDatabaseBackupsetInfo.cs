/*
 * Plain settable property bag describing one restorable backup set of a database, with no logic of
 * its own.
 */
using System;
using System.Collections.Generic;
using Melretro.SQLsafe.Shared.Service.Backup;

namespace Melretro.SQLsafe.Application.ManagementCommands
{
    /// <summary>
    /// One backup set that a database can be restored from (RestorableDatabaseBackupsetsResponse).
    /// </summary>
    public class RestorableDatabaseBackupsetInfo
    {
        public int ActionId { get; set; }

        public string DatabaseName { get; set; }

        public Guid BackupSetGuid { get; set; }

        public int BackupSetIndex { get; set; }

        public string BackupSetName { get; set; }

        public BackupType BackupType { get; set; }

        public DateTime StartTime { get; set; }

        public EncryptionType EncryptionType { get; set; }

        public EncryptionOptionType EncryptionOptionType { get; set; }

        public string EncryptionOptionName { get; set; }

        /// <summary>
        /// Stays null until assigned, since nothing initializes it.
        /// </summary>
        public IEnumerable<string> Filenames { get; set; }
    }
}
