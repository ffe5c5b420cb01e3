/*
 * Extends DbInfoBase with one serialized double member named Value.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    [DataContract]
    public class DatabaseBySize : DbInfoBase
    {
        [DataMember]
        public double Value { get; set; }
    }
}
