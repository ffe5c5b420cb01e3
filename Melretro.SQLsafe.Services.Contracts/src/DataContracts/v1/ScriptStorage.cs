/*
 * Pairs TsqlScript and CliScript as two serialized strings, both null until set.
 */
using System;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class ScriptStorage
    {
        [DataMember]
        public String TsqlScript { get; set; }

        [DataMember]
        public String CliScript { get; set; }
    }
}
