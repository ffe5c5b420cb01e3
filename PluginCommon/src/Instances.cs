using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// Status of an instance's registration with a product. The Managed filter of a search
    /// (value 2) also takes in 4, 0, 5 and 6, so only Unmanaged (1) and Unlicensed (3) are left
    /// out of it.
    /// </summary>
    public enum InstanceStatus
    {
        Enabled = 0,
        Unmanaged = 1,
        Managed = 2,
        Unlicensed = 3,
        Licensed = 4,
        Active = 5,
        UnSupported = 6
    }

    /// <summary>
    /// A SQL Server instance in the repository's inventory.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class Instance
    {
        [DataMember(Order = 1)]
        public int Id { get; set; }
        [DataMember(Order = 2)]
        public string Name { get; set; }
        [DataMember(Order = 3)]
        public DateTime UtcFirstSeen { get; set; }
        [DataMember(Order = 4)]
        public DateTime UtcLastSeen { get; set; }
        [DataMember(Order = 5)]
        public string Edition { get; set; }
        [DataMember(Order = 6)]
        public string Version { get; set; }
        [DataMember(Order = 7)]
        public string Location { get; set; }
        [DataMember(Order = 8)]
        public string Owner { get; set; }
        [DataMember(Order = 9)]
        public string Comments { get; set; }
    }

    /// <summary>
    /// An instance with the flag of the row's Selected column.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class SelectedInstance : Instance
    {
        [DataMember(Order = 1)]
        public bool Selected { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "Instances", ItemName = "Instance", Namespace = Constants.ContractURI)]
    public class Instances : List<Instance>
    {
        public Instances() { }
        public Instances(IEnumerable<Instance> instances)
            : base(instances) { }
    }

    /// <summary>
    /// An instance with the products it is registered to and its tags.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class ProductInstance
    {
        public ProductInstance()
        {
            Products = new List<InstanceProductInfo>();
        }

        [DataMember(Order = 1)]
        public int Id { get; set; }
        [DataMember(Order = 2)]
        public string Name { get; set; }
        [DataMember(Order = 3)]
        public DateTime UtcFirstSeen { get; set; }
        [DataMember(Order = 4)]
        public DateTime UtcLastSeen { get; set; }
        [DataMember(Order = 5)]
        public string Edition { get; set; }
        [DataMember(Order = 6)]
        public string Version { get; set; }
        [DataMember(Order = 7)]
        public string Owner { get; set; }
        [DataMember(Order = 8)]
        public string Location { get; set; }
        [DataMember(Order = 9)]
        public string Comments { get; set; }
        /// <summary>
        /// True when some product has registered the instance.
        /// </summary>
        [DataMember(Order = 10)]
        public bool isRegistered { get; set; }
        [DataMember(Order = 11)]
        public InstanceStatus InstanceStatus { get; set; }
        [DataMember(Order = 12)]
        public List<InstanceProductInfo> Products { get; set; }
        [DataMember(Order = 13)]
        public Tags Tags { get; set; }
    }

    /// <summary>
    /// A product an instance is registered to, with that registration's status.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class InstanceProductInfo
    {
        [DataMember(Order = 1)]
        public int Id { get; set; }
        [DataMember(Order = 2)]
        public string Name { get; set; }
        [DataMember(Order = 3)]
        public string Version { get; set; }
        [DataMember(Order = 4)]
        public string Location { get; set; }
        [DataMember(Order = 5)]
        public string ShortName { get; set; }
        [DataMember(Order = 6)]
        public string InstanceName { get; set; }
        [DataMember(Order = 7)]
        public InstanceStatus InstanceStatus { get; set; }
        [DataMember(Order = 8)]
        public int NumberOfServers { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "ProductInstances", ItemName = "ProductInstance", Namespace = Constants.ContractURI)]
    public class ProductInstances : List<ProductInstance>
    {
        public ProductInstances() { }
        public ProductInstances(IEnumerable<ProductInstance> instances)
            : base(instances) { }
    }

    /// <summary>
    /// An instance a product reports. The name is stored upper-case; UtcLastSeen is text that is
    /// parsed as a date when stored.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class CreateInstance
    {
        [DataMember(Order = 1)]
        public string Name { get; set; }
        [DataMember(Order = 2)]
        public DateTime? UtcFirstSeen { get; set; }
        [DataMember(Order = 3)]
        public string UtcLastSeen { get; set; }
        [DataMember(Order = 4)]
        public string Version { get; set; }
        [DataMember(Order = 5)]
        public string Edition { get; set; }
        [DataMember(Order = 6)]
        public string Owner { get; set; }
        [DataMember(Order = 7)]
        public string Location { get; set; }
        [DataMember(Order = 8)]
        public string Comments { get; set; }
        [DataMember(Order = 9)]
        public InstanceStatus Status { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "CreateInstances", ItemName = "CreateInstance", Namespace = Constants.ContractURI)]
    public class CreateInstances : List<CreateInstance>
    {
        public CreateInstances() { }
        public CreateInstances(IEnumerable<CreateInstance> instances)
            : base(instances) { }
    }

    /// <summary>
    /// The stored instance and what the repository did with it (the procedure's action text).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class CreateInstanceResult
    {
        public CreateInstanceResult() { }
        public CreateInstanceResult(Instance instance, string action)
        {
            Instance = instance;
            Action = action;
        }

        [DataMember(Order = 1)]
        public Instance Instance { get; set; }
        [DataMember(Order = 2)]
        public string Action { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "CreateInstanceResults", ItemName = "CreateInstanceResult", Namespace = Constants.ContractURI)]
    public class CreateInstanceResults : List<CreateInstanceResult>
    {
        public CreateInstanceResults() { }
        public CreateInstanceResults(IEnumerable<CreateInstanceResult> results)
            : base(results) { }
    }

    /// <summary>
    /// Registration of an inventory instance with a product; Status defaults to Enabled.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class RegisterProductInstance
    {
        public RegisterProductInstance() { }
        public RegisterProductInstance(int id)
        {
            InstanceId = id;
        }

        [DataMember(Order = 1)]
        public int InstanceId { get; set; }
        [DataMember(Order = 2)]
        public InstanceStatus Status { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "RegisterProductInstances", ItemName = "RegisterProductInstance", Namespace = Constants.ContractURI)]
    public class RegisterProductInstances : List<RegisterProductInstance>
    {
        public RegisterProductInstances() { }
        public RegisterProductInstances(IEnumerable<RegisterProductInstance> instances)
            : base(instances) { }
    }

    /// <summary>
    /// Search options of /Instances/Search. tags and InstanceStatus are comma lists of ids; null
    /// members do not filter.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class InstanceOptions
    {
        [DataMember(Order = 1)]
        public string Name { get; set; }
        [DataMember(Order = 2)]
        public string Version { get; set; }
        [DataMember(Order = 3)]
        public string tags { get; set; }
        [DataMember(Order = 4)]
        public DateTime? DiscoveredAfter { get; set; }
        [DataMember(Order = 5)]
        public DateTime? DiscoveredBefore { get; set; }
        [DataMember(Order = 6)]
        public DateTime? LastSeenAfter { get; set; }
        [DataMember(Order = 7)]
        public DateTime? LastSeenBefore { get; set; }
        [DataMember(Order = 8)]
        public int? ProductID { get; set; }
        [DataMember(Order = 9)]
        public string InstanceStatus { get; set; }
    }

    /// <summary>
    /// An instance the current user may see (mapped by column name).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class InstanceInfoBase
    {
        [DataMember(Order = 1)]
        public int InstanceId { get; set; }
        [DataMember(Order = 2)]
        public string InstanceName { get; set; }
    }
}
