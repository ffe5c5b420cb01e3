using System;
using System.Net;

namespace Melretro.CoreServices.Common
{
    /// <summary>
    /// A failed REST call with the HTTP status it should be answered with (500 when none is
    /// given). Not derived from WebFaultException, which Mono lacks at run time.
    /// </summary>
    [Serializable]
    public class CoreWebFaultException : Exception
    {
        public HttpStatusCode StatusCode { get; private set; }

        public CoreWebFaultException(HttpStatusCode statusCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public CoreWebFaultException(string message)
            : this(HttpStatusCode.InternalServerError, message)
        {
        }

        public CoreWebFaultException(string message, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = HttpStatusCode.InternalServerError;
        }
    }
}
