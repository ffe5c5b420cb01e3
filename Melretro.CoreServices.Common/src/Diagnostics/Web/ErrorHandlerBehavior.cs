/*
 * Attaches ErrorHandler to WCF channel dispatchers so that faults reach clients as the JSON
 * replies that handler builds. As an endpoint behavior it adds one handler to the endpoint's
 * channel dispatcher and runs MonoRequestReading.Apply during Validate. As a service behavior it
 * adds one to each channel dispatcher of the host.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;


namespace Melretro.CoreServices.Common.Diagnostics.Web
{
   [AttributeUsage(AttributeTargets.Class)]
   public class ErrorHandlerBehavior : Attribute, IEndpointBehavior, IServiceBehavior
   {
      #region IEndpointBehavior

      // On Mono, requests are read so that the error handlers answer what goes wrong (MonoRequestReading).
      public void Validate(ServiceEndpoint endpoint) { MonoRequestReading.Apply(endpoint); }

      public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

      public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
      {
         endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new ErrorHandler());
      }

      public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

      #endregion

      #region IServiceBehavior

      public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

      public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, 
                                    Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

      public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
      {
         var channelDispatchers = serviceHostBase.ChannelDispatchers;
         // Runs while the host opens, over the dispatchers built by then, and every one of them
         // gets its own new ErrorHandler instance.
         foreach (ChannelDispatcher cd in channelDispatchers)
         {
            cd.ErrorHandlers.Add(new ErrorHandler());
         }
      }

      #endregion
   }
}
