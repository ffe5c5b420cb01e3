using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace PluginCommon.Helpers
{
    public static class DateTimeHelper
    {
        private static readonly DataContractJsonSerializer DateSerializer = new DataContractJsonSerializer(typeof(DateTime));

        /// <summary>
        /// The date as WCF JSON writes it, quotes included: "\/Date(ms)\/" for a UTC date, with a
        /// +hhmm offset after the milliseconds for a local one.
        /// </summary>
        public static string SerializeToJsonFormat(DateTime date)
        {
            using (var stream = new MemoryStream())
            {
                DateSerializer.WriteObject(stream, date);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
