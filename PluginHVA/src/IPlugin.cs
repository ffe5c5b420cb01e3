/*
 * Contract a plugin implements: Initialize hands it a HostObject, and it reports URLs, starts and
 * stops REST per product, and reacts to instance, tag, database, migration and user events.
 */
using PluginCommon;

namespace PluginHVA
{
    public interface IPlugin
    {
        void Initialize(HostObject hostObj);
	    string getWebUrl(string productId);
	    string getRESTUrl(string productId);
        void StartREST(string productId, string urlAuthority);
        void StopREST(string productId);
        void ManageInstance(Product product, string status, Instance instance);
        void OnElevatedLocalTag(Product product, Tag newTag);
        void ManageDatabase(Product product, string status, Database database);
        void OnMigration(Product product, MigrateProductResult result);
        void DeleteUser(Product product, User user);
    }
}
