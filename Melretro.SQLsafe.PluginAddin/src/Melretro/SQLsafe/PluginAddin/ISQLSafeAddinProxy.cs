/*
 * Declares a WCF web contract that sends every GET, POST, PUT and DELETE request, whatever its
 * path, to one of four catch-all operations. Request and response bodies pass as raw streams, so
 * the implementing class handles the bytes itself.
 */
using System.ComponentModel;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Melretro.SQLsafe.PluginAddin
{
    [ServiceContract]
    public interface ISQLSafeAddinProxy
    {
        /// <summary>
        /// UriTemplate "*" matches any path, so the implementation must read the requested path
        /// from the request context. GET takes no body parameter.
        /// </summary>
        [Description("Proxy API to all SQLSafe API's")]
        [OperationContract(AsyncPattern = false), WebInvoke(Method = "GET", UriTemplate = "*", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Stream GETAPI();

        /// <summary>
        /// A Stream parameter receives the raw request body without JSON deserialization.
        /// </summary>
        [Description("Proxy API to all SQLSafe API's")]
        [OperationContract(AsyncPattern = false), WebInvoke(Method = "POST", UriTemplate = "*", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Stream POSTAPI(Stream streamdata);

        [Description("Proxy API to all SQLSafe API's")]
        [OperationContract(AsyncPattern = false), WebInvoke(Method = "PUT", UriTemplate = "*", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Stream PUTAPI(Stream streamdata);

        [Description("Proxy API to all SQLSafe API's")]
        [OperationContract(AsyncPattern = false), WebInvoke(Method = "DELETE", UriTemplate = "*", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Stream DELETEAPI(Stream streamdata);
    }
}
