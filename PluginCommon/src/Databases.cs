using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// Status of a database's registration with a product.
    /// </summary>
    public enum DatabaseStatus
    {
        Active = 0
    }

    /// <summary>
    /// A database in the repository's inventory, with the instance that holds it.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class Database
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
        public string Owner { get; set; }
        [DataMember(Order = 6)]
        public Instance Instance { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "Databases", ItemName = "Database", Namespace = Constants.ContractURI)]
    public class Databases : List<Database>
    {
        public Databases() { }
        public Databases(IEnumerable<Database> databases)
            : base(databases) { }
    }

    /// <summary>
    /// A database with the products it is registered to, its instance and its tags.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class ProductDatabase
    {
        public ProductDatabase()
        {
            Products = new List<DatabaseProductInfo>();
        }

        [DataMember(Order = 1)]
        public int Id { get; set; }
        [DataMember(Order = 2)]
        public string Name { get; set; }
        [DataMember(Order = 3)]
        public DateTime UtcFirstSeen { get; set; }
        [DataMember(Order = 4)]
        public DateTime UtcLastSeen { get; set; }
        [DataMember(Order = 5)]
        public string Owner { get; set; }
        [DataMember(Order = 6)]
        public ProductInstance Instance { get; set; }
        /// <summary>
        /// True when some product has registered the database.
        /// </summary>
        [DataMember(Order = 7)]
        public bool isRegistered { get; set; }
        [DataMember(Order = 8)]
        public List<DatabaseProductInfo> Products { get; set; }
        [DataMember(Order = 9)]
        public Tags Tags { get; set; }
    }

    /// <summary>
    /// A product a database is registered to, with that registration's status.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class DatabaseProductInfo
    {
        [DataMember(Order = 1)]
        public int Id { get; set; }
        [DataMember(Order = 2)]
        public string Name { get; set; }
        [DataMember(Order = 3)]
        public string Version { get; set; }
        [DataMember(Order = 4)]
        public string Location { get; set; }
        [DataMember(Order = 5)]
        public string ShortName { get; set; }
        [DataMember(Order = 6)]
        public string InstanceName { get; set; }
        [DataMember(Order = 7)]
        public DatabaseStatus Status { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "ProductDatabases", ItemName = "ProductDatabase", Namespace = Constants.ContractURI)]
    public class ProductDatabases : List<ProductDatabase>
    {
        public ProductDatabases() { }
        public ProductDatabases(IEnumerable<ProductDatabase> databases)
            : base(databases) { }
    }

    /// <summary>
    /// A database a product reports on one of the inventory's instances. The name is stored
    /// upper-case; a null UtcLastSeen or Status is stored as NULL.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class CreateDatabase
    {
        [DataMember(Order = 1)]
        public string Name { get; set; }
        [DataMember(Order = 2)]
        public DateTime UtcFirstSeen { get; set; }
        [DataMember(Order = 3)]
        public DateTime? UtcLastSeen { get; set; }
        [DataMember(Order = 4)]
        public string Owner { get; set; }
        [DataMember(Order = 5)]
        public int InstanceID { get; set; }
        [DataMember(Order = 6)]
        public DatabaseStatus? Status { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "CreateDatabases", ItemName = "CreateDatabase", Namespace = Constants.ContractURI)]
    public class CreateDatabases : List<CreateDatabase>
    {
        public CreateDatabases() { }
        public CreateDatabases(IEnumerable<CreateDatabase> databases)
            : base(databases) { }
    }

    /// <summary>
    /// The stored database and what the repository did with it (the procedure's action text).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class CreateDatabaseResult
    {
        public CreateDatabaseResult() { }
        public CreateDatabaseResult(Database database, string action)
        {
            Database = database;
            Action = action;
        }

        [DataMember(Order = 1)]
        public Database Database { get; set; }
        [DataMember(Order = 2)]
        public string Action { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "CreateDatabaseResults", ItemName = "CreateDatabaseResult", Namespace = Constants.ContractURI)]
    public class CreateDatabaseResults : List<CreateDatabaseResult>
    {
        public CreateDatabaseResults() { }
        public CreateDatabaseResults(IEnumerable<CreateDatabaseResult> results)
            : base(results) { }
    }

    /// <summary>
    /// Registration of an inventory database with a product; Status defaults to Active.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class RegisterProductDatabase
    {
        [DataMember(Order = 1)]
        public int DatabaseId { get; set; }
        [DataMember(Order = 2)]
        public DatabaseStatus Status { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "RegisterProductDatabases", ItemName = "RegisterProductDatabase", Namespace = Constants.ContractURI)]
    public class RegisterProductDatabases : List<RegisterProductDatabase>
    {
        public RegisterProductDatabases() { }
        public RegisterProductDatabases(IEnumerable<RegisterProductDatabase> databases)
            : base(databases) { }
    }

    /// <summary>
    /// A database the current user may see (mapped by column name).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class DatabaseInfoBase
    {
        [DataMember(Order = 1)]
        public int DatabaseId { get; set; }
        [DataMember(Order = 2)]
        public string DatabaseName { get; set; }
        [DataMember(Order = 3)]
        public int InstanceId { get; set; }
    }
}
