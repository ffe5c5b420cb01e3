/*
 * Bundles general application settings as serialized values with no defaults or checks, so a new
 * instance has false flags, zero numbers and DebugFlag at its zero value.
 */
using Melretro.SQLsafe.Shared;
using System;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings
{
    [DataContract]
    public class BasicApplicationSettings
    {
        [DataMember]
        public bool AutoRefreshStatus { get; set; }
        [DataMember]
        public Int32 AutoRefreshStatusInterval { get; set; }
        /// <summary>
        /// Decimal keeps the per-gigabyte amount exact in base ten, unlike double.
        /// </summary>
        [DataMember]
        public Decimal TcoPerGigabyte { get; set; }
        [DataMember]
        public bool EnableDebugging { get; set; }
        [DataMember]
        public bool DisableIcmpPing { get; set; }
        [DataMember]
        public DebugFlag DebugFlag { get; set; }
        [DataMember]
        public Int32 LogFileNumber { get; set; }
        [DataMember]
        public Decimal LogFileSizeLimit { get; set; }
    }
}
