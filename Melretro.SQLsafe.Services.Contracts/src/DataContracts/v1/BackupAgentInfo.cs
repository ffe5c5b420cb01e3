/*
 * Describes one backup agent's server and settings as a serialized record. Two int members have
 * typed twins that are not serialized: the SqLsafeProductType setter fills ProductType and the
 * Priority setter fills PriorityType, so a receiver gets the typed values rebuilt on
 * deserialization. The link runs one way; setting ProductType or PriorityType directly leaves the
 * serialized ints unchanged.
 */
using System;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.ObjectLevelRecovery;
using Melretro.SQLsafe.Shared.Licensing;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class BackupAgentInfo
    {
        private int _priority;
        private int _sqLsafeProductType;

        [DataMember]
        public int ServerId { get; set; }
        [DataMember]
        public string ServerName { get; set; }
        [DataMember]
        public int SqLsafeProductType
        {
            get { return _sqLsafeProductType; }
            set
            {
                _sqLsafeProductType = value;
                // Narrows to Int16 before the enum cast; in the default unchecked context 65537
                // becomes 1, and no check rejects values that name no SQLsafeProductType member.
                ProductType = (SQLsafeProductType)((Int16)value);
            }
        }
        [DataMember]
        public int IsOnline { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public int MaxLoad { get; set; }
        [DataMember]
        public int Priority
        {
            get { return _priority; }
            set
            {
                _priority = value;
                // ThreadPriority runs from Lowest (0) to Highest (4), so 2 becomes Normal; a value
                // such as 7 is stored as an undefined ThreadPriority without error.
                PriorityType = (System.Threading.ThreadPriority) value;
            }
        }
        [DataMember]
        public int SqlTimeout { get; set; }
        [DataMember]
        public int SendStatus { get; set; }
        [DataMember]
        public int SendStatusInterval { get; set; }
        [DataMember]
        public int VdiTransLimit { get; set; }
        [DataMember]
        public int VdiBuffers { get; set; }
        [DataMember]
        public int VdiBlockSize { get; set; }
        [DataMember]
        public int VdiTimeout { get; set; }
        [DataMember]
        public string ManagementServer { get; set; }
        [DataMember]
        public RefreshStatus RefreshStatus { get; set; }
        [DataMember]
        public bool NeedUpdate { get; set; }
        [DataMember]
        public bool DifferentManagmentService { get; set; }
        public System.Threading.ThreadPriority PriorityType { get; set; }
        [DataMember]
        public int InstantRestoreFeatureStatus { get; set; }
        public SQLsafeProductType ProductType { get; set; }
    }
}
