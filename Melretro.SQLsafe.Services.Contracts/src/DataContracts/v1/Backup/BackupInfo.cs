/*
 * Extends the shared action fields with the details of one backup: type, timing, encryption,
 * storage, striping, log sequence numbers and the database name. Only members marked as data
 * members cross the wire. The others, such as Password, Credentials and StartTime, stay local to
 * whichever process fills them. GetValidBackupVersion turns the free-form BackupVersion string
 * into a Version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Shared.Enums;
using Melretro.SQLsafe.Shared.Service.Backup;
using Melretro.SQLsafe.Shared.Service.Backup.IO;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    [DataContract]
    public class BackupInfo : ActionInfo
    {
        [DataMember]
        public int BackupType { get; set; }

        [DataMember]
        public DateTime? StartDatetime { get; set; }

        [DataMember]
        public string BackupVersion { get; set; }

        [DataMember]
        public int EncryptionType { get; set; }

        [DataMember]
        public int EncryptionOption { get; set; }

        [DataMember]
        public string EncryptionOptionName { get; set; }

        [DataMember]
        public int Storage { get; set; }

        [DataMember]
        public bool CrossbladeEnabled { get; set; }

        [DataMember]
        public string DatabaseName { get; set; }

        /// <summary>
        /// These properties carry no DataMember attribute, so the data contract serializer neither
        /// writes nor reads them. After a round trip they hold their default values.
        /// </summary>
        public bool Enabled { get; set; }
        public bool HasChecksum { get; set; }
        public string Password { get; set; }
        public IEnumerable<DictionaryEntry> ConfigOptionsOverride { get; set; }
        public int UtcOffset { get; set; }
        public NetworkCredential Credentials { get; set; }

        [DataMember]
        public List<string> StripedBackupFiles { get; set; }

        [DataMember]
        public bool IncludeLogins { get; set; }

        [DataMember]
        public bool ReportTLog { get; set; }
        [DataMember]
        public decimal FirstLsn { get; set; }
        [DataMember]
        public decimal LastLsn { get; set; }
        [DataMember]
        public string FirstLsnString { get; set; }
        [DataMember]
        public string LastLsnString { get; set; }
        [DataMember]
        public decimal CheckpointLsn { get; set; }
        [DataMember]
        public decimal DatabaseBackupLsn { get; set; }
        [DataMember]
        public Guid StripeSet { get; set; }
        [DataMember]
        public BackupArchiveHeader.BackupArchiveType StorageType { get; set; }
        [DataMember]
        public string SqlServerName { get; set; }
        [DataMember]
        public int StripeFileNumber { get; set; }
        [DataMember]
        public int NumberOfStripeChildren { get; set; }

        /// <summary>
        /// Returns 0.0 for a null or empty string, and also when neither parse succeeds. Dotted
        /// text such as "2.1.0" parses directly.
        /// </summary>
        public Version GetValidBackupVersion()
        {
            if (string.IsNullOrEmpty(BackupVersion))
            {
                return new Version();
            }

            Version validVersion;
            if (Version.TryParse(BackupVersion, out validVersion))
            {
                return validVersion;
            }

            // A bare number such as "5" fails Version.TryParse, which needs at least a major and a
            // minor part. It is then read as a byte and passed to BackupArchiveScribe.GetVersion.
            // Values above 255, such as "300", fall through to 0.0.
            byte v;
            if (byte.TryParse(BackupVersion, out v))
            {
                return BackupArchiveScribe.GetVersion(v);
            }

            return new Version();
        }

        public DateTime StartTime { get; set; }

        [DataMember]
        public BackupFileType BackupFileType { get; set; }
    }
}
