/*
 * Carries a tag to import, including its ID, name, description and owning Product, plus an
 * optional new name.
 */
using System;
using System.Runtime.Serialization;

namespace PluginCommon
{
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class ImportTag
    {
        [DataMember(Order = 1)]
        public int ID { get; set; }
        [DataMember(Order = 2)]
        public string Name { get; set; }
        [DataMember(Order = 3)]
        public string Description { get; set; }
        [DataMember(Order = 4)]
        public Product Product { get; set; }
        /// <summary>
        /// NewTagName may be absent from the message, and in that case it stays null after
        /// deserialization.
        /// </summary>
        [DataMember(Order = 5, IsRequired = false)]
        public string NewTagName { get; set; }
    }
}
