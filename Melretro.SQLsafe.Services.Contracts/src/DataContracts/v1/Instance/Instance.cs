using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Instance
{
    /// <summary>
    /// Brief information about instance
    /// </summary>
    [DataContract]
    public class Instance
    {
        /// <summary>
        /// Id of the instance
        /// </summary>
        [DataMember]
        public int InstanceId { get; set; }

        /// <summary>
        /// Instance name
        /// </summary>
        [DataMember]
        public string InstanceName { get; set; }

        /// <summary>
        /// ServerId of the host where the SQL Server instance is running
        /// </summary>
        [DataMember]
        public int ServerId { get; set; }

        /// <summary>
        /// Server name of the host where the SQL Server instance is running
        /// </summary>
        [DataMember]
        public string ServerName { get; set; }
    }

}
