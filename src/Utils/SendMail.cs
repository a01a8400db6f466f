using System.Collections.Generic;
using System.Net.Mail;

namespace BMS.Utils
{
    public static class SendMail
    {
        /// <summary>
        /// Sends one mail through the SMTP server at smtpHost:port; attachments are file paths and may be null.
        /// </summary>
        public static void Execute(string from, string to, string subject, string body, string smtpHost, int port, IList<string> attachments)
        {
            using (var message = new MailMessage(from, to, subject, body))
            using (var client = new SmtpClient(smtpHost, port))
            {
                if (attachments != null)
                    attachments.ForEach(a => message.Attachments.Add(new Attachment(a)));
                client.Send(message);
            }
        }
    }
}
