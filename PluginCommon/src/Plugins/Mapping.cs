using System;
using System.Runtime.Serialization;

namespace PluginCommon.Plugins
{
    /// <summary>
    /// Where one migrated object (user, instance, tag) went: its id on the source dashboard and on
    /// the destination.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class Mapping
    {
        public Mapping(int sourceId, int destId, string name)
        {
            SourceID = sourceId;
            DestID = destId;
            Name = name;
        }

        [DataMember(Order = 1)]
        public int SourceID { get; set; }
        [DataMember(Order = 2)]
        public int DestID { get; set; }
        [DataMember(Order = 3)]
        public string Name { get; set; }
    }

    /// <summary>
    /// A migrated database, with the server it is on.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class DatabaseMapping : Mapping
    {
        public DatabaseMapping(int sourceId, int destId, string name, string serverName)
            : base(sourceId, destId, name)
        {
            ServerName = serverName;
        }

        [DataMember(Order = 1)]
        public string ServerName { get; set; }
    }
}
