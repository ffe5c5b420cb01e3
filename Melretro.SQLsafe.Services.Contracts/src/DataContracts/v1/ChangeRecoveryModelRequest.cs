/*
 * Asks for the recovery model of one database on a named instance to be set to the given value.
 */
using Melretro.SQLsafe.Common.Helpers;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class ChangeRecoveryModelRequest
    {
        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public string DatabaseName { get; set; }

        [DataMember]
        public RecoveryModel RecoveryModel { get; set; }
    }
}
