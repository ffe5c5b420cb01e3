/*
 * Sends plain-text or HTML mail over SMTP, using settings supplied at construction. The
 * constructor rejects settings that lack a server name or sender. Each send method then checks
 * that the recipient list is non-empty and builds an SmtpClient from the settings. It also builds
 * a MailMessage with sender, reply-to, subject, a body with a footer added, recipients, CC and, in
 * some overloads, a text attachment read from a file. IsEMailConfigured applies the constructor's
 * checks without throwing, and ReadBool parses loose true/yes/1 flags.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using TracerX;

namespace Melretro.SQLsafe.Common.Helpers
{
    public class EMailHelper
    {
        /// <summary>
        /// Each send re-reads every setting from this object, so changes made after construction,
        /// including through ToList, apply to the next send.
        /// </summary>
        private EmailSettings _emailSettings;
        public string ToList {
            get {
                return _emailSettings.ToList;
            }
            set {
                _emailSettings.ToList = value;
            }
        }


        /// <summary>
        /// Only the server name and sender are validated here; recipients are checked at send time,
        /// so ToList can still be filled in later. A server name equal to "none" counts as unset.
        /// </summary>
        public EMailHelper (EmailSettings settings)
        {
            _emailSettings = settings;
            if (string.IsNullOrEmpty(_emailSettings.SmtpServerName) || _emailSettings.SmtpServerName.CompareTo("none") == 0)
            {
                throw new Exception("SMTP Server Name is required to send emails.");
            }
            if (string.IsNullOrEmpty(_emailSettings.FromAddr))
            {
                throw new Exception("Sender is required to send emails.");
            }
        }

        /// <summary>
        /// "true" and "yes" match in any case and "1" must match exactly; any other text, such as
        /// "no" or "0", yields false.
        /// </summary>
        public static bool ReadBool(string value)
        {
            if ((value.ToLower().CompareTo("true") == 0) || (value.CompareTo("1") == 0) || (value.ToLower().CompareTo("yes") == 0))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the same checks as the constructor but returns false instead of throwing, so
        /// callers can test settings before creating a helper.
        /// </summary>
        public static bool IsEMailConfigured (EmailSettings emailSettings)
        {
            if (string.IsNullOrEmpty(emailSettings.SmtpServerName) || emailSettings.SmtpServerName.CompareTo("none") == 0)
            {
                return false;
            }
            if (string.IsNullOrEmpty(emailSettings.FromAddr))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any failure while creating the client, building the message or sending is rethrown as a
        /// plain Exception. Its text is the original message joined with up to five inner messages,
        /// so the original exception type and stack trace are not carried over.
        /// </summary>
        public void SendEMail(string subject, string body)
        {
            using (logX.InfoCall())
            {
                if (string.IsNullOrEmpty(_emailSettings.ToList))
                {
                    throw new Exception("An email recipient is required to send emails.");
                }
                try
                {
                    SmtpClient smtpClient = createClient();
                    smtpClient.Send(createMessage(subject, body));
                }
                catch (Exception e)
                {
                    throw new Exception(ExceptionHelper.GetFullException(e));
                }
            }
        }

        public void SendEMail(string subject, string body, string attachmentFileName)
        {
            using (logX.InfoCall())
            {
                if (string.IsNullOrEmpty(_emailSettings.ToList))
                {
                    throw new Exception("An email recipient is required to send emails.");
                }
                // step holds the last stage started, so the error names where the failure
                // happened, e.g. "A problem occurred creating mail message." followed by the
                // original message.
                string step = "creating mail client";
                try
                {
                    SmtpClient smtpClient = createClient();
                    step = "creating mail message";
                    MailMessage message = createMessage(subject, body, attachmentFileName);
                    step = "sendind mail";
                    smtpClient.Send(message);
                }
                catch (Exception ex)
                {
                    string message = string.Format("A problem occurred {0}. {1}", step, ex.Message);
                    logX.Error(message);
                    throw new Exception(message);
                }
            }
        }

        /// <summary>
        /// Unlike the plain-text overloads, exceptions from client creation, message building or
        /// sending propagate unchanged. IsBodyHtml is set after createMessage runs, so the footer
        /// it appends is also sent as part of the HTML body.
        /// </summary>
        public void SendHTMLEMail(string subject, string body)
        {
            using (logX.InfoCall())
            {
                if (string.IsNullOrEmpty(_emailSettings.ToList))
                {
                    throw new Exception("An email recipient is required to send emails.");
                }
                SmtpClient smtpClient = createClient();
                MailMessage message = createMessage(subject, body);
                message.IsBodyHtml = true;
                smtpClient.Send(message);
            }
        }

        public void SendHTMLEMail(string subject, string body, string attachmentFileName)
        {
            using (logX.InfoCall())
            {
                if (string.IsNullOrEmpty(_emailSettings.ToList))
                {
                    throw new Exception("An email recipient is required to send emails.");
                }
                SmtpClient smtpClient = createClient();
                MailMessage message = createMessage(subject, body, attachmentFileName);
                message.IsBodyHtml = true;
                smtpClient.Send(message);
            }
        }

        #region private methods

        /// <summary>
        /// Sets each message field after recording a step label. A failure such as an invalid
        /// address is then reported as, for example, "'Recipient' has the following problem: ..."
        /// naming the field.
        /// </summary>
        protected MailMessage createMessage(string subject, string body)
        {
            string step = "";
            MailMessage message = new MailMessage();
            try
            {
                step = "Sender";
                message.From = new MailAddress(_emailSettings.FromAddr);
                step = "Reply To";
                // An empty or missing reply-to address is skipped. An invalid one fails here and is
                // reported as a 'Reply To' problem.
                if (!string.IsNullOrEmpty(_emailSettings.ReplyToAddr))
                {
                    message.ReplyToList.Add(_emailSettings.ReplyToAddr);
                }
                step = "Sender";
                message.Sender = message.From;
                step = "Subject";
                message.Subject = subject;
                step = "Body";
                // Body "Done" with footer "F" on machine SRV1 becomes "Done\n\n\nF\n\nSent from
                // SRV1".
                message.Body = body + "\n\n\n" + string.Format("{0}\n\nSent from {1}", _emailSettings.Footer, System.Environment.MachineName);
                step = "Recipient";
                string ToList = _emailSettings.ToList.Replace(';', ',');
                message.To.Add(ToList);
                step = "CC List";
                // CC is optional and gets the same semicolon-to-comma conversion as the recipient
                // list.
                if (!string.IsNullOrEmpty(_emailSettings.CCList))
                {
                    string CCList = _emailSettings.CCList.Replace(';', ',');
                    message.CC.Add(CCList);
                }

            }
            catch (Exception ex)
            {
                string msg = "'" + step + "' has the following problem: " + ex.Message;
                throw new Exception(msg);
            }
            return message;
        }

        /// <summary>
        /// The whole file is read as text and attached with a UTF-8 text/plain content type. A
        /// missing or unreadable file makes ReadAllText throw after the base message has been
        /// built.
        /// </summary>
        protected MailMessage createMessage(string subject, string body, string attachmentFileName)
        {
            MailMessage message = createMessage(subject, body);
            string fileString = File.ReadAllText(attachmentFileName);
            message.Attachments.Add(Attachment.CreateAttachmentFromString(fileString, new ContentType("text/plain; charset=UTF-8")));
            return message;
        }

        protected SmtpClient createClient()
        {
            SmtpClient smtpClient;
            // A port of 0 means no port was configured, so the constructor without a port is used
            // and the client's default port applies.
            if (_emailSettings.SmtpServerPort != 0)
            {
                smtpClient = new SmtpClient(_emailSettings.SmtpServerName, _emailSettings.SmtpServerPort);
            }
            else
            {
                smtpClient = new SmtpClient(_emailSettings.SmtpServerName);
            }
            smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
            if (_emailSettings.UseSSL)
            {
                smtpClient.EnableSsl = true;
            }
            // Default credentials are always off, so a connection without a configured user name
            // is anonymous.
            smtpClient.UseDefaultCredentials = false;
            if (!string.IsNullOrEmpty(_emailSettings.UserName) && _emailSettings.UserName.CompareTo("none") != 0)
            {
                //If we want to grant users the ability to send mail without supplying another user’s credentials, they
                //require the SMTP_USER_CONFIGURATION User Right.
                //http://technet.microsoft.com/en-us/library/dd424963.aspx
                //Since there is no way to query the SMTP service regarding whether anonymous access is enabled,
                //you must ask your SMTP server administrator.

                // Username must be provided
                string[] userNameParts = _emailSettings.UserName.Split('\\');
                if (userNameParts.Length > 1)
                {
                    smtpClient.Credentials = new NetworkCredential(userNameParts[1], _emailSettings.PlainTextPassword, userNameParts[0]);
                }
                else
                {
                    smtpClient.Credentials = new NetworkCredential(_emailSettings.UserName, _emailSettings.PlainTextPassword);
                }
            }
            else
            {
                // Reached when the user name is empty or "none", so no credentials are sent.
                smtpClient.Credentials = null;
            }
            return smtpClient;
        }

        /// <summary>
        /// Shared by all instances; InfoCall wraps each send, and the attachment overload of
        /// SendEMail also logs its error message here.
        /// </summary>
        private static Logger logX = Logger.GetLogger("EmailHelper");
        #endregion
    }
}
