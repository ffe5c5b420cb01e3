/*
 * Carries optional backup agent settings: server ids, the management server, status reporting,
 * priority, load and VDI transfer tuning, timeouts and a default database file location. The
 * nullable fields let a value be absent. HasDebugProperties and DebugProperties are set
 * independently, and nothing here keeps them consistent.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class BackupAgentProperties
    {
        [DataMember]
        public int[] ServerIds { get; set; }

        [DataMember]
        public string ManagementServer { get; set; }

        [DataMember]
        public bool? SendStatus { get; set; }

        [DataMember]
        public int? SendStatusInterval { get; set; }

        [DataMember]
        public short? Priority { get; set; }

        [DataMember]
        public int? MaxLoad { get; set; }

        [DataMember]
        public int? VdiTransferLimit { get; set; }

        [DataMember]
        public int? VdiBuffers { get; set; }

        [DataMember]
        public int? VdiBlockSize { get; set; }

        [DataMember]
        public int? SqlTimeout { get; set; }

        [DataMember]
        public int? VdiTimeout { get; set; }

        [DataMember]
        public bool? HasDebugProperties { get; set; }

        [DataMember]
        public BackupAgentDebugProperties DebugProperties { get; set; }

        [DataMember]
        public string DefaultDatabaseFileLocation { get; set; }
    }
}
