/*
 * Declares a WCF REST contract that lists virtual databases selected by an ActionFilter and sets a
 * virtual database's description. Both operations are POSTs with a JSON body.
 */
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.VirtualDatabase;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IVirtualDatabaseService
    {
        /// <summary>
        /// The ActionFilter object is the request body. The reply is a list of VirtualDatabase
        /// records.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetVirtualDatabase", Method = "POST",
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json)]
        List<DataContracts.v1.VirtualDatabase.VirtualDatabase> GetVirtualDatabase(ActionFilter filter);

        /// <summary>
        /// The VDBSetDescriptionRequest is the body, and the reply is a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "SetVirtualDatabaseDescription", Method = "POST",
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json)]
        bool SetVirtualDatabaseDescription(VDBSetDescriptionRequest request);
    }
}
