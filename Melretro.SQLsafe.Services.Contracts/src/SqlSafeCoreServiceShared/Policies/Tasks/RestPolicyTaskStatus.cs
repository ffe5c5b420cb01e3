/*
 * Serializable progress report for a policy task: a name, a message, a state, a guid, an integer
 * Percent, an Abort flag and an Index, with no logic of its own.
 */
using System;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Application.ManagementConsole;

namespace SqlSafeCoreServiceShared.Policies.Tasks
{
    [DataContract]
    public class RestPolicyTaskStatus
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public PolicyTaskState State { get; set; }

        [DataMember]
        public System.Guid Guid { get; set; }

        [DataMember]
        public int Percent { get; set; }

        [DataMember]
        public bool Abort { get; set; }

        [DataMember]
        public int Index { get; set; }
    }
}
