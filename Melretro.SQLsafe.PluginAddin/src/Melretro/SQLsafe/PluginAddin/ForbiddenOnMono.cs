using System;
using System.Net;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Melretro.SQLsafe.PluginAddin
{
	/// <summary>
	/// Mono has no WebFaultException and answers any other exception of an operation with 500: there the proxy's
	/// 403 (SqlSafeAddinService.GetPrincipalFromRequest throws UnauthorizedAccessException on Mono) is answered by this handler.
	/// </summary>
	public class ForbiddenOnMono : IEndpointBehavior, IErrorHandler
	{
		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
		{
			endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(this);
		}

		public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
		{
			if (error is UnauthorizedAccessException)
			{
				fault = Message.CreateMessage(version, null);
				fault.Properties.Add(HttpResponseMessageProperty.Name, new HttpResponseMessageProperty { StatusCode = HttpStatusCode.Forbidden });
			}
		}

		public bool HandleError(Exception error) { return false; }
		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
		public void Validate(ServiceEndpoint endpoint) { }
	}
}
