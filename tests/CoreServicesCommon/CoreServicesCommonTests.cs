/*
 * Covers core services helpers: service URLs derived from the static port, masking of password
 * values in logged JSON, and reading a flat JSON object into a dictionary.
 */
using System;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Common.Extensions;
using Melretro.CoreServices.Common.Helpers;
using PluginCommon;
using Xunit;

namespace Melretro.Tests.CoreServicesCommon
{
    public class CoreServicesCommonTests
    {
        [Fact]
        public void Constants_BuildsServiceUrlsFromThePort()
        {
            // ServicePort is shared static state, so it is saved here and restored in finally to
            // let other tests see the original port.
            int port = Constants.ServicePort;
            try
            {
                Constants.ServicePort = 9393;
                string baseUrl = "http://" + Environment.MachineName + ":9393/MelretroCoreServices/v1";
                Assert.Equal(baseUrl, Constants.BaseUrl);
                Assert.Equal(baseUrl + "/Dashboard", Constants.DashboardUrl);
                Assert.Equal("http://" + Environment.MachineName + ":9393", Constants.ProductBaseUrl);
            }
            finally
            {
                Constants.ServicePort = port;
            }
        }

        [Fact]
        public void RemovePasswordFromJson_MasksOnlyPasswordValues()
        {
            // As RESTAPILogger logs a product: its JSON with the password removed.
            var product = new Product { Name = "SQLsafe", ConnectionUser = @"DOM\svc", ConnectionPassword = "s\"ecret" };
            string json = JsonHelper.RemovePasswordFromJson(product.ToJSON());

            // The escaped quote inside the password must not end the masking early, or ecret would
            // leak.
            Assert.DoesNotContain("ecret", json);
            Assert.Contains("\"ConnectionPassword\":\"*****\"", json);
            Assert.Contains("\"Name\":\"SQLsafe\"", json);
            // The C# literal expects the backslash to be written as two backslashes in the JSON.
            Assert.Contains("\"ConnectionUser\":\"DOM\\\\svc\"", json);
            // A null password is left as it is.
            Assert.Equal("{\"Password\":null}", JsonHelper.RemovePasswordFromJson("{\"Password\":null}"));
        }

        [Fact]
        public void FromJSONToDictionary_ReadsTheMinCwfConfiguration()
        {
            var config = JsonHelper.FromJSONToDictionary("{\"SQLsafe\":\"2.0\", \"SQLdm\": \"3.1.5\"}");

            // Spaces after the colon are accepted, and the values stay strings.
            Assert.Equal(2, config.Count);
            Assert.Equal("3.1.5", config["SQLdm"]);
        }
    }
}
