/*
 * Declares a WCF REST contract for per-user timeout records. One POST stores a UserTimeout, and
 * two GETs return all records or a single one looked up by user id.
 */
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IUsersTimeoutService
    {
        /// <summary>
        /// A single operation serves both insert and update. The UserTimeout object is the whole
        /// request body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "AddOrUpdate", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void AddOrUpdate(UserTimeout timeout);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetTimeouts", Method = "GET",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<UserTimeout> GetTimeouts();

        /// <summary>
        /// userId is bound from the query string as a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetTimeout?userId={userId}", Method = "GET",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        UserTimeout GetTimeout(string userId);
    }
}
