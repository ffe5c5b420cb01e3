/*
 * Declares a WCF REST contract for batch SQL Server Agent operations. Each operation takes a JSON
 * array of instance ids as its body, e.g. [3, 7], and returns a dictionary keyed by instance id.
 */
using Melretro.SQLsafe.Shared;
using Melretro.SQLsafe.Common.Helpers;
using Melretro.SQLsafe.Common.SqlServer;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface ISqlServerAgentService
    {
        /// <summary>
        /// The list parameter is the bare body. The result maps each instance id to a
        /// SqlAgentState.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetSqlAgentState", Method = "POST",
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json)]
        Dictionary<int, SqlAgentState> GetSqlAgentState(List<int> instanceId);

        /// <summary>
        /// Returns a string for each instance id rather than a status enum.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "StartAgent", Method = "POST",
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json)]
        Dictionary<int, string> StartAgent(List<int> instanceIds);

        /// <summary>
        /// Maps each requested instance id to its SqlServerEditionType.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetInstanceEdition", Method = "POST",
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json)]
        Dictionary<int, SqlServerEditionType> GetInstanceEdition(List<int> instanceIds);
    }
}
