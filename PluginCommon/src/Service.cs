using System;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// An invitation mail: recipients (comma or semicolon list) and the console address that the
    /// EmailMessage setting names ({0}); subject and text come from the settings.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class EmailDetail
    {
        [DataMember(Order = 1)]
        public string To { get; set; }
        [DataMember(Order = 2)]
        public string ConsoleUrl { get; set; }
    }

    /// <summary>
    /// Status "Running" when the repository answers, otherwise why it does not; Version of the
    /// service, RepositoryVersion from the repository (null when it does not answer).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class GetServiceStatusResponse
    {
        [DataMember(Order = 1)]
        public string Status { get; set; }
        [DataMember(Order = 2)]
        public string Version { get; set; }
        [DataMember(Order = 3)]
        public string RepositoryVersion { get; set; }
    }
}
