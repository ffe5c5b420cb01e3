/*
 * Bundles source origin, instance, file locations, credentials, TCP endpoint details and optional
 * cloud or Azure Blob settings into one serialized object. Nothing here ties the members together
 * or checks them against each other.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Application.ManagementConsole;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    [DataContract]
    public class BackupSourceInfo
    {
        [DataMember]
        public RestoreSourceOrigin SourceOrigin { get; set; }
        [DataMember]
        public bool IsOLR { get; set; }
        [DataMember]
        public int InstanceId { get; set; }
        [DataMember]
        public string FileSystemUser { get; set; }
        [DataMember]
        public string FileSystemPassword { get; set; }
        [DataMember]
        public IEnumerable<BackupLocation> Files { get; set; }
        [DataMember]
        public string DatabaseIds { get; set; }
        /// <summary>
        /// Nullable, so leaving it unset stays distinct from any real date.
        /// </summary>
        [DataMember]
        public DateTime? From { get; set; }
        [DataMember]
        public string ConfigFile { get; set; }
        [DataMember]
        public string TcpServerAddress { get; set; }
        /// <summary>
        /// Non-nullable int, so an unset port is sent as 0.
        /// </summary>
        [DataMember]
        public int TcpPort { get; set; }
        [DataMember]
        public string ClientOwnerPassword { get; set; }
        [DataMember]
        public string ClientNode { get; set; }
        /// <summary>
        /// Both nested settings objects stay null unless a caller sets them.
        /// </summary>
        [DataMember]
        public CloudApplicationSettings CloudConfig { get; set; }
        [DataMember]
        public AzureBlobApplicationSettings AzureConfig { get; set; }
    }
}
