/*
 * Carries users from one store to another for migration. Each MigrateUser copies the identifying
 * fields of a User along with one role name, and MigrateUsers is the list sent as MigrateUser
 * items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PluginCommon.Helpers;

namespace PluginCommon
{
    [Serializable]
    [KnownType(typeof(MigrateUser))]
    [CollectionDataContract(Name = "MigrateUsers", ItemName = "MigrateUser", Namespace = Constants.ContractURI)]
    public class MigrateUsers : List<MigrateUser>
    {
        public MigrateUsers() { }
        public MigrateUsers(IEnumerable<MigrateUser> users)
            : base(users) { }
    }

    [Serializable]
    [DataContract(Namespace = Constants.ContractURI, Name = "MigrateUser")]
    public class MigrateUser
    {
        [DataMember]
        public int SourceID { get; set; }
        [DataMember]
        public string Account { get; set; }       
        [DataMember]
        public string RoleName { get; set; }        
        [DataMember]
        public string UserType { get; set; }
        [DataMember]
        public string SID { get; set; }
        [DataMember]
        public string DisplayName { get; set; }

        public MigrateUser(User user) {
            this.SourceID = user.Id;
            this.Account = user.Account;
            // Takes only the first permission's role. A user with no permissions becomes
            // ProductGuest, and a null Permissions list throws here.
            this.RoleName = (user.Permissions.Count > 0) ? user.Permissions[0].RoleName : "ProductGuest";
            this.UserType = user.UserType;
            this.SID = user.SID;
            this.DisplayName = user.DisplayName;
        }
    }
}
