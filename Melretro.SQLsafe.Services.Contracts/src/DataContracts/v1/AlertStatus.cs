/*
 * Describes one alert as a flat serialized record of numeric ids and codes, names, two timestamps
 * and a free-form string dictionary. Codes such as BackupType, Severity and AlertType are plain
 * ints, so nothing here checks them against any set of values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class AlertStatus
    {
        [DataMember]
        public int AlertId { get; set; }
        [DataMember]
        public int ServerId { get; set; }
        [DataMember]
        public int InstanceId { get; set; }
        [DataMember]
        public int DatabaseId { get; set; }
        [DataMember]
        public int ActionId { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public int BackupType { get; set; }   
        [DataMember]
        public int StatusType { get; set; }
        [DataMember]
        public int Severity { get; set; }
        /// <summary>
        /// Non-nullable, so an unset time reads as DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime UtcStart { get; set; }
        [DataMember]
        public DateTime UtcLastUpdate { get; set; }
        [DataMember]
        public int CurrentStatus { get; set; }
        [DataMember]
        public int StatisticId { get; set; }
        [DataMember]
        public int PolicyType { get; set; }
        [DataMember]
        public string ServerName { get; set; }
        [DataMember]
        public string InstanceName { get; set; }
        [DataMember]
        public string DatabaseName { get; set; }
        [DataMember]
        public int AlertType { get; set; }
        /// <summary>
        /// Null unless set; keys must be unique and non-null, since Dictionary rejects null keys
        /// and Add throws on a repeated key.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> AdditionalInfo { get; set; }
    }
}
