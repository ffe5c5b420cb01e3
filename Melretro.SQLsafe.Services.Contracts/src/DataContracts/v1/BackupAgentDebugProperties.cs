/*
 * Carries optional diagnostic switches and log file limits for the backup agent. Every field is
 * nullable, so an absent value stays distinct from false or zero.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class BackupAgentDebugProperties
    {
        [DataMember]
        public bool? MoreDetailedMessages { get; set; }

        [DataMember]
        public bool? BackupServiceEngine { get; set; }

        [DataMember]
        public bool? BackupServiceIO { get; set; }

        [DataMember]
        public bool? MapGeneration { get; set; }

        [DataMember]
        public bool? FilterServiceEngine { get; set; }

        [DataMember]
        public bool? FilterServiceDriver { get; set; }

        [DataMember]
        public int? LogFileRecycleLimit { get; set; }

        [DataMember]
        public decimal? LogFileSizeLimit { get; set; }
    }
}
