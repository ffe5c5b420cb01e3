/*
 * Wraps a list of Tag entries, sent as a TagList element whose items are named Tags.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace PluginCommon
{
    [Serializable]
    [CollectionDataContract(Name = "TagList", ItemName = "Tags", Namespace = Constants.ContractURI)]
    public class Tags : List<Tag>
    {
        public Tags() { }
        public Tags(IEnumerable<Tag> tags)
            : base(tags)
        {
        }
    }
}
