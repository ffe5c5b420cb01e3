using System;
using System.IO;
using System.Net;
using System.Text;

namespace Melretro.CoreServices.Common.Rest
{
    /// <summary>
    /// Sends one JSON request: set EndPoint, Method and PostData, then MakeRequest.
    /// </summary>
    public class RestClient
    {
        /// <summary>
        /// Headers sent with every request of the process (the core services put their own
        /// Authorization here); SetAuthenticationHeader overrides the Authorization of one client.
        /// </summary>
        public static WebHeaderCollection StandardHeaders = new WebHeaderCollection();

        private string _authorization;

        public string EndPoint { get; set; }
        public HttpVerb Method { get; set; }
        public string PostData { get; set; }

        public RestClient()
        {
            Method = HttpVerb.GET;
        }

        /// <summary>
        /// Basic authentication with the given account ("DOMAIN\user") and password.
        /// </summary>
        public void SetAuthenticationHeader(string userName, string password)
        {
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
        }

        /// <summary>
        /// Returns the response body. A failed connection or an error status throws WebException.
        /// </summary>
        public string MakeRequest()
        {
            var request = (HttpWebRequest)WebRequest.Create(EndPoint);
            request.Method = Method.ToString();
            request.ContentType = "application/json";
            request.Accept = "application/json";
            request.Headers.Add(StandardHeaders);
            if (_authorization != null)
                request.Headers[HttpRequestHeader.Authorization] = _authorization;

            if (!string.IsNullOrEmpty(PostData) && Method != HttpVerb.GET)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(PostData);
                request.ContentLength = bytes.Length;
                using (Stream body = request.GetRequestStream())
                {
                    body.Write(bytes, 0, bytes.Length);
                }
            }
            else if (Method != HttpVerb.GET)
            {
                request.ContentLength = 0;
            }

            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
