/*
 * Serializable answers a user gives for a policy task: whether to overwrite an existing job,
 * upgrade the agent and retry on SQL errors, plus separate SQL, Windows and file-access accounts.
 */
using System.Runtime.Serialization;
using Melretro.SQLsafe.Shared.Service.Backup;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards.Tasks
{
    [DataContract]
    public class UserResponseModel
    {
       [DataMember]
        public bool OverwriteJobIfExist { get; set; }

        [DataMember]
        public bool UpgradeAgent { get; set; }

        [DataMember]
        public bool RetryOnSqlError { get; set; }

        [DataMember]
        public UserAccount SqlUserAccount { get; set; }

        [DataMember]
        public UserAccount WindowsAccount { get; set; }

        [DataMember]
        public UserAccount FileAccessAccount { get; set; }
    }
}
