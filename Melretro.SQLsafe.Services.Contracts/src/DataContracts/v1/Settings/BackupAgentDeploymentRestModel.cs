/*
 * Carries the account and password for deploying the backup agent, plus two options: whether to
 * use a local account and whether to upgrade automatically.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings
{
    [DataContract]
    public class BackupAgentDeploymentRestModel
    {
        [DataMember]
        public string DeployPassword { get; set; }

        [DataMember]
        public string DeployAccount { get; set; }

        [DataMember]
        public bool UseLocalAccount { get; set; }

        [DataMember]
        public bool AutomaticUpgrade { get; set; } 
    }
}
