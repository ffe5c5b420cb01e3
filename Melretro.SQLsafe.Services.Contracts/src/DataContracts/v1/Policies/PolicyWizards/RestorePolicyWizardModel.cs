/*
 * Data carried by a restore policy wizard: policy and job ids, a restore Schedule, and a source
 * and a target for the restore. RestoreSource extends Location with backup location data and keeps
 * the backup password only in encrypted form, exposing plain text through DecryptedBackupPassword.
 * SetBackupPolicyLocation copies a backup policy's location into it. RestoreTarget keeps five
 * restore switches as separate serialized booleans and packs them into a
 * RestorePolicyDatabaseOptions flag value on demand.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using Melretro.SQLsafe.Application.ManagementConsole;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards.Locations;
using Melretro.SQLsafe.Shared;
using Melretro.SQLsafe.Shared.Enums;
using Melretro.SQLsafe.Shared.Service.Backup;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards
{
    [DataContract]
    public class RestorePolicyWizardModel : BasePolicyWizardModel
    {
        [DataMember]
        public int PolicyUid { get; set; }

        
        [DataMember]
        public int AutoCreateBackupJobs { get; set; }
        
        [DataMember]
        public System.Guid JobGuid { get; set; }

        /// <summary>
        /// Can be handed to PolicyOperationScheduleWrapper, whose constructor fills in a missing
        /// occurrence or frequency part before any values are read.
        /// </summary>
        [DataMember]
        public Schedule RestoreSchedule { get; set; }

        [DataMember]
        public RestoreTarget Target { get; set; }

        [DataMember]
        public string TargetInstanceName { get; set; }
        
        [DataMember]
        public string TargetDatabaseName { get; set; }
        
        [DataMember]
        public int TargetInstanceId { get; set; }
        
        [DataMember]
        public int TargetDatabaseId { get; set; }

        [DataMember]
        public RestoreSource Source { get; set; }
        
        [DataMember]
        public BackupFileType BackupFileType { get; set; }
        
        public RestorePolicyWizardModel()
        {
        }
    }

    /// <summary>
    /// Type, CloudConfig, AzureConfig and Password, used below, are inherited from Location.
    /// </summary>
    [DataContract]
    public class RestoreSource : Location
    {
        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public int InstanceId { get; set; }

        [DataMember]
        public string Location { get; set; }
        
        [DataMember]
        public bool BackupEncrypted { get; set; }

        /// <summary>
        /// Holds the encrypted form when set through DecryptedBackupPassword; this encrypted form
        /// is the member that is serialized.
        /// </summary>
        [DataMember]
        public string BackupPassword { get; set; }

        public string DecryptedBackupPassword
        {
            get
            {
                // Null and empty strings pass through untouched in both directions, so an empty
                // value is never encrypted or decrypted.
                if (string.IsNullOrEmpty(BackupPassword))
                {
                    return BackupPassword;
                }
                // Any non-empty stored value is treated as the form QuickEncrypt produces.
                return Shared.Encryption.EncryptionHelper.QuickDecrypt(BackupPassword);
            }
            set
            {
                if (string.IsNullOrEmpty(value)){
                    BackupPassword = value;
                    return;
                }
                BackupPassword = Shared.Encryption.EncryptionHelper.QuickEncrypt(value);
            }
        }

        [DataMember]
        public string[] LocationStripes { get; set; }

        [DataMember]
        public TivoliSettings TivoliSettings { get; set; }

        [DataMember]
        public System.Guid BackupPolicyGuid { get; set; }

        /// <summary>
        /// Unlike DecryptedBackupPassword, this passes the inherited Password through unchanged in
        /// both directions, null included.
        /// </summary>
        public string DecryptedPassword { get { return Password; } set
        {
            
            if(value == null)
            {
                Password = null;
            }
            Password = value; } }
        
        [DataMember]
        public string DatabaseName { get; set; }

        [DataMember]
        public int DatabaseId { get; set; }


        /// <summary>
        /// Copies the location, stripes, encryption flag, Tivoli, type and cloud settings from a
        /// backup policy location. A null argument leaves the source unchanged, and the password,
        /// instance and database members are never touched.
        /// </summary>
        public void SetBackupPolicyLocation(BackupPolicyLocation location)
        {
            if (location == null)
            {
                return;
            }

            Location = location.Location;
            LocationStripes = location.LocationStripes;
            // Any encryption type other than None counts as encrypted.
            BackupEncrypted = !(location.EncryptionType == Shared.Service.Backup.EncryptionType.None);
            TivoliSettings = location.TsmConfig;
            Type = location.LocationType;
            CloudConfig = location.CloudConfig;
            AzureConfig = location.AzureConfig;
        }
    }

    [DataContract]
    public class RestoreTarget
    {
        

        [DataMember]
        public string LogFileLocation { get; set; }

        [DataMember]
        public string DataFileLocation { get; set; }

        [DataMember]
        public Dictionary<string, string> DataBaseFileLocations { get; set; }

        [DataMember]
        public RecoveryMode DbState { get; set; }

        /// <summary>
        /// Not a data member: the five booleans below are what is serialized, and this property
        /// packs them into one flag value or splits one back out. For example,
        /// RestoreDatabaseLogins and KeepCdc true with the rest false reads as
        /// RestoreDatabaseLogins | KeepChangeDataCapture. Assigning that value back sets those two
        /// true and the other three false.
        /// </summary>
        public RestorePolicyDatabaseOptions RestoreOptions
        {
            get
            {
                // Each true switch contributes its flag's integer value and each false one
                // contributes 0, so the OR gives the integer 0 when all five are false.
                var restorePolicyDatabaseOptions = (RestorePolicyDatabaseOptions)((RestoreDatabaseLogins
                                                                                       ? (int)
                                                                                         RestorePolicyDatabaseOptions.
                                                                                             RestoreDatabaseLogins
                                                                                       : 0)
                                                                                  |
                                                                                  (IgnoreChecksumErrors
                                                                                       ? (int)
                                                                                         RestorePolicyDatabaseOptions.
                                                                                             IgnoreChecksumError
                                                                                       : 0)
                                                                                  |
                                                                                  (PreserveReplication
                                                                                       ? (int)
                                                                                         RestorePolicyDatabaseOptions.
                                                                                             PreserveReplication
                                                                                       : 0)
                                                                                  |
                                                                                  (KeepCdc
                                                                                       ? (int)
                                                                                         RestorePolicyDatabaseOptions.
                                                                                             KeepChangeDataCapture
                                                                                       : 0)
                                                                                  |
                                                                                  (DisconnectUsers
                                                                                       ? (int)
                                                                                         RestorePolicyDatabaseOptions.
                                                                                             ForceDisconnection
                                                                                       : 0)
                    );
                return restorePolicyDatabaseOptions;
            }
            set
            {
                // Every switch is overwritten, so a flag absent from the assigned value turns its
                // switch off.
                RestoreDatabaseLogins = value.HasFlag(RestorePolicyDatabaseOptions.RestoreDatabaseLogins);
                IgnoreChecksumErrors = value.HasFlag(RestorePolicyDatabaseOptions.IgnoreChecksumError);
                PreserveReplication = value.HasFlag(RestorePolicyDatabaseOptions.PreserveReplication);
                DisconnectUsers = value.HasFlag(RestorePolicyDatabaseOptions.ForceDisconnection);
                KeepCdc = value.HasFlag(RestorePolicyDatabaseOptions.KeepChangeDataCapture);
            }
        }

        [DataMember]
        public bool RestoreDatabaseLogins { get; set; }

        [DataMember]
        public bool PreserveReplication { get; set; }

        [DataMember]
        public bool IgnoreChecksumErrors { get; set; }

        [DataMember]
        public bool DisconnectUsers { get; set; }

        [DataMember]
        public bool KeepCdc { get; set; }
        
        /// <summary>
        /// Not part of RestoreOptions; it is set and read only on its own.
        /// </summary>
        [DataMember]
        public bool Isvirtualdatabase { get; set; }
    }
}
