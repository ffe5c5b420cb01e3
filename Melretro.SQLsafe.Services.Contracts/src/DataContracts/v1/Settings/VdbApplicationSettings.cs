/*
 * Holds one virtual database setting: the default location for database files.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings
{
    [DataContract]
    public class VdbApplicationSettings
    {
        [DataMember]
        public string DefDatabaseFileLocation { get; set; }
    }
}
