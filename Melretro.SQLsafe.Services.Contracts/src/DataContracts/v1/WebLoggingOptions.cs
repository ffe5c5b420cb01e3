/*
 * Carries web logging flags as a single string, which is not parsed here.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class WebLoggingOptions
    {
        [DataMember]
        public string LoggingFlags { get; set; }
    }
}
