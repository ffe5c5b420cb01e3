using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    /// <summary>
    /// Brief information about SQLsafe environment
    /// Use this object to render "Environment Overview" block
    /// </summary>
    [DataContract]
    public class EnvironmentOverview
    {

        /// <summary>
        /// Managed instance count
        /// </summary>
        [DataMember]
        public int InstanceCount{ get; set; }
        
        /// <summary>
        /// Count of managed instances with status 'Running'
        /// </summary>
        [DataMember]
        public int InstanceUpCount{ get; set; }
        
        /// <summary>
        /// Count of managed instances with status not equal 'Running'
        /// </summary>
        [DataMember]
        public int InstanceDownCount{ get; set; }
        
        /// <summary>
        /// Count of managed instances with status 'Critical'
        /// </summary>
        [DataMember]
        public int CriticalInstanceCount{ get; set; }
       
        /// <summary>
        /// Count of managed instances with status 'Warning'
        /// </summary>
        [DataMember]
        public int WarningInstanceCount{ get; set; }
        
        /// <summary>
        /// Count of managed instances obtaining status 'Not contacted'
        /// </summary>
        [DataMember]
        public int NotContactedInstanceCount{ get; set; }

        /// <summary>
        /// Count of managed instances with status 'Not contacted' but having status 'Running' on SQLsafe Agent
        /// </summary>
        [DataMember]
        public int NotContactedBackupAgentCount { get; set; }

        /// <summary>
        /// Database count under SQLsafe management
        /// </summary>
        [DataMember]
        public int DatabaseCount{ get; set; }
        
        /// <summary>
        /// Count of managed database obtaining status 'Failed'
        /// </summary>
        [DataMember]
        public int DatabaseCountWithFailedBackup{ get; set; }
        
        /// <summary>
        /// Count of managed database that haven't been restored within 7 days
        /// </summary>
        [DataMember]
        public int DatabaseCountWithFailedRestore{ get; set; }
        
        /// <summary>
        /// Count of policies across all types: restore/backup/logshipping
        /// </summary>
        [DataMember]
        public int PolicyCount{ get; set; }
        
        /// <summary>
        /// Count of restore policies that haven't been successfully run within 7 days
        /// </summary>
        [DataMember]
        public int RestorePolicyCount{ get; set; }

        /// <summary>
        /// Count of log shipping policies that haven't been successfully run within 1 day
        /// </summary>
        [DataMember]
        public int LogShippingPolicyCount{ get; set; }
    }
}
