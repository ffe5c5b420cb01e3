/*
 * Product is the full record of a registered product: its identity, the addresses of its web and
 * REST parts, its connection account, the host and port of its own services and its capability
 * flags. Products is the named list of them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// A registered product (one row of the repository's RegisteredProducts).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class Product
    {
        /// <summary>
        /// Id is what License.ProductId, Permission.ProductID and NotifyProduct.ProductID hold for
        /// this product.
        /// </summary>
        [DataMember(Order = 1)]
        public int Id { get; set; }
        [DataMember(Order = 2)]
        public string Name { get; set; }
        [DataMember(Order = 3)]
        public string ShortName { get; set; }
        [DataMember(Order = 4)]
        public string Version { get; set; }
        [DataMember(Order = 5)]
        public string RegisteringUser { get; set; }
        /// <summary>
        /// Nullable here, unlike CreateProduct.RegistrationDateTime, so a product read back may
        /// have no registration time.
        /// </summary>
        [DataMember(Order = 6)]
        public DateTime? RegistrationDateTime { get; set; }
        [DataMember(Order = 7)]
        public string Location { get; set; }
        /// <summary>
        /// Status is free text, not an enum like LicenseStatus.
        /// </summary>
        [DataMember(Order = 8)]
        public string Status { get; set; }
        [DataMember(Order = 9)]
        public string WebURL { get; set; }
        [DataMember(Order = 10)]
        public string RestURL { get; set; }
        [DataMember(Order = 11)]
        public string JarFile { get; set; }
        [DataMember(Order = 12)]
        public string Description { get; set; }
        [DataMember(Order = 13)]
        public string DefaultPage { get; set; }
        /// <summary>
        /// IsLoadable has no counterpart in CreateProduct or UpgradeProduct.
        /// </summary>
        [DataMember(Order = 14)]
        public bool IsLoadable { get; set; }
        [DataMember(Order = 15)]
        public string RestFile { get; set; }
        [DataMember(Order = 16)]
        public string ConnectionUser { get; set; }
        /// <summary>
        /// NotifyProduct's unregistration constructor sends this account, and it sends the
        /// InstanceName below as DisplayName.
        /// </summary>
        [DataMember(Order = 17)]
        public string ConnectionPassword { get; set; }
        [DataMember(Order = 18)]
        public string InstanceName { get; set; }
        [DataMember(Order = 19)]
        public string ProductServicesHost { get; set; }
        [DataMember(Order = 20)]
        public int ProductServicesPort { get; set; }
        /// <summary>
        /// IsTaggable is a bool here, while CreateProduct and UpgradeProduct carry it as an int.
        /// </summary>
        [DataMember(Order = 21)]
        public bool IsTaggable { get; set; }
        [DataMember(Order = 22)]
        public bool IsRedirectable { get; set; }
        [DataMember(Order = 23)]
        public bool IsWarEnabled { get; set; }
        [DataMember(Order = 24)]
        public string WarFilePath { get; set; }
        [DataMember(Order = 25)]
        public bool IsSelfHosted { get; set; }
        [DataMember(Order = 26)]
        public string MinCwfVersion { get; set; }
        /// <summary>
        /// Authorization header the dashboard issues for the product's connection user.
        /// </summary>
        [DataMember(Order = 27)]
        public string AuthToken { get; set; }
    }

    /// <summary>
    /// Named so the list serializes as Products with Product items.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "Products", ItemName = "Product", Namespace = Constants.ContractURI)]
    public class Products : List<Product>
    {
        public Products() { }
        public Products(IEnumerable<Product> products)
            : base(products) { }
    }
}
