/*
 * Counts for a summary of today's status: policies in a good or bad state, and operations that
 * succeeded or failed.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class ServerStatusToday
    {
        [DataMember]
        public int PoliciesNotOk { get; set; }

        [DataMember]
        public int PoliciesOk { get; set; }

        [DataMember]
        public int OperationsSuccessfull { get; set; }

        [DataMember]
        public int OperationsFailed { get; set; }
    }
}
