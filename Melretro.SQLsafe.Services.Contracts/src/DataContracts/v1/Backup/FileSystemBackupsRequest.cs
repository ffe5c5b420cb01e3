/*
 * Asks for backups of a named database found under a list of file system locations, with a flag
 * marking the server as remote.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    [DataContract]
    public class FileSystemBackupsRequest
    {
        [DataMember]
        public List<string> BackupLocations { get; set; }

        [DataMember]
        public string DatabaseName { get; set; }

        [DataMember]
        public bool RemoteServer { get; set; }
    }
}
