using Melretro.SQLsafe.Shared.Application.Policy;
using Melretro.SQLsafe.Shared.Service.Adapters.Policy;
using System;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies
{
    /// <summary>
    /// To Hold Policy Id and type
    /// </summary>
    [DataContract]
    public class EditPolicy
    {
        /// <summary>
        /// These are public fields rather than properties, so DataMember uses the field names in
        /// lowercase on the wire. Renaming them breaks existing clients.
        /// </summary>
        [DataMember]
        /// <summary>
        /// Gets or sets the policy Id
        /// </summary>
        public int policyId;
        [DataMember]
        /// <summary>
        /// Gets or sets the Policy Type
        /// </summary>
        public PolicyType policyType;
        [DataMember]
        /// <summary>
        /// Gets or sets status
        /// </summary>
        public bool isEnabled;
    }
}
