using System;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// Cipher text and initialisation vector, both base64, of data encrypted with a key the
    /// receiving product can derive itself.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class EncryptedData
    {
        public EncryptedData() { }
        public EncryptedData(string cipherText, string iv)
        {
            CipherText = cipherText;
            IV = iv;
        }

        [DataMember(Order = 1)]
        public string CipherText { get; set; }
        [DataMember(Order = 2)]
        public string IV { get; set; }
    }
}
