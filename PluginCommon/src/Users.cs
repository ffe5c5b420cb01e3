using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace PluginCommon
{
    /// <summary>
    /// Collection of users for use in importing users from local server into central users
    /// </summary>
    [Serializable]
    [KnownType(typeof(User))]
    [KnownType(typeof(UserPermission))]
    [CollectionDataContract(Name = "Users", ItemName = "User", Namespace = Constants.ContractURI)]
    public class Users : List<User>
    {
        public Users() { }
        public Users(IEnumerable<User> users)
            : base(users) { }
    }

    /// <summary>
    /// Collection of user permissions
    /// </summary>
    [Serializable]
    [KnownType(typeof(UserPermission))]
    [CollectionDataContract(Name = "UserPermissions", ItemName = "UserPermission", Namespace = Constants.ContractURI)]
    public class UserPermissions : List<UserPermission>
    {
        public UserPermissions() { }
        public UserPermissions(IEnumerable<UserPermission> userpermissions)
            : base(userpermissions)
        {
        }

        /// <summary>
        /// Example: product Foo, instance Bar, role Admin gives "(Product(Instance) : Foo(Bar),
        /// RoleName: Admin) " with a trailing space per entry; a null InstanceName prints as Foo();
        /// an empty list returns an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            foreach (UserPermission up in this)
            {
                s.AppendFormat("(Product(Instance) : {0}({1}), RoleName: {2}) ", up.ProductName, up.InstanceName, up.RoleName);
            }
            return s.ToString();
        }
      }

    /// <summary>
    /// User and permissions as retrieved from Melretro web service
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI, Name="UserPermission")]
    public class UserPermission
    {
        public UserPermission() { }
        /// <summary>
        /// The user's ID
        /// </summary>
        [DataMember]
        public int Id { get; set; }
        /// <summary>
        /// Id has no Order, so it serializes before these ordered members, which follow in
        /// ascending Order.
        /// </summary>
        [DataMember(Order = 1)]
        public int RoleID { get; set; }
        [DataMember(Order = 2)]
        public string RoleName { get; set; }
        [DataMember(Order = 3)]
        public int ProductID { get; set; }
        [DataMember(Order = 4)]
        public string ProductName { get; set; }
        /// <summary>
        /// Instance name is null if the UserPermission is for a product-level permission
        /// </summary>
        [DataMember(Order = 5)]
        public string InstanceName { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class User
    {
        /// <summary>
        /// A unique identifier for a user, from TUsers.ID
        /// </summary>
        [DataMember(Order = 1)]
        public int Id { get; set; }

        /// <summary>
        /// Identifies the type of user ('U','D', or 'G')
        /// </summary>
        [DataMember(Order = 2)]
        public string UserType { get; set; }

        /// <summary>
        /// User's account name, of form DOMAIN\username
        /// </summary>
        [DataMember(Order = 3)]
        public string Account { get; set; }

        /// <summary>
        /// The user's Security ID (SID)
        /// </summary>
        [DataMember(Order = 4)]
        public string SID { get; set; }

        /// <summary>
        /// Is the user enabled for login
        /// </summary>
        [DataMember(Order = 5)]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// A list of user permissions associated with the user
        /// </summary>
        [DataMember(Order = 6, IsRequired = true)]
        public UserPermissions Permissions
        {
            get { return _userPermissions; }
            set { _userPermissions = value; }
        }
        /// <summary>
        /// The initializer runs only for objects built in code; DataContractSerializer skips
        /// constructors and initializers, so after deserialization Permissions holds whatever
        /// arrived, possibly null.
        /// </summary>
        private UserPermissions _userPermissions = new UserPermissions();

        [DataMember(Order = 7)]
        public string DisplayName { get; set; }

        /// <summary>
        /// Id, SID and DisplayName stay unset; Permissions starts empty.
        /// </summary>
        public User(string account, string userType, bool isEnabled)
        {
            this.Account = account;
            this.UserType = userType;
            this.IsEnabled = isEnabled;
        }

        public User() {
        }

        /// <summary>
        /// Case-insensitive match in the current culture against any permission, whatever its
        /// product or instance. A null or empty list gives false; a permission with a null RoleName
        /// throws NullReferenceException.
        /// </summary>
        public bool isRoleInPermissions(string role)
        {
            if (_userPermissions != null && _userPermissions.Count > 0)
            {
                var userPerm = _userPermissions.FirstOrDefault(up => up.RoleName.Equals(role, StringComparison.CurrentCultureIgnoreCase));
                if (userPerm != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Matches role and ProductID only, so an instance-level permission for the product also
        /// counts. product must be non-null.
        /// </summary>
        public bool isProductSpecificRoleInPermissions(Product product, string role)
        {
            if (_userPermissions != null && _userPermissions.Count > 0)
            {
                var userPerm = _userPermissions.FirstOrDefault(up => up.RoleName.Equals(role, StringComparison.CurrentCultureIgnoreCase)
                    && up.ProductID == product.Id);
                if (userPerm != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// These wrappers only choose the role constant; the check itself is
        /// isProductSpecificRoleInPermissions.
        /// </summary>
        public bool isAdminForProduct(Product product)
        {
            return isProductSpecificRoleInPermissions(product, PluginConstants.PRODUCT_ADMIN_ROLE);
        }

        public bool isReadWriteUserForProduct(Product product)
        {
            return isProductSpecificRoleInPermissions(product, PluginConstants.PRODUCT_RW_ROLE);
        }

        public bool isReadOnlyUserForProduct(Product product)
        {
            return isProductSpecificRoleInPermissions(product, PluginConstants.PRODUCT_READ_ROLE);
        }

        public bool isAdminForCWF(Product product)
        {
            return isProductSpecificRoleInPermissions(product, PluginConstants.CWF_ADMIN_ROLE);
        }

        public bool isGuestForCWF(Product product)
        {
            return isProductSpecificRoleInPermissions(product, PluginConstants.CWF_GUEST_ROLE);
        }

    }
}
