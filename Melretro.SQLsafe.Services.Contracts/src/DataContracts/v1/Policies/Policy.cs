/*
 * Summarises one policy for a client: its guid and numeric id, enabled flag, last status, type and
 * name, the number of databases and instances it covers, the times of its last operation and last
 * failure, and whether its job exists.
 */
using System;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies
{
    [DataContract]
    public class Policy
    {
        [DataMember]
        public Guid PolicyGuid { get; set; }

        [DataMember]
        public int PolicyId { get; set; }

        [DataMember]
        public bool Enabled { get; set; }

        [DataMember]
        public int LastStatus { get; set; }

        [DataMember]
        public int PolicyType { get; set; }

        [DataMember]
        public string PolicyName { get; set; }

        [DataMember]
        public int DatabasesCovered { get; set; }

        [DataMember]
        public int InstancesCovered { get; set; }

        /// <summary>
        /// These times are nullable, so a missing time is sent as null rather than as a default
        /// date.
        /// </summary>
        [DataMember]
        public DateTime? LastOperation { get; set; }

        [DataMember]
        public DateTime? LastOperationFailure { get; set; }

        [DataMember]
        public bool JobExist { get; set; }
    }
}
