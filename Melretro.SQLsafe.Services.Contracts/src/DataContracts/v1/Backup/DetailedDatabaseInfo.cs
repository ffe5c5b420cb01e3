/*
 * Adds to the base database identity the status, type, last full, differential and log backup
 * dates and statuses, policy count and space used.
 */
using System;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    [DataContract]
    public class DetailedDatabaseInfo : DbInfoBase
    {
        private double _spaceUsed;

        [DataMember]
        public int Status { get; set; }

        [DataMember]
        public int DatabaseType { get; set; }

        [DataMember]
        public DateTime? LastFullBackupDate { get; set; }

        [DataMember]
        public int LastFullBackupStatus { get; set; }

        [DataMember]
        public DateTime? LastDiffBackupDate { get; set; }

        [DataMember]
        public int LastDiffBackupStatus { get; set; }

        [DataMember]
        public DateTime? LastLogBackupDate { get; set; }

        [DataMember]
        public int LastLogBackupStatus { get; set; }

        [DataMember]
        public int NumberOfPolicies { get; set; }

        [DataMember]
        public double SpaceUsed
        {
            get { return _spaceUsed; }
            // Rounds to one decimal place with Math.Round's default midpoint-to-even rule, so
            // 12.36 becomes 12.4 and 2.25 becomes 2.2. Deserialization goes through this setter
            // too, so incoming values are rounded as well.
            set { _spaceUsed = Math.Round(value, 1);}
        }
    }

}
