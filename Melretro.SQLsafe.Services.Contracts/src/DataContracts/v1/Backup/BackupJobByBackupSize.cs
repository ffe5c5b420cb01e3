/*
 * Adds one serialized string member, Value, to the members inherited from DbInfoBase.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    [DataContract]
    public class BackupJobByBackupSize : DbInfoBase
    {
        [DataMember]
        public string Value { get; set; }
    }
}
