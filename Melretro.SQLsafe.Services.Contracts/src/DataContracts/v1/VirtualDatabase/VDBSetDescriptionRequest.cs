/*
 * Asks for a new description to be set on an action whose id is sent as a string.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.VirtualDatabase
{
    [DataContract]
    public class VDBSetDescriptionRequest
    {
        [DataMember]
        public string ActionId { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
