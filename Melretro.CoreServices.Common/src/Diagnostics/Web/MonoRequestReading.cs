using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
using System.Xml;


namespace Melretro.CoreServices.Common.Diagnostics.Web
{
   /// <summary>
   /// Reads requests on Mono 6.8 as .NET does, so that what goes wrong reaching an operation is answered by the error
   /// handlers. Mono's HTTP channel reads a POST or PUT body before dispatching, and an exception there (an empty body,
   /// no Content-Type) ends the process; it never reads a DELETE body; and its request formatter reads a query value
   /// that the URI leaves out of a POST, PUT or DELETE as the body (.NET gives the parameter its default).
   /// ErrorHandlerBehavior applies this to each endpoint.
   /// </summary>
   class MonoRequestReading : IOperationBehavior
   {
      internal static void Apply(ServiceEndpoint endpoint)
      {
         if (Type.GetType("Mono.Runtime") == null)
            return;

         var binding = new CustomBinding(endpoint.Binding);
         var encoding = binding.Elements.Find<MessageEncodingBindingElement>();
         binding.Elements[binding.Elements.IndexOf(encoding)] = new EncodingElement(encoding);
         endpoint.Binding = binding;

         foreach (var operation in endpoint.Contract.Operations)
            if (operation.Behaviors.Find<MonoRequestReading>() == null)
               operation.Behaviors.Add(new MonoRequestReading());
      }

      public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
      {
         var invoke = operationDescription.Behaviors.Find<WebInvokeAttribute>();
         if (invoke != null && invoke.Method != "GET")
            dispatchOperation.Formatter = new Formatter(dispatchOperation.Formatter, operationDescription, invoke);
      }

      public void Validate(OperationDescription operationDescription) { }

      public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }

      public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }

      /// <summary>
      /// Binds each query variable that the URI leaves out to a stand-in value while Mono's formatter runs, then gives
      /// the parameter its default; for a DELETE, reads the body that Mono's channel left in the request.
      /// </summary>
      class Formatter : IDispatchMessageFormatter
      {
         private readonly IDispatchMessageFormatter _inner;
         private readonly bool _delete;
         private readonly UriTemplate _template;
         private readonly List<Tuple<string, string, int, string>> _query = new List<Tuple<string, string, int, string>>(); // variable, key, parameter, stand-in

         public Formatter(IDispatchMessageFormatter inner, OperationDescription operation, WebInvokeAttribute invoke)
         {
            _inner = inner;
            _delete = invoke.Method == "DELETE";
            string template = invoke.UriTemplate ?? operation.Name;
            _template = new UriTemplate(template);
            var parts = operation.Messages[0].Body.Parts;
            foreach (Match pair in Regex.Matches(template, @"[?&]([^&=]+)=\{([^}]+)\}"))
            {
               var part = parts.First(p => string.Equals(p.Name, pair.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
               var standIn = part.Type.IsValueType ? Convert.ToString(Activator.CreateInstance(part.Type), CultureInfo.InvariantCulture) : "-";
               _query.Add(Tuple.Create(pair.Groups[2].Value, pair.Groups[1].Value, parts.IndexOf(part), Uri.EscapeDataString(standIn)));
            }
         }

         public void DeserializeRequest(Message message, object[] parameters)
         {
            if (_delete)
               message = WithBody(message);

            Uri to = message.Headers.To;
            var match = _template.Match(OperationContext.Current.EndpointDispatcher.EndpointAddress.Uri, to);
            var missing = _query.Where(q => match.BoundVariables[q.Item1] == null).ToList();
            message.Headers.To = new Uri(to.AbsoluteUri + string.Concat(missing.Select((q, i) => (i == 0 && to.Query.Length == 0 ? "?" : "&") + q.Item2 + "=" + q.Item4)));
            _inner.DeserializeRequest(message, parameters);
            message.Headers.To = to;
            foreach (var q in missing)
               parameters[q.Item3] = null;
         }

         public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
         {
            return _inner.SerializeReply(messageVersion, parameters, result);
         }

         /// <summary>The request's body read by the channel's encoder, from Mono's request context.</summary>
         private static Message WithBody(Message message)
         {
            object context = OperationContext.Current.RequestContext, request = Property(Property(context, "Context"), "Request");
            if ((long)Property(request, "ContentLength64") == 0)
               return message;
            var encoder = (MessageEncoder)Property(Property(context, "Channel"), "Encoder");
            var body = encoder.ReadMessage((Stream)Property(request, "InputStream"), int.MaxValue, (string)Property(request, "ContentType"));
            body.Headers.To = message.Headers.To;
            body.Properties.CopyProperties(message.Properties);
            return body;
         }

         private static object Property(object target, string name)
         {
            return target.GetType().GetProperty(name).GetValue(target, null);
         }
      }

      /// <summary>The endpoint's message encoding, with the encoder below.</summary>
      class EncodingElement : MessageEncodingBindingElement
      {
         private readonly MessageEncodingBindingElement _inner;

         public EncodingElement(MessageEncodingBindingElement inner)
         {
            _inner = inner;
         }

         public override MessageVersion MessageVersion
         {
            get { return _inner.MessageVersion; }
            set { _inner.MessageVersion = value; }
         }

         public override BindingElement Clone()
         {
            return new EncodingElement((MessageEncodingBindingElement)_inner.Clone());
         }

         public override MessageEncoderFactory CreateMessageEncoderFactory()
         {
            return new EncoderFactory(new Encoder(_inner.CreateMessageEncoderFactory().Encoder));
         }
      }

      class EncoderFactory : MessageEncoderFactory
      {
         private readonly MessageEncoder _encoder;

         public EncoderFactory(MessageEncoder encoder)
         {
            _encoder = encoder;
         }

         public override MessageEncoder Encoder { get { return _encoder; } }

         public override MessageVersion MessageVersion { get { return _encoder.MessageVersion; } }
      }

      /// <summary>
      /// Takes a request without a Content-Type, and turns a body that cannot be read (an empty one too) into a message
      /// that throws when the operation's formatter reads it (400): an operation without a body parameter still runs.
      /// </summary>
      class Encoder : MessageEncoder
      {
         private readonly MessageEncoder _inner;

         public Encoder(MessageEncoder inner)
         {
            _inner = inner;
         }

         public override string ContentType { get { return _inner.ContentType; } }

         public override string MediaType { get { return _inner.MediaType; } }

         public override MessageVersion MessageVersion { get { return _inner.MessageVersion; } }

         public override bool IsContentTypeSupported(string contentType)
         {
            return contentType == null || _inner.IsContentTypeSupported(contentType);
         }

         public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
         {
            try
            {
               return _inner.ReadMessage(stream, maxSizeOfHeaders, contentType);
            }
            catch (Exception e)
            {
               return Message.CreateMessage(MessageVersion, null, new UnreadableBody(e));
            }
         }

         public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
         {
            return _inner.ReadMessage(buffer, bufferManager, contentType);
         }

         public override void WriteMessage(Message message, Stream stream)
         {
            _inner.WriteMessage(message, stream);
         }

         public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
         {
            return _inner.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
         }
      }

      class UnreadableBody : BodyWriter
      {
         private readonly Exception _error;

         public UnreadableBody(Exception error) : base(false)
         {
            _error = error;
         }

         /// <summary>Not the reader's own exception: Mono answers nothing at all for an XmlException.</summary>
         protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
         {
            throw new CoreWebFaultException(HttpStatusCode.BadRequest, "The request body cannot be read: " + _error.Message);
         }
      }
   }
}
