/*
 * Summarizes centralized licensing: the available license count, whether licensing exists, its
 * keys, the auto-licensing flag, the licensed instances, the repository instance and the license
 * tokens.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Licensing
{
    [DataContract]
    public class CentralizedLicenseInfo
    {
        [DataMember]
        public int AvailableLicenses { get; set; }

        [DataMember]
        public bool Exists { get; set; }

        [DataMember]
        public List<string> LicenseKey { get; set; }

        [DataMember]
        public bool AutoLicenseBackupOperations { get; set; }

        [DataMember]
        public List<LicensedInstance> Instances { get; set; }

        [DataMember]
        public string RepositoryInstance { get; set; }

        [DataMember]
        public List<LicenseToken> Tokens { get; set; }
    }
}
