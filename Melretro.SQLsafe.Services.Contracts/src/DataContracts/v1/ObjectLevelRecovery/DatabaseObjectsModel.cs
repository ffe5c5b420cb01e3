/*
 * Lists the objects extracted from one database on an instance together with the extraction state.
 * It is marked both Serializable and DataContract, so field-based and data contract serializers
 * can each handle it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.ObjectLevelRecovery
{
    [Serializable]
    [DataContract]
    public class DatabaseObjectsModel
    {
        [DataMember]
        public int InstanceId { get; set; }

        [DataMember]
        public string DatabaseName { get; set; }

        [DataMember]
        public DatabaseExtractionState State { get; set; }

        [DataMember]
        public List<DatabaseObjectInformation> DatabaseObjects { get; set; }
    }
}
