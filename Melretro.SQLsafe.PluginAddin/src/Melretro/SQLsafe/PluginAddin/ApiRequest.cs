/*
 * Holds one request's URL, method and parameters as strings for data-contract serialization.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Melretro.SQLsafe.PluginAddin
{
    [DataContract]
    public class ApiRequest
    {
        /// <summary>
        /// The Order values make the members serialize as URL, Method, Paramaters.
        /// </summary>
        [DataMember(Order = 1)]
        public string URL { get; set; }
        [DataMember(Order = 2)]
        public string Method { get; set; }
        [DataMember(Order = 3)]
        public string Paramaters { get; set; }

    }
}
