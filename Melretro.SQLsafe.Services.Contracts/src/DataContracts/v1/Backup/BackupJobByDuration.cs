/*
 * Extends DbInfoBase with a single serialized string member named Value.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    [DataContract]
    public class BackupJobByDuration : DbInfoBase
    {
        [DataMember]
        public string Value { get; set; }
    }
}
