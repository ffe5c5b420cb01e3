/*
 * Serializable input naming a backup set by GUID, with its encryption password, a string-to-string
 * map of database file locations and a nested CombinedBackupRequest.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards
{
    [DataContract]
    public class DatabaseInitializationModel
    {
        [DataMember]
        public Guid BackupSetGuid { get; set; }
        [DataMember]
        public string EncryptionPassword { get; set; }
        [DataMember]
        public Dictionary<string, string> DatabaseFileLocations { get; set; }
        [DataMember]
        public CombinedBackupRequest BackupRequest { get; set; }
    }
}
