/*
 * Holds SMTP settings and sends plain-text mail with them. EmailSettings keeps the password in two
 * linked forms: setting either the encrypted or the plain-text property recomputes the other
 * through EncryptionHelper, and falls back to a copy of the given value if that fails. EMailHelper
 * checks at construction that a server and sender are set. SendEMail then builds a fresh client
 * and message from the settings on each call and logs delivery errors instead of throwing them.
 * Because ToList writes through to the settings object, changing it on the helper also changes the
 * caller's EmailSettings instance.
 */
using System;
using System.Net;
using System.Net.Mail;
using TracerX;

namespace Melretro.CoreServices.Helpers
{
    public class EmailSettings
    {
        private static TracerX.Logger LogX = TracerX.Logger.GetLogger("EmailHelper");
        /// <summary>
        /// The value "none" counts as no server: the EMailHelper constructor and IsEMailConfigured
        /// both treat it like an empty name, so a default-constructed instance is unconfigured.
        /// </summary>
        public string SmtpServerName = "none"; // Email Server Settings
        /// <summary>
        /// createClient treats a port of 0 as unset and lets SmtpClient choose its port.
        /// </summary>
        public int SmtpServerPort = 25;
        public bool UseSSL = false;
        public string UserName = "";

        private string _encryptedPassword = "";
        /// <summary>
        /// Setting this also derives the plain-text password. A null or empty value is copied
        /// through; anything else is decrypted with QuickDecrypt. If decryption throws, for example
        /// on text that is not Base64, the plain-text field gets the encrypted text unchanged.
        /// </summary>
        public string EncryptedPassword
        {
            get { return _encryptedPassword; }
            set
            {
                try
                {
                    _encryptedPassword = value;
                    if (string.IsNullOrEmpty(_encryptedPassword))
                    {
                        _plainTextPassword = _encryptedPassword;
                    }
                    else
                    {
                        _plainTextPassword = EncryptionHelper.QuickDecrypt(_encryptedPassword);
                    }
                }
                catch (System.Exception ex)
                {
                    LogX.WarnFormat("Error While Decrypting the password : {0}", ex.Message);
                    LogX.Debug(ex);
                    _plainTextPassword = _encryptedPassword;
                }
                
            }
        }

        // Plain Text Password
        private string _plainTextPassword = "";
        /// <summary>
        /// Setting this re-encrypts into EncryptedPassword with QuickEncrypt, mirroring the other
        /// setter. If encryption throws, the plain text is stored as the encrypted value as well.
        /// </summary>
        public string PlainTextPassword
        {
            get { return _plainTextPassword; }
            set
            {
                try
                {
                    _plainTextPassword = value;
                    if (string.IsNullOrEmpty(_plainTextPassword))
                    {
                        _encryptedPassword = _plainTextPassword;
                    }
                    else
                    {
                        _encryptedPassword = EncryptionHelper.QuickEncrypt(_plainTextPassword);
                    }
                }
                catch (System.Exception ex)
                {
                    LogX.WarnFormat("Error While Encrypting the password : {0}", ex.Message);
                    LogX.Debug(ex);
                    _encryptedPassword = _plainTextPassword;
                }
            }
        }


        public string FromAddr = "";
        public string ReplyToAddr = "";

        public string ToList = "";
        public string CCList = "";
        public string Footer = "";

        public EmailSettings() { }

        /// <summary>
        /// The password goes through the EncryptedPassword property rather than the field, so
        /// PlainTextPassword is filled in for createClient.
        /// </summary>
        public EmailSettings(string smtpServerName, int smtpServerPort, bool useSSL, string userName, string encryptedPassword,
        string fromAddr, string replyToAddr, string toList, string ccList, string footer)
        {
            this.SmtpServerName = smtpServerName;
            this.SmtpServerPort = smtpServerPort;
            this.UseSSL = useSSL;
            this.UserName = userName;
            this.EncryptedPassword = encryptedPassword;
            this.FromAddr = fromAddr;
            this.ReplyToAddr = replyToAddr;
            this.ToList = toList;
            this.CCList = ccList;
            this.Footer = footer;
        }

