using System;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies
{
    /// <summary>
    /// Determine whether the policy is used
    /// </summary>
    [DataContract]
    public class PolicyUsageStatus
    {
        /// <summary>
        /// Gets or sets the backup policy unique GUID .
        /// </summary>
        [DataMember]
        public Guid BackupPolicyGuid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the  backup policy is Used.
        /// </summary>
        [DataMember]
        public bool IsUsed { get; set; }
    }
}
