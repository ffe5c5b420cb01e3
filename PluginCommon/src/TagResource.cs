using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// Kind of object a tag is put on; stored as its number.
    /// </summary>
    public enum ResourceType
    {
        Instance = 1,
        Database = 2
    }

    /// <summary>
    /// Resources to add to or remove from one tag.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class TagResource
    {
        [DataMember(Order = 1)]
        public int TagID { get; set; }
        [DataMember(Order = 2)]
        public Resources Resources { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "TagResourcesList", ItemName = "TagResource", Namespace = Constants.ContractURI)]
    public class TagResourcesList : List<TagResource>
    {
        public TagResourcesList() { }
        public TagResourcesList(IEnumerable<TagResource> tagResources)
            : base(tagResources) { }
    }
}
