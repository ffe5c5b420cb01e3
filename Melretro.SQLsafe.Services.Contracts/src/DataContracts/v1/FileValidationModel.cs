using System.Collections.Generic;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Shared.Service.Backup;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    /// <summary>
    /// Model for validation of existence of backup/log files in specific storage location for specicfic operation of database restore
    /// </summary>
    [DataContract]
    public class FileValidationModel
    {
        /// <summary>
        /// Each backing int keeps the raw wire value while its setter fills the matching enum
        /// property.
        /// </summary>
        private int _storageType;
        private int _operationType;

        /// <summary>
        /// ID of the target instance
        /// </summary>
        [DataMember]
        public int InstanceId { get; set; }

        /// <summary>
        /// storage type (disk, TSM or Cloud)
        /// </summary>
        [DataMember]
        public int StorageType
        {
            // The getter returns the int as the caller sent it.
            get { return _storageType; }
            set
            {
                _storageType = value;
                // The cast accepts any int, so StorageDevice may hold a value with no defined
                // member. StorageDevice also has a public setter, so assigning it directly can
                // make it disagree with StorageType.
                StorageDevice = (StorageDevice) value;
            }
        }

        /// <summary>
        /// path to configuration file for tsm/cloud
        /// </summary>
        [DataMember]
        public string ConfigFile { get; set; }

        /// <summary>
        /// password for tsm use
        /// </summary>
        [DataMember]
        public string ClientNodePassword { get; set; }

        /// <summary>
        /// tsm destination media parameter
        /// </summary>
        [DataMember]
        public string ClientNode { get; set; }

        /// <summary>
        /// list of the files to check
        /// </summary>
        [DataMember]
        public List<string> FileList { get; set; }

        /// <summary>
        /// operation type (restore, verify etc.)
        /// </summary>
        [DataMember]
        public int OperationType
        {
            // The getter returns the raw operation type value.
            get { return _operationType; }
            set
            {
                _operationType = value;
                // Type mirrors OperationType only through this setter. It is not a DataMember, so
                // only the int travels on the wire.
                Type = (OperationType) value;
            }
        }

        /// <summary>
        /// redundant for now
        /// </summary>
        [DataMember]
        public bool Mirror { get; set; }

        /// <summary>
        /// redundant for now
        /// </summary>
        [DataMember]
        public string Mirror1 { get; set; }

        /// <summary>
        /// redundant for now
        /// </summary>
        [DataMember]
        public string Mirror2 { get; set; }

        /// <summary>
        /// operation type enum
        /// </summary>
        public OperationType Type { get; set; }

        /// <summary>
        /// storage location enum
        /// </summary>
        public StorageDevice StorageDevice { get; set; }
    }
}
