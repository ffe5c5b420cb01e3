/*
 * A serializable user name, password and SecurityModel, used for each account that a policy task's
 * user response supplies.
 */
using System.Runtime.Serialization;
using Melretro.SQLsafe.Shared.Service.Backup;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards.Tasks
{
    [DataContract]
    public class UserAccount
    {
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public SecurityModel SecurityModel { get; set; }
    }
}
