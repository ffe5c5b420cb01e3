/*
 * Defines a WCF REST service over JSON for operation actions. It offers a POST that filters
 * actions using a body and a GET that returns one action's details.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
	[ServiceContract]
	public interface IActionService
	{
		[OperationContract]
        [WebInvoke(Method = HttpMethod.Post, UriTemplate = "GetActions", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
		IEnumerable<OperationAction> GetActions(ActionFilter filter);

		/// <summary>
		/// The id arrives as a query string value, so the method takes a string rather than an int.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = HttpMethod.Get, UriTemplate = "GetActionDetails?actionIdInt={actionIdInt}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
		OperationActionDetails GetActionDetails(string actionIdInt);
	}
}
