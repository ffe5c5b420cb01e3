/*
 * Returns a user and a principal, each as EncryptedData, from public fields renamed User and
 * Principal on the wire.
 */
using System;
using System.Runtime.Serialization;

namespace PluginCommon
{
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class GetPrincipalResponse
    {
        /// <summary>
        /// The fields are public and have no property wrapper, so the DataMember names rather than
        /// the field names set the element names.
        /// </summary>
        [DataMember(Order = 1, Name = "User")]
        public EncryptedData user;

        [DataMember(Order = 2, Name = "Principal")]
        public EncryptedData principal;

        public GetPrincipalResponse(EncryptedData user, EncryptedData principal)
        {
            this.user = user;
            this.principal = principal;
        }
    }
}
