/*
 * Records an instance by id and name, whether it is currently licensed, and whether it has never
 * been licensed.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Licensing
{
    [DataContract]
    public class LicensedInstance
    {
        [DataMember]
        public int InstanceId { get; set; }

        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public bool Licensed { get; set; }

        [DataMember]
        public bool NeverLicensed { get; set; }
    }
}
