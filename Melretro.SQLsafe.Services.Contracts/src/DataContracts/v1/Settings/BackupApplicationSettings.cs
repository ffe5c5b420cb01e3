/*
 * Holds application-wide backup defaults. These cover cross-blade use, IO error retry timings,
 * flags for including logins and overwriting, compression level and encryption type, agent
 * threads, the TSM configuration file, location and filename template, a retry switch, high and
 * low level strings, and impersonation credentials.
 */
using System.Runtime.Serialization;
using Melretro.SQLsafe.Shared.Service.Backup;


namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings
{
    [DataContract]
    public class BackupApplicationSettings
    {
        [DataMember]
        public bool BackupUseCrossBlade { get; set; }

        /// <summary>
        /// The retry values are unsigned, so negative values cannot be sent. They follow the same
        /// interval, seconds and total-seconds shape as the retry values in RestRestoreModel.
        /// </summary>
        [DataMember]
        public uint BackupIoErrorRetryInterval { get; set; }

        [DataMember]
        public uint BackupIoErrorRetrySeconds { get; set; }

        [DataMember]
        public uint BackupIoErrorTotalRetrySeconds { get; set; }

        [DataMember]
        public bool BackupIncludeLogins { get; set; }

        [DataMember]
        public bool BackupOverwrite { get; set; }

        [DataMember]
        public CompressionLevel BackupCompressionLevel { get; set; }

        [DataMember]
        public int BackupAgentThreads { get; set; }

        [DataMember]
        public string BackupTsmConfigurationFile { get; set; }

        [DataMember]
        public EncryptionType BackupEncryptionType { get; set; }

        [DataMember]
        public string BackupLocation { get; set; }

        [DataMember]
        public string BackupFilenameTemplate { get; set; }

        [DataMember]
        public bool EnableRetry { get; set; }

        [DataMember]
        public string HightLevel { get; set; }

        [DataMember]
        public string LowLevel { get; set; }

		[DataMember]
		public string ImpersonationUserName { get; set; }

		[DataMember]
		public string ImpersonationPassword { get; set; }
	}
}
