/*
 * Pairs a product ID string with a TagResource so that a tag resource is addressed within one
 * product.
 */
using System;
using System.Runtime.Serialization;

namespace PluginCommon
{
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class LocalTagResource 
    {
        public LocalTagResource(string productId,TagResource tagResource)
        {
           
            ProductId = productId;
            TagResource = tagResource;
        }

        public LocalTagResource()
        {
            
        }

        /// <summary>
        /// Both members are IsRequired, so a message missing either one fails deserialization.
        /// </summary>
        [DataMember(IsRequired = true, Order = 1)]
        public string ProductId { get; set; }
        [DataMember(IsRequired = true, Order = 2)]
        public TagResource TagResource { get; set; }

    }
}
