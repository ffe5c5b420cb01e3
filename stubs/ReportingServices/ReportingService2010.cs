// Stand-in for the report server (SSRS): its ReportService2010.asmx endpoint as the generated proxy
// Microsoft.SqlServer.ReportingServices2010.ReportingService2010 presents it, with the members the core
// services call. Folders, reports and their policies are kept in memory, in one static catalog, so every
// proxy instance sees the same server. As on the server, an item without policies of its own inherits
// those of its parent folder, paths compare without case, and errors come as SoapException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Services.Protocols;

namespace Microsoft.SqlServer.ReportingServices2010
{
    public class ReportingService2010
    {
        private static readonly object Sync = new object();

        private static readonly Dictionary<string, Item> Catalog = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase)
        {
            { "/", new Item { Id = Guid.NewGuid().ToString(), Name = "", Path = "/", TypeName = "Folder", ModifiedDate = DateTime.Now, Policies = new Policy[0] } }
        };

        private readonly string _user;

        /// <summary>
        /// The address is not dialled: the catalog lives in this process. Items created through this
        /// proxy are recorded as created by the credentials' user.
        /// </summary>
        public ReportingService2010(string url, ICredentials credentials)
        {
            var credential = credentials as NetworkCredential;
            _user = credential == null ? null
                : string.IsNullOrEmpty(credential.Domain) ? credential.UserName : credential.Domain + "\\" + credential.UserName;
        }

        /// <summary>
        /// The policies that apply to the item: its own, or (InheritParent true) those of the nearest
        /// folder above it that has its own.
        /// </summary>
        public Policy[] GetPolicies(string ItemPath, out bool InheritParent)
        {
            lock (Sync)
            {
                var item = Find(ItemPath);
                InheritParent = item.Policies == null;
                var owner = item;
                while (owner.Policies == null)
                    owner = Catalog[owner.Parent];
                return Copy(owner.Policies);
            }
        }

        /// <summary>Gives the item these policies of its own, replacing what it had or inherited.</summary>
        public void SetPolicies(string ItemPath, Policy[] Policies)
        {
            lock (Sync)
            {
                Find(ItemPath).Policies = Copy(Policies ?? new Policy[0]);
            }
        }

        /// <summary>The items directly in the folder, or everything below it when Recursive.</summary>
        public CatalogItem[] ListChildren(string ItemPath, bool Recursive)
        {
            lock (Sync)
            {
                var folder = FindFolder(ItemPath);
                var prefix = folder.Path == "/" ? "/" : folder.Path + "/";
                return Catalog.Values
                    .Where(i => Recursive ? i.Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && i.Path != "/"
                                          : string.Equals(i.Parent, folder.Path, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(i => i.Path, StringComparer.OrdinalIgnoreCase)
                    .Select(i => i.ToCatalogItem())
                    .ToArray();
            }
        }

        /// <summary>
        /// Stores an item (e.g. a "Report" with its definition) in the folder Parent. An existing item of
        /// that name is replaced only when Overwrite is set, and keeps its policies then.
        /// </summary>
        public CatalogItem CreateCatalogItem(string ItemType, string Name, string Parent, bool Overwrite, byte[] Definition, Property[] Properties, out Warning[] Warnings)
        {
            lock (Sync)
            {
                var folder = FindFolder(Parent);
                var path = ChildPath(folder, Name);
                Item item;
                if (Catalog.TryGetValue(path, out item))
                {
                    if (!Overwrite)
                        throw Fault(string.Format("The item '{0}' already exists.", path));
                    if (!string.Equals(item.TypeName, ItemType, StringComparison.OrdinalIgnoreCase))
                        throw Fault(string.Format("The operation you are attempting on item '{0}' is not allowed for this item type.", path));
                }
                else
                {
                    item = new Item { Id = Guid.NewGuid().ToString(), Name = Name, Path = path, Parent = folder.Path, TypeName = ItemType, CreatedBy = _user };
                    Catalog.Add(path, item);
                }
                item.Definition = Definition;
                item.Description = Describe(Properties) ?? item.Description;
                item.ModifiedDate = DateTime.Now;
                Warnings = null;
                return item.ToCatalogItem();
            }
        }

        /// <summary>Creates the folder Folder inside the folder Parent.</summary>
        public CatalogItem CreateFolder(string Folder, string Parent, Property[] Properties)
        {
            lock (Sync)
            {
                var parent = FindFolder(Parent);
                var path = ChildPath(parent, Folder);
                if (Catalog.ContainsKey(path))
                    throw Fault(string.Format("The item '{0}' already exists.", path));
                var item = new Item
                {
                    Id = Guid.NewGuid().ToString(), Name = Folder, Path = path, Parent = parent.Path, TypeName = "Folder",
                    Description = Describe(Properties), CreatedBy = _user, ModifiedDate = DateTime.Now
                };
                Catalog.Add(path, item);
                return item.ToCatalogItem();
            }
        }

        private static Item Find(string path)
        {
            Item item;
            if (path == null || !Catalog.TryGetValue(path.Length > 1 ? path.TrimEnd('/') : path, out item))
                throw Fault(string.Format("The item '{0}' cannot be found.", path));
            return item;
        }

        private static Item FindFolder(string path)
        {
            var item = Find(path);
            if (item.TypeName != "Folder")
                throw Fault(string.Format("The operation you are attempting on item '{0}' is not allowed for this item type.", path));
            return item;
        }

        private static string ChildPath(Item folder, string name)
        {
            if (string.IsNullOrEmpty(name) || name.Contains("/"))
                throw Fault(string.Format("The name of the item '{0}' is not valid.", name));
            return (folder.Path == "/" ? "" : folder.Path) + "/" + name;
        }

        private static string Describe(Property[] properties)
        {
            var description = properties == null ? null : properties.FirstOrDefault(p => p != null && p.Name == "Description");
            return description == null ? null : description.Value;
        }

        /// <summary>Callers get copies, so changing what they hold changes the server only through SetPolicies.</summary>
        private static Policy[] Copy(Policy[] policies)
        {
            return policies.Select(p => new Policy
            {
                GroupUserName = p.GroupUserName,
                Roles = p.Roles == null ? null : p.Roles.Select(r => new Role { Name = r.Name }).ToArray()
            }).ToArray();
        }

        private static SoapException Fault(string message)
        {
            return new SoapException(message, SoapException.ClientFaultCode);
        }

        private sealed class Item
        {
            public string Id, Name, Path, Parent, TypeName, Description, CreatedBy;
            public DateTime ModifiedDate;
            public byte[] Definition;
            /// <summary>Null: inherited from the parent folder.</summary>
            public Policy[] Policies;

            public CatalogItem ToCatalogItem()
            {
                return new CatalogItem
                {
                    ID = Id, Name = Name, Path = Path, TypeName = TypeName, Description = Description,
                    CreatedBy = CreatedBy, ModifiedDate = ModifiedDate
                };
            }
        }
    }

    public class CatalogItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        /// <summary>"Folder", "Report", ...</summary>
        public string TypeName { get; set; }
        public string Description { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
    }

    /// <summary>A user or group account and the roles it holds on an item.</summary>
    public class Policy
    {
        public string GroupUserName { get; set; }
        public Role[] Roles { get; set; }
    }

    /// <summary>A report server role such as "Browser" or "Content Manager".</summary>
    public class Role
    {
        public string Name { get; set; }
    }

    public class Property
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A warning about a stored item; this catalog raises none.</summary>
    public class Warning
    {
    }
}
