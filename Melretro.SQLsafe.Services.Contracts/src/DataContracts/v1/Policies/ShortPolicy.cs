using System;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies
{
    /// <summary>
    /// Brief information about restore/backup/log shipping policy
    /// </summary>
    [DataContract]
    public class ShortPolicy
    {
        /// <summary>
        /// Id of the instance where the policy is located
        /// </summary>
        [DataMember]
        public int InstanceId{ get; set;}

        /// <summary>
        /// Policy primary key (guid)
        /// </summary>
        [DataMember]
        public Guid PolicyGuid { get; set; }

        /// <summary>
        /// Name of the policy
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Policy type - backup (1), restore (2) or log shipping (4)
        /// </summary>
        [DataMember]
        public int Type { get; set; }
    }
}
