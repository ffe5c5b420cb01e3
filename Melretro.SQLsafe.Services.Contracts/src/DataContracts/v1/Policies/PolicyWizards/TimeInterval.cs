/*
 * A count paired with a DeleteArchiveTimeframe unit, used for restore delays and for removing old
 * Tivoli files.
 */
using System.Runtime.Serialization;
using Melretro.SQLsafe.Shared.Service.Backup;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards
{
    [DataContract]
    public class TimeInterval
    {
        [DataMember]
        public int Value { get; set; }

        [DataMember]
        public DeleteArchiveTimeframe Timeframe { get; set; }
    }
}
