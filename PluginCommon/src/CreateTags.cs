/*
 * Wraps a list of CreateTag entries, and the collection contract uses the name CreateTags for both
 * the list element and each item element.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    [Serializable]
    [CollectionDataContract(Name = "CreateTags", ItemName = "CreateTags", Namespace = Constants.ContractURI)]
    public class CreateTags : List<CreateTag>
    {
        public CreateTags() { }

        public CreateTags(IEnumerable<CreateTag> tags)
            : base(tags)
        {
        }
    }
}
