/*
 * Describes one virtual database: its id, status, instance and database names, an optional point
 * in time, its backup files and a description. The BackupFiles list holds BackupFile entries from
 * the same namespace.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.VirtualDatabase
{
    [DataContract]
    public class VirtualDatabase
    {
        [DataMember]
        public Int32 VirtualDBId { get; set; }
        [DataMember]
        public Int32 Status { get; set; }
        [DataMember]
        public String InstanceName { get; set; }
        [DataMember]        
        public String DatabaseName { get; set; }
        [DataMember]
        public DateTime? PointInTime { get; set; }
        [DataMember]
        public List<BackupFile> BackupFiles { get; set; }
        [DataMember]
        public String Description { get; set; }
    }
}
