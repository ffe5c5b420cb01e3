using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Errors
{


    /// <summary>
    /// Exception wrapper
    /// </summary>
    [DataContract]
    public class DefaultFaultException
    {
        /// <summary>
        /// Exception message
        /// </summary>
        [DataMember]
        public string Message { get; set; }
        
        /// <summary>
        /// Exception type (C# type name with namespaces)
        /// </summary>
        [DataMember]
        public string Type { get; set; }
        
        /// <summary>
        /// Suggested resolution
        /// </summary>
        [DataMember]
        public string Resolution { get; set; }
    }

}
