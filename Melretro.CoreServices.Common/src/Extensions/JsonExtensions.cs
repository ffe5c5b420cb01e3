/*
 * ToJSON lets any reference type produce the JSON that JsonHelper.FromJSON reads back. It
 * serializes into a memory stream, then decodes the bytes to a string.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Melretro.CoreServices.Common.Extensions
{
    public static class JsonExtensions
    {
        /// <summary>
        /// The object's JSON text (DataContractJsonSerializer, runtime type, UTF-8).
        /// </summary>
        public static string ToJSON<T>(this T o) where T : class
        {
            // A null o throws NullReferenceException here.
            var serializer = new DataContractJsonSerializer(o.GetType());

            using (MemoryStream memStream = new MemoryStream())
            {
                serializer.WriteObject(memStream, o);
                return Encoding.UTF8.GetString(memStream.ToArray());
            }
        }
    }
}
