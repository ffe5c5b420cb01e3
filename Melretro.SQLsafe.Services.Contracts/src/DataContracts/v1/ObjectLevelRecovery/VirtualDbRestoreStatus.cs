/*
 * Builds a status snapshot by copying fields from a MountOperationConfig; only the status code,
 * message, operation GUID and database name are data members, so Description and MediaSets are
 * left out when the data contract serializer sends it.
 */
using Melretro.SQLsafe.Shared.Service.Backup;
using Melretro.SQLsafe.Shared.Service.Filter;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.ObjectLevelRecovery
{
    [DataContract]
    public class VirtualDbRestoreStatus
    {
        [DataMember]
        public int StatusCode { get; set; }

        [DataMember]
        public string StatusMessage { get; set; }

        [DataMember]
        public Guid OperationGuid { get; set; }

        [DataMember]
        public string DatabaseName { get; set; }

        public string Description { get; set; }

        public List<IMediaSetInfo> MediaSets { get; set; }

        public VirtualDbRestoreStatus(MountOperationConfig config)
        {
            // A null config throws ArgumentException before any field is read.
            if (config == null) throw new ArgumentException("Config can't be null");

            OperationGuid = config.OperationGuid;
            StatusCode = (int)config.MountStatusCode;
            // When there is no MountException, the message becomes an empty string rather than
            // null.
            StatusMessage = config.MountException==null?string.Empty:config.MountException.Message;
            DatabaseName = config.DatabaseName;
            Description = config.Description;
            MediaSets = config.MediaSets;

        }

        public VirtualDbRestoreStatus()
        {
        }
    }
}
