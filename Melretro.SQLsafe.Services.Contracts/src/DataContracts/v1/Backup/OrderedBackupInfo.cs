/*
 * A backup description with an extra Index that records its position in a list.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    [DataContract]
    public class OrderedBackupInfo : BackupInfo
    {
        [DataMember]
        public int Index { get; set; }
    }
}
