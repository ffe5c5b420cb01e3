using System;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using TracerX;


namespace Melretro.CoreServices.Common.Diagnostics.Web
{
   /// <summary>
   /// This class handles the exceptions that need to be passed to the client.
   /// It provides a faultContract that is of generic type JsonExceptionWrapper, so that it can be 
   /// easily serialized in a json format as defined in the DataContractJsonSerializer class. 
   /// </summary>   
   class ErrorHandler : IErrorHandler
   {
      /// <summary>
      /// One logger shared by every ErrorHandler instance, since the field is static.
      /// </summary>
      private static Logger _logX = Logger.GetLogger("ErrorHandler");

      /// <summary>
      /// Logs the exception then returns false: the fault ProvideFault makes is still sent. Mono writes no
      /// reply at all for an error outside an operation once a handler returns true.
      /// </summary>
      /// <param name="x">The exception thrown by the WCF method called.</param>
      public bool HandleError(Exception x)
      {
         // x may be null here; the scope text then uses a fixed message, so building it never
         // reads x.Message.
         using (_logX.ErrorCall(string.Format("HandleError({0})", x == null ? "null exception!" : x.Message)))
         {
            ExceptionLogger.Log(_logX, "Exception:", x);

            return false;
         }
      }

      /// <summary>
      /// This method provides the message that has to be passed to the client.
      /// </summary>
      /// <param name="error">Exception corresponding to the error that occurred in the WCF call.</param>
      /// <param name="version">The SOAP version of the message to be communicated.</param>
      /// <param name="fault">The SOAP fault message that has to be passed to the client.</param>
      public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
      {
         // Assigned on every path, either in the try block or through the out parameter of
         // FallbackFaultCreation.
         HttpResponseMessageProperty httpResponseMessage;

         //If the exception corresponds to a WCF fault exception implement the JSON serializer, otherwise follow the 
         //existing mechanism for exception serializer(built-in).

         if (error is FaultException && error.GetType().IsGenericType)
         {
            try
            {
               // Detail is read by reflection from the closed generic fault type. A null detail
               // throws at detail.GetType() below, and that, like any failure in this block, falls
               // back to the wrapper fault.
               object detail = error.GetType().GetProperty("Detail").GetGetMethod().Invoke(error, null);

               //Replace the method that is being used to serialize the contents in the WCF message body to 
               //DataContractJsonSerializer.

               DataContractJsonSerializer json = new DataContractJsonSerializer(detail.GetType());

               // The serializer is built for the runtime type of the detail, so a subclass
               // instance is written with its own members.
               fault = Message.CreateMessage(version, "", detail, json);

               // Tell WCF to use JSON encoding rather than default XML

               WebBodyFormatMessageProperty jsonFormat = new WebBodyFormatMessageProperty(WebContentFormat.Json);

               // Without this property the reply body is written as XML.
               fault.Properties.Add(WebBodyFormatMessageProperty.Name, jsonFormat);

               // Null when the fault type has no public StatusCode property; such faults answer
               // 400 below.
               var statusCode = error.GetType().GetProperty("StatusCode");
               if (statusCode != null)
               {
                  // A WebFaultException<T>: its StatusCode, read like Detail above

                  httpResponseMessage = new HttpResponseMessageProperty { StatusCode = (HttpStatusCode)statusCode.GetValue(error, null) };
               }
               else
               {
                  // A generic fault that carries no status code is answered as a client error.
                  httpResponseMessage = new HttpResponseMessageProperty { StatusCode = HttpStatusCode.BadRequest };
               }

               //The status description should ideally be a useful information that corresponds to the error message.
               //But the HttpResponseMessageProperty class performs a check on the StatusDescription property, so that the data that gets
               //set here is in compliance with the RFC that defines the reason phrase.
               //Error Message: "StatusDescription must only contain printable ANSI US-ASCII characters except CR and LF"

               httpResponseMessage.StatusDescription = error.Message + "  "  + "See fault object for more information.";

               // Create the reply message and add the HTTP response mesasge property

               fault.Properties.Add(HttpResponseMessageProperty.Name, httpResponseMessage);
            }
            catch (Exception e)
            {
               // Only the message is logged at warning level; the full exception goes to the debug
               // log on the next line.
               _logX.WarnFormat("Error occured in error handler. Exception: {0}", e.Message);
               _logX.Debug(e);

               // execute as backup/fallback
               FallbackFaultCreation(error, version, out fault, out httpResponseMessage);
            }
         }
         else
         {
            //Creating a new message object in JSON serialization and assigning it to the fault message.
            //In JSON serialization, the msg.CreateMessage accepts 3 arguments, the type of SOAP being used,body.WriteStart()
            //of the message being passed and the Exception type that is passed as a paramato ProvideFault()

            FallbackFaultCreation(error, version, out fault, out httpResponseMessage);
         }
      }

      /// <summary>
      /// Used for every non-generic exception and for any failure in the JSON path above. error
      /// must not be null, because its Message is read for the status description.
      /// </summary>
      private static void FallbackFaultCreation(Exception error, MessageVersion version, out Message fault, out HttpResponseMessageProperty httpResponseMessage)
      {
         fault = Message.CreateMessage(version, "", new JsonExceptionWrapper(error), new DataContractJsonSerializer(typeof(JsonExceptionWrapper)));

         // Tell WCF to use JSON encoding rather than default XML

         WebBodyFormatMessageProperty jsonFormat = new WebBodyFormatMessageProperty(WebContentFormat.Json);

         fault.Properties.Add(WebBodyFormatMessageProperty.Name, jsonFormat);

         // Modify the response message's status code.

         httpResponseMessage = new HttpResponseMessageProperty();

         // Standard server error

         if (error is CoreWebFaultException)
         {
            // We know this is safe because of the condition in the if statement

            httpResponseMessage.StatusCode = ((CoreWebFaultException)error).StatusCode;
         }
         else if (error is EndpointNotFoundException)
         {
            // Mono's answer to a URL that no operation matches; .NET answers it 404 before any error handler.

            httpResponseMessage.StatusCode = HttpStatusCode.NotFound;
         }
         else
         {
            // Any other exception answers 500.
            httpResponseMessage.StatusCode = HttpStatusCode.InternalServerError;
         }
         // CR and LF become XML character references, so the description carries no line break.
         // For example, "a\r\nb" becomes "a&#13;&#10;b". Other characters pass through unchanged.
         httpResponseMessage.StatusDescription = error.Message.Replace("\n", @"&#10;").Replace("\r", @"&#13;");

         // Create the reply message and add the HTTP response mesasge property

         fault.Properties.Add(HttpResponseMessageProperty.Name, httpResponseMessage);
      }
   }
}
