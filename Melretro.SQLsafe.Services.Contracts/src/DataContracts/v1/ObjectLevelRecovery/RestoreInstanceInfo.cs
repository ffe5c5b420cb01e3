/*
 * Names an instance and the operation guids to restore on it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.ObjectLevelRecovery
{
    [DataContract]
    public class RestoreInstanceInfo
    {
        [DataMember]
        public int InstanceId { get; set; }

        [DataMember]
        public List<System.Guid> OperationGuids { get; set; }
    }
}
