/*
 * Serializable data contracts for an object-level recovery: one ties an operation GUID to a target
 * instance, database and server path plus a nested objects model, and the other is a base type
 * carrying only a string Id.
 */
using System;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.ObjectLevelRecovery
{
    [Serializable]
    [DataContract]
    public class ObjectLevelRecoveryModel
    {
        [DataMember]
        public Guid OperationGuid { get; set; }

        [DataMember]
        public int TargetInstanceId { get; set; }

        [DataMember]
        public string TargetDatabaseName { get; set; }

        [DataMember]
        public string TargetServerPath { get; set; }

        [DataMember]
        public DatabaseObjectsModel DatabaseObjectsStepModel { get; set; }
    }

    [DataContract]
    public class ObjectLevelRecoveryModelBase
    {
        public ObjectLevelRecoveryModelBase()
        {
        }

        /// <summary>
        /// Stores the given id unchanged, so a null or empty id is accepted.
        /// </summary>
        public ObjectLevelRecoveryModelBase(string recoveryId)
        {
            Id = recoveryId;
        }

        [DataMember]
        public string Id { get; set; }
    }
}
