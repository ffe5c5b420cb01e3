/*
 * Defines a WCF REST service over JSON for alerts. Clients can read all alerts, one alert or a
 * group; start a refresh and poll it; and dismiss one alert, a group or all alerts. Reads use GET
 * and changes use POST. Ids and types are passed in the query string as strings.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IAlertService
    {
        [OperationContract]
        [WebInvoke(Method = HttpMethod.Get, UriTemplate = "Alerts/GetAlerts", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        IEnumerable<AlertStatus> GetStatuses();

        /// <summary>
        /// UriTemplate variables bind by name, so the alertId value in the query fills the alertId
        /// parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = HttpMethod.Get, UriTemplate = "Alerts/GetAlert?alertId={alertId}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        AlertStatus GetAlert(string alertId);

        [OperationContract]
        [WebInvoke(Method = HttpMethod.Get, UriTemplate = "Alerts/GetAlertGroup?alertType={alertType}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        IEnumerable<AlertStatus> GetAlertGroup(string alertType);

        /// <summary>
        /// Uses the literal "POST" instead of HttpMethod.Post; both hold the same string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Alerts/StartRefresh", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        void StartRefresh();

        /// <summary>
        /// Lets a client poll, after calling StartRefresh, to see whether the refresh is still
        /// running.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = HttpMethod.Get, UriTemplate = "Alerts/IsRefreshInProgress", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        bool IsRefreshInProgress();

		/// <summary>
		/// The query key alertId differs from the parameter name alertIdInt. Binding works because
		/// the variable in braces, not the query key, must match the parameter.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = HttpMethod.Post, UriTemplate = "Alerts/Dismiss?alertId={alertIdInt}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
		void DismissAlert(string alertIdInt);

		/// <summary>
		/// In the same way, the alertType query key feeds the alertTypeInt parameter.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = HttpMethod.Post, UriTemplate = "Alerts/DismissGroup?alertType={alertTypeInt}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
		void DismissAlertGroup(string alertTypeInt);

		[OperationContract]
		[WebInvoke(Method = HttpMethod.Post, UriTemplate = "Alerts/DismissAll", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
		void DismissAllAlerts();
    }
}
