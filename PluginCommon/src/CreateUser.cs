using System;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// Add a user to the local plugin
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class CreateUser
    {
        /// <summary>
        /// DataContractSerializer does not call this constructor, so a deserialized message without
        /// UserType leaves it null, not U.
        /// </summary>
        public CreateUser()
        {
            // default unless something else was specified
            UserType = "U";
        }
        [DataMember(Order = 1)]
        public string UserType { get; set; }
        [DataMember(Order = 2)]
        public string Account { get; set; }
        [DataMember(Order = 3)]
        public string SID { get; set; }
        [DataMember(Order=4)]
        public string DisplayName { get; set; }
    }
}
