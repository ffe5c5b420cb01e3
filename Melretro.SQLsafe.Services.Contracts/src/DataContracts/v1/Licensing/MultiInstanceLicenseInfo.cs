/*
 * Links one license id and server instance to a license key and its token details.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Licensing
{
    [DataContract]
    public class MultiInstanceLicenseInfo
    {
        [DataMember]
        public int LicenseId { get; set; }

        [DataMember]
        public string ServerInstance { get; set; }

        [DataMember]
        public string LicenseKey { get; set; }

        [DataMember]
        public LicenseToken Token { get; set; }
    }
}
