/*
 * Holds SMTP mail settings in public fields and keeps an encrypted and a plain-text form of the
 * password in step: setting either property recomputes the other through EncryptionHelper. Null or
 * empty values pass across unchanged, and if the encrypt or decrypt fails, the given value is
 * copied into both fields.
 */
using System;

namespace Melretro.SQLsafe.Common.Helpers
{
    public class EmailSettings
    {
        /// <summary>
        /// Defaults come from the field initializers: server "none", port 25, no SSL and empty
        /// strings elsewhere.
        /// </summary>
        public EmailSettings()
        {
        }

        public EmailSettings(String smtpServerName,
            int smtpServerPort,
			bool useSSL,
            String userName,
            String encryptedPassword,
            String fromAddr,
            String replyToAddr,
            String toList,
            String ccList,
            String footer)
        {
            this.SmtpServerName = smtpServerName;
            this.SmtpServerPort = smtpServerPort;
			this.UseSSL = useSSL;
            this.UserName = userName;
            // Assigning through the property means the plain-text password is derived here as
            // well.
            this.EncryptedPassword = encryptedPassword;
            this.FromAddr = fromAddr;
            this.ReplyToAddr = replyToAddr;
            this.ToList = toList;
            this.CCList = ccList;
            this.Footer = footer;
        }

        public String SmtpServerName = "none";
        public int SmtpServerPort = 25;
        public Boolean UseSSL = false;
        public String UserName = "";
        /// <summary>
        /// Only the two password properties write these backing fields, and they keep the fields
        /// consistent with each other.
        /// </summary>
        private String _encryptedPassword = "";
        private String _plainTextPassword = "";
        public String FromAddr = "";
        public String ReplyToAddr = "";
        public String ToList = "";
        public String CCList = "";
        public String Footer = "";

        public String EncryptedPassword
        {
            get { return this._encryptedPassword; }
            set
            {
                try
                {
                    this._encryptedPassword = value;
                    if (String.IsNullOrEmpty(this._encryptedPassword))
                        this._plainTextPassword = this._encryptedPassword;
                    else
                        this._plainTextPassword = EncryptionHelper.QuickDecrypt(this._encryptedPassword);
                }
                catch
                {
                    // If decryption throws, the stored text itself becomes the plain-text
                    // password.
                    this._plainTextPassword = this._encryptedPassword;
                }
            }
        }

        public string PlainTextPassword
        {
            get { return this._plainTextPassword; }
            set
            {
                try
                {
                    this._plainTextPassword = value;
                    if (String.IsNullOrEmpty(this._plainTextPassword))
                        this._encryptedPassword = this._plainTextPassword;
                    else
                        this._encryptedPassword = EncryptionHelper.QuickEncrypt(this._plainTextPassword);
                }
                catch
                {
                    // If encryption throws, the plain text itself is stored as the encrypted form.
                    this._encryptedPassword = this._plainTextPassword;
                }
            }
        }
    }
}
