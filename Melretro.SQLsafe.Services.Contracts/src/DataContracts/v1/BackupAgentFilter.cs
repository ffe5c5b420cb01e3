/*
 * Holds filter criteria: strings for status, server, version, priority and management-server
 * selections, plus nullable ints for send status and paired From/To bounds on send interval, VDI
 * settings and max load. Every nullable int starts at -1 rather than null, while every string
 * starts null.
 */
using System;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class BackupAgentFilter
    {
        /// <summary>
        /// These -1 values exist only on objects built with new; a serializer that skips
        /// constructors, as DataContractSerializer does, leaves any member missing from the input
        /// null instead of -1.
        /// </summary>
        public BackupAgentFilter()
        {
            SendStatus = -1;
            SendIntervalFrom = -1;
            SendIntervalTo = -1;
            VdiTransLimitFrom = -1;
            VdiBuffersFrom = -1;
            VdiBlockSizeTo = -1;
            VdiTimeoutFrom = -1;
            VdiTransLimitTo = -1;
            VdiBuffersTo = -1;
            VdiBlockSizeFrom = -1;
            VdiTimeoutTo = -1;
            MaxLoadFrom = -1;
            MaxLoadTo = -1;
        }

        [DataMember]
        public string Status { get; set; }
        [DataMember]
        public string ServerIds { get; set; }
        [DataMember]
        public string ServerNames { get; set; }
        /// <summary>
        /// Unlike BackupAgentInfo.SqLsafeProductType, this is a string, and nothing here converts
        /// it.
        /// </summary>
        [DataMember]
        public string SqLSafeProductType { get; set; }
        [DataMember]
        public string Versions { get; set; }
        [DataMember]
        public string Priorities { get; set; }
        [DataMember]
        public Int32? SendStatus { get; set; }
        [DataMember]
        public string ManagementServers { get; set; }
        [DataMember]
        public Int32? SendIntervalFrom { get; set; }
        [DataMember]
        public Int32? SendIntervalTo { get; set; }
        [DataMember]
        public Int32? VdiTransLimitFrom { get; set; }
        [DataMember]
        public Int32? VdiBuffersFrom { get; set; }
        [DataMember]
        public Int32? VdiBlockSizeFrom { get; set; }
        [DataMember]
        public Int32? VdiTimeoutFrom { get; set; }
        [DataMember]
        public Int32? VdiTransLimitTo { get; set; }
        [DataMember]
        public Int32? VdiBuffersTo { get; set; }
        [DataMember]
        public Int32? VdiBlockSizeTo { get; set; }
        [DataMember]
        public Int32? VdiTimeoutTo { get; set; }
        [DataMember]
        public Int32? MaxLoadFrom { get; set; }
        [DataMember]
        public Int32? MaxLoadTo { get; set; }
    }
}
