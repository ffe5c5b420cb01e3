/*
 * Serializable registration notice giving host, port, user, product id and display name, with
 * optional password, migration attempt and registration state.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Registration
{
    [DataContract]
    public class NotifyProduct
    {
        /// <summary>
        /// Sets five members, and the instance argument becomes DisplayName. Password,
        /// MigrationAttemptID and IsRegistered keep their defaults of null, 0 and false until set.
        /// </summary>
        public NotifyProduct(string host, int port, string user, int productId, string instance)
        {
            User = user;
            Host = host;
            Port = port;
            ProductID = productId;
            DisplayName = instance;
            
        }

        [DataMember]
        public string User { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Host { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public int MigrationAttemptID { get; set; }

        [DataMember]
        public int ProductID { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public bool IsRegistered { get; set; }
    }
}
