using System;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    /// <summary>
    /// Filter for the list of policies. Normally the filter is applied to a parent object - instance or group
    /// </summary>
    [DataContract]
    public class PolicyFilter
    {
        /// <summary>
        /// Filter for policy statuses. Statuses are comma separated list of the values accepted by the PolicyStatus enum
        /// 
        /// Example: the following value will return policies in the down / disaster / stopped status, for all other statuses the policies will be filtered out
        ///  "down,disaster,stopped"
        /// </summary>
        [DataMember]
        public string LastStatuses { get; set; }

        /// <summary>
        /// Filter for policy types. Types are comma separated list of the values accepted by the RestPolicyType enum
        /// 
        /// Example: the following value will return policies various types (backup, retore and log shipping)
        ///  "backup,restore,logshipping"
        /// </summary>
        [DataMember]
        public string PolicyTypes { get; set; }

        /// <summary>
        /// Filter for policy names (comma separated list)
        /// 
        /// Example: the following value will return policies with name equals to Backup1 and also policies with name Backup2
        ///  "Backup1%,Backup2%"
        /// </summary>
        [DataMember]
        public string PolicyNames { get; set; }

        /// <summary>
        /// Filter for instances
        /// 
        /// Example: the following value will return policies covering instances with name equals to Instance1 and also policies covering 
        /// instances with name Instance2
        ///  "Instance1%,Instance2%"
        /// </summary>
        [DataMember]
        public string Instances { get; set; }
        
        /// <summary>
        /// Filter for databases
        /// 
        /// Example: the following value will return policies covering databases with name equals to DB1 and also policies covering 
        /// databses with name DB2
        ///  "DB1%,DB2%"
        /// </summary>
        [DataMember]
        public string Databases { get; set; }

        /// <summary>
        /// Filter for databases covered count from
        /// </summary>
        [DataMember]
        public int? DatabasesCoveredCountFrom { get; set; }

        /// <summary>
        /// Filter for databases covered count to
        /// </summary>
        [DataMember]
        public int? DatabasesCoveredCountTo { get; set; }

        /// <summary>
        /// Filter for instances covered count from
        /// </summary>
        [DataMember]
        public int? InstancesCoveredCountFrom { get; set; }
        
        /// <summary>
        /// Filter for instances covered count to
        /// </summary>
        [DataMember]
        public int? InstancesCoveredCountTo { get; set; }

        /// <summary>
        /// Filter for last operation date from
        /// </summary>
        [DataMember]
        public DateTime? LastOperationFrom { get; set; }

        /// <summary>
        /// Filter for last operation date to
        /// </summary>
        [DataMember]
        public DateTime? LastOperationTo { get; set; }

        /// <summary>
        /// Filter for last operation failure date from
        /// </summary>
        [DataMember]
        public DateTime?  LastOperationFailureFrom { get; set; }

        /// <summary>
        /// Filter for last operation failure date to
        /// </summary>
        [DataMember]
        public DateTime? LastOperationFailureTo { get; set; }
    }
}
