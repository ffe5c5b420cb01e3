/*
 * Carries one operation action for a service response: its id, progress, status, target instance
 * and database, sizes and ratio, timing and options. The size and ratio setters round a value as
 * it is assigned, so the stored value is never more precise than that rounding. OperationGuid and
 * InstanceId have no DataMember attribute, so they are left out of serialization.
 */
using System;
using Melretro.SQLsafe.Shared.Enums;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class OperationAction
    {
        /// <summary>
        /// Backing fields for the rounded properties; they only ever hold values that have already
        /// passed through Math.Round.
        /// </summary>
        private double _compressed;
        private double _uncompressed;
        private double _ratio;


        [DataMember]
        public int ActionId { get; set; }

        [DataMember]
        public double ProgressValue { get; set; }

        [DataMember]
        public int Status { get; set; }

        [DataMember]
        public string Instance { get; set; }

        [DataMember]
        public string Database { get; set; }

        [DataMember]
        public int Operation { get; set; }

        [DataMember]
        public int BackupType { get; set; }

        [DataMember]
        public string Policy { get; set; }

        [DataMember]
        public double Compressed
        {
            get { return _compressed; }
            // Rounds to one decimal place using Math.Round's default of rounding half to even, so
            // 2.25 becomes 2.2 and 2.75 becomes 2.8.
            set { _compressed = Math.Round(value, 1); }
        }

        [DataMember]
        public double Uncompressed
        {
            get { return _uncompressed; }
            set { _uncompressed = Math.Round(value, 1); }
        }

        [DataMember]
        public double Ratio
        {
            get { return _ratio; }
            // Ratio keeps two decimal places, so 3.14159 becomes 3.14.
            set { _ratio = Math.Round(value, 2); }
        }

        [DataMember]
        public double? DatabaseSize { get; set; }

        [DataMember]
        public int? Compression { get; set; }

        [DataMember]
        public int? Encryption { get; set; }

        [DataMember]
        public double Duration { get; set; }

        [DataMember]
        public DateTime? StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public int? Threads { get; set; }

        /// <summary>
        /// These two are not data members, so a deserialized copy has them at their default values.
        /// </summary>
        public Guid OperationGuid { get; set; }
        public int InstanceId { get; set; }
    }
}
