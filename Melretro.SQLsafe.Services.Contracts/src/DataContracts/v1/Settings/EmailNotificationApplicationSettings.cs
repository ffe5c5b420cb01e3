/*
 * Holds SMTP notification settings: an on/off switch, sender and reply addresses, message
 * priority, server address and port, an SSL flag, optional authentication with a user name and
 * password, and a recipient for test messages.
 */
using System.Net.Mail;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings
{
    [DataContract]
    public class EmailNotificationApplicationSettings
    {
        #region SMTP_SETTINGS

        [DataMember]
        public bool EnableEmailNotifications { get; set; }

        [DataMember]
        public string SenderAddress { get; set; }

        [DataMember]
        public string ReplyAddress { get; set; }

        /// <summary>
        /// Uses the System.Net.Mail priority enum, whose values are Normal, Low and High.
        /// </summary>
        [DataMember]
        public MailPriority MailPriority { get; set; }

        [DataMember]
        public string ServerAddress { get; set; }

        [DataMember]
        public int ServerPort { get; set; }

        [DataMember]
        public bool UseSSL { get; set; }

        [DataMember]
        public bool RequiresAuthentication { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string UserPassword { get; set; }

        [DataMember]
        public string TestEmailRecipient { get; set; }
        #endregion
    }
}
