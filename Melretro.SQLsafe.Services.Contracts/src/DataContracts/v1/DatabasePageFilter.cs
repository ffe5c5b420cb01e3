/*
 * Holds the criteria for filtering a page of databases. Multi-value criteria such as statuses,
 * instance, database and policy names are carried as single strings whose format is decided by
 * whoever reads them. Dates, policy counts and space used come as From and To pairs of nullable
 * values, so either bound may be absent.
 */
using System;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class DatabasePageFilter
    {
        [DataMember]
        public string Statuses { get; set; }

        [DataMember]
        public string InstanceNames { get; set; }

        [DataMember]
        public string DatabaseNames { get; set; }

        [DataMember]
        public string DatabaseType { get; set; }

        [DataMember]
        public DateTime? LastFullBackupFrom { get; set; }

        [DataMember]
        public DateTime? LastFullBackupTo { get; set; }

        [DataMember]
        public string LastFullBackupStatus { get; set; }

        [DataMember]
        public DateTime? LastDiffBackupFrom { get; set; }

        [DataMember]
        public DateTime? LastDiffBackupTo { get; set; }

        [DataMember]
        public string LastDiffBackupStatus { get; set; }

        [DataMember]
        public DateTime? LastLogBackupFrom { get; set; }

        [DataMember]
        public DateTime? LastLogBackupTo { get; set; }

        [DataMember]
        public string LastLogBackupStatus { get; set; }

        [DataMember]
        public int? NumberOfPoliciesFrom { get; set; }

        [DataMember]
        public int? NumberOfPoliciesTo { get; set; }

        [DataMember]
        public double? SpaceUsedFrom { get; set; }

        [DataMember]
        public double? SpaceUsedTo { get; set; }

        [DataMember]
        public string PolicyNames { get; set; }
    }
}
