using System.Runtime.Serialization;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards.Locations;
using Melretro.SQLsafe.Shared.Service.Backup;
using Melretro.SQLsafe.Shared.Enums;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards
{
    /// <summary>
    /// Options for one kind of backup (full, log or diff). The integer members are what cross the
    /// wire; the matching enum properties are filled from them.
    /// </summary>
    [DataContract]
    public class BackupOptions
    {
        /// <summary>
        /// Gets or sets the operation id.
        /// </summary>
        /// <value>The operation id.</value>
        [DataMember]
        public int OperationId { get; set; }


        /// <summary>
        /// Backing fields for the integer members; each setter also refreshes the enum view
        /// alongside it.
        /// </summary>
        int _backupType;
        int _compressionType;
        int _encryption;
        int _encryptionOptionType;

        /// <summary>
        /// Gets the type of the encryption.
        /// </summary>
        /// <value>The type of the encryption.</value>
        public EncryptionType EncryptionType { get; private set; }
        /// <summary>
        /// Gets the type of the encryption option.
        /// </summary>
        /// <value>The type of the encryption option.</value>
        public EncryptionOptionType EncryptionOptionType { get; private set; }
        /// <summary>
        /// Gets the compression level.
        /// </summary>
        /// <value>The compression level.</value>
        public CompressionLevel CompressionLevel { get; private set; }
        /// <summary>
        /// Gets the type of the backup enum.
        /// </summary>
        /// <value>The type of the backup enum.</value>
        public BackupType BackupTypeEnum { get; private set; }
       
      
        /// <summary>
        /// Gets or sets the type of the compression.
        /// </summary>
        /// <value>The type of the compression.</value>
        [DataMember]
        public int CompressionType
        {
            // The enum view has no DataMember, so it is rebuilt only when this setter runs. For
            // example, a value of 2 arriving on the wire sets CompressionLevel to
            // (CompressionLevel)2.
            get { return _compressionType; }
            set
            {
                _compressionType = value;
                // The cast never checks its range, so a number with no matching enum member is
                // stored as it is.
                CompressionLevel = (CompressionLevel) value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the encryption.
        /// </summary>
        /// <value>The type of the encryption.</value>
        [DataMember]
        public int Encryption
        {
            get { return _encryption; }
            set
            {
                _encryption = value;
                // EncryptionType is set only here. Deserialization calls this setter, so it stays
                // in step with the integer value.
                EncryptionType = (EncryptionType) value;
            }

        }

        /// <summary>
        /// Gets or sets the type of the encryption option.
        /// </summary>
        /// <value>The type of the encryption option.</value>
        [DataMember]
        public int EncryptionOption
        {
            get { return _encryptionOptionType; }
            set
            {
                _encryptionOptionType = value;
                // Same pattern as Encryption. Setting EncryptionOptionType directly is impossible
                // because its setter is private.
                EncryptionOptionType = (EncryptionOptionType) value;
            }
        }


        /// <summary>
        /// Gets or sets the name of the encryption option.
        /// </summary>
        /// <value>The name of the encryption option.</value>
        [DataMember]
        public string EncryptionOptionName { get; set; }
        /// <summary>
        /// Gets or sets the type of the backup.
        /// </summary>
        /// <value>The type of the backup.</value>
        [DataMember]
        public int BackupType
        {
            get
            {

                return _backupType;
            }
            set
            {
                _backupType = value;
                // BackupTypeEnum always mirrors the last integer assigned to BackupType, whether
                // that value was valid or not.
                BackupTypeEnum = (BackupType) value;
            }
        }
  
     
        /// <summary>
        /// Gets or sets the type of the thread.
        /// </summary>
        /// <value>The type of the thread.</value>
        [DataMember]
        public int ThreadCount { get; set; }

        /// <summary>
        /// Gets or sets the encryption password.
        /// </summary>
        /// <value>The encryption password.</value>
        [DataMember]
        public string EncryptionPassword { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [generate checksums].
        /// </summary>
        /// <value><c>true</c> if [generate checksums]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool GenerateChecksums { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [ignore checksum errors].
        /// </summary>
        /// <value><c>true</c> if [ignore checksum errors]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool IgnoreChecksumErrors { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [copy only backup].
        /// </summary>
        /// <value><c>true</c> if [copy only backup]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool CopyOnlyBackup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [verify backup].
        /// </summary>
        /// <value><c>true</c> if [verify backup]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool VerifyBackup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [read write file groups].
        /// </summary>
        /// <value><c>true</c> if [read write file groups]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool ReadWriteFileGroups { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [include database logins].
        /// </summary>
        /// <value><c>true</c> if [include database logins]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool IncludeDatabaseLogins { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [report t log].
        /// </summary>
        /// <value><c>true</c> if [report t log]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool ReportTLog { get; set; }
        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        [DataMember]
        public PolicyBackupLocation Location { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BackupOptions"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool Enabled { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [cross blade enabled].
        /// </summary>
        /// <value><c>true</c> if [cross blade enabled]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool CrossBladeEnabled { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [report t log success].
        /// </summary>
        /// <value><c>true</c> if [report t log success]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool ReportTLogSuccess { get; set; }
        /// <summary>
        /// Gets or sets the schedule.
        /// </summary>
        /// <value>The schedule.</value>
        [DataMember]
        public Schedule Schedule { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [truncate transaction log].
        /// </summary>
        /// <value><c>true</c> if [truncate transaction log]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool TruncateTransactionLog { get; set; }

        /// <summary>
        /// Can differ from the file type on the policy model and on each membership, since each
        /// carries its own value.
        /// </summary>
        [DataMember]
        public BackupFileType BackupFileType { get; set; }

    }
}
