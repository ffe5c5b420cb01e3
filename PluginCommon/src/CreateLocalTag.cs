using System;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// Tags a product creates for itself only.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class CreateLocalTag
    {
        [DataMember(IsRequired = true, Order = 1)]
        public string ProductId { get; set; }
        [DataMember(IsRequired = true, Order = 2)]
        public CreateTags Tags { get; set; }
    }
}
