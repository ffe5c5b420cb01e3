/*
 * Declares parameterless GET routes that return environment-wide summaries, statistics,
 * diagnostics and notification addresses, plus one route that needs the caller's UTC offset. Each
 * result is serialized as JSON, and none of these operations takes a body.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IEnvironmentService
    {
        [OperationContract]
        [WebInvoke(UriTemplate = "GetEnvironmentOverview", Method = "GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        EnvironmentOverview GetEnvironmentOverview();

        [OperationContract]
        [WebInvoke(UriTemplate = "GetRoiStat", Method = "GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        RoiStat GetRoiStat();

        [WebInvoke(UriTemplate = "GetManagementServiceDiagnosticResult", Method = "GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        ManagementServiceDiagnosticResult GetManagementServiceDiagnosticResult();

        /// <summary>
        /// The contract keeps utcOffset as an untyped query string, so the format it accepts is set
        /// by the implementation.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetServerStatusToday?utcOffset={utcOffset}", Method = "GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        ServerStatusToday GetServerStatusToday(string utcOffset);

        /// <summary>
        /// The result is a JSON array of strings.
        /// </summary>
        [WebInvoke(UriTemplate = "GetAddressesForNotifications", Method = "GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        IEnumerable<string> GetAddressesForNotifications();
    }
}
