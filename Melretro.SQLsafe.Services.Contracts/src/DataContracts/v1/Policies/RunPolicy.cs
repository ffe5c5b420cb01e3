/*
 * Request to run a policy, giving its id, policy type, backup type and operation type, exchanged
 * as public data-member fields rather than properties.
 */
using System.Runtime.Serialization;
using Melretro.SQLsafe.Shared.Application.Policy;
using Melretro.SQLsafe.Shared.Service.Backup;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies
{
    [DataContract]
    public class RunPolicy
    {
        [DataMember]
        public int policyId;
        [DataMember]
        public PolicyType policyType;
        [DataMember]
        public BackupType backupType;
        [DataMember]
        public PolicyOperationType logPolicyType;
    }
}
