using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards.Tasks;
using Melretro.SQLsafe.Shared;
using Melretro.SQLsafe.Shared.Application.Policy;
using Melretro.SQLsafe.Shared.Enums;
using Melretro.SQLsafe.Shared.Service.Backup;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards
{
    /// <summary>
    /// Wizard model for a backup policy, holding separate full, log and diff options.
    /// </summary>
    [DataContract]
    public class BackupPolicyWizardModel : BasePolicyWizardModel
    {
        /// <summary>
        /// Gets or sets the UID.
        /// </summary>
        /// <value>The UID.</value>
        public int Uid { get; set; }


        /// <summary>
        /// Gets or sets the full backup options.
        /// </summary>
        /// <value>The full backup options.</value>
        [DataMember]
        public BackupOptions FullBackupOptions { get; set; }


        /// <summary>
        /// Gets or sets the log backup options.
        /// </summary>
        /// <value>The log backup options.</value>
        [DataMember]
        public BackupOptions LogBackupOptions { get; set; }

        /// <summary>
        /// Gets or sets the diff backup options.
        /// </summary>
        /// <value>The diff backup options.</value>
        [DataMember]
        public BackupOptions DiffBackupOptions { get; set; }

        /// <summary>
        /// Gets or sets the selecetd membership instances.
        /// </summary>
        /// <value>The selecetd membership instances.</value>
        [DataMember]
        public List<PolicyMembership> SelecedInstances { get; set; }

        /// <summary>
        /// Gets or sets the last modified.
        /// </summary>
        /// <value>The last modified.</value>
        [DataMember]
        public DateTime? LastModified { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether [convert to monitor only delete jobs].
        /// </summary>
        /// <value>
        /// <c>true</c> if [convert to monitor only delete jobs]; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool ConvertToMonitorOnlyDeleteJobs { get; set; }

        /// <summary>
        /// Gets or sets the wild card.
        /// </summary>
        /// <value>The wild card.</value>
        [DataMember]
        public string WildCard { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is wild card included].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is wild card included]; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsWildCardIncluded { get; set; }

        /// <summary>
        /// Gets or sets the default backup filename template.
        /// </summary>
        /// <value>The default backup filename template.</value>
        [DataMember]
        public string DefaultBackupFilenameTemplate { get; set; }

        /// <summary>
        /// Gets or sets the default backup location.
        /// </summary>
        /// <value>The default backup location.</value>
        [DataMember]
        public string DefaultBackupLocation { get; set; }

        /// <summary>
        /// Policy-level backup file type; PolicyMembership and BackupOptions each hold their own
        /// value of the same type.
        /// </summary>
        [DataMember]
        public BackupFileType BackupFileType { get; set; }
    }

    /// <summary>
    /// Contains the instances and databases
    /// </summary>
    [DataContract]
    public class PolicyMembership
    {
        /// <summary>
        /// Gets or sets the instance id.
        /// </summary>
        /// <value>The instance id.</value>
        [DataMember]
        public int InstanceId { get; set; }

        /// <summary>
        /// Gets or sets the name of the instance.
        /// </summary>
        /// <value>The name of the instance.</value>
        [DataMember]
        public string InstanceName { get; set; }

        /// <summary>
        /// Gets or sets the selected databases.
        /// </summary>
        /// <value>The selected databases.</value>
        [DataMember]
        public List<FullDatabaseInfo> SelectedDatabases { get; set; }

        /// <summary>
        /// Gets or sets the database selection mode.
        /// </summary>
        /// <value>The database selection mode.</value>
        [DataMember]
        public DatabaseBackupMode DatabaseSelectionMode { get; set; }

        /// <summary>
        /// Gets or sets the type of the backup file.
        /// </summary>
        /// <value>The type of the backup file.</value>
        [DataMember]
        public BackupFileType BackupFileType { get; set; }

        /// <summary>
        /// Gets or sets the backup agent current version.
        /// </summary>
        /// <value>The backup agent current version.</value>
        [DataMember]
        public string BackupAgentCurrentVersion { get; set; }

        /// <summary>
        /// Gets or sets the sql server version.
        /// </summary>
        /// <value>The sql server version.</value>
        [DataMember]
        public string SqlServerVersion { get; set; }
    }

    /// <summary>
    /// Who is notified, for which operation outcomes, and how often.
    /// </summary>
    [DataContract]
    public class Notifications
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Notifications"/> class.
        /// </summary>
        public Notifications()
        {
            // Both lists start empty so callers can add entries at once. A deserialized message
            // that omits them may still leave them null.
            Emails = new List<string>();
            StatusCodes = new List<OperationStatusCode>();
        }

        /// <summary>
        /// Gets or sets the emails.
        /// </summary>
        /// <value>The emails.</value>
        [DataMember]
        public List<string> Emails { get; set; }

        /// <summary>
        /// Gets or sets the status codes.
        /// </summary>
        /// <value>The status codes.</value>
        [DataMember]
        public List<OperationStatusCode> StatusCodes { get; set; }

        /// <summary>
        /// Gets or sets the frequency.
        /// </summary>
        /// <value>The frequency.</value>
        [DataMember]
        public NotificationFrequency Frequency { get; set; }
    }
}
