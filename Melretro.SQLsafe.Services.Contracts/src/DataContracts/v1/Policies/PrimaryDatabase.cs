/*
 * Identifies a primary database by instance name and database name for serialization.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies
{
    [DataContract]
    public class PrimaryDatabase
    {
        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public string DatabaseName { get; set; }
    }
}
