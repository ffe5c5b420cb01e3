/*
 * Answers a request for restorable backup sets with an error message and a list of ordered backup
 * descriptions. The in-process list of RestorableDatabaseBackupsetInfo is not a data member.
 * Instead, Backups converts that list on every read, copying each set's fields into an
 * OrderedBackupInfo, casting its enums to int and turning its file names into ActionFile entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Application.ManagementCommands;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    [DataContract]
    public class RestorableDatabaseBackupsetsResponse
    {
        /// <summary>
        /// A getter-only data member. Every read, serialization included, builds a new list from
        /// the current RestorableDatabaseBackupset.
        /// </summary>
        [DataMember]
        public IEnumerable<OrderedBackupInfo> Backups
        {
            get { return ToRestBackupInfo(); }
        }

        public List<RestorableDatabaseBackupsetInfo> RestorableDatabaseBackupset { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        private IEnumerable<OrderedBackupInfo> ToRestBackupInfo()
        {
            // Gives an empty list when RestorableDatabaseBackupset is null. Index is the zero-based position in
            // the source list, e.g. the third set gets 2.
            if (RestorableDatabaseBackupset == null)
            {
                return new List<OrderedBackupInfo>();
            }
            return RestorableDatabaseBackupset.Select((b, i) =>
                new OrderedBackupInfo
                {
                    DatabaseName = b.DatabaseName,
                    BackupSetGuid = b.BackupSetGuid,
                    BackupSetIndex = b.BackupSetIndex,
                    BackupSetName = b.BackupSetName,
                    BackupType = (int) b.BackupType,
                    StartDatetime = b.StartTime,
                    EncryptionType = (int) b.EncryptionType,
                    EncryptionOption = (int) b.EncryptionOptionType,
                    EncryptionOptionName = b.EncryptionOptionName,
                    Files = GetActionFiles(b),
                    Index = i
                }).ToList();
        }

        /// <summary>
        /// Returns null rather than an empty list when a set has no file names. Each file otherwise
        /// gets the set's ActionId, so three names give three ActionFile entries sharing one id.
        /// </summary>
        private static List<ActionFile> GetActionFiles(RestorableDatabaseBackupsetInfo backupSet)
        {
            if (backupSet.Filenames == null)
            {
                return null;
            }
            return backupSet.Filenames.Select(f => new ActionFile {ActionId = backupSet.ActionId, FileName = f}).ToList();
        }
    }
}
