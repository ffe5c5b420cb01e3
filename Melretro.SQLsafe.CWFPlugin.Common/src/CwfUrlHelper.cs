/*
 * Builds the absolute URLs of the core services REST API from one HostUrlData: every public member
 * prefixes its path with BaseUrl, and query strings are joined by plain concatenation. Only a
 * reference to the host data is kept and BaseUrl is rebuilt on each read, so host or port changes
 * made to that object later show up in URLs built afterwards.
 */
using Melretro.SQLsafe.CWFPlugin.Common.Models;

namespace Melretro.SQLsafe.CWFPlugin.Common
{
    public class CwfUrlHelper
    {
        private readonly HostUrlData _urlData;

        public CwfUrlHelper(HostUrlData urlData)
        {
            _urlData = urlData;
        }

        private string BaseUrl
        {
            get { return string.Format("{0}{1}", _urlData, "/MelretroCoreServices/v1"); }
        }

        public string PermissionsUrl
        {
            get
            {
                return string.Format("{0}{1}", BaseUrl, "/Permissions");
            }
        }

        public string RolesUrl
        {
            get { return string.Format("{0}{1}", BaseUrl, "/Roles"); }
        }

        public string UsersUrl
        {
            get { return string.Format("{0}{1}", BaseUrl, "/Users"); }
        }

        public string GettingProductsUrl(string productName, string version)
        {
            // The product segment is added only when both arguments are non-blank: ("P", "8.0")
            // gives .../Products/P?version=8.0, and a blank version gives just .../Products.
            return string.Format("{0}{1}{2}", BaseUrl, Constants.CwfApiProductsPath, (string.IsNullOrWhiteSpace(productName) || string.IsNullOrWhiteSpace(version) ? string.Empty : "/" + productName + "?version=" + version));
        }

        public string IsPruductAvailableUrl(string productName, string version, string instance = null)
        {
            return BaseUrl + Constants.CwfApiIsAvailablePath + (string.IsNullOrWhiteSpace(productName) || string.IsNullOrWhiteSpace(version) ?
                                                                        string.Empty : "?productname=" + productName + (string.IsNullOrWhiteSpace(instance) ?
                                                                        string.Empty :  "&instancename=" + instance) + "&version=" + version);
        }

        public string GettingStatusUrl()
        {
            return BaseUrl + Constants.CwfApiStatusPath;
        }

        public string ProductRegistrationUrl()
        {
            return BaseUrl + "/RegisterProduct/";
        }

        public string ProductUpgradeUrl(string proguctId)
        {
            return BaseUrl + string.Format("/RegisterProduct/Upgrade/{0}", proguctId);
        }

        public string UnregisterProductUrl(int id)
        {
            // An id of 5 yields .../Products/5.
            return BaseUrl + string.Format("{0}/{1}", "/Products", id);
        }
    }
}
