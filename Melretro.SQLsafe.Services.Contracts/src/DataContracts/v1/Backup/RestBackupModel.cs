using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Application.ManagementConsole.BackupWizardModel;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings;
using Melretro.SQLsafe.Shared.Enums;
using Melretro.SQLsafe.Shared.Service.Backup;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    /// <summary>
    /// Backup model for the REST api.
    /// Contains the backup data needed for the agent to start a backup job.
    /// </summary>
    [DataContract]
    public class RestBackupModel
    {
        /// <summary>
        /// Each backing int holds the raw wire value, and its setter also fills a typed enum
        /// property. The serializer can then round-trip the int while server code reads the enum.
        /// </summary>
        private int _databaseSelectionType;
        private int _backupType;
        private int _locationType;
        private int _compressionType;
        private int _encryption;
        private int _encryptionOption;

        /// <summary>
        /// Impersonation user name
        /// </summary>
        [DataMember]
        public string ImpersonationUserName { get; set; }

        /// <summary>
        /// Impersonation password
        /// </summary>
        [DataMember]
        public string ImpersonationPassword { get; set; }

        /// <summary>
        /// Enable backup retry flag
        /// </summary>
        [DataMember]
        public bool EnableRetry { get; set; }

        /// <summary>
        /// ID of the target instance
        /// </summary>
        [DataMember]
        public int InstanceId { get; set; }

        /// <summary>
        /// Flag if database backup should fail if there was a mirroring error
        /// </summary>
        [DataMember]
        public bool FailOnMirrorError { get; set; }

        /// <summary>
        /// Backup thread count
        /// </summary>
        [DataMember]
        public int ThreadCount { get; set; }

        /// <summary>
        /// Backup options - flag: truncate transaction log after backup
        /// </summary>
        [DataMember]
        public bool TruncateTransactionLog { get; set; }

        /// <summary>
        /// Database selection type
        /// </summary>
        [DataMember]
        public int DatabaseSelectionType
        {
            // The getter returns the stored int unchanged, so a value outside the enum's range
            // still serializes back exactly as it was received.
            get { return _databaseSelectionType; }
            set
            {
                _databaseSelectionType = value;
                // A cast from int to an enum never throws, so an undefined number lands here
                // unchecked. The enum was never validated, and consumers must range-check it
                // themselves.
                DatabaseSelectionMode = (DatabaseSelectionMode) _databaseSelectionType;
            }
        }

        /// <summary>
        /// Selected databases names for the backup job. 
        /// Required only when DatabaseSelectionType = 0 (Backup selected databases)
        /// </summary>
        [DataMember]
        public IList<FullDatabaseInfo> SelectedDatabases { get; set; }

        /// <summary>
        /// Backup type - Full, Transaction Log, Differential.
        /// </summary>
        [DataMember]
        public int BackupType
        {
            // A request that omits BackupType never runs this setter, so BackupTypeEnum keeps its
            // default, which is the enum member equal to zero.
            get { return _backupType; }
            set
            {
                _backupType = value;
                // Only the member named by the int is cast, so BackupTypeEnum changes whenever
                // BackupType is assigned and at no other time. Its setter is private, so this
                // setter is the only place it changes.
                BackupTypeEnum = (BackupType) value;
            }
        }

        /// <summary>
        /// Backup options - flag: take copy-only backup
        /// </summary>
        [DataMember]
        public bool CopyOnlyBackup { get; set; }

        /// <summary>
        /// Backup verification flag - if true then backup will be verified
        /// </summary>
        [DataMember]
        public bool VerifyBackup { get; set; }

        /// <summary>
        /// Backup plan name
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Backup plan description
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Backup destination media - File, TSM or Cloud.
        /// </summary>
        [DataMember]
        public int LocationType
        {
            // This getter returns the int exactly as it was written by the caller or the
            // serializer.
            get { return _locationType; }
            set
            {
                _locationType = value;
                // BackupDestinationType follows LocationType in the same way, and any int passes
                // through the cast, including values with no named member.
                BackupDestinationType = (BackupDestinationType) value;
            }
        }

        /// <summary>
        /// Backup file destinations. Each destination - full backup file path for file destination or config file path for TSM/Cloud
        /// </summary>
        [DataMember]
        public IList<string> BackupDestinations { get; set; }

        /// <summary>
        /// Backup options - flag: overwrite backup file. Do not use
        /// </summary>
        [DataMember]
        public bool Overwrite { get; set; }

        /// <summary>
        /// Enables mirroring of backup files. Do not use
        /// </summary>
        [DataMember]
        public bool Mirror { get; set; }

        /// <summary>
        /// Backup file mirroring destination path. Do not use
        /// </summary>
        [DataMember]
        public string MirrorDestination1 { get; set; }

        /// <summary>
        /// Backup file second mirroring destination path. Do not use
        /// </summary>
        [DataMember]
        public string MirrorDestination2 { get; set; }

        /// <summary>
        /// Config file path for TSM destination media
        /// </summary>
        [DataMember]
        public string TsmConfigurationFilename { get; set; }

        /// <summary>
        /// TSM management class. Do not use
        /// </summary>
        [DataMember]
        public string TsmManagementClass { get; set; }

        /// <summary>
        /// TSM Client Owner name. Do not use
        /// </summary>
        [DataMember]
        public string TsmClientOwnerName { get; set; }

        /// <summary>
        /// TSM Client Owner password. Do not use
        /// </summary>
        [DataMember]
        public string TsmClientOwnerPassword { get; set; }

        /// <summary>
        /// TSM TCP server address. Do not use
        /// </summary>
        [DataMember]
        public string TsmTcpServerAddress { get; set; }

        /// <summary>
        /// TSM TCP server port. Do not use
        /// </summary>
        [DataMember]
        public string TsmTcpPort { get; set; }

        /// <summary>
        /// TSM retry interval in seconds
        /// </summary>
        [DataMember]
        public int RetryInterval { get; set; }

        /// <summary>
        /// Fixed wait time between retries in seconds
        /// </summary>
        [DataMember]
        public int RetrySeconds { get; set; }

        /// <summary>
        /// Total time to retry sending backup data to TSM server (in seconds)
        /// </summary>
        [DataMember]
        public int TotalRetrySeconds { get; set; }

        /// <summary>
        /// Backup compression type, part of the backup options
        /// </summary>
        [DataMember]
        public int CompressionType
        {
            // The getter returns the caller's raw compression value.
            get { return _compressionType; }
            set
            {
                _compressionType = value;
                // CompressionLevel is set only through this cast, so it matches CompressionType
                // only after the setter has run.
                CompressionLevel = (CompressionLevel) value;
            }
        }

        /// <summary>
        /// Backup encryption type, part of the backup options.
        /// </summary>
        [DataMember]
        public int Encryption
        {
            // This getter returns the raw encryption value received on the wire.
            get { return _encryption; }
            set
            {
                _encryption = value;
                // EncryptionType mirrors Encryption. Code that chooses a key or certificate by
                // EncryptionOptionName should check this enum.
                EncryptionType = (EncryptionType) value;
            }
        }

        /// <summary>
        /// Name of the encryption key or certificate that will be used to encrypt/decrypt backup when Encryption = AES(12) || C2(13) || SmartKeyVault(14)
        /// </summary>
        [DataMember]
        public string EncryptionOptionName { get; set; }

        /// <summary>
        /// Encryption option type - Generate novel encryption key (0) or use previously generated encryption key (1)
        /// </summary>
        [DataMember]
        public int EncryptionOption
        {
            // The getter returns the raw encryption option value.
            get { return _encryptionOption; }
            set
            {
                _encryptionOption = value;
                // EncryptionOptionType mirrors EncryptionOption and is not checked against
                // Encryption. A nonzero option with no encryption set is accepted here.
                EncryptionOptionType = (EncryptionOptionType) value;
            }
        }

        /// <summary>
        /// If Encryption Option (Type) = Use previously generated encryption key(1) then this property contains password to be used to located encryption key file
        /// </summary>
        [DataMember]
        public string EncryptionPassword { get; set; }

        /// <summary>
        /// Backup threads count. Do not use
        /// </summary>
        [DataMember]
        public int EncruptionThreadCount { get; set; }

        /// <summary>
        /// Backup options - flag: Generate maps
        /// </summary>
        [DataMember]
        public bool GenerateMaps { get; set; }

        /// <summary>
        /// Backup options - flag: Include database logins
        /// </summary>
        [DataMember]
        public bool IncludeDatabaseLogins { get; set; }

        /// <summary>
        /// Backup options - flag: Report T-Log
        /// </summary>
        [DataMember]
        public bool ReportTLog { get; set; }

        /// <summary>
        /// Backup options - flag: Generate checksums
        /// </summary>
        [DataMember]
        public bool GenerateChecksums { get; set; }

        /// <summary>
        /// Backup options - flag: Ignore chacksums errors. Do not use
        /// </summary>
        [DataMember]
        public bool IgnoreChecksumErrors { get; set; }

        /// <summary>
        /// Backup options - flag: Read Write File groups
        /// </summary>
        [DataMember]
        public bool ReadWriteFileGroups { get; set; }

        /// <summary>
        /// Backup job health status notification list. Check SQLsafeNotificationHealthStatus enum for details.
        /// </summary>
        [DataMember]
        public IList<int> NotificationList { get; set; }

        /// <summary>
        /// Recipients of the backup job health status notifications
        /// </summary>
        [DataMember]
        public IList<string> Emails { get; set; }

        /// <summary>
        /// File format for the backup file
        /// </summary>
        [DataMember]
        public BackupFileType BackupFileType { get; set; }

        /// <summary>
        /// Default ctor
        /// </summary>
        public RestBackupModel()
        {
            // The constructor starts every collection empty so code can add to them or enumerate
            // them without a null check. It does not run during data contract deserialization, so
            // a list missing from the request can still be null.
            NotificationList = new List<int>();
            Emails = new List<string>();
            BackupDestinations = new List<string>();
            SelectedDatabases = new List<FullDatabaseInfo>();
        }

        /// <summary>
        /// Backup type enum
        /// </summary>
        public BackupType BackupTypeEnum { get; private set; }

        /// <summary>
        /// Backup destination media enum
        /// </summary>
        public BackupDestinationType BackupDestinationType { get; private set; }

        /// <summary>
        /// Backup compression type enum
        /// </summary>
        public CompressionLevel CompressionLevel { get; private set; }

        /// <summary>
        /// Backup encryption type enum
        /// </summary>
        public EncryptionType EncryptionType { get; private set; }

        /// <summary>
        /// Backup encryption option type enum
        /// </summary>
        public EncryptionOptionType EncryptionOptionType { get; private set; }

        /// <summary>
        /// Database selection type enum
        /// </summary>
        public DatabaseSelectionMode DatabaseSelectionMode { get; private set; }

        /// <summary>
        /// Db Name in case database selection type is 0 (Backup selected)..section defines only one database!
        /// In case of selection type != 0 it defines group database belongs to (e.g. 'System Databases')
        /// when type is 1 (System Databases)
        /// can be null for selection mode default and user databases
        /// </summary>
        [DataMember]
        public string HightLevel { get; set; }

        /// <summary>
        /// when highLevel != null meaningfull in case selection mode == 0 (Backup selected) - lists database names selected to backup
        /// </summary>
        [DataMember]
        public string LowLevel { get; set; }

        /// <summary>
        /// List of high level categories  database falls in
        /// selection type != 0 && highlevel = null
        /// </summary>
        [DataMember]
        public List<string> LowLevels { get; set; }

        /// <summary>
        /// This holds cloud storage settings for the job and is serialized with the rest of the
        /// request.
        /// </summary>
        [DataMember]
        public CloudApplicationSettings CloudConfig { get; set; }

        /// <summary>
        /// This holds Azure Blob storage settings, passed through like CloudConfig.
        /// </summary>
        [DataMember]
        public AzureBlobApplicationSettings AzureConfig { get; set; }
    }
}
