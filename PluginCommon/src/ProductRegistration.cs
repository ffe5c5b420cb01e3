/*
 * Contracts for a product's registration life cycle. CreateProduct registers a product,
 * UpgradeProduct carries a new version and UpdateProduct changes selected settings. AddProduct
 * describes a product's own services, and LocalProduct describes one that was found but not
 * registered. NotifyProduct is the body that tells a product which dashboard it belongs to; its
 * three constructors build that body for registration, migration and unregistration, each taking
 * the account from a different source.
 */
using System;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// A product to register. IsTaggable and IsRedirectable are 0/1 flags here, unlike the bools of
    /// Product.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class CreateProduct
    {
        /// <summary>
        /// There is no Id member: a product's id appears only on the Product read back, so nothing
        /// here can choose it.
        /// </summary>
        [DataMember(Order = 1)]
        public string Name { get; set; }
        [DataMember(Order = 2)]
        public string InstanceName { get; set; }
        [DataMember(Order = 3)]
        public string ShortName { get; set; }
        [DataMember(Order = 4)]
        public string Version { get; set; }
        [DataMember(Order = 5)]
        public string RegisteringUser { get; set; }
        /// <summary>
        /// Not nullable: if the sender leaves it unset it is DateTime.MinValue, not missing.
        /// </summary>
        [DataMember(Order = 6)]
        public DateTime RegistrationDateTime { get; set; }
        [DataMember(Order = 7)]
        public string Location { get; set; }
        [DataMember(Order = 8)]
        public string ConnectionUser { get; set; }
        [DataMember(Order = 9)]
        public string ConnectionPassword { get; set; }
        [DataMember(Order = 10)]
        public string Status { get; set; }
        [DataMember(Order = 11)]
        public string RestURL { get; set; }
        [DataMember(Order = 12)]
        public string WebURL { get; set; }
        [DataMember(Order = 13)]
        public string JarFile { get; set; }
        [DataMember(Order = 14)]
        public string Description { get; set; }
        [DataMember(Order = 15)]
        public string DefaultPage { get; set; }
        [DataMember(Order = 16)]
        public string RestFile { get; set; }
        [DataMember(Order = 17)]
        public string ProductServicesHost { get; set; }
        [DataMember(Order = 18)]
        public int ProductServicesPort { get; set; }
        [DataMember(Order = 19)]
        public int IsTaggable { get; set; }
        [DataMember(Order = 20)]
        public int IsRedirectable { get; set; }
        /// <summary>
        /// IsWarEnabled and IsSelfHosted are bools here, so when these are filled from a Product,
        /// only IsTaggable and IsRedirectable need true/false turned into 1/0.
        /// </summary>
        [DataMember(Order = 21)]
        public bool IsWarEnabled { get; set; }
        [DataMember(Order = 22)]
        public string WarFilePath { get; set; }
        [DataMember(Order = 23)]
        public bool IsSelfHosted { get; set; }
        [DataMember(Order = 24)]
        public string MinCwfVersion { get; set; }
    }

    /// <summary>
    /// New version of a registered product. IsTaggable -1 and ProductServicesPort 0 keep the
    /// stored values.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class UpgradeProduct
    {
        /// <summary>
        /// There is no member for the connection account, instance name, registering user or
        /// redirect flag, so this contract cannot carry changes to those.
        /// </summary>
        [DataMember(Order = 1)]
        public string ShortName { get; set; }
        [DataMember(Order = 2)]
        public string Name { get; set; }
        [DataMember(Order = 3)]
        public string Version { get; set; }
        [DataMember(Order = 4)]
        public string JarFile { get; set; }
        [DataMember(Order = 5)]
        public string Description { get; set; }
        [DataMember(Order = 6)]
        public string DefaultPage { get; set; }
        [DataMember(Order = 7)]
        public string RestFile { get; set; }
        [DataMember(Order = 8)]
        public string Location { get; set; }
        [DataMember(Order = 9)]
        public string ProductServicesHost { get; set; }
        /// <summary>
        /// Because 0 means keep, an upgrade cannot set the port to 0; any other value replaces it.
        /// </summary>
        [DataMember(Order = 10)]
        public int ProductServicesPort { get; set; }
        /// <summary>
        /// -1 keeps the stored flag; other values replace it.
        /// </summary>
        [DataMember(Order = 11)]
        public int IsTaggable { get; set; }
        [DataMember(Order = 12)]
        public bool IsWarEnabled { get; set; }
        [DataMember(Order = 13)]
        public string WarFilePath { get; set; }
        [DataMember(Order = 14)]
        public bool IsSelfHosted { get; set; }
        [DataMember(Order = 15)]
        public string MinCwfVersion { get; set; }
    }

    /// <summary>
    /// Changes to a registered product; a null member leaves the stored value as it is. Also the
    /// credentials of a remote dashboard (GetRemoteProducts).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class UpdateProduct
    {
        /// <summary>
        /// Every member is a string, so each can be left null on its own; there is no Id member.
        /// </summary>
        [DataMember(Order = 1)]
        public string ShortName { get; set; }
        [DataMember(Order = 2)]
        public string Location { get; set; }
        [DataMember(Order = 3)]
        public string ConnectionUser { get; set; }
        [DataMember(Order = 4)]
        public string ConnectionPassword { get; set; }
        [DataMember(Order = 5)]
        public string InstanceName { get; set; }
    }

    /// <summary>
    /// Where a product's own services run and the account to reach them with.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class AddProduct
    {
        /// <summary>
        /// The registration constructor of NotifyProduct takes User and Password from here but not
        /// Host and Port, which it takes from its own arguments instead.
        /// </summary>
        [DataMember(Order = 1)]
        public string Host { get; set; }
        [DataMember(Order = 2)]
        public int Port { get; set; }
        [DataMember(Order = 3)]
        public string User { get; set; }
        [DataMember(Order = 4)]
        public string Password { get; set; }
    }

    /// <summary>
    /// A product found on a machine but not registered with this dashboard.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class LocalProduct
    {
        [DataMember(Order = 1)]
        public string Name { get; set; }
        [DataMember(Order = 2)]
        public string Version { get; set; }
        [DataMember(Order = 3)]
        public string InstanceName { get; set; }
        [DataMember(Order = 4)]
        public string Host { get; set; }
        /// <summary>
        /// Host and Port say where the product was found; there is no account member.
        /// </summary>
        [DataMember(Order = 5)]
        public int Port { get; set; }
    }

    /// <summary>
    /// Body POSTed to a product's CWF/Properties: the dashboard it now belongs to. The members
    /// match the product side's NotifyProduct contract.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class NotifyProduct
    {
        /// <summary>
        /// Kept because the other constructors remove the implicit parameterless one.
        /// </summary>
        public NotifyProduct() { }

        /// <summary>
        /// Registration: this dashboard (host, port) with the account the product gave.
        /// </summary>
        public NotifyProduct(Product product, AddProduct add, string host, int port)
        {
            // Registration: the account comes from the AddProduct, while Host and Port are this
            // dashboard's values passed in, not add.Host and add.Port. MigrationAttemptID stays 0,
            // and a null product or add throws on first use.
            User = add.User;
            Password = add.Password;
            Host = host;
            Port = port;
            ProductID = product.Id;
            DisplayName = product.InstanceName;
            IsRegistered = true;
        }

        /// <summary>
        /// Migration: the destination dashboard and the product's id there.
        /// </summary>
        public NotifyProduct(Product destination, Dashboard dashboard, int attemptID)
        {
            // Migration: account, host and port all come from the destination Dashboard, and
            // ProductID is the product's id on the destination, so the product learns its id
            // there.
            User = dashboard.User;
            Password = dashboard.Password;
            Host = dashboard.Host;
            Port = dashboard.Port;
            MigrationAttemptID = attemptID;
            ProductID = destination.Id;
            DisplayName = destination.InstanceName;
            IsRegistered = true;
        }

        /// <summary>
        /// Unregistration from this dashboard (host, port).
        /// </summary>
        public NotifyProduct(Product product, string host, int port)
        {
            // Unregistration: no AddProduct is given, so the account is the Product's stored
            // ConnectionUser and ConnectionPassword.
            User = product.ConnectionUser;
            Password = product.ConnectionPassword;
            Host = host;
            Port = port;
            ProductID = product.Id;
            DisplayName = product.InstanceName;
            IsRegistered = false;
        }

        [DataMember(Order = 1)]
        public string User { get; set; }
        [DataMember(Order = 2)]
        public string Password { get; set; }
        [DataMember(Order = 3)]
        public string Host { get; set; }
        [DataMember(Order = 4)]
        public int Port { get; set; }
        /// <summary>
        /// Set only by the migration constructor; registration, unregistration and the
        /// parameterless constructor leave it 0.
        /// </summary>
        [DataMember(Order = 5)]
        public int MigrationAttemptID { get; set; }
        [DataMember(Order = 6)]
        public int ProductID { get; set; }
        [DataMember(Order = 7)]
        public string DisplayName { get; set; }
        /// <summary>
        /// True from the registration and migration constructors; false from the unregistration one
        /// and by default.
        /// </summary>
        [DataMember(Order = 8)]
        public bool IsRegistered { get; set; }
    }
}
