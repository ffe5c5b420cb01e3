/*
 * Extends WCF's REST behavior in two ways. Its error-handler hook leaves only an ErrorHandler
 * followed by a RESTAPILogger on the channel dispatcher, and it installs
 * MostSpecificOperationSelector. That selector lets the base decide whether any template matches
 * the URL. It then ranks with Compare every template of the request's HTTP method that does, and
 * returns the best operation's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;


namespace Melretro.CoreServices.Common.Diagnostics.Web
{
   public class WebHttpBehaviorEx : WebHttpBehavior
   {
      protected override void AddServerErrorHandlers(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher)
      {
         // The base method is not called and the list is emptied first, so only these two handlers
         // remain, in this order.
         endpointDispatcher.ChannelDispatcher.ErrorHandlers.Clear();
         endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new ErrorHandler());
         endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new RESTAPILogger());
      }

      protected override WebHttpDispatchOperationSelector GetOperationSelector(ServiceEndpoint endpoint)
      {
         return new MostSpecificOperationSelector(endpoint);
      }
   }

   /// <summary>
   /// Mono runs the first operation, in declaration order, whose template matches the URL: /Views/{viewname} takes
   /// /Views/DbaDashboardVisibility, /Widgets takes /Widgets?View=1. This picks among the operations of the request's
   /// method whose templates match: a literal segment before a variable (as .NET's UriTemplateTable does), then the
   /// template whose query variables the request sends, then the one with fewer query variables.
   /// When none of them matches, 405, as .NET answers.
   /// </summary>
   class MostSpecificOperationSelector : WebHttpDispatchOperationSelector
   {
      private readonly Uri _baseAddress;
      /// <summary>
      /// One entry per templated operation, holding the HTTP method, the parsed template and the
      /// operation name, kept in contract order.
      /// </summary>
      private readonly List<Tuple<string, UriTemplate, string>> _operations = new List<Tuple<string, UriTemplate, string>>();

      public MostSpecificOperationSelector(ServiceEndpoint endpoint) : base(endpoint)
      {
         _baseAddress = endpoint.Address.Uri;
         foreach (var operation in endpoint.Contract.Operations)
         {
            var get = operation.Behaviors.Find<WebGetAttribute>();
            var invoke = operation.Behaviors.Find<WebInvokeAttribute>();
            // WebGet wins over WebInvoke, and a WebInvoke with no Method counts as POST. An
            // operation with no UriTemplate is never entered here, so it can never be chosen.
            string template = get != null ? get.UriTemplate : invoke != null ? invoke.UriTemplate : null;
            if (template != null)
               _operations.Add(Tuple.Create(get != null ? "GET" : invoke.Method ?? "POST", new UriTemplate(template), operation.Name));
         }
      }

      protected override string SelectOperation(ref Message message, out bool uriMatched)
      {
         string selected = base.SelectOperation(ref message, out uriMatched);
         object property;
         // If the base matched no template, or there is no HTTP request property to read the
         // method from, the base's result stands.
         if (!uriMatched || !message.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property))
            return selected;
         string method = ((HttpRequestMessageProperty)property).Method;
         Tuple<string, UriTemplate, string> best = null;
         UriTemplateMatch bestMatch = null;
         foreach (var operation in _operations.Where(o => string.Equals(o.Item1, method, StringComparison.OrdinalIgnoreCase)))
         {
            var match = operation.Item2.Match(_baseAddress, message.Headers.To);
            // Only a strictly higher rank replaces the best, so a tie keeps the earlier operation.
            if (match != null && (best == null || Compare(operation.Item2, match, best.Item2, bestMatch) > 0))
            {
               best = operation;
               bestMatch = match;
            }
         }
         // Reached when the URL fits only templates of other methods, e.g. a GET to a URL that
         // just a POST template accepts.
         return best != null ? best.Item3 : throw new CoreWebFaultException(HttpStatusCode.MethodNotAllowed, "Method not allowed");
      }

      private static int Compare(UriTemplate a, UriTemplateMatch aMatch, UriTemplate b, UriTemplateMatch bMatch)
      {
         // The query part and the outer slashes are dropped before splitting, so Items/{id}?v={v}
         // yields Items and {id}. The first position where one segment is literal and the other is
         // a variable or * decides. Segments past the shorter path are never compared.
         string[] aPath = a.ToString().Split('?')[0].Trim('/').Split('/'), bPath = b.ToString().Split('?')[0].Trim('/').Split('/');
         for (int i = 0; i < Math.Min(aPath.Length, bPath.Length); i++)
         {
            bool aLiteral = !aPath[i].StartsWith("{") && aPath[i] != "*", bLiteral = !bPath[i].StartsWith("{") && bPath[i] != "*";
            if (aLiteral != bLiteral)
               return aLiteral ? 1 : -1;
         }
         // Counts the query variables the request actually bound. For List?View={v} against List
         // with ?View=1, a counts 1 and b counts 0, so a wins.
         int aSent = a.QueryValueVariableNames.Count(n => aMatch.BoundVariables[n] != null);
         int bSent = b.QueryValueVariableNames.Count(n => bMatch.BoundVariables[n] != null);
         if (aSent != bSent)
            return aSent - bSent;
         // The template with fewer declared query variables wins: 0 against 2 returns 2, favouring
         // a, and 0 means a full tie.
         return b.QueryValueVariableNames.Count - a.QueryValueVariableNames.Count;
      }
   }
}
