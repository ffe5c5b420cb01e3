/*
 * Holds cloud storage settings: access and secret keys, region, bucket name, subfolder, a file
 * size and a storage class name.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings
{
    [DataContract]
    public class CloudApplicationSettings
    {
        [DataMember]
        public string AccessKey { get; set; }

        [DataMember]
        public string SecretKey { get; set; }

        [DataMember]
        public string Region { get; set; }

        [DataMember]
        public string BucketName { get; set; }

        [DataMember]
        public string SubFolder { get; set; }

        /// <summary>
        /// A plain integer; no unit or range is checked here.
        /// </summary>
        [DataMember]
        public int FileSize { get; set; }

        [DataMember]
        public string StorageClass { get; set; }
    }
}
