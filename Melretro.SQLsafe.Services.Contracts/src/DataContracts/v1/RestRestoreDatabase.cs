using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Application.ManagementCommands;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup;
using Melretro.SQLsafe.Shared;
using Melretro.SQLsafe.Shared.Encryption;
using Melretro.SQLsafe.Shared.Service.Backup;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    /// <summary>
    /// This request restores one database from chosen backups. It can carry per-unit encryption
    /// passwords and instant restore options.
    /// </summary>
    [DataContract]
    public class RestRestoreDatabase
    {
        /// <summary>
        /// An ordered dictionary containing info about backup to restore from for each restorable unit
        /// Key is a unit guid, value - backup id to restore from
        /// </summary>
        [DataMember]
        public Dictionary<Guid, int> ChoosedBackups { get; set; }
        
        /// <summary>
        /// A dictionary containing encrypted passwords coresponding to encrypted backups 
        /// Used to decrypt backups while restoring
        /// Key is a guid of unit, value is encrypted password( Usually a GUID without dashses) used to encrypt the backup of the database
        /// 
        /// </summary>
        [DataMember]
        public Dictionary<Guid, string> EncryptionPasswordsEncrypted { get; set; }

        /// <summary>
        /// A dictionary containing encryption passwords corresponding to encrypted backups - restore service json property
        /// Used to decrypt backups while restoring
        /// Key is a guid of unit, value is password( Usually a GUID without dashses) used to encrypt the backup of the database
        /// 
        /// </summary>
        [DataMember(Name = "EncryptionPasswords")]
        public Dictionary<Guid, string> EncryptionPasswordsPlainText { get; set; }

        /// <summary>
        /// This property is not a DataMember, so it is never serialized. It bridges the encrypted
        /// dictionary and the plain-text one.
        /// </summary>
        public Dictionary<Guid, string> EncryptionPasswords
        {
            get
            {
                // When no encrypted map is present, the plain-text map supplied as the
                // "EncryptionPasswords" JSON member is used. It may also be null.
                if (EncryptionPasswordsEncrypted == null)
                {
                    return EncryptionPasswordsPlainText;
                }
                // When an encrypted map is present it takes precedence, and each value is
                // decrypted into a new dictionary. Editing the returned dictionary does not change
                // the stored data.
                return
                    EncryptionPasswordsEncrypted.ToDictionary(k => k.Key, v => EncryptionHelper.QuickDecrypt(v.Value));
            }
            set
            {
                // Assigning null is ignored, so the existing encrypted map is kept rather than
                // cleared.
                if (value != null)
                {
                    // The setter stores only encrypted copies and never touches
                    // EncryptionPasswordsPlainText. After this assignment, the getter returns
                    // these passwords instead of any plain-text ones.
                    EncryptionPasswordsEncrypted = value.ToDictionary(k => k.Key, v => EncryptionHelper.QuickEncrypt(v.Value));
                }
            }
        }

        /// <summary>
        /// Restoreable unit guid, restore filename
        /// </summary>
        [DataMember]
        public Dictionary<string, string> RestoreAsFiles{ get; set; }
        
        [DataMember]
        public bool InstantRestoreEnabled { get; set; }
        
        [DataMember]
        public RestorableDatabaseRecoveryState RecoveryState{ get; set; }
        
        [DataMember]
        public string UndoFile { get; set; }

        /// <summary>
        /// A flag if the restore has to be performed to point in time in the past
        /// </summary>
        [DataMember]
        public bool UsePointInTime { get; set; }
        
        /// <summary>
        /// A point in the time from which the databse has to be restored 
        /// </summary>
        [DataMember]
        public DateTime PointInTime { get; set; }

        [DataMember]
        public bool RestoreReplace { get; set; }

        [DataMember]
        public bool ContinueAfterError { get; set; }

        [DataMember]
        public bool KeepReplication { get; set; }

        [DataMember]
        public bool IncludeLogins { get; set; }

        [DataMember]
        public bool ReportTLog { get; set; }

        /// <summary>
        /// Backups is not a DataMember, so it must be filled on the server before
        /// GetInstantRestoreFeatureStatus runs, because the loop enumerates it without a null
        /// check.
        /// </summary>
        public List<BackupInfo> Backups { get; set; }
        
        /// <summary>
        /// In restore as we have only one selected database. So this value with cantain database name for restore
        /// </summary>
        [DataMember]
        public string RestoreAsName { get; set; }
        
        [DataMember]
        public string Name { get; set; }
        
        [DataMember]
        public bool KeepCdc { get; set; }

        [DataMember]
        public bool Isvirtualdatabase { get; set; }
        
        /// <summary>
        /// This method ORs together every reason instant restore cannot be used. None means no
        /// blocker was found. For example, a troubled database plus one enabled backup on TSM gives
        /// OneOfDatabasesInTroubledState and BackupOnTsm.
        /// </summary>
        public InstantRestoreFeatureStatus GetInstantRestoreFeatureStatus()
        {
            var result = InstantRestoreFeatureStatus.None;
            if (RecoveryState != RestorableDatabaseRecoveryState.Normal)
            {
                result |= InstantRestoreFeatureStatus.OneOfDatabasesInTroubledState;
            }

            // Only enabled backups are checked, so a disabled backup on TSM adds no flag.
            foreach (var backup in Backups)
            {
                if (backup.Enabled)
                {
                    if (!backup.CrossbladeEnabled)
                    {
                        result |= InstantRestoreFeatureStatus.CrossBladeNotConfigured;
                    }

                    if (backup.Storage == (int) StorageDevice.SqlsafeStorageTsm)
                    {
                        result |= InstantRestoreFeatureStatus.BackupOnTsm;
                    }
                    // BackupVersion is checked for null first, so GetValidBackupVersion is not
                    // reached when it is missing. A missing version counts as unsupported.
                    if (backup.BackupVersion == null || !SQLsafeVersion.IsFeatureSupported(ProductFeature.InstantRestore, backup.GetValidBackupVersion()))
                    {
                        result |= InstantRestoreFeatureStatus.BackupVersionAtLeastSq212IsRequired;
                    }
                }
            }
            return result;
        }
    }

}
