using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// With no Order, members serialize alphabetically by their lower-case names: groupId, then
    /// userPermission.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI, Name = "GroupPermissions")]
    public class GroupPermissions
    {
        [DataMember]
        public int groupId { get; set; }

        /// <summary>
        /// User's group permission
        /// </summary>
        [DataMember]
        public UserPermission userPermission { get; set; }
    }

    /// <summary>
    /// Collection of user's groups
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI, Name = "UserGroups")]
    public class UserGroups
    {
        /// <summary>
        /// A unique identifier for a user, from TUsers.ID
        /// </summary>
        [DataMember(Order = 1)]
        public int UserId { get; set; }

        /// <summary>
        /// User's account name, of form DOMAIN\username
        /// </summary>
        [DataMember(Order = 2)]
        public string UserName { get; set; }

        /// <summary>
        /// List of user's groups
        /// </summary>
        [DataMember(Order = 3)]
        public List<Group> Groups { get; set; }
    }

    /// <summary>
    /// The contract Name is UserUniqueKeys, so each Group, including items of UserGroups.Groups,
    /// travels under that element name.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI, Name = "UserUniqueKeys")]
    public class Group
    {
        /// <summary>
        /// DataContractSerializer needs no parameterless constructor; deserialized groups skip this
        /// one.
        /// </summary>
        public Group(int groupId, string groupName)
        {
            this.GroupId = groupId;
            this.GroupName = groupName;
        }

        /// <summary>
        /// The group's ID
        /// </summary>
        [DataMember(Order = 1)]
        public int GroupId { get; set; }

        /// <summary>
        /// Account name of the group, of form DOMAIN\group
        /// </summary>
        [DataMember(Order = 2)]
        public string GroupName { get; set; }
    }
}
