using System.Collections.Generic;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Shared.Application.Policy;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards.Tasks;
using System;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup;
using Melretro.SQLsafe.Shared;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards.Locations;
using Melretro.SQLsafe.Shared.Service.Backup;
using Melretro.SQLsafe.Shared.Enums;
using Melretro.SQLsafe.Common.Helpers;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards
{

    /// <summary>
    /// Base policy object for wizards
    /// </summary>
    [DataContract]
    public class BasePolicyWizardModel
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the type of the action.
        /// </summary>
        /// <value>The type of the action.</value>
        [DataMember]
        public ActionType ActionType { get; set; }

        /// <summary>
        /// Gets or sets the notifications.
        /// </summary>
        /// <value>The notifications.</value>
        [DataMember]
        public Notifications Notifications { get; set; }

        /// <summary>
        /// Gets or sets the policy GUID.
        /// </summary>
        /// <value>The policy GUID.</value>
        [DataMember]
        public Guid PolicyGuid { get; set; }

        /// <summary>
        /// Gets or sets the user response.
        /// </summary>
        /// <value>The user response.</value>
        [DataMember]
        public UserResponseModel UserResponse { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BasePolicyWizardModel"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Log shipping policy base object for wizards
    /// </summary>
    [DataContract]
    public class LogShippingPolicyWizardModel : BasePolicyWizardModel
    {
       
        /// <summary>
        /// Gets or sets the UID.
        /// </summary>
        /// <value>The UID.</value>
        [DataMember]
        public int Uid { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether [automatic create backup jobs].
        /// </summary>
        /// <value><c>true</c> if [automatic create backup jobs]; otherwise, <c>false</c>.</value>
        [DataMember]
        public int AutoCreateBackupJobs { get; set; }


        /// <summary>
        /// Gets or sets the backup grace period.
        /// </summary>
        /// <value>The backup grace period.</value>
        [DataMember]
        public TimeInterval BackupGracePeriod { get; set; }


        /// <summary>
        /// Gets or sets the restore grace period.
        /// </summary>
        /// <value>The restore grace period.</value>
        [DataMember]
        public TimeInterval RestoreGracePeriod { get; set; }

        /// <summary>
        /// Gets or sets the server id.
        /// </summary>
        /// <value>The server id.</value>
        [DataMember]
        public int ServerId { get; set; }

        /// <summary>
        /// Gets or sets the database id.
        /// </summary>
        /// <value>The database id.</value>
        [DataMember]
        public int DatabaseId { get; set; }

        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        /// <value>The name of the server.</value>
        [DataMember]
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        /// <value>The name of the database.</value>
        [DataMember]
        public string DatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the recovery model.
        /// </summary>
        /// <value>The recovery model.</value>
        [DataMember]
        public RecoveryModel RecoveryModel { get; set; }



        /// <summary>
        /// Gets or sets the schedule.
        /// </summary>
        /// <value>The schedule.</value>
        [DataMember]
        public Schedule Schedule { get; set; }

        /// <summary>
        /// Gets or sets the backup options.
        /// </summary>
        /// <value>The backup options.</value>
        [DataMember]
        public BackupOptions BackupOptions { get; set; }

        /// <summary>
        /// Gets or sets the policy location.
        /// </summary>
        /// <value>The policy location.</value>
        [DataMember]
        public LogShippingPolicyLocation PolicyLocation { get; set; }

        /// <summary>
        /// Gets or sets the secoundary databases.
        /// </summary>
        /// <value>The secoundary databases.</value>
        [DataMember]
        public IEnumerable<SecoundaryDatabase> SecoundaryDatabases { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [backup job enabled].
        /// </summary>
        /// <value><c>true</c> if [backup job enabled]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool BackupJobEnabled { get; set; }
    }
}
