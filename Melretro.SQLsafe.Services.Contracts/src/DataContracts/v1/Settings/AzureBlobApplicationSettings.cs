/*
 * Holds six string settings for an Azure Blob location as one serialized object; none has a
 * default or validation, so each stays null until set and is sent as given.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings
{
    [DataContract]
    public class AzureBlobApplicationSettings
    {
        [DataMember]
        public string ContainerName { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string StorageAccount { get; set; }

        [DataMember]
        public string AccessKey { get; set; }

        [DataMember]
        public string SectorType { get; set; }

        [DataMember]
        public string SubFolder { get; set; }
    }
}
