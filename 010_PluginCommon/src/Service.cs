using System;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// An invitation mail: recipients (comma list), subject and body.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class EmailDetail
    {
        [DataMember(Order = 1)]
        public string To { get; set; }
        [DataMember(Order = 2)]
        public string Subject { get; set; }
        [DataMember(Order = 3)]
        public string Body { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class GetServiceStatusResponse
    {
        [DataMember(Order = 1)]
        public string Status { get; set; }
        [DataMember(Order = 2)]
        public string Version { get; set; }
    }
}
