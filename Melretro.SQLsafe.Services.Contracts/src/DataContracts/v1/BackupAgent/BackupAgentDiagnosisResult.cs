/*
 * Reports, for one instance and server, the license state and whether the backup agent is
 * installed, whether it can be upgraded, and which version it runs.
 */
using Melretro.SQLsafe.Services.Contracts.Enums;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.BackupAgent
{
    [DataContract]
    public class BackupAgentDiagnosisResult
    {
        [DataMember]
        public int IntanseId { get; set; }

        [DataMember]
        public LicenseState LicenseState { get; set; }

        [DataMember]
        public bool IsUpgradable { get; set; }

        [DataMember]
        public bool IsInstalled { get; set; }

        [DataMember]
        public string CurrentVersion { get; set; }

        [DataMember]
        public int ServerId { get; set; }
    }
}
