using System.Collections.Generic;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Instance
{
    /// <summary>
    /// Managed instance info
    /// </summary>
    [DataContract]
    public class ManagedInstance : Instance
    {
        /// <summary>
        /// Instance Status
        /// </summary>
        [DataMember]
        public int InstanceStatus { get; set; }
        
        /// <summary>
        /// Product version
        /// </summary>
        [DataMember]
        public string SQLServerVersion { get; set; }

        /// <summary>
        /// Status text provided at the moment of last contact between console and agent
        /// </summary>
        [DataMember]
        public string StatusText{ get; set; }

        /// <summary>
        /// Database count in this instance under SQLsafe management
        /// </summary>
        [DataMember]
        public int Databases{ get; set; }

        
        /// <summary>
        /// Policy count across all types: restore/backup/logshipping
        /// </summary>
        [DataMember]
        public int Policies{ get; set; }
        
        /// <summary>
        /// Failured operations count in the last week
        /// </summary>
        [DataMember]
        public int FailuredOperations{ get; set; }

        /// <summary>
        /// Policy names across all types: restore/backup/logshipping
        /// </summary>
        [DataMember]
        public IList<ShortPolicy> PolicyList{ get; set; }

        /// <summary>
        /// Flag - SQLsafe Agent can be updated on this instance
        /// </summary>
        [DataMember]
        public bool CanAgentUpdate { get; set; }

        /// <summary>
        /// Flag SQLsafe Agent can be installed on this instance
        /// </summary>
        [DataMember]
        public bool CanAgentInstall { get; set; }

        /// <summary>
        /// SQLsafe Agent version running on this instance
        /// </summary>
        [DataMember]
        public string BackupAgentCurrentVersion { get; set; }

        /// <summary>
        /// True indicates that the instance is local instance i.e. SQLsafe Console and SQLsafe Backup Agent are installed on the same box
        /// </summary>
        [DataMember]
        public bool IsLocal { get; set; }

        /// <summary>
        /// True indicates that the instance is licensed with permanent license
        /// </summary>
        [DataMember]
        public bool IsLicensed { get; set; }
    }

}
