/*
 * Wraps a list of ImportTag entries, sent as an ImportTagList element whose items are named
 * ImportTags.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    [Serializable]
    [CollectionDataContract(Name = "ImportTagList", ItemName = "ImportTags", Namespace = Constants.ContractURI)]
    public class ImportTags : List<ImportTag>
    {
        public ImportTags() { }
        public ImportTags(IEnumerable<ImportTag> importTags)
            : base(importTags)
        {
        }
    }
}
