/*
 * Builds the v2 web contract by inheriting IWebServiceV1, IGeneral and IProduct, and adds one GET
 * that returns the API version as a string.
 */
using Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v2
{
    [ServiceContract]
    public interface IWebServiceV2 : IWebServiceV1, IGeneral, IProduct
    {
        /// <summary>
        /// The Description text is metadata only; the route comes from the GetApiVersion template.
        /// </summary>
        [Description("Get the current SQL Safe API version")]
        [OperationContract]
        [WebInvoke(UriTemplate = "GetApiVersion", Method = "GET",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        string GetApiVersion();
    }
}
