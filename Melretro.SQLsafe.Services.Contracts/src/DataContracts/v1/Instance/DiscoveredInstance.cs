using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Instance
{
    /// <summary>
    /// Instance that can be added to SQLsafe management
    /// </summary>
    [DataContract]
    public class DiscoveredInstance : Instance
    {
        /// <summary>
        /// SQL Server security login (sa for example)
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Password for SQL Server security login
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// In addition to managing SQL Server instances, SQLsafe can place the instances into a communication mode that allows the metadata view of SQL Server databases.
        /// When a SQL Server instance is in this mode, it is considered to be online, although it does not currently have an active SQLsafe backup agent installation. 
        /// This feature allows SQLsafe to obtain all the SQL Server database information that it needs to obtain recovery path information for a potential restore operation, as well as provide information about all the databases that are currently online. 
        /// When the instance is considered online in this capacity, but it does not have an active SQLsafe backup agent installation, it is considered to be in passive mode. 
        /// 
        /// 0 - active, 2 - passive
        /// </summary>
        [DataMember]
        public int SecurityModel { get; set; }

        /// <summary>
        /// Windows login name that is used to gather metadata information from Windows Management Instrumentation (WMI) for a passive management model instance
        /// should be set only for passive management model instance
        /// </summary>
        [DataMember]
        public string WmiUser { get; set; }

        /// <summary>
        /// Password for Windows login name that is used to gather metadata information from Windows Management Instrumentation (WMI) for a passive management model instance
        /// should be set only for passive management model instance
        /// </summary>
        [DataMember]
        public string WmiPassword { get; set; }
    }
}