        /// <summary>
        /// Every listed key must be present, or the dictionary indexer throws KeyNotFoundException.
        /// Null values convert to an empty string, 0 or false.
        /// </summary>
        public EmailSettings(System.Collections.Generic.Dictionary<string, object> settings)
        {
            this.SmtpServerName = Convert.ToString(settings["SmtpServerName"]);
            this.SmtpServerPort = Convert.ToInt32(settings["SmtpServerPort"]);
            this.UseSSL = Convert.ToBoolean(settings["UseSSL"]);
            this.UserName = Convert.ToString(settings["UserName"]);
            this.EncryptedPassword = Convert.ToString(settings["EncryptedPassword"]);
            this.FromAddr = Convert.ToString(settings["FromAddr"]);
            this.ReplyToAddr = Convert.ToString(settings["ReplyToAddr"]);
            this.ToList = Convert.ToString(settings["ToList"]);
            this.CCList = Convert.ToString(settings["CCList"]);
            this.Footer = Convert.ToString(settings["Footer"]);
        }
    }
    /// <summary>
    /// This helper assumes that the caller will use a 
    /// single thread to create and initialize an extended
    /// version of this class.  Once created and initialized,
    /// multiple threads may then call SendEmail methods
    /// to send email messages.
    /// </summary>
    public class EMailHelper
    {
        /// <summary>
        /// This is the caller's instance, held by reference, so later changes on either side affect
        /// the next send.
        /// </summary>
        private EmailSettings _emailSettings;
        private static TracerX.Logger logX = TracerX.Logger.GetLogger("EmailHelper");
        
        public string ToList
        {
            get { return _emailSettings.ToList; }
            set { _emailSettings.ToList = value; }
        }
        public EMailHelper(EmailSettings settings)
        {
            _emailSettings = settings;
            // Only the server and sender are checked here. An empty ToList is caught later, in
            // SendEMail.
            if (string.IsNullOrEmpty(_emailSettings.SmtpServerName) || _emailSettings.SmtpServerName.CompareTo("none") == 0)
	        {
                throw new System.Exception("SMTP Server Name is required to send emails.");
	        }
            if (string.IsNullOrEmpty(_emailSettings.FromAddr))
	        {
                throw new System.Exception("Sender is required to send emails.");
	        }
        }

        /// <summary>
        /// Matches "true" or "yes" ignoring case, or exactly "1". Anything else, such as "on" or "
        /// true" with a leading space, returns false, and a null value throws
        /// NullReferenceException.
        /// </summary>
        public static bool ReadBool(string value)
        {
            if (value.ToLower().CompareTo("true") == 0 || value.CompareTo("1") == 0 || value.ToLower().CompareTo("yes") == 0)
                return true;
            return false;
        }

        //Return true if Email Notifications Have Been Configured
        public static bool IsEMailConfigured(EmailSettings emailSettings)
        {
            // Applies the same rules as the EMailHelper constructor but returns false instead of
            // throwing, so callers can check before constructing one.
            if (string.IsNullOrEmpty(emailSettings.SmtpServerName) || emailSettings.SmtpServerName.CompareTo("none") == 0)
                return false;
            if (string.IsNullOrEmpty(emailSettings.FromAddr))
                return false;
            return true;
        }

        public void SendEMail(string subject, string body)
        {
            using (CallEnder ender = logX.InfoCall("SendEMail"))
            {
                // A missing recipient throws before the try block, so unlike delivery failures it
                // reaches the caller.
                if (string.IsNullOrEmpty(_emailSettings.ToList))
                {
                    logX.Error("An email recipient is required to send emails. ToList is empty.");
                    throw new System.Exception("An email recipient is required to send emails.");
                }
                try
                {
                    SmtpClient client = createClient();
                    client.Send(createMessage(subject, body));
                    
                }
                catch (System.Exception ex)
                {
                    // Failures while building the client or the message, or while sending, are
                    // only logged, so the caller is not told the message was not sent.
                    logX.WarnFormat("Email Error: {0}", ex.Message);
                    logX.Debug(ex);
                }
            }
        }

