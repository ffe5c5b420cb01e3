/*
 * Describes a restore request: the backup source, the databases to restore, notification targets,
 * IO retry timings, thread count, target instance, source origin, restore type, TSM client
 * options, and virtual restore or virtual database settings. Two computed properties are not data
 * members, so they are not serialized. They turn the three retry numbers into the retry setting
 * objects used elsewhere.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Application.ManagementCommands;
using Melretro.SQLsafe.Application.ManagementConsole;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Restore;
using Melretro.SQLsafe.Shared.Service.Backup;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class RestRestoreModel
    {
        [DataMember]
        public BackupSourceInfo BackupsSource { get; set; }

		[DataMember]
		public string ImpersonationUserName { get; set; }

		[DataMember]
		public string ImpersonationPassword { get; set; }

		[DataMember]
        public IEnumerable<RestRestoreDatabase> ChoosedDatabases { get; set; }

        [DataMember]
        public IList<int> NotificationList { get; set; }

        [DataMember]
        public IList<string> Emails { get; set; }

        [DataMember]
        public uint RetryInterval { get; set; }

        [DataMember]
        public uint RetrySeconds { get; set; }

        [DataMember]
        public uint TotalRetrySeconds { get; set; }

        /// <summary>
        /// Reading this property has a side effect. When RetryInterval is zero, it is overwritten
        /// with the default interval before use, and that change stays on the model. The retry
        /// count is TotalRetrySeconds divided by RetryInterval after both are cast to int, so the
        /// division drops any remainder. For example, 100 total seconds at a 30 second interval
        /// gives 3 retries.
        /// </summary>
        public AzureRetrySettings RetrySettingsForAzureBlob
        {
            get
            {
	            if (RetryInterval == 0)
	            {
		            RetryInterval = IoErrorRetrySettings.DefaultOn.RetryInterval;

	            }
	            return new AzureRetrySettings(
		            (int)RetryInterval,
		            (int)TotalRetrySeconds / (int)RetryInterval);
            }
        }

        /// <summary>
        /// A new object is built on each read from the current retry values. If
        /// RetrySettingsForAzureBlob was read first, RetryInterval may already hold the default
        /// value instead of zero.
        /// </summary>
        public IoErrorRetrySettings IoRetrySettings => new IoErrorRetrySettings(RetryInterval, RetrySeconds, TotalRetrySeconds);

        [DataMember]
        public int ThreadCount { get; set; }

        [DataMember]
        public bool DisconnectUsers { get; set; }

        [DataMember]
        public bool VerifyOnly { get; set; }

        [DataMember]
        public int TargetInstanceId { get; set; }

        [DataMember]
        public RestoreSourceOrigin SourceOrigin { get; set; }

        [DataMember]	
        public RestoreType RestoreType { get; set; }

        [DataMember]
        public string TsmClientNodeName { get; set; }

        [DataMember]
        public string TsmClientOwnerPassword { get; set; }

        [DataMember]
        public string TsmClientConfigFile { get; set; }

        [DataMember]
        public bool TsmClientConfigFileOmit { get; set; }

	    [DataMember]
	    public string TsmClientServerAddress { get; set; }

	    [DataMember]
	    public string TsmClientServerPort { get; set; }

        [DataMember]
        public bool IsVirtualRestore { get; set; }

        [DataMember]
        public string TemporaryLocation { get; set; }

        [DataMember]
        public int VirtualTargetServerId { get; set; }

        [DataMember]
        public bool IsVdb { get; set; }

        /// <summary>
        /// Serialized under the name Description rather than under the property name.
        /// </summary>
        [DataMember(Name = "Description")]
        public string VdbDescription { get; set; }
    }
}
