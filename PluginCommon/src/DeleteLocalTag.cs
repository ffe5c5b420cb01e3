/*
 * Carries the product ID and the tags to delete for it.
 */
using System;
using System.Runtime.Serialization;

namespace PluginCommon
{
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class DeleteLocalTag
    {
        public DeleteLocalTag(string productId, bool deleteResources, Tags tags)
        {
            ProductId = productId;
            Tags = tags;
        }
        public DeleteLocalTag()
        {
            
        }
        /// <summary>
        /// Both members are IsRequired, so a message missing either one fails deserialization.
        /// </summary>
        [DataMember(IsRequired = true, Order = 1)]
        public string ProductId { get; set; }
        [DataMember(IsRequired = true, Order = 3)]
        public Tags Tags { get; set; }

    }
}
