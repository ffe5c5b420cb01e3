/*
 * Pairs a user, identified both by an int and by a string, with a timeout value.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class UserTimeout
    {
        [DataMember]
        public int UserId { get; set; }

        [DataMember]
        public int Timeout { get; set; }

        [DataMember]
        public string User_Id { get; set; }
    }
}
