/*
 * Holds the path of a master backup file and the paths of its child files keyed by number. Both
 * constructors leave ChildPaths as an empty dictionary, but deserialization bypasses them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    [DataContract]
    public class BackupLocation
    {
        public BackupLocation()
        {
            ChildPaths = new Dictionary<int, string>();
        }

        public BackupLocation(string masterBackupFilePath)
            : this()
        {
            MasterPath = masterBackupFilePath;
        }

        [DataMember]
        public string MasterPath { get; set; }

        [DataMember]
        public Dictionary<int, string> ChildPaths { get; set; }
    }
}
