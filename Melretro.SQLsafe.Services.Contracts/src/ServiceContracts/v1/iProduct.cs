/*
 * Declares a WCF contract with two synchronous JSON endpoints. GET /Product returns a raw Stream
 * that WCF writes as it is, without serializing it. POST /CWF/Properties reads a NotifyProduct
 * from the request body.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Registration;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IProduct
    {
        [OperationContract(AsyncPattern = false)]
        [WebInvoke(Method = "GET", UriTemplate = "/Product", RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        Stream GetProductData();

        [OperationContract(AsyncPattern = false)]
        [WebInvoke(Method = "POST", UriTemplate = "/CWF/Properties", RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void SetDashboardLocation(NotifyProduct product);
    }
}
