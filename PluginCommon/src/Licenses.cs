/*
 * Licence contracts for the serializer under Constants.ContractURI. License is the full stored
 * record and Licenses is a named list of them. CreateLicense holds the same terms without Id or
 * Product, and its copying constructor fills it from an existing License under another product id.
 * The classes hold data only and compute nothing, so the expiry fields are whatever the sender
 * set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// Numbers are set explicitly so each status keeps its value even if members are reordered; an
    /// unset Status reads as Good (0).
    /// </summary>
    public enum LicenseStatus
    {
        Good = 0,
        Expired = 1,
        Invalid = 2
    }

    /// <summary>
    /// A product's licence as stored in the repository; Product is set when read with it.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class License
    {
        /// <summary>
        /// Id is the repository key; CreateLicense has no Id, so copying a licence into one never
        /// carries it over.
        /// </summary>
        [DataMember(Order = 1)]
        public int Id { get; set; }
        [DataMember(Order = 2)]
        public int ProductId { get; set; }
        [DataMember(Order = 3)]
        public string KeyString { get; set; }
        [DataMember(Order = 4)]
        public string Repository { get; set; }
        [DataMember(Order = 5)]
        public LicenseStatus Status { get; set; }
        [DataMember(Order = 6)]
        public bool IsTrial { get; set; }
        [DataMember(Order = 7)]
        public bool IsPermanent { get; set; }
        [DataMember(Order = 8)]
        public bool IsEnterprise { get; set; }
        /// <summary>
        /// Nothing here derives LicenseAboutToExpire or DaysToExpire from Expiration, so the three
        /// agree only if the sender kept them in step.
        /// </summary>
        [DataMember(Order = 9)]
        public bool LicenseAboutToExpire { get; set; }
        [DataMember(Order = 10)]
        public DateTime Expiration { get; set; }
        [DataMember(Order = 11)]
        public int DaysToExpire { get; set; }
        [DataMember(Order = 12)]
        public int LicensedServers { get; set; }
        [DataMember(Order = 13)]
        public int MonitoredServers { get; set; }
        [DataMember(Order = 14)]
        public string Comment { get; set; }
        [DataMember(Order = 15)]
        public string RestURL { get; set; }
        [DataMember(Order = 16)]
        public string WebURL { get; set; }
        /// <summary>
        /// CreateLicense has no Product member, so this nested product is dropped when a licence is
        /// copied into one.
        /// </summary>
        [DataMember(Order = 17)]
        public Product Product { get; set; }
    }

    /// <summary>
    /// The explicit names make the list serialize as Licenses with License items rather than under
    /// the serializer's default collection name.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "Licenses", ItemName = "License", Namespace = Constants.ContractURI)]
    public class Licenses : List<License>
    {
        public Licenses() { }
        /// <summary>
        /// Copies the given licences into the new list; an empty sequence gives an empty list.
        /// </summary>
        public Licenses(IEnumerable<License> licenses)
            : base(licenses) { }
    }

    /// <summary>
    /// The licence a product reports for itself.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class CreateLicense
    {
        /// <summary>
        /// Kept because declaring the copying constructor removes the implicit parameterless one.
        /// </summary>
        public CreateLicense() { }

        /// <summary>
        /// Copies the licence's terms; productId replaces the licence's own ProductId.
        /// </summary>
        public CreateLicense(License license, int productId)
        {
            ProductId = productId;
            // license must not be null: this first member access throws otherwise, after ProductId
            // has already been set.
            KeyString = license.KeyString;
            Repository = license.Repository;
            Status = license.Status;
            IsTrial = license.IsTrial;
            IsPermanent = license.IsPermanent;
            IsEnterprise = license.IsEnterprise;
            LicenseAboutToExpire = license.LicenseAboutToExpire;
            Expiration = license.Expiration;
            DaysToExpire = license.DaysToExpire;
            LicensedServers = license.LicensedServers;
            MonitoredServers = license.MonitoredServers;
            Comment = license.Comment;
            RestURL = license.RestURL;
            WebURL = license.WebURL;
        }

        /// <summary>
        /// Orders here start with ProductId, so a member's Order differs from the same member's in
        /// License; for example, KeyString is 2 here and 3 there.
        /// </summary>
        [DataMember(Order = 1)]
        public int ProductId { get; set; }
        [DataMember(Order = 2)]
        public string KeyString { get; set; }
        [DataMember(Order = 3)]
        public string Repository { get; set; }
        [DataMember(Order = 4)]
        public LicenseStatus Status { get; set; }
        [DataMember(Order = 5)]
        public bool IsTrial { get; set; }
        [DataMember(Order = 6)]
        public bool IsPermanent { get; set; }
        [DataMember(Order = 7)]
        public bool IsEnterprise { get; set; }
        [DataMember(Order = 8)]
        public bool LicenseAboutToExpire { get; set; }
        [DataMember(Order = 9)]
        public DateTime Expiration { get; set; }
        [DataMember(Order = 10)]
        public int DaysToExpire { get; set; }
        [DataMember(Order = 11)]
        public int LicensedServers { get; set; }
        [DataMember(Order = 12)]
        public int MonitoredServers { get; set; }
        [DataMember(Order = 13)]
        public string Comment { get; set; }
        [DataMember(Order = 14)]
        public string RestURL { get; set; }
        [DataMember(Order = 15)]
        public string WebURL { get; set; }
    }
}
