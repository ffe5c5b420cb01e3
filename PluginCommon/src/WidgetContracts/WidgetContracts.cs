using System;
using System.Runtime.Serialization;

namespace PluginCommon.WidgetContracts
{
    /// <summary>
    /// Dashboard widget rows; each property is filled from the result column of the same name.
    /// Alert counts per severity use the names Critical, Warning, Info and Ok throughout.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class AlertCounts
    {
        [DataMember(Order = 1)]
        public int Critical { get; set; }
        [DataMember(Order = 2)]
        public int Warning { get; set; }
        [DataMember(Order = 3)]
        public int Info { get; set; }
        [DataMember(Order = 4)]
        public int Ok { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class ProductByAlert : AlertCounts
    {
        [DataMember(Order = 1)]
        public int ProductId { get; set; }
        [DataMember(Order = 2)]
        public string ProductName { get; set; }
        [DataMember(Order = 3)]
        public string InstanceName { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class InstanceByAlerts : AlertCounts
    {
        [DataMember(Order = 1)]
        public string InstanceName { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class AlertsByMetric : AlertCounts
    {
        [DataMember(Order = 1)]
        public string Metric { get; set; }
    }

    /// <summary>
    /// An alert of the filtered alert list, with its product's name.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class AlertDetails : Alert
    {
        [DataMember(Order = 1)]
        public string ProductName { get; set; }
    }

    /// <summary>
    /// A product the current user holds a permission on.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class ProductBase
    {
        [DataMember(Order = 1)]
        public int Id { get; set; }
        [DataMember(Order = 2)]
        public string Name { get; set; }
        [DataMember(Order = 3)]
        public string ShortName { get; set; }
        [DataMember(Order = 4)]
        public string InstanceName { get; set; }
        [DataMember(Order = 5)]
        public string Version { get; set; }
    }
}
