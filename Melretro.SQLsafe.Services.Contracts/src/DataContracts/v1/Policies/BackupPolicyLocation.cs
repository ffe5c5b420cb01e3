using Melretro.SQLsafe.Shared;
using Melretro.SQLsafe.Shared.Application.Policy;
using Melretro.SQLsafe.Shared.Enums;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards;
using Melretro.SQLsafe.Shared.Service.Backup;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards.Locations;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies
{
    /// <summary>
    /// One backup location row as shown for a policy, combining where the files go, how they are
    /// written and which policy and schedule own them.
    /// </summary>
    [DataContract]
    public class BackupPolicyLocation
    {
        /// <summary>
        /// Gets or sets the image key.
        /// </summary>
        /// <value>The image key.</value>
        [DataMember]
        public string ImageKey { get; set; }
        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        [DataMember]
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the location stripes.
        /// </summary>
        /// <value>The location stripes.</value>
        [DataMember]
        public string[] LocationStripes { get; set; }

        /// <summary>
        /// Gets or sets the policy GUID.
        /// </summary>
        /// <value>The policy GUID.</value>
        [DataMember]
        public Guid PolicyGuid { get; set; }
        /// <summary>
        /// Gets or sets the display location.
        /// </summary>
        /// <value>The display location.</value>
        [DataMember]
        public string DisplayLocation { get; set; }
        
        /// <summary>
        /// Gets or sets the name of the policy.
        /// </summary>
        /// <value>The name of the policy.</value>
        [DataMember]
        public string PolicyName { get; set; }

        /// <summary>
        /// Gets or sets the schedule.
        /// </summary>
        /// <value>The schedule.</value>
        [DataMember]
        public string Schedule { get; set; }


        /// <summary>
        /// Gets or sets the TSM config.
        /// </summary>
        /// <value>The TSM config.</value>
        [DataMember]
        public TivoliSettings TsmConfig { get; set; }

        /// <summary>
        /// Gets or sets the type of the location.
        /// </summary>
        /// <value>The type of the location.</value>
        [DataMember]
        public PolicyLocationType LocationType { get; set; }

        /// <summary>
        /// Gets or sets the type of the encryption.
        /// </summary>
        /// <value>The type of the encryption.</value>
        [DataMember]
        public EncryptionType EncryptionType { get; set; }

        /// <summary>
        /// Carries its own backup file type, next to the one on each BackupOptions, so a location
        /// row can show it without loading the options.
        /// </summary>
        [DataMember]
        public BackupFileType BackupFileType { get; set; }

        /// <summary>
        /// Gets or sets the cloud config.
        /// </summary>
        /// <value>The cloud config.</value>
        [DataMember]
        public CloudApplicationSettings CloudConfig { get; set; }

        /// <summary>
        /// Gets or sets the azure config.
        /// </summary>
        /// <value>The azure config.</value>
        [DataMember]
        public AzureBlobApplicationSettings AzureConfig { get; set; }
    }
}
