using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace Melretro.CoreServices.Common.Helpers
{
    public static class JsonHelper
    {
        /// <summary>
        /// A string value of any member whose name ends in "password" (any case), e.g.
        /// "ConnectionPassword":"x" or "Password":"x".
        /// </summary>
        private static readonly Regex PasswordValue = new Regex("(\"[^\"]*password\"\\s*:\\s*)\"(?:[^\"\\\\]|\\\\.)*\"", RegexOptions.IgnoreCase);

        /// <summary>
        /// Reads DataContractJsonSerializer JSON (what ToJSON writes). Returns null for null or
        /// empty input, on any parse failure, or when the result is not a T; failures are logged
        /// together with the JSON text.
        /// </summary>
        public static T FromJSON<T>(string json) where T : class
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    return serializer.ReadObject(ms) as T;
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.Log(string.Format("JsonHelper.FromJSON<{0}>({1})", typeof(T), json), ex);
                return null;
            }
        }

        /// <summary>
        /// Reads a plain JSON object of string values, e.g. {"SQLsafe":"2.0"}. Invalid JSON throws.
        /// </summary>
        public static Dictionary<string, string> FromJSONToDictionary(string json)
        {
            return new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(json);
        }

        /// <summary>
        /// Masks the value of every password member for logging: "Password":"secret" becomes
        /// "Password":"*****"; null values and all other members are left as they are.
        /// </summary>
        public static string RemovePasswordFromJson(string json)
        {
            if (string.IsNullOrEmpty(json)) return json;
            return PasswordValue.Replace(json, "$1\"*****\"");
        }
    }
}
