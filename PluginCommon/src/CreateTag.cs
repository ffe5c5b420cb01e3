/*
 * Carries the name and optional description of a tag to be created.
 */
using System;
using System.Runtime.Serialization;

namespace PluginCommon
{
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class CreateTag
    {
        public CreateTag(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public CreateTag()
        {}

        /// <summary>
        /// IsRequired makes deserialization fail when the Name element is absent, while Description
        /// may be left out.
        /// </summary>
        [DataMember(IsRequired = true, Order = 1)]
        public string Name { get; set; }
        [DataMember(Order = 2)]
        public string Description { get; set; }
       
    }
}