        // Helper Functions
        protected MailMessage createMessage(string subject, string body)
        {
            // step records which part is being set, so a failure can be reported by name. For
            // example, a bad address in ToList yields "'Recipient' has the following problem: ..."
            // followed by the error message.
            string step = "";
            MailMessage message = new MailMessage();

            try
            {
                // Add Sender (From)
                step = "Sender";
                message.From = new MailAddress(_emailSettings.FromAddr);
                // Add ReplyTo Addr
                step = "Reply To";
                if (!string.IsNullOrEmpty(_emailSettings.ReplyToAddr))
                {
                    message.ReplyToList.Add(_emailSettings.ReplyToAddr);
                }
                // Add Sender
                step = "Sender";
                message.Sender = message.From;
                // Add Email Subject
                step = "Subject";
                message.Subject = subject;
                // Add Email Body
                step = "Body";
                // Three newlines, the footer, two newlines and the machine name are appended. With
                // an empty footer, the body ends in five newlines followed by "Sent from" and the
                // machine name.
                message.Body = body + "\n\n\n" + String.Format("{0}\n\nSent from {1}", this._emailSettings.Footer, Environment.MachineName);
                // Add Email Recipients
                step = "Recipient";
                // MailAddressCollection.Add parses a comma-separated list, so "a@x;b@y" is added
                // as two recipients.
                string toList = _emailSettings.ToList.Replace(';', ','); // MailMessage will fix this, but lets be standard
                message.To.Add(toList.ToString());
                
                step = "CC List";
                if (!string.IsNullOrEmpty(_emailSettings.CCList))
                {
                    string ccList = _emailSettings.CCList.Replace(';', ',');
                    message.CC.Add(ccList.ToString());
                }
            }
            catch (System.Exception ex)
            {
                // The thrown exception carries only the step and the message text; the original
                // exception and its stack trace survive only in the log.
                string info = "'" + step + "' has the following problem: " + ex.Message;
                logX.Error(info, ex);
                throw new System.Exception(info);
            }
            return message;
        }

        protected SmtpClient createClient()
        {
            SmtpClient client;
            // A port of 0 means unset, so the single-argument constructor is used and the client
            // keeps its own default port.
            if (_emailSettings.SmtpServerPort != default(int))
            {
                client = new SmtpClient(_emailSettings.SmtpServerName, _emailSettings.SmtpServerPort);
            }
            else
            {
                client = new SmtpClient(_emailSettings.SmtpServerName);
            }
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            if (_emailSettings.UseSSL)
            {
                client.EnableSsl = true;
            }
            client.UseDefaultCredentials = false;
            if (!String.IsNullOrEmpty(_emailSettings.UserName) && _emailSettings.UserName.CompareTo("none") != 0)
            {
                //We take a step to parse out the domain name if any is prefixed for an NT account.
                string[] usrNParts = _emailSettings.UserName.Split('\\');
                // A name with a backslash is split into domain and user: "DOM\svc" gives user
                // "svc" and domain "DOM". With more than one backslash, only the first two parts
                // are used.
                if (usrNParts.Length > 1)
                    client.Credentials = new NetworkCredential(usrNParts[1], _emailSettings.PlainTextPassword, usrNParts[0]);
                else
                    client.Credentials = new NetworkCredential(_emailSettings.UserName, _emailSettings.PlainTextPassword);
            }
            else
            {
                // A blank user name or "none" means the client sends without credentials.
                client.Credentials = null;
            }
            return client;
        }
    }
}
