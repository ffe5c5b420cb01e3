/*
 * Serves tag operations by forwarding to RepositoryHelper, with global-tag operations pinned to
 * CwfId and local-tag operations using a product id parsed from the request body. Adding and
 * removing tag resources share one repository method, told apart only by the action string "add"
 * or "delete". Single-tag lookups parse the id with ToInt and pass the result through Found, while
 * the caller-logging overloads record the principal with LogCaller first.
 */
using System.Security.Principal;
using Melretro.CoreServices.Helpers;
using PluginCommon;

namespace Melretro.CoreServices.Bus
{
    /// <summary>
    /// Global tags belong to the dashboard (CWF) product, local tags to the product that made them.
    /// </summary>
    public partial class BusService
    {
        public Tags CreateGlobalTags(CreateTags tags)
        {
            return RepositoryHelper.RegisterProductTag(CwfId, tags);
        }

        /// <summary>
        /// Add-in path: tags of the given product.
        /// </summary>
        public Tags CreateTags(CreateTags tags, int productId)
        {
            // The product id is already an int here, so no parsing or validation happens before
            // the repository call.
            return RepositoryHelper.RegisterProductTag(productId, tags);
        }

        public void AddTagResources(TagResource tagResource)
        {
            // AddResourcesToTag also removes: the "add" or "delete" string chooses the action, as
            // DeleteTagResources shows.
            RepositoryHelper.AddResourcesToTag(tagResource, "add");
        }

        public void DeleteTagResources(TagResource tagResource)
        {
            RepositoryHelper.AddResourcesToTag(tagResource, "delete");
        }

        public Tags GetAllTags()
        {
            return RepositoryHelper.GetTags();
        }

        /// <summary>
        /// Add-in path: the product's tags and the global tags.
        /// </summary>
        public Tags GetAllTags(string productId)
        {
            return RepositoryHelper.GetTagsForProductID(ToInt(productId, "productId"));
        }

        public Tags GetAllGlobalTags()
        {
            // CwfId is the same owner id that CreateGlobalTags and DeleteGlobalTags use, so this
            // lists exactly the tags stored under it.
            return RepositoryHelper.GetTagsForProductID(CwfId);
        }

        public Tag GetTag(string ID)
        {
            return GetTag(ID, WebHelper.GetUserFromContext());
        }

        public Tag GetTag(string ID, IPrincipal principal)
        {
            LogCaller("GetTag", principal);
            return Found(RepositoryHelper.GetTag(ToInt(ID, "ID")), "Tag", ID);
        }

        public Tags ImportTags(ImportTags tags)
        {
            return RepositoryHelper.SetGlobalTags(tags);
        }

        public ProductDatabases GetTagDatabases(string id)
        {
            return GetTagDatabases(id, WebHelper.GetUserFromContext());
        }

        public ProductDatabases GetTagDatabases(string id, IPrincipal principal)
        {
            LogCaller("GetTagDatabases", principal);
            // Parsing and printing back normalises the id and rejects non-numbers early: "007"
            // reaches the repository as "7", while "abc" never does.
            return RepositoryHelper.GetTagDatabases(ToInt(id, "id").ToString());
        }

        public ProductInstances GetTagInstances(string id)
        {
            return GetTagInstances(id, WebHelper.GetUserFromContext());
        }

        public ProductInstances GetTagInstances(string id, IPrincipal principal)
        {
            LogCaller("GetTagInstances", principal);
            return RepositoryHelper.GetTagInstances(ToInt(id, "id").ToString());
        }

        public void DeleteGlobalTags(Tags tags)
        {
            // The final false marks these as global tags; DeleteLocalTags passes true with the
            // body's product id.
            RepositoryHelper.DeleteTags(tags, CwfId, false);
        }

        public void RenameTag(RenameTags renameTags)
        {
            foreach (var rename in renameTags)
            {
                RepositoryHelper.RenameTag(rename.ID, rename.NewName);
            }
        }

        public Tags AddTagsToProduct(string productID, MigrateTags tags, string dryRun)
        {
            return RepositoryHelper.AddTagsToProduct(ToInt(productID, "productID"), tags, ToBool(dryRun, "dryRun", false));
        }

        public ProductInstances GetTagInstancesForTagIDs(string ids)
        {
            // Unlike GetTagInstances, the ids are not parsed as ints here; the comma-separated
            // string is split and handed on as it is.
            return RepositoryHelper.GetTagInstances(RepositoryHelper.SplitBasedOnComma(ids));
        }

        public ProductDatabases GetTagDatabasesForTagIDs(string ids)
        {
            return RepositoryHelper.GetTagDatabases(RepositoryHelper.SplitBasedOnComma(ids));
        }

        public Tags GetFilteredTags(TagOptions options)
        {
            return RepositoryHelper.GetFilteredTags(options, CwfId);
        }

        public Tags CreateLocalTags(CreateLocalTag localTag)
        {
            // The product id arrives in the body as a string and is parsed under the name
            // "ProductId" before the tags are registered to that product.
            return RepositoryHelper.RegisterProductTag(ToInt(localTag.ProductId, "ProductId"), localTag.Tags);
        }

        public void DeleteLocalTags(DeleteLocalTag deleteLocalTag)
        {
            RepositoryHelper.DeleteTags(deleteLocalTag.Tags, ToInt(deleteLocalTag.ProductId, "ProductId"), true);
        }

        public void AddLocalTagResources(LocalTagResource localTagResource)
        {
            RepositoryHelper.AddResourcesToTag(localTagResource.TagResource, "add");
        }

        public void DeleteLocalTagResources(LocalTagResource localTagResource)
        {
            RepositoryHelper.AddResourcesToTag(localTagResource.TagResource, "delete");
        }

        public void RenameLocalTag(RenameTags renameTags)
        {
            // Local and global renames take the same path: each rename goes to
            // RepositoryHelper.RenameTag by tag id, without checking the owning product.
            RenameTag(renameTags);
        }

        /// <summary>
        /// The repository returns the product's own tags together with the global ones.
        /// </summary>
        public Tags GetAllProductTags(string productId)
        {
            return RepositoryHelper.GetTagsForProductID(ToInt(productId, "productId"));
        }
    }
}
