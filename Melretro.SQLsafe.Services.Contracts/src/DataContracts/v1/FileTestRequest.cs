/*
 * Asks for access to a set of file paths to be tested on given instances, optionally under a
 * domain account.
 */
using System.Net;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Shared.Encryption;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class FileTestRequest
    {
        [DataMember]
        public string[] FilePaths { get; set; }

        [DataMember]
        public string User { get; set; }

        [DataMember]
        public string EncyptedPassword { get; set; }

        /// <summary>
        /// Not serialized. Reading decrypts EncyptedPassword and writing encrypts into it, both
        /// through EncryptionHelper, so only the encrypted form travels.
        /// </summary>
        [IgnoreDataMember]
        public string Password
        {
            get
            {
                return EncryptionHelper.QuickDecrypt(EncyptedPassword);
            }
            set
            {
                EncyptedPassword = EncryptionHelper.QuickEncrypt(value);
            }
        }

        [DataMember]
        public int[] Instances { get; set; }

        [IgnoreDataMember]
        public NetworkCredential Credentials
        {
            get
            {
                // Null or empty User gives no credentials.
                if (string.IsNullOrEmpty(User))
                {
                    return null;
                }
                // Expects "domain\name": "CORP\svc" gives domain CORP and name svc. Any parts
                // after the second are ignored. A value with no backslash leaves one part, so
                // reading userParts[1] throws IndexOutOfRangeException.
                var userParts = User.Split('\\');
                string userDomain = userParts[0];
                string userName = userParts[1];
                return new NetworkCredential(userName, Password, userDomain);
            }
        }

        [DataMember]
        public bool? SaveCredentials { get; set; }
    }
}
