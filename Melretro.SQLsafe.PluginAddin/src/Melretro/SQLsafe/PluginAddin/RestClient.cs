/*
 * Builds one HttpWebRequest per call from EndPoint, Method and PostData, and writes a body for any
 * verb except GET. The response comes back either as text or deserialized from JSON. Both
 * MakeRequest overloads go through GetResponse and dispose the response after reading it.
 * HttpWebRequest already throws WebException for error statuses, and GetResponse additionally
 * rejects any other reply that is not 200 OK.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Melretro.SQLsafe.PluginAddin
{
    /// <summary>
    /// Sends one JSON request to the SQL safe management service and returns the reply body.
    /// A non-OK reply throws; the callers log it or turn it into a fault.
    /// </summary>
    public class RestClient
    {
        private const string ContentType = "application/json";

        public string EndPoint { get; set; }
        public HttpVerb Method { get; set; }
        public string PostData { get; set; }

        public RestClient(string endpoint, HttpVerb method)
            : this(endpoint, method, string.Empty)
        {
        }

        public RestClient(string endpoint, HttpVerb method, string postData)
        {
            EndPoint = endpoint;
            Method = method;
            PostData = postData;
        }

        public string MakeRequest()
        {
            using (var response = GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Reads the reply as the management service's WCF JSON (DataContractJsonSerializer format).
        /// </summary>
        public T MakeRequest<T>()
        {
            using (var response = GetResponse())
            using (var stream = response.GetResponseStream())
            {
                // The deserializer reads straight from the response stream, and the cast fails if
                // the JSON does not map to T.
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        private HttpWebResponse GetResponse()
        {
            var request = (HttpWebRequest)WebRequest.Create(EndPoint);
            // The enum member name becomes the HTTP verb, so each HttpVerb name must be a valid
            // method.
            request.Method = Method.ToString();
            request.ContentType = ContentType;

            if (Method != HttpVerb.GET)
            {
                // A null PostData is sent as an empty body.
                var bytes = Encoding.UTF8.GetBytes(PostData ?? string.Empty);
                // The length is set even when it is zero, so a POST without data still declares
                // Content-Length: 0 and no request stream is opened.
                request.ContentLength = bytes.Length;
                if (bytes.Length > 0)
                {
                    using (var writeStream = request.GetRequestStream())
                    {
                        writeStream.Write(bytes, 0, bytes.Length);
                    }
                }
            }

            var response = (HttpWebResponse)request.GetResponse();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                var message = String.Format("Request failed. Received HTTP {0}", response.StatusCode);
                // The response is closed here because the caller never receives it once the
                // exception is thrown.
                response.Close();
                throw new ApplicationException(message);
            }
            return response;
        }
    }
}
