/*
 * Identifies a resource by numeric ID and ResourceType, with an optional display name. Resources
 * is the list sent as a ResourceList element whose items are named Resources.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class Resource
    {
        /// <summary>
        /// The p argument becomes ResourceID, and ResourceName stays null until it is set.
        /// </summary>
        public Resource(int p, ResourceType resourceType)
        {
            ResourceID = p;
            ResourceType = resourceType;
        }

        public Resource()
        {}

        [DataMember(Order = 1)] 
        public int ResourceID { get; set; }
        [DataMember(Order = 2)] 
        public ResourceType ResourceType { get; set; }
        [DataMember(Order = 3)] 
        public string ResourceName { get; set; }
    }

    /// <summary>
    /// Each item element is named Resources while the list is ResourceList.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "ResourceList", ItemName = "Resources", Namespace = Constants.ContractURI)]
    public class Resources : List<Resource>
    {
        public Resources() { }
        public Resources(IEnumerable<Resource> Resources)
            : base(Resources) {}
    }
}
