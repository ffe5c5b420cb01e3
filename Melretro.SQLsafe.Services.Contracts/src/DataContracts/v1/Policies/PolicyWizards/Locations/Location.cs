using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Melretro.SQLsafe.Shared.Application.Policy;
using Melretro.SQLsafe.Shared.Service.Backup;

using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings;


namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards.Locations
{
    /// <summary>
    /// Shared settings for a policy backup or log shipping target, covering credentials,
    /// resilience, retention of old files and mirroring.
    /// </summary>
    [DataContract]
    public class Location
    {
        /// <summary>
        /// Keeps whatever was last assigned, even while resilience is off, so turning
        /// EnableResilience back on brings back the earlier retry values.
        /// </summary>
        AutoResilenceSettings _autoResilenceSettigns;
        /// <summary>
        /// Gets or sets a value indicating whether [use backup agent account].
        /// </summary>
        /// <value><c>true</c> if [use backup agent account]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool UseBackupAgentAccount { get; set; }
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [DataMember]
        public string UserName { get; set; }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [DataMember]
        public string Password { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [enable resilience].
        /// </summary>
        /// <value><c>true</c> if [enable resilience]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool EnableResilience { get; set; }
        /// <summary>
        /// Gets or sets the auto resilence settigns.
        /// </summary>
        /// <value>The auto resilence settigns.</value>
        [DataMember]
        public AutoResilenceSettings AutoResilenceSettigns
        {
            get
            {
                // While EnableResilience is false, reads return the disabled settings instead of
                // the stored value. A serialized object therefore sends the disabled values, and a
                // client reading them back loses the stored ones. Each read builds a new instance,
                // so changes made to the returned object while resilience is off are not kept.
                return EnableResilience ? _autoResilenceSettigns : AutoResilenceSettings.Disabled;
            }
            set
            {
                _autoResilenceSettigns = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [remove old files enabled].
        /// </summary>
        /// <value><c>true</c> if [remove old files enabled]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool RemoveOldFilesEnabled { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [add UTC date enabled].
        /// </summary>
        /// <value><c>true</c> if [add UTC date enabled]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool AddUtcDateEnabled { get; set; }
        /// <summary>
        /// Gets or sets the remove old files.
        /// </summary>
        /// <value>The remove old files.</value>
        [DataMember]
        public TimeInterval RemoveOldFiles { get; set; }
        /// <summary>
        /// Gets or sets the mirror1.
        /// </summary>
        /// <value>The mirror1.</value>
        [DataMember]
        public string Mirror1 { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [enable mirroring].
        /// </summary>
        /// <value><c>true</c> if [enable mirroring]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool EnableMirroring { get; set; }
        /// <summary>
        /// Gets or sets the mirror2.
        /// </summary>
        /// <value>The mirror2.</value>
        [DataMember]
        public string Mirror2 { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [remove old mirror enabled].
        /// </summary>
        /// <value><c>true</c> if [remove old mirror enabled]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool RemoveOldMirrorEnabled { get; set; }
        /// <summary>
        /// Gets or sets the remove old mirror.
        /// </summary>
        /// <value>The remove old mirror.</value>
        [DataMember]
        public TimeInterval RemoveOldMirror { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [abort on mirror fail].
        /// </summary>
        /// <value><c>true</c> if [abort on mirror fail]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool AbortOnMirrorFail { get; set; }
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        [DataMember]
        public PolicyLocationType Type { get; set; }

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


    /// <summary>
    /// Location for regular backup policies, adding the file list, overwrite behavior and Tivoli
    /// settings.
    /// </summary>
    [DataContract]
    public class PolicyBackupLocation : Location
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="T:PolicyBackupLocation"/> class.
        /// </summary>
        public PolicyBackupLocation()
        {
            // Starts with an empty file list so callers can add files without a null check.
            this.Files = new List<string>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether [overwrite if exist].
        /// </summary>
        /// <value><c>true</c> if [overwrite if exist]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool OverwriteIfExist { get; set; }

        /// <summary>
        /// Gets or sets the files.
        /// </summary>
        /// <value>The files.</value>
        [DataMember]
        public List<string> Files { get; set; }

        /// <summary>
        /// Gets or sets the TSM settigns.
        /// </summary>
        /// <value>The TSM settigns.</value>
        [DataMember]
        public TivoliSettings TivoliSettings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [create folder].
        /// </summary>
        /// <value><c>true</c> if [create folder]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool CreateFolder { get; set; }
    }


    /// <summary>
    /// Location for log shipping policies, which also records the network path used for the shipped
    /// files.
    /// </summary>
    [DataContract]
    public class LogShippingPolicyLocation : Location
    {
        [DataMember]
        public string NetworkPath { get; set; }


    }
}
