/*
 * Drives the dashboard endpoints of a shared core services process with the administrator's token
 * and checks the JSON text of the answers. Most tests register a fresh product and, through
 * AddWidgets, post two widgets to it, then read them back by id, per product, per view, or as the
 * widgets still free to add. The assertions match exact JSON fragments, so field order and
 * escaping are part of what is checked. Tab order is checked directly in the repository through
 * RepositoryHelper.GetTabOrder.
 */
using System.Net.Http;
using System.Text.RegularExpressions;
using Melretro.CoreServices.Helpers;
using Xunit;

namespace Melretro.Tests.CoreServicesHosts
{
    /// <summary>
    /// The dashboard host (BaseUrl/Dashboard) through a running core services process: the widgets of a product the
    /// test registers (Inventory.Product), the two views of the repository (1 Overview, 2 Details), tab order,
    /// the DBA dashboard visibility and the users' widget configurations.
    /// </summary>
    [Collection("CoreServicesHosts")]
    public class DashboardTests : IClassFixture<CoreServicesProcess>
    {
        private readonly CoreServicesProcess _service;
        private readonly string _token;

        /// <summary>
        /// xUnit builds the class anew for each test, so the token is fetched once per test, while
        /// the process is the one fixture shared by the class.
        /// </summary>
        public DashboardTests(CoreServicesProcess service)
        {
            _service = service;
            _token = Inventory.Token(service);
        }

        [Fact]
        public void AddedWidgetsAreReadBackWithTheirProduct()
        {
            int product = Inventory.Product(), first, second;
            AddWidgets(product, out first, out second);

            // DataURI was posted with a {WidgetID} placeholder; the read-back has the new id put
            // in and its slashes JSON-escaped, e.g. id 12 gives api\/widgets\/12\/data.
            Assert.Contains("{\"ID\":" + first + ",\"Name\":\"Health\",\"PackageURI\":\"pkg\",\"Version\":\"1.0\",\"Type\":\"chart\",\"DataURI\":\"api\\/widgets\\/" + first
                + "\\/data\",", _service.Call(_token, HttpMethod.Get, "/Dashboard/Widgets/" + first));
            string ofProduct = _service.Call(_token, HttpMethod.Get, "/Dashboard/Products/" + product + "/Widgets");
            // Each widget of the product carries a Product object with the test's product id, so
            // the two widgets give exactly two matches.
            Assert.Equal(2, Regex.Matches(ofProduct, "\"Product\":\\{\"Id\":" + product + ",").Count);
            Assert.Contains("\"ID\":" + second + ",", _service.Call(_token, HttpMethod.Get, "/Dashboard/Widgets"));
        }

        [Fact]
        public void SavedLayoutIsTheViewAndLeavesTheOtherWidgetsToAdd()
        {
            int product = Inventory.Product(), first, second;
            AddWidgets(product, out first, out second);

            // Both columns are sent with ID 0 and get their ids from the service; the 60% column
            // holds Health, the 40% one is empty.
            _service.Call(_token, HttpMethod.Put, "/Dashboard/Views/2", "[{\"ID\":0,\"Width\":\"60%\",\"ColumnOrder\":1,\"Widgets\":[{\"WidgetId\":" + first
                + ",\"WidgetOrder\":1,\"Collapsed\":false}]},{\"ID\":0,\"Width\":\"40%\",\"ColumnOrder\":2,\"Widgets\":[]}]");
            string view = _service.Call(_token, HttpMethod.Get, "/Dashboard/Views/2");
            // The id given to the 60% column is needed to address its widget further down.
            int column = int.Parse(Regex.Match(view, "\"Columns\":\\[\\{\"ID\":(\\d+),\"Width\":\"60%\"").Groups[1].Value);
            Assert.Contains("\"Widgets\":[{\"WidgetId\":" + first + ",\"WidgetOrder\":1,", view);
            Assert.Contains("\"Width\":\"40%\",\"ColumnOrder\":2,\"Settings\":null,\"Widgets\":[]}", view);

            // Sent with settings null, yet the read-back below still shows the color=red settings
            // the widget was posted with, now collapsed.
            _service.Call(_token, HttpMethod.Put, "/Dashboard/Columns/" + column + "/Widgets/" + first, "{\"settings\":null,\"collapsed\":true}");
            Assert.Contains("{\"WidgetId\":" + first + ",\"WidgetOrder\":1,\"Settings\":[{\"Key\":\"color\",\"Value\":\"red\"}],\"Collapsed\":true}",
                _service.Call(_token, HttpMethod.Get, "/Dashboard/Views/2?Products=" + product + ",0"));

            // With View=2 the list leaves out widgets already placed in that view, so Health drops
            // out and Other stays.
            string toAdd = _service.Call(_token, HttpMethod.Get, "/Dashboard/Widgets?View=2");
            Assert.Contains("\"ID\":" + second + ",", toAdd);
            Assert.DoesNotContain("\"ID\":" + first + ",", toAdd);
            // A name in place of a numeric view id is answered 400.
            _service.Call(_token, HttpMethod.Get, "/Dashboard/Views/Overview", null, 400);
        }

