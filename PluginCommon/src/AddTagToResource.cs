/*
 * Defines the request shape for attaching tags to resources. Each entry pairs a resource's numeric
 * ID and type string with the Tags to add. The collection contract renames the list and its items
 * on the wire to ResourcesWithTags and ResourceWithTags.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    [Serializable]
    [CollectionDataContract(Name = "ResourcesWithTags", ItemName = "ResourceWithTags", Namespace = Constants.ContractURI)]
    public class AddTagsToResources : List<AddTagsToResource>
    {
        public AddTagsToResources() { }
        public AddTagsToResources(IEnumerable<AddTagsToResource> ResourcesWithTags)
            : base(ResourcesWithTags) {}
    }

    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class AddTagsToResource : IExtensibleDataObject
    {
        public AddTagsToResource()
        {}

        [DataMember(Order = 1)]
        public int ResourceID { get; set; }
        [DataMember(Order = 2)]
        public string ResourceType { get; set; }
        [DataMember(Order = 3)]
        public Tags Tags { get; set; }

        /// <summary>
        /// Holds unknown elements read during deserialization so they are written back out when the
        /// object is serialized again.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
