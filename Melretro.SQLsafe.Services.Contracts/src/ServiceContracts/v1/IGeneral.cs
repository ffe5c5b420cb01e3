/*
 * Declares the maintenance and diagnostic routes of the service: forcing cleanup, logging process
 * information, reporting version and status, reading and changing a stored base URL, producing a
 * WADL description, writing test project files and registering widgets. Each operation carries a
 * Description attribute, which is text for readers and tools and does not change routing.
 * ForceCleanup and LogProcessInfo use POST with no body. SetCoreServicesBaseUrl and WriteWadl use
 * PUT with their value in the query string. The remaining routes, including WriteTestProjectFiles
 * and RegisterWidgets, are mapped to GET.
 */
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Web;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IGeneral
    {
        [Description("Force Cleanup")]
        [WebInvoke(UriTemplate = "ForceCleanup", Method = "POST",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        void ForceCleanup();

        [WebInvoke(UriTemplate = "LogProcessInfo", Method = "POST",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        [Description("Log Process Information")]
        void LogProcessInfo();

        /// <summary>
        /// With a JSON response format, the string result is written as a quoted JSON string
        /// literal rather than as plain text.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetVersion", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Get the current SQL Safe version")]
        string GetVersion();

        [WebInvoke(UriTemplate = "GetServiceStatus", Method = "GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        [Description("Get the current status of the service")]
        ServiceStatusResponse GetServiceStatus();

        [Description("Get the url currently being used by SQL Elements for the MELRETRO core service")]
        [OperationContract]
        [WebInvoke(UriTemplate = "GetCoreServicesBaseUrl", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetCoreServicesBaseUrl();

        /// <summary>
        /// The new URL is itself a query value, so it must be percent-encoded. Otherwise its own ?
        /// and &amp; characters would be read as part of this route's query.
        /// </summary>
        [Description("Update the url SQL Elements will use for the MELRETRO core service")]
        [OperationContract]
        [WebInvoke(Method = "PUT",UriTemplate = "SetCoreServicesBaseUrl?url={url}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SetCoreServicesBaseUrl(string url);

        /// <summary>
        /// The WADL text comes back as a JSON-encoded string, so a caller has to unescape it before
        /// using it as a document.
        /// </summary>
        [Description("Return the Web Application Description Language file")]
        [OperationContract]
        [WebInvoke(UriTemplate = "GetWadl", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetWadl();

        /// <summary>
        /// path is a query value that names where the file is written. The method returns no
        /// content.
        /// </summary>
        [OperationContract]
        [Description("Write the Web Application Description Language file")]
        [WebInvoke(UriTemplate = "WriteWadl?path={path}", Method = "PUT",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        void WriteWadl(string path);

        /// <summary>
        /// All four values are query parameters that bind by name from the template, and the method
        /// returns no content.
        /// </summary>
        [Description("Write the test project files")]
        [OperationContract]
        [WebInvoke(UriTemplate = "WriteTestProjectFiles?path={path}&propertiesFilename={propertiesFilename}&input_rally_testcase_csv={input_rally_testcase_csv}&output_rally_testcase_csv={output_rally_testcase_csv}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void WriteTestProjectFiles(string path, string propertiesFilename, string input_rally_testcase_csv, string output_rally_testcase_csv);

        /// <summary>
        /// Mapped to GET, with no parameters and no return value.
        /// </summary>
        [OperationContract]
        [Description("Register widgets for SqlSafe")]
        [WebInvoke(UriTemplate = "RegisterWidgets", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void RegisterWidgets();
    }
}
