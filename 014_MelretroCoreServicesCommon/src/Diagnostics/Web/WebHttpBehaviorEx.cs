using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;


namespace Melretro.CoreServices.Common.Diagnostics.Web
{
   public class WebHttpBehaviorEx : WebHttpBehavior
   {
      protected override void AddServerErrorHandlers(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher)
      {
         endpointDispatcher.ChannelDispatcher.ErrorHandlers.Clear();
         endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new ErrorHandler());
         endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new RESTAPILogger());
      }
   }
}
