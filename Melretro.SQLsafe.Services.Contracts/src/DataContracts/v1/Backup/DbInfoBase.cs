/*
 * Identifies a database by instance and database, using both an id and a name for each. Other data
 * contracts inherit these four fields.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    [DataContract]
    public class DbInfoBase
    {
        [DataMember]
        public int InstanceId { get; set; }

        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public int DatabaseId { get; set; }

        [DataMember]
        public string DatabaseName { get; set; }
    }
}
