/*
 * Describes how to reach the repository database: server, database, security model and
 * credentials. It also holds five grooming values, one each for full, differential and log
 * backups, files and restores.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings
{
    [DataContract]
    public class RepositoryDatabaseSettings
    {
        [DataMember]
        public string Server { get; set; }

        [DataMember]
        public string Database { get; set; }

        [DataMember]
        public byte SecurityModel { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// The grooming values are plain integers with no range check here.
        /// </summary>
        [DataMember]
        public int RepositoryGroomingFull { get; set; }

        [DataMember]
        public int RepositoryGroomingDiff { get; set; }

        [DataMember]
        public int RepositoryGroomingTLog { get; set; }
        
        [DataMember]
        public int RepositoryGroomingFile { get; set; }

        [DataMember]
        public int RepositoryGroomingRestore { get; set; }
    }
}
