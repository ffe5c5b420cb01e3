/*
 * Wraps a list of integer IDs, serialized as an Ids element holding one Id element per value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    [Serializable]
    [CollectionDataContract(Name = "Ids", ItemName = "Id", Namespace = Constants.ContractURI)]
    public class IntIds : List<int>
    {
        public IntIds() { }
        public IntIds(IEnumerable<int> ids)
            : base(ids)
        {
        }
    }
}
