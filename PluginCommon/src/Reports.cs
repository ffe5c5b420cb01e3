/*
 * Data contracts for reports on the report server and the requests around them: a Report and its
 * Reports list, the server's two addresses, a report file to upload, a grant of report access to a
 * user, and the two role enums those requests use. Each class carries both [Serializable] and a
 * data contract attribute, so the same types serve binary serialization and
 * DataContractSerializer. DataMember Order fixes the element order on the wire, so renumbering or
 * renaming a member changes what the other side must read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// A report deployed on the report server under BasePath/product/instance.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class Report
    {
        /// <summary>
        /// Lets a caller or the serializer create an empty report and set properties one at a time;
        /// an unset ModifiedDate stays DateTime.MinValue and ProductId stays 0.
        /// </summary>
        public Report() { }

        /// <summary>
        /// Copies each argument into the property of the same name with no checks, so null strings
        /// stay null and any date is accepted.
        /// </summary>
        public Report(string id, string name, string url, string description, string createdBy, string location,
            DateTime modifiedDate, string path, int productId, string productName, string instanceName)
        {
            Id = id;
            Name = name;
            Url = url;
            Description = description;
            CreatedBy = createdBy;
            Location = location;
            ModifiedDate = modifiedDate;
            Path = path;
            ProductId = productId;
            ProductName = productName;
            InstanceName = instanceName;
        }

        [DataMember(Order = 1)]
        public string Id { get; set; }
        [DataMember(Order = 2)]
        public string Name { get; set; }
        [DataMember(Order = 3)]
        public string Url { get; set; }
        [DataMember(Order = 4)]
        public string Description { get; set; }
        [DataMember(Order = 5)]
        public string CreatedBy { get; set; }
        [DataMember(Order = 6)]
        public string Location { get; set; }
        [DataMember(Order = 7)]
        public DateTime ModifiedDate { get; set; }
        [DataMember(Order = 8)]
        public string Path { get; set; }
        [DataMember(Order = 9)]
        public int ProductId { get; set; }
        [DataMember(Order = 10)]
        public string ProductName { get; set; }
        [DataMember(Order = 11)]
        public string InstanceName { get; set; }
    }

    /// <summary>
    /// The collection contract names make a list serialize as a Reports element with one Report
    /// element per item, not under the default collection names.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "Reports", ItemName = "Report", Namespace = Constants.ContractURI)]
    public class Reports : List<Report>
    {
        public Reports() { }
        /// <summary>
        /// Copies the given reports into the new list; a null sequence throws ArgumentNullException
        /// from the List&lt;T&gt; constructor.
        /// </summary>
        public Reports(IEnumerable<Report> reports)
            : base(reports) { }
    }

    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class SSRSConfigurations
    {
        /// <summary>
        /// This is the only constructor, so code must pass both addresses; DataContractSerializer
        /// does not run constructors when it reads an instance, so a deserialized one gets its
        /// values from the members alone.
        /// </summary>
        public SSRSConfigurations(string webServiceUrl, string reportManagerUrl)
        {
            WebServiceUrl = webServiceUrl;
            ReportManagerUrl = reportManagerUrl;
        }

        [DataMember(Order = 1)]
        public string WebServiceUrl { get; set; }
        [DataMember(Order = 2)]
        public string ReportManagerUrl { get; set; }
    }

    /// <summary>
    /// A report definition to deploy into a product's report folder.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class UploadReportData
    {
        [DataMember(Order = 1)]
        public int ProductId { get; set; }
        [DataMember(Order = 2)]
        public string FileName { get; set; }
        [DataMember(Order = 3)]
        public string FileContents { get; set; }
        /// <summary>
        /// A plain bool, so a request that leaves it out reads as false.
        /// </summary>
        [DataMember(Order = 4)]
        public bool OverwriteReport { get; set; }
    }

    /// <summary>
    /// Reports of a product a user gets access to, with the user's role on that product.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class AddReportPermission
    {
        [DataMember(Order = 1)]
        public User User { get; set; }
        [DataMember(Order = 2)]
        public Reports Reports { get; set; }
        /// <summary>
        /// Enum data members travel by member name, so renaming a UserRolesEnum member changes the
        /// value on the wire.
        /// </summary>
        [DataMember(Order = 3)]
        public UserRolesEnum UserProductRole { get; set; }
        [DataMember(Order = 4)]
        public Product Product { get; set; }
    }

    /// <summary>
    /// Report server roles; the description is the role's name on the server.
    /// </summary>
    public enum ReportRolesEnum
    {
        /// <summary>
        /// With no explicit values, ReportAdmin is 0 and ReportRead is 1 by declaration order.
        /// </summary>
        [Description("Content Manager")]
        ReportAdmin,
        [Description("Browser")]
        ReportRead
    }

    /// <summary>
    /// A user's role, one member per PluginConstants role name.
    /// </summary>
    public enum UserRolesEnum
    {
        /// <summary>
        /// No explicit values, so the members are numbered 0 to 4 in this order; inserting or
        /// reordering a member changes the number of each role after it.
        /// </summary>
        CWFAdministrator,
        CWFGuest,
        ProductAdministrator,
        ProductUser,
        ProductGuest
    }
}
