using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Instance
{
    /// <summary>
    /// A model for installation of SQLsafe Agent or refuse of SQLsafe Agent installation
    /// </summary>
    [DataContract]
    public class AgentInstallationInfo : InstallationInfo
    {
        /// <summary>
        /// Flag - include install log to the response or no. 
        /// It's better to avoid including install log because log format has been changed several times and not a stable now.
        /// And structured error codes returned in a response.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool? IncludeInstallLog { get; set; }
    }
}
