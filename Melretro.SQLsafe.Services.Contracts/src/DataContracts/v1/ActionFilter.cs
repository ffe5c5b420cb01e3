/*
 * Carries optional filter criteria as one serialized object; every member is a string, nullable
 * bool or nullable DateTime, so each starts null and any criterion can be left unset.
 */
using System;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class ActionFilter
    {
        [DataMember]
        public String Instances { get; set; }
        [DataMember]
        public String Databases { get; set; }
        [DataMember]
        public String BackupTypes { get; set; }
        [DataMember]
        public Boolean? IncludePoliciesOperations { get; set; }
        [DataMember]
        public String EventStatuses { get; set; }
        [DataMember]
        public String Operations { get; set; }
        [DataMember]
        public DateTime? From { get; set; }
        [DataMember]
        public DateTime? To { get; set; }
    }
}
