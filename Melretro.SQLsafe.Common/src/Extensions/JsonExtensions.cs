using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Melretro.SQLsafe.Common.Extensions
{
    static class JsonExtensions
    {
        /// <summary>
        /// Returns the object's JSON string representation
        /// </summary>
        /// <typeparam name="T">Class type</typeparam>
        /// <param name="o">The object to convert.</param>
        /// <returns>The resultant JSON string representing the object.</returns>
        public static string ToJSON<T>(this T o) where T : class
        {
            // Uses the runtime type, so a derived object is written with all its members. The type
            // must be serializable by DataContractJsonSerializer.
            var serializer = new DataContractJsonSerializer(o.GetType());

            using (MemoryStream memStream = new MemoryStream())
            {
                serializer.WriteObject(memStream, o);
                // The serializer writes UTF-8, so the bytes decode with the same encoding.
                return Encoding.UTF8.GetString(memStream.ToArray());
            }
        }
    }
}
