/*
 * Extends DbInfoBase with one serialized string member named Value.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    [DataContract]
    public class DatabaseByAlerts : DbInfoBase
    {
        [DataMember]
        public string Value { get; set; }
    }
}
