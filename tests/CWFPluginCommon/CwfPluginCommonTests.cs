/*
 * Checks the dashboard helpers of the CWF plugin library: URLs built from a host name and port,
 * the Basic authorization header, and saving plugin details through a repository interface, here
 * an in-memory one.
 */
using System;
using System.Text;
using Melretro.SQLsafe.CWFPlugin.Common;
using Melretro.SQLsafe.CWFPlugin.Common.Models;
using Xunit;

namespace Melretro.Tests.CWFPluginCommon
{
    /// <summary>Melretro.SQLsafe.CWFPlugin.Common: dashboard URLs, the Basic authorization header and saving the plugin's details.</summary>
    public class CwfPluginCommonTests
    {
        private readonly CwfUrlHelper _urls = new CwfUrlHelper(new HostUrlData { HostName = "dash", PortNumber = "9292" });
        /// <summary>
        /// The expected prefix comes from the helper's data above: scheme, HostName and PortNumber,
        /// then the service path.
        /// </summary>
        private const string Base = "http://dash:9292/MelretroCoreServices/v1";

        [Fact]
        public void RegistrationUrlsPointAtTheCoreServices()
        {
            Assert.Equal(Base + "/RegisterProduct/", _urls.ProductRegistrationUrl());
            Assert.Equal(Base + "/RegisterProduct/Upgrade/12", _urls.ProductUpgradeUrl("12"));
            Assert.Equal(Base + "/Products/12", _urls.UnregisterProductUrl(12));
            Assert.Equal(Base + "/Status", _urls.GettingStatusUrl());
        }

        [Fact]
        public void ProductQueriesNeedBothNameAndVersion()
        {
            Assert.Equal(Base + "/Products/SQLsafe?version=8.0", _urls.GettingProductsUrl("SQLsafe", "8.0"));
            // A whitespace-only version counts as missing, and then the name is dropped too.
            Assert.Equal(Base + "/Products", _urls.GettingProductsUrl("SQLsafe", " "));
            // Query keys come in the order productname, instancename, version.
            Assert.Equal(Base + "/Products/IsAvailable?productname=SQLsafe&instancename=SRV1&version=8.0",
                _urls.IsPruductAvailableUrl("SQLsafe", "8.0", "SRV1"));
            Assert.Equal(Base + "/Products/IsAvailable?productname=SQLsafe&version=8.0", _urls.IsPruductAvailableUrl("SQLsafe", "8.0"));
            // A null name drops every query parameter, even when a version and an instance are
            // given.
            Assert.Equal(Base + "/Products/IsAvailable", _urls.IsPruductAvailableUrl(null, "8.0", "SRV1"));
        }

        [Fact]
        public void AuthorizationHeaderIsBasicOrEmpty()
        {
            string header = HttpWrapper.GetAuthorizationHeader(@"CORP\admin", "pw:1");
            Assert.StartsWith("Basic ", header);
            // The password's own ':' survives because the header encodes user:password as a whole;
            // decoding with Encoding.Default assumes the helper encodes with it too.
            Assert.Equal(@"CORP\admin:pw:1", Encoding.Default.GetString(Convert.FromBase64String(header.Substring("Basic ".Length))));
            // A blank user name yields an empty string, not a header.
            Assert.Equal(string.Empty, HttpWrapper.GetAuthorizationHeader(" ", "pw"));
        }

        private class MemoryRepository : ICwfInfoRepository
        {
            public CwfPluginInfo Saved;
            public CwfPluginInfo GetCwfInfo() { return Saved; }
            public void SaveCwfInfo(CwfPluginInfo cwfPluginInfo) { Saved = cwfPluginInfo; }
        }

        [Fact]
        public void SavedPluginInfoIsReadBack()
        {
            var helper = new CwfPluginInfoHelper(new MemoryRepository());
            var info = new CwfPluginInfo { ProductId = 3, Instance = "SRV1" };

            helper.SaveCwfInfo(info);

            // Same checks reference identity, so the helper must hand back the very object it
            // saved.
            Assert.Same(info, helper.GetSavedCwfInfo());
        }
    }
}
