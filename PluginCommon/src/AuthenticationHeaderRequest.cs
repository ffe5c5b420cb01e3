/*
 * Carries an authentication header string together with the numeric product ID it applies to,
 * serialized in that order under the shared contract namespace.
 */
using System;
using System.Runtime.Serialization;

namespace PluginCommon
{
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class AuthenticationHeaderRequest
    {
        [DataMember(Order = 1)]
        public string AuthenticationHeader { get; set; }

        [DataMember(Order = 2)]
        public int ProductId { get; set; }
    }
}
