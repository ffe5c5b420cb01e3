using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// A user's role on a product.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class Permission
    {
        [DataMember(Order = 1)]
        public int UserID { get; set; }
        [DataMember(Order = 2)]
        public int ProductID { get; set; }
        [DataMember(Order = 3)]
        public int RoleID { get; set; }
    }

    /// <summary>
    /// A permission with the reports the user gets access to.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class PermissionWithReports : Permission
    {
        [DataMember(Order = 1)]
        public Reports Reports { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class Role
    {
        [DataMember(Order = 1)]
        public int RoleID { get; set; }
        [DataMember(Order = 2)]
        public string RoleName { get; set; }
        [DataMember(Order = 3)]
        public int ProductID { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "Roles", ItemName = "Role", Namespace = Constants.ContractURI)]
    public class Roles : List<Role>
    {
        public Roles() { }
        public Roles(IEnumerable<Role> roles)
            : base(roles) { }
    }

    /// <summary>
    /// One security setting a product sends for itself: an account and its role on the product.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class Configuration
    {
        [DataMember(Order = 1)]
        public string Account { get; set; }
        [DataMember(Order = 2)]
        public string RoleName { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "Configurations", ItemName = "Configuration", Namespace = Constants.ContractURI)]
    public class Configurations : List<Configuration>
    {
        public Configurations() { }
        public Configurations(IEnumerable<Configuration> configurations)
            : base(configurations) { }
    }

    /// <summary>
    /// Where a product instance's own service is and the account to call it with.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class ConnectionCredentials
    {
        [DataMember(Order = 1)]
        public string Location { get; set; }
        [DataMember(Order = 2)]
        public string ConnectionUser { get; set; }
        [DataMember(Order = 3)]
        public string ConnectionPassword { get; set; }
    }
}
