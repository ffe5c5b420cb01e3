/*
 * Describes tag renames. Each RenameTag pairs a tag's numeric ID with its new name, and RenameTags
 * is the list sent on the wire as a NameIDs element holding NameID items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class RenameTag
    {
        [DataMember(Order = 1)]
        public int ID { get; set; }
        [DataMember(Order = 2)]
        public string NewName { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "NameIDs", ItemName = "NameID", Namespace = Constants.ContractURI)]
    public class RenameTags : List<RenameTag>
    {
        public RenameTags() { }
        public RenameTags(IEnumerable<RenameTag> NameIDs)
            : base(NameIDs) {}
    }
}