        [Fact]
        public void ResetDealsTheDefaultWidgetsIntoTheColumns()
        {
            int first, second;
            AddWidgets(Inventory.Product(), out first, out second);

            // Resetting view 1, named Overview, places the widgets whose DefaultViews is Overview:
            // Health is in, Other (Details) is not.
            string reset = _service.Call(_token, HttpMethod.Get, "/Dashboard/Views/ResetToDefault/1");

            Assert.Contains("\"ViewName\":\"Overview\"", reset);
            Assert.Contains("{\"WidgetId\":" + first + ",\"WidgetOrder\":", reset);
            Assert.DoesNotContain("\"WidgetId\":" + second + ",", reset);
        }

        [Fact]
        public void TabOrderIsSetPerProductAndReset()
        {
            int product = Inventory.Product();

            // Keys are product ids as strings; key 1 is set as well, so the reset below can be
            // seen to change it back.
            _service.Call(_token, HttpMethod.Put, "/Dashboard/TabOrder", "[{\"Key\":\"" + product + "\",\"Value\":\"99\"},{\"Key\":\"1\",\"Value\":\"98\"}]");
            Assert.Equal("99", RepositoryHelper.GetTabOrder()[product.ToString()]);
            Assert.Equal("98", RepositoryHelper.GetTabOrder()["1"]);

            // Takes no body, but Mono's WCF ends the process on a PUT without one.
            _service.Call(_token, HttpMethod.Put, "/Dashboard/TabOrder/Reset", "{}");
            Assert.Equal("1", RepositoryHelper.GetTabOrder()["1"]);
        }

        [Fact]
        public void DbaDashboardVisibilityIsStored()
        {
            // Body and answer are the bare value; ending on 1 leaves the setting as 1 for later
            // tests.
            _service.Call(_token, HttpMethod.Put, "/Dashboard/Views/DbaDashboardVisibility", "0");
            Assert.Equal("0", _service.Call(_token, HttpMethod.Get, "/Dashboard/Views/DbaDashboardVisibility"));
            _service.Call(_token, HttpMethod.Put, "/Dashboard/Views/DbaDashboardVisibility", "1");
            Assert.Equal("1", _service.Call(_token, HttpMethod.Get, "/Dashboard/Views/DbaDashboardVisibility"));
        }

        [Fact]
        public void WidgetConfigIsTheProductsUntilTheUserSavesHisOwn()
        {
            int first, second;
            AddWidgets(Inventory.Product(), out first, out second);
            string path = "/Dashboard/Widgets/GetConfig?widgetId=" + first;
            // UserId is the signed-in administrator's, whatever id the repository gave him, not the one sent.
            string config = _service.Call(_token, HttpMethod.Get, path);
            // Captures the whole "UserId":N, fragment, so the expected JSON is built without
            // knowing N.
            string user = Regex.Match(config, "\"UserId\":\\d+,").Value;
            // Settings comes back as a JSON string holding the settings array, hence the escaped
            // quotes.
            Assert.Equal("{" + user + "\"ProductWidgetConfigId\":" + first + ",\"Settings\":\"[{\\\"Key\\\":\\\"color\\\",\\\"Value\\\":\\\"red\\\"}]\"}", config);

            // UserId 7 is sent deliberately; the next read still shows the signed-in user's id.
            _service.Call(_token, HttpMethod.Put, "/Dashboard/Widgets/CreateUpdateConfig", "{\"UserId\":7,\"ProductWidgetConfigId\":" + first + ",\"Settings\":\"{}\"}");

            Assert.Equal("{" + user + "\"ProductWidgetConfigId\":" + first + ",\"Settings\":\"{}\"}", _service.Call(_token, HttpMethod.Get, path));
            // A non-numeric widgetId is answered 400.
            _service.Call(_token, HttpMethod.Get, "/Dashboard/Widgets/GetConfig?widgetId=x", null, 400);
        }

        /// <summary>Two widgets of the product: Health in the Overview view by default, Other in Details.</summary>
        private void AddWidgets(int product, out int first, out int second)
        {
            // Both widgets go in one array; Other sets only Name and DefaultViews.
            string added = _service.Call(_token, HttpMethod.Post, "/Dashboard/Products/" + product + "/Widgets",
                "[{\"Name\":\"Health\",\"Version\":\"1.0\",\"Type\":\"chart\",\"PackageURI\":\"pkg\",\"DataURI\":\"api/widgets/{WidgetID}/data\","
                + "\"Settings\":[{\"Key\":\"color\",\"Value\":\"red\"}],\"DefaultViews\":\"Overview\"},"
                + "{\"Name\":\"Other\",\"DefaultViews\":\"Details\"}]");
            // Each id is taken from the ID field right before that widget's Name in the answer.
            first = int.Parse(Regex.Match(added, "\"ID\":(\\d+),\"Name\":\"Health\"").Groups[1].Value);
            second = int.Parse(Regex.Match(added, "\"ID\":(\\d+),\"Name\":\"Other\"").Groups[1].Value);
        }
    }
}
