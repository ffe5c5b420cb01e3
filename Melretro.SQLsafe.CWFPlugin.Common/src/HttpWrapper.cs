/*
 * Static helpers for HTTP calls made with HttpWebRequest and Basic authentication. CreateRequest
 * builds requests with a JSON content type for PostSimpleRequest, CheckIfGetResponseIsOk and
 * GetResponse, which turn failures into false or an empty string after logging. The multipart path
 * runs from MultipartFormDataPost through GetMultipartFormData, which encodes the parameters under
 * a fresh boundary, to PostForm, which sends them and lets exceptions reach the caller.
 * GetAuthorizationHeader serves both paths and is also public.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Melretro.SQLsafe.Common.Helpers;
using Melretro.SQLsafe.Common.Rest;
using TracerX;

namespace Melretro.SQLsafe.CWFPlugin.Common
{
    public class HttpWrapper
    {
        /// <summary>
        /// UTF-8 encoder for text form fields and the closing boundary; the file part headers use
        /// Encoding.UTF8 directly, which is the same encoding.
        /// </summary>
        private static readonly System.Text.Encoding encoding = System.Text.Encoding.UTF8; 
        private static readonly Logger _logX = Logger.GetLogger("HttpWrapper");
        /// <summary>
        /// Sent as Content-Type by CreateRequest and as Accept by PostForm.
        /// </summary>
        private const string ContentType = "application/json";
        /// <summary>
        /// Sends a request with no body and reports whether the server answered 200 OK.
        /// HttpWebRequest throws WebException for error statuses and connection failures, and a
        /// null request from CreateRequest throws when used; both land in the catch and yield
        /// false, and any other success code such as 204 is also false.
        /// </summary>
        public static bool PostSimpleRequest(string url,HttpVerb verb, string userName, string password)
        {
            HttpWebRequest request = CreateRequest(url, verb, userName, password);
            bool isSent = false;
            using (_logX.InfoCall(string.Format("requesting for url {0} for DELETE", url)))
            {
                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            _logX.Error(string.Format("Request failed. Received HTTP {0}", response.StatusCode));
                            isSent = false;
                        }
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            isSent = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    _logX.Error("Exception thrown in SendDELETEData: ", e);
                    isSent = false;
                }
            }
            return isSent;
        }
        /// <summary>
        /// Post Multipart Form Data
        /// </summary>
        public static HttpWebResponse MultipartFormDataPost(string postUrl, string userAgent, Dictionary<string, object> postParameters, string username, string password)
        {
            // The boundary is ten dashes plus the Guid in N format (32 hex digits), generated
            // fresh for each call.
            string formDataBoundary = String.Format("----------{0:N}", Guid.NewGuid());
            string contentType = "multipart/form-data; boundary=" + formDataBoundary;
            // Null here when encoding fails, since GetMultipartFormData logs and returns null
            // instead of throwing.
            byte[] formData = GetMultipartFormData(postParameters, formDataBoundary);
            return PostForm(postUrl, userAgent, contentType, formData, username, password);
        }

        /// <summary>
        /// Returns only the encoded body bytes, or null after logging on any error.
        /// </summary>
        public static byte[] GetMultiPartFormDataForResponse(Dictionary<string, object> postParameters)
        {
            using (_logX.InfoCall("GetMultiPartFormDataForResponse"))
            {
                try
                {
                    string formDataBoundary = String.Format("----------{0:N}", Guid.NewGuid());
                    string contentType = "multipart/form-data; boundary=" + formDataBoundary;
                    return GetMultipartFormData(postParameters, formDataBoundary);
                }
                catch (Exception e)
                {
                    _logX.Error(ExceptionHelper.GetAllErrorMessages(e, true));
                    return null;
                }
            }
        }

        /// <summary>
        /// Posts an already encoded body and returns the response for the caller to dispose. There
        /// is no catch: a URL whose request is not an HttpWebRequest, such as ftp or file, raises
        /// the NullReferenceException below, and error statuses or network failures surface as
        /// WebException from GetResponse.
        /// </summary>
        private static HttpWebResponse PostForm(string postUrl, string userAgent, string contentType, byte[] formData, string username, string password)
        {
            using (_logX.InfoCall())
            {
                HttpWebRequest request = WebRequest.Create(postUrl) as HttpWebRequest;

                if (request == null)
                {
                    throw new NullReferenceException("request is not a http request");
                }

                // Set up the request properties.
                request.Method = HttpVerb.POST.ToString();
                request.ContentType = contentType;
                request.UserAgent = userAgent;
                // A new, empty cookie container per request, so no cookies carry over between
                // calls.
                request.CookieContainer = new CookieContainer();
                // ContentLength has to be set before GetRequestStream and match the bytes written
                // below; HttpWebRequest rejects writing past it.
                request.ContentLength = formData.Length;
                request.Accept = ContentType;
                request.Headers.Add(HttpRequestHeader.Authorization, GetAuthorizationHeader(username, password));

                // Send the form data to the request.
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(formData, 0, formData.Length);
                    requestStream.Close();
                }

                return request.GetResponse() as HttpWebResponse;
            }
        }
        /// <summary>
        /// Builds a Basic scheme value from base64 of "username:password" in Encoding.Default
        /// bytes: user a with password b gives "a:b", then "Basic YTpi". A blank or whitespace
        /// username returns an empty string, and a null password adds nothing after the colon.
        /// </summary>
        public static string GetAuthorizationHeader(string username, string password)
        {
            if (!string.IsNullOrWhiteSpace(username))
                return string.Format("Basic {0}",
                    Convert.ToBase64String(
                        Encoding.Default.GetBytes(System.Text.RegularExpressions.Regex.Replace(username + ":" + password, @"\\", @"\"))));
            return string.Empty;
        }
        /// <summary>
        /// Get multipart form data
        /// </summary>
        private static byte[] GetMultipartFormData(Dictionary<string, object> postParameters, string boundary)
        {
            // Each dictionary entry becomes one part starting with --boundary and a
            // Content-Disposition line; a CRLF goes before every part but the first, FileParameter
            // values add a filename and Content-Type header and raw bytes, and other values go
            // through string.Format, so null becomes empty. For {"a": "1"} and boundary B the body
            // is --B, the disposition for a, a blank line, 1, then CRLF--B--CRLF. Any exception,
            // such as null parameters or a FileParameter with null File, is logged and yields
            // null.
            using (_logX.InfoCall("GetMultipartFormData"))
            {
                try
                {
                    Stream formDataStream = new System.IO.MemoryStream();
                    bool needsCLRF = false;

                    foreach (var param in postParameters)
                    {
                        if (needsCLRF)
                            formDataStream.Write(System.Text.Encoding.UTF8.GetBytes("\r\n"), 0, System.Text.Encoding.UTF8.GetByteCount("\r\n"));
                        needsCLRF = true;
                        if (param.Value is FileParameter)
                        {
                            FileParameter fileToUpload = (FileParameter)param.Value;
                            string header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n", boundary, param.Key, fileToUpload.FileName ?? param.Key, fileToUpload.ContentType ?? "application/octet-stream");
                            formDataStream.Write(System.Text.Encoding.UTF8.GetBytes(header), 0, System.Text.Encoding.UTF8.GetByteCount(header));
                            formDataStream.Write(fileToUpload.File, 0, fileToUpload.File.Length);
                        }
                        else
                        {
                            string postData = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}", boundary, param.Key, param.Value);
                            formDataStream.Write(encoding.GetBytes(postData), 0, encoding.GetByteCount(postData));
                        }
                    }

                    string footer = "\r\n--" + boundary + "--\r\n";
                    formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));
                    // Rewinds the stream so the whole body is copied into the array.
                    formDataStream.Position = 0;
                    byte[] formData = new byte[formDataStream.Length];
                    formDataStream.Read(formData, 0, formData.Length);
                    formDataStream.Close();

                    return formData;
                }
                catch (Exception e)
                {
                    _logX.Error(ExceptionHelper.GetAllErrorMessages(e, true));
                    return null;
                }
            }
        }
        /// <summary>
        /// Create http web request
        /// </summary>
        /// <param name="method">This parameter can be either POST, PUT , GET or DELETE</param>
        /// <param name="userName">This parameter will hold the username if we are using windows authentication</param>
        /// <param name="password">This parameter will hold the password if we are using windows authentication</param>
        /// <returns>http web request </returns>
        private static HttpWebRequest CreateRequest(string url, HttpVerb method, string userName, string password)
        {
            // Returns null when the request cannot be built, for example an invalid URL or a
            // non-HTTP scheme that fails the cast; callers then fail on first use inside their own
            // try blocks.
            try
            {
                _logX.Info(string.Format("creating request for url{0}", url));
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method.ToString();
                request.ContentType = ContentType;
                request.Headers.Add(HttpRequestHeader.Authorization, GetAuthorizationHeader(userName, password));
                return request;
            }
            catch (Exception e)
            {
                _logX.Error("Exception thrown in CreateRequest: ", e);
            }
            return null;
        }
        /// <summary>
        /// Check if url  responds with Ok
        /// </summary>
        /// <param name="url">The link that will be tested</param>
        /// <param name="userName">This will be used in case of windows authentication user credentials </param>
        /// <param name="password">This will be used in case of windows authentication user credentials</param>
        public static bool CheckIfGetResponseIsOk(string url, string userName, string password)
        {
            // Any WebException, including error statuses and unreachable hosts, is logged as a
            // warning and gives false; only status 200 counts, so other 2xx codes also give false.
            HttpWebRequest request = CreateRequest(url, HttpVerb.GET, userName, password);

            try
            {
                using (var Response = (HttpWebResponse)request.GetResponse())
                    return Response.StatusCode == HttpStatusCode.OK;
            }
            catch (WebException e)
            {
                _logX.Warn(" The response was not OK because: ", e);
                return false;
            }
            catch (Exception e)
            {
                _logX.Error("Exception thrown in CheckIfResponseIsOK: ", e);
            }
            finally
            {
                request = null;
            }

            return false;
        }

        /// <summary>
        /// Get response
        /// </summary>
        /// <param name="userName">This parameter will hold the username if we are using windows authentication</param>
        /// <param name="password">This parameter will hold the password if we are using windows authentication</param>
        /// <returns>Response from server</returns>
        public static string GetResponse(string url, string userName, string password)
        {
            // Returns the body text, an empty string for empty bodies or any failure, and the
            // literal "Authentication Error" when the exception message equals the framework's 403
            // text, compared ignoring case.
            HttpWebRequest request = CreateRequest(url, HttpVerb.GET, userName, password);
            var response = string.Empty;
            try
            {
                using (var webResponse = (HttpWebResponse)request.GetResponse())
                {
                    // A success status other than 200, such as 201, throws here and ends in the
                    // catch below, so the method returns an empty string.
                    if (webResponse.StatusCode != HttpStatusCode.OK)
                    {
                        var message = String.Format("Request failed. Received HTTP {0}", webResponse.StatusCode);
                        throw new ApplicationException(message);
                    }
                    // ContentLength is -1 when the server sends no length, which still reads the
                    // stream; only an explicit 0 skips it.
                    if (webResponse.ContentLength != 0)
                    {
                        using (var stream = webResponse.GetResponseStream())
                        {
                            if (stream != null)
                                using (var reader = new StreamReader(stream))
                                {
                                    response = reader.ReadToEnd();
                                }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message.Equals("The remote server returned an error: (403) Forbidden.", StringComparison.CurrentCultureIgnoreCase))
                    return "Authentication Error";
                _logX.Error("Exception thrown in GetResponse where url = " + url, e);
            }
            finally
            {
                request = null;
            }

            return response;
        }
    }
}
