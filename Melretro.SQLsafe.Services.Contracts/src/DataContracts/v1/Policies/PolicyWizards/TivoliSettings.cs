/*
 * Serializable Tivoli storage settings: high- and low-level names, a list of low levels, a
 * management class, a configuration file and an age for removing old files.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards
{
    public class TivoliSettings
    {
        public TivoliSettings()
        {
            // A newly constructed instance starts with an empty LowLevels list rather than null.
            LowLevels = new List<string>();
        }

        [DataMember]
        public string HightLevel { get; set; }

        [DataMember]
        public string LowLevel { get; set; }

        [DataMember]
        public TimeInterval RemoveOldFiles { get; set; }

        [DataMember]
        public string ManagementClass { get; set; }

        [DataMember]
        public string ConfigurationFile { get; set; }

        [DataMember]
        public List<string> LowLevels { get; set; }
    }
}
