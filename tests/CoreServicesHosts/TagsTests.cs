/*
 * Tests the bus's tag operations over HTTP against the shared core services process, signed in
 * with the administrator's token. Each test makes its own products, instances, databases and tags
 * under unique names, so no test depends on another. Steps send JSON and check fragments of the
 * answer's JSON. TagId and Inventory.IdOf read ids from the answers by matching an id immediately
 * followed by its name. AuditedChanges reads the audit table directly through the repository.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;
using System.Text.RegularExpressions;
using Melretro.CoreServices.Helpers;
using Melretro.CoreServices.Repository;
using PluginCommon;
using Xunit;

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// The bus's tag operations through a running core services process. Global tags belong to the dashboard
    /// (product 1); local tags to a product the test registers (Inventory.Product). The DELETE operations carry their
    /// tags in the body, which Mono's WCF does not read for a DELETE, so they are not run here.
    /// </summary>
    [Collection("CoreServicesHosts")]
    public class TagsTests : IClassFixture<CoreServicesProcess>
    {
        private readonly CoreServicesProcess _service;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test signs in again and gets its own
        /// token.
        /// </summary>
        private readonly string _token;

        public TagsTests(CoreServicesProcess service)
        {
            _service = service;
            _token = Inventory.Token(service);
        }

        [Fact]
        public void GlobalTagIsCreatedRenamedAndRead()
        {
            // The tag is created with an upper-case name, but TagId then looks for the lower-case
            // form, so the test relies on the service storing tag names in lower case.
            string name = Inventory.Name("G").ToLowerInvariant();
            int id = TagId(_service.Call(_token, HttpMethod.Post, "/Tags", "[{\"Name\":\"" + name.ToUpperInvariant() + "\",\"Description\":\"d\"}]"), name);

            // The rename sends only ID and NewName; the asserts below show the description is kept
            // and the change is audited under the old and new names.
            _service.Call(_token, HttpMethod.Put, "/Tags", "[{\"ID\":" + id + ",\"NewName\":\"" + name + "x\"}]");

            Assert.Contains("Renamed tag " + name + " to " + name + "x", AuditedChanges(id));
            Assert.Contains("\"ID\":" + id + ",\"Name\":\"" + name + "x\",\"Description\":\"d\",\"Product\":{\"Id\":1,", _service.Call(_token, HttpMethod.Get, "/Tag/" + id));
            Assert.Contains("\"ID\":" + id + ",", _service.Call(_token, HttpMethod.Get, "/GlobalTags"));
            Assert.Contains("\"ID\":" + id + ",", _service.Call(_token, HttpMethod.Get, "/Tags"));
            // No tag is expected 1000 ids above the one just created, so the lookup must answer
            // 404.
            _service.Call(_token, HttpMethod.Get, "/Tag/" + (id + 1000), null, 404);
        }

        [Fact]
        public void TagResourcesListTheirInstancesAndDatabases()
        {
            int product = Inventory.Product(), instance, database;
            // Gives an instance and a database to tag, both under the new product.
            Resources(product, out instance, out database);
            string name = Inventory.Name("R").ToLowerInvariant();
            int id = TagId(_service.Call(_token, HttpMethod.Post, "/Tags", "[{\"Name\":\"" + name + "\"}]"), name);

            // Per the asserts below, ResourceType 1 tags the instance and 2 tags the database, in
            // one call.
            _service.Call(_token, HttpMethod.Post, "/Tags/Resources", "{\"TagID\":" + id + ",\"Resources\":[{\"ResourceID\":" + instance
                + ",\"ResourceType\":1},{\"ResourceID\":" + database + ",\"ResourceType\":2}]}");

            Assert.Contains("[{\"Id\":" + instance + ",", _service.Call(_token, HttpMethod.Get, "/Tags/" + id + "/Instances"));
            Assert.Contains("[{\"Id\":" + database + ",", _service.Call(_token, HttpMethod.Get, "/Tags/" + id + "/Databases"));
            Assert.Contains("\"Tags\":[{\"ID\":" + id + ",", _service.Call(_token, HttpMethod.Get, "/Tags/Instances/" + id + ",0"));
            Assert.Contains("\"Tags\":[{\"ID\":" + id + ",", _service.Call(_token, HttpMethod.Get, "/Tags/Databases/" + id));
        }

        [Fact]
        public void LocalTagsBelongToTheirProduct()
        {
            // The second product is never used for tags; it shows that a local tag is not listed
            // under another product.
            int product = Inventory.Product(), other = Inventory.Product(), instance, database;
            Resources(product, out instance, out database);
            string name = Inventory.Name("L").ToLowerInvariant();
            // Local tag calls carry ProductId as a JSON string and wrap the tags in an object,
            // unlike the global calls, which send a bare array.
            int id = TagId(_service.Call(_token, HttpMethod.Post, "/Tags/Local",
                "{\"ProductId\":\"" + product + "\",\"Tags\":[{\"Name\":\"" + name + "\",\"Description\":\"local\"}]}"), name);

            _service.Call(_token, HttpMethod.Post, "/Tags/Local/Resources", "{\"ProductId\":\"" + product + "\",\"TagResource\":{\"TagID\":" + id
                + ",\"Resources\":[{\"ResourceID\":" + instance + ",\"ResourceType\":1}]}}");
            _service.Call(_token, HttpMethod.Put, "/Tags/Local", "[{\"ID\":" + id + ",\"NewName\":\"" + name + "x\"}]");

            string tags = _service.Call(_token, HttpMethod.Get, "/Products/" + product + "/Tags");
            Assert.Contains("\"ID\":" + id + ",\"Name\":\"" + name + "x\",\"Description\":\"local\",\"Product\":{\"Id\":" + product + ",", tags);
            // A product's tag list also holds the dashboard's global tags (product 1), not only
            // its own.
            Assert.Contains("\"Product\":{\"Id\":1,", tags);
            Assert.DoesNotContain("\"ID\":" + id + ",", _service.Call(_token, HttpMethod.Get, "/Products/" + other + "/Tags"));
            Assert.Contains("[{\"Id\":" + instance + ",", _service.Call(_token, HttpMethod.Get, "/Tags/" + id + "/Instances"));
        }

        [Fact]
        public void ImportMakesALocalTagGlobalOrCopiesIt()
        {
            // The previous owner of an imported tag is told through its add-in with a token for its connection user.
            int product = RepositoryHelper.CreateProduct(new CreateProduct
            {
                Name = Inventory.Name("Imp"), ShortName = "Imp", Version = "1.0", RegisteringUser = "tests", RegistrationDateTime = DateTime.UtcNow,
                Location = "localhost", ConnectionUser = @"melretro\administrator"
            }).Id;
            string moved = Inventory.Name("M").ToLowerInvariant(), kept = Inventory.Name("K").ToLowerInvariant();
            string local = _service.Call(_token, HttpMethod.Post, "/Tags/Local",
                "{\"ProductId\":\"" + product + "\",\"Tags\":[{\"Name\":\"" + moved + "\"},{\"Name\":\"" + kept + "\"}]}");
            // Both tags come back in one answer, so each id is found by its own name.
            int movedId = TagId(local, moved), keptId = TagId(local, kept);

            // The first entry has no NewTagName and, per the asserts, moves to product 1. The
            // second gets a NewTagName, which makes a global copy and leaves the original with its
            // product.
            string imported = _service.Call(_token, HttpMethod.Post, "/Tags/Global", "[{\"ID\":" + movedId + ",\"Product\":{\"Id\":" + product
                + "}},{\"ID\":" + keptId + ",\"Product\":{\"Id\":" + product + "},\"NewTagName\":\"" + kept + "-copy\"}]");

            Assert.Contains("{\"ID\":" + movedId + ",\"Name\":\"" + moved + "\",\"Description\":null,\"Product\":{\"Id\":1,", imported);
            int copyId = TagId(imported, kept + "-copy");
            Assert.Contains("\"ID\":" + copyId + ",", _service.Call(_token, HttpMethod.Get, "/GlobalTags"));
            // The copied tag's original still belongs to the registered product.
            Assert.Contains("\"Product\":{\"Id\":" + product + ",", _service.Call(_token, HttpMethod.Get, "/Tag/" + keptId));
        }

        [Fact]
        public void SearchFiltersByProductAndResource()
        {
            int product = Inventory.Product(), instance, database;
            Resources(product, out instance, out database);
            string onInstance = Inventory.Name("S").ToLowerInvariant(), bare = Inventory.Name("B").ToLowerInvariant();
            string local = _service.Call(_token, HttpMethod.Post, "/Tags/Local",
                "{\"ProductId\":\"" + product + "\",\"Tags\":[{\"Name\":\"" + onInstance + "\"},{\"Name\":\"" + bare + "\"}]}");
            int tagged = TagId(local, onInstance), untagged = TagId(local, bare);
            _service.Call(_token, HttpMethod.Post, "/Tags/Resources", "{\"TagID\":" + tagged + ",\"Resources\":[{\"ResourceID\":" + instance + ",\"ResourceType\":1}]}");

            // Products and Instances are comma-separated id lists sent as strings.
            string ofProduct = _service.Call(_token, HttpMethod.Post, "/Tags/Search", "{\"Products\":\"" + product + "\"}");
            Assert.Contains("\"ID\":" + tagged + ",", ofProduct);
            Assert.Contains("\"ID\":" + untagged + ",", ofProduct);
            // A search by product leaves out the dashboard's global tags.
            Assert.DoesNotContain("\"Product\":{\"Id\":1,", ofProduct);
            string onIt = _service.Call(_token, HttpMethod.Post, "/Tags/Search", "{\"Products\":\"" + product + "\",\"Instances\":\"" + instance + "\"}");
            Assert.Contains("\"ID\":" + tagged + ",", onIt);
            // Adding an instance narrows the result to tags on that instance, so the untagged
            // local tag drops out.
            Assert.DoesNotContain("\"ID\":" + untagged + ",", onIt);
            // "x" is not a number, so the search must fail with 400.
            _service.Call(_token, HttpMethod.Post, "/Tags/Search", "{\"Instances\":\"1,x\"}", status: 400);
        }

        [Fact]
        public void MigratedTagsAreAddedWithTheirResources()
        {
            int product = Inventory.Product(), instance, database;
            Resources(product, out instance, out database);
            string own = Inventory.Name("O").ToLowerInvariant(), global = Inventory.Name("P").ToLowerInvariant();

            // dryRun is given explicitly in the query. Per the asserts, IsGlobal false keeps a tag
            // under the product and true puts it under product 1. Its Resources are attached as it
            // is added.
            string added = _service.Call(_token, HttpMethod.Post, "/Products/" + product + "/Tags?dryRun=false",
                "[{\"Name\":\"" + own + "\",\"ProductID\":" + product + ",\"IsGlobal\":false,\"SourceID\":7,\"Resources\":[{\"ResourceID\":" + database
                + ",\"ResourceType\":2}]},{\"Name\":\"" + global + "\",\"ProductID\":" + product + ",\"IsGlobal\":true,\"SourceID\":8,\"Resources\":[]}]");

            int ownId = TagId(added, own);
            // Neither tag sends a Description, so both come back with null.
            Assert.Contains("\"Name\":\"" + own + "\",\"Description\":null,\"Product\":{\"Id\":" + product + ",", added);
            Assert.Contains("\"Name\":\"" + global + "\",\"Description\":null,\"Product\":{\"Id\":1,", added);
            Assert.Contains("[{\"Id\":" + database + ",", _service.Call(_token, HttpMethod.Get, "/Tags/" + ownId + "/Databases"));
        }

        /// <summary>The Changes of the tag's audit entries, read from the repository's audit table.</summary>
        private static List<string> AuditedChanges(int tagId)
        {
            var changes = new List<string>();
            // Reads the repository the service runs on directly, without going through the bus.
            using (var connection = RepositoryManager.OpenConnection())
            using (var command = new SqlCommand("SELECT Changes FROM Common.AuditLog WHERE TagID = @TagID", connection))
            {
                // The id is bound as a string parameter.
                command.Parameters.AddWithValue("@TagID", tagId.ToString());
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        changes.Add(reader.GetString(0));
            }
            return changes;
        }

        /// <summary>An instance and one of its databases, both registered to the product.</summary>
        private void Resources(int product, out int instance, out int database)
        {
            string name = Inventory.Name("T");
            // Instance names from Inventory.Name are already upper case, so the returned name
            // matches the sent one.
            instance = Inventory.IdOf(_service.Call(_token, HttpMethod.Post, "/Instances?productId=" + product, "[{\"Name\":\"" + name + "\"}]"), name);
            // The database is sent as "db" but looked up as "DB", relying on the service
            // upper-casing database names. UtcFirstSeen uses the WCF JSON date form, in
            // milliseconds since the Unix epoch.
            database = Inventory.IdOf(_service.Call(_token, HttpMethod.Post, "/Products/" + product + "/Databases",
                "[{\"Name\":\"db\",\"UtcFirstSeen\":\"/Date(1700000000000)/\",\"InstanceID\":" + instance + "}]"), "DB");
        }

        private static int TagId(string body, string name)
        {
            // When no tag of that name follows an ID, the group is empty and int.Parse throws,
            // which fails the test.
            return int.Parse(Regex.Match(body, "\"ID\":(\\d+),\"Name\":\"" + name + "\"").Groups[1].Value);
        }
    }
}
