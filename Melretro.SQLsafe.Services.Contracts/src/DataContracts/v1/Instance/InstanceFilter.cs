using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Instance
{
    /// <summary>
    /// Filter for the list of instances
    /// </summary>
    [DataContract]
    public class InstanceFilter
    {
        /// <summary>
        /// Filter for instance id
        /// </summary>
        [DataMember]
        public int InstanceId { get; set; }

        /// <summary>
        /// Filter for instance states
        /// 
        /// Example: the following value will return instances running and those avoiding statistic report sending   
        ///  "2,7"
        /// </summary>
        [DataMember]
        public string InstanceStatuses { get; set; }

        /// <summary>
        /// Filter for instance names (comma separated list)
        /// 
        /// Example: the following value will return instance with name Instance1, and also instances with name Instance2, Instance3
        ///  "Instance1%,Instance2%,Instance3%"
        /// </summary>
        [DataMember]
        public string InstanceNames { get; set; }

        /// <summary>
        /// Filter for SQL Server versions (comma separated list)
        /// Example: the following value will return instances with SQL Server 2000, 2005 and 2008
        ///  "8,9,10"
        /// </summary>
        [DataMember]
        public string SQLServerVersions { get; set; }

        /// <summary>
        /// Filter for text in instance status (text is a comma separated list of text)
        /// 
        /// Example: the following value will return instances having status text contains "database cannot be opened" or "configuration failed"
        ///  "database cannot be opened,configuration failed"
        /// </summary>
        [DataMember]
        public string StatusText { get; set; }

        /// <summary>
        /// Filter for policy names (comma separated list)
        /// 
        /// Example: the following value will return instances that have backup and restore policies with name equals to "backup policy 1" and also instances
        /// that have policies with name "backup policy 2"
        ///  "backup policy 1, backup policy 2"
        /// </summary>
        [DataMember]
        public string PolicyNames { get; set; }

        /// <summary>
        /// Filter for failured operations count range. 
        /// Use -1 for skipping
        /// </summary>
        [DataMember]
        public int FailuredOperationsFrom { get; set; }

        /// <summary>
        /// Filter for failured operations count range. 
        /// Use -1 for skipping
        /// </summary>
        [DataMember]
        public int FailuredOperationsTo { get; set; }

        /// <summary>
        /// Filter for database count range
        /// Use -1 for skipping
        /// </summary>
        [DataMember]
        public int DatabasesFrom { get; set; }

        /// <summary>
        /// Filter for database count range
        /// Use -1 for skipping
        /// </summary>
        [DataMember]
        public int DatabasesTo { get; set; }

        /// <summary>
        /// Filter for policies count range
        /// Use -1 for skipping
        /// </summary>
        [DataMember]
        public int PoliciesFrom { get; set; }

        /// <summary>
        /// Filter for policies count range
        /// Use -1 for skipping
        /// </summary>
        [DataMember]
        public int PoliciesTo { get; set; }
    }
}
