/*
 * Describes tags and tag renames used in migration. Each MigrateTag carries a name, a product, a
 * global flag, its Resources and a source ID. RenameTagForMigration pairs an old name with a new
 * one, and TagOptions holds three filter strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    [Serializable]
    [CollectionDataContract(Name = "MigrateTags", ItemName = "MigrateTag", Namespace = Constants.ContractURI)]
    public class MigrateTags : List<MigrateTag>
    {
        public MigrateTags() { }
        public MigrateTags(IEnumerable<MigrateTag> tags)
            : base(tags)
        {
        }
    }

    [Serializable]
    [DataContract()]
    public class MigrateTag
    {
        /// <summary>
        /// Name, ProductID, IsGlobal and SourceID are required, so a message missing any of them
        /// fails deserialization. Description and Resources may be omitted.
        /// </summary>
        [DataMember(IsRequired = true, Order = 1)]
        public string Name { get; set; }
        [DataMember(Order = 2)]
        public string Description { get; set; }
        [DataMember(IsRequired = true, Order = 3)]
        public int ProductID { get; set; }
        [DataMember(IsRequired = true, Order = 4)]
        public bool IsGlobal { get; set; }
        [DataMember(Order = 5)]
        public Resources Resources { get; set; }
        [DataMember(IsRequired = true, Order = 6)]
        public int SourceID { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class RenameTagForMigration
    {
        [DataMember(Order = 1)]
        public string Name { get; set; }
        [DataMember(Order = 2)]
        public string NewName { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "RenameTagsForMigration", ItemName = "RenameTagForMigration", Namespace = Constants.ContractURI)]
    public class RenameTagsForMigration : List<RenameTagForMigration>
    {
        public RenameTagsForMigration() { }
        public RenameTagsForMigration(IEnumerable<RenameTagForMigration> Names)
            : base(Names) { }
    }

    /// <summary>
    /// The members have no Order and no Namespace is given, so they serialize alphabetically as
    /// Databases, Instances and Products in the CLR-derived namespace.
    /// </summary>
    [DataContract()]
    public class TagOptions
    {
        [DataMember]
        public string Products { get; set; }
        [DataMember]
        public string Instances { get; set; }
        [DataMember]
        public string Databases { get; set; }
    }
}
