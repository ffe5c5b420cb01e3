/*
 * Describes an edit to a user. The edit names the account and carries its enabled flag, display
 * name and a list of per-product permissions. Each EditPermission pairs a product ID with a role
 * ID and a Reports value, and EditPermissions is the list sent as EditPermission items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class EditUser
    {
        [DataMember(Order = 1)]
        public string Account { get; set; }

        /// <summary>
        /// Each entry covers one product, so a user with roles in two products is sent with two
        /// EditPermission items.
        /// </summary>
        [DataMember(Order = 2)]
        public EditPermissions Roles { get; set; }

        [DataMember(Order = 3)]
        public bool IsEnabled { get; set; }

        [DataMember(Order = 4)]
        public string DisplayName { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "EditPermissions", ItemName = "EditPermission", Namespace = Constants.ContractURI)]
    public class EditPermissions : List<EditPermission>
    {
        public EditPermissions() { }

        public EditPermissions(IEnumerable<EditPermission> editpermissions)
            : base(editpermissions) { }
    }

    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class EditPermission
    {
        /// <summary>
        /// The product's ID, from TProducts.ID
        /// </summary>
        [DataMember(Order = 1)]
        public int ProductID { get; set; }

        /// <summary>
        /// The RoleType (ID) for the user's permission  
        /// </summary>
        [DataMember(Order = 2)]
        public int RoleID { get; set; }

        [DataMember(Order = 3)]
        public Reports Reports { get; set; }
    }
}
