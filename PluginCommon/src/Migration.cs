/*
 * Contracts for moving one product's data to another dashboard. Dashboard names the destination
 * and the account to call it with, and MigrateProduct bundles the users, instances, licence,
 * databases and tags sent there. MigratedData records the outcome as Mapping pairs of source and
 * destination ids, with DatabaseMapping adding the server name. MigrateProductResult wraps those
 * maps with the attempt id and status.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PluginCommon.Plugins;

namespace PluginCommon
{
    /// <summary>
    /// Values are explicit; because InProgress is 0, a result whose Status was never set reads as
    /// in progress.
    /// </summary>
    public enum MigrationStatus
    {
        InProgress = 0,
        MigratedSuccesfully = 1,
        Failed = 2
    }

    /// <summary>
    /// Another dashboard (host, port) and the account to call it with.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class Dashboard
    {
        [DataMember(Order = 1)]
        public string Host { get; set; }
        /// <summary>
        /// Port is an int, so an unset port is 0.
        /// </summary>
        [DataMember(Order = 2)]
        public int Port { get; set; }
        [DataMember(Order = 3)]
        public string User { get; set; }
        [DataMember(Order = 4)]
        public string Password { get; set; }
    }

    /// <summary>
    /// Everything a product takes along to another dashboard; member names are the wire names.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class MigrateProduct
    {
        /// <summary>
        /// The serializer reads members in this Order, and in XML a member arriving out of order is
        /// skipped, so these Orders must match the receiving side's contract.
        /// </summary>
        [DataMember(Order = 1)]
        public MigrateUsers users { get; set; }
        [DataMember(Order = 2)]
        public MigrateInstances instances { get; set; }
        /// <summary>
        /// This is the full License, Id and nested Product included, not the reduced CreateLicense.
        /// </summary>
        [DataMember(Order = 3)]
        public License license { get; set; }
        [DataMember(Order = 4)]
        public MigrateDatabases databases { get; set; }
        [DataMember(Order = 5)]
        public MigrateTags tags { get; set; }
        [DataMember(Order = 6)]
        public RenameTagsForMigration renamedTags { get; set; }
    }

    /// <summary>
    /// An instance registered to the migrating product, with that registration's status.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class MigrateInstance
    {
        [DataMember(Order = 1)]
        public int Id { get; set; }
        [DataMember(Order = 2)]
        public string Name { get; set; }
        [DataMember(Order = 3)]
        public DateTime UtcFirstSeen { get; set; }
        [DataMember(Order = 4)]
        public DateTime UtcLastSeen { get; set; }
        [DataMember(Order = 5)]
        public string Edition { get; set; }
        [DataMember(Order = 6)]
        public string Version { get; set; }
        [DataMember(Order = 7)]
        public string Owner { get; set; }
        [DataMember(Order = 8)]
        public string Location { get; set; }
        [DataMember(Order = 9)]
        public string Comments { get; set; }
        /// <summary>
        /// Holds the InstanceStatus of this registration; it is 0 (Enabled) when not set.
        /// </summary>
        [DataMember(Order = 10)]
        public InstanceStatus Status { get; set; }
    }

    /// <summary>
    /// Named so the list serializes as MigrateInstances with MigrateInstance items.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "MigrateInstances", ItemName = "MigrateInstance", Namespace = Constants.ContractURI)]
    public class MigrateInstances : List<MigrateInstance>
    {
        public MigrateInstances() { }
        public MigrateInstances(IEnumerable<MigrateInstance> instances)
            : base(instances) { }
    }

    /// <summary>
    /// A database registered to the migrating product; InstanceID is the source instance id.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class MigrateDatabase
    {
        [DataMember(Order = 1)]
        public int Id { get; set; }
        [DataMember(Order = 2)]
        public string Name { get; set; }
        [DataMember(Order = 3)]
        public DateTime UtcFirstSeen { get; set; }
        [DataMember(Order = 4)]
        public string Owner { get; set; }
        /// <summary>
        /// Looking this id up among the SourceID values of MigratedData.instances gives the
        /// database's instance on the destination: with a Mapping(7, 42, name), InstanceID 7 means
        /// instance 42 there.
        /// </summary>
        [DataMember(Order = 5)]
        public int InstanceID { get; set; }
        [DataMember(Order = 6)]
        public DatabaseStatus Status { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "MigrateDatabases", ItemName = "MigrateDatabase", Namespace = Constants.ContractURI)]
    public class MigrateDatabases : List<MigrateDatabase>
    {
        public MigrateDatabases() { }
        public MigrateDatabases(IEnumerable<MigrateDatabase> databases)
            : base(databases) { }
    }

    /// <summary>
    /// Source-to-destination id maps of a migration, kept as JSON with the migration attempt.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class MigratedData
    {
        /// <summary>
        /// users, instances and tags use plain Mapping pairs; databases use DatabaseMapSet, whose
        /// entries also hold the ServerName.
        /// </summary>
        [DataMember(Order = 1)]
        public MapSet users { get; set; }
        [DataMember(Order = 2)]
        public MapSet instances { get; set; }
        [DataMember(Order = 3)]
        public DatabaseMapSet databases { get; set; }
        [DataMember(Order = 4)]
        public MapSet tags { get; set; }
        /// <summary>
        /// Holds tag names only, with no ids, unlike the mapped tags above.
        /// </summary>
        [DataMember(Order = 5)]
        public List<string> conflictedTags { get; set; }
        [DataMember(Order = 6)]
        public RenameTagsForMigration tagsrenamed { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "MapSet", ItemName = "Mapping", Namespace = Constants.ContractURI)]
    public class MapSet : List<Mapping>
    {
        /// <summary>
        /// Mapping has no parameterless constructor, so new entries are built with its (sourceId,
        /// destId, name) constructor.
        /// </summary>
        public MapSet() { }
        public MapSet(IEnumerable<Mapping> mappings)
            : base(mappings) { }
    }

    /// <summary>
    /// Named so the list serializes as DatabaseMapSet with DatabaseMapping items; each item is also
    /// a Mapping, so it has SourceID, DestID and Name too.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "DatabaseMapSet", ItemName = "DatabaseMapping", Namespace = Constants.ContractURI)]
    public class DatabaseMapSet : List<DatabaseMapping>
    {
        public DatabaseMapSet() { }
        public DatabaseMapSet(IEnumerable<DatabaseMapping> mappings)
            : base(mappings) { }
    }

    /// <summary>
    /// Outcome of a migration attempt, handed to the product's add-in as well.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class MigrateProductResult
    {
        /// <summary>
        /// Identifies the migration attempt; it is 0 when not set.
        /// </summary>
        [DataMember(Order = 1)]
        public int AttemptID { get; set; }
        [DataMember(Order = 2)]
        public MigrationStatus Status { get; set; }
        [DataMember(Order = 3)]
        public MigratedData MigratedData { get; set; }
    }
}
