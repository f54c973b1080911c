// Stand-in for the paid MailBee library (MailBee.SmtpMail.Smtp): only the members PelleTec calls,
// handing the sending on to the framework's System.Net.Mail (plain SMTP).
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using MailBee.Mime;

namespace MailBee.SmtpMail
{
    public class Smtp
    {
        private readonly List<string> attachments = new List<string>();

        // Kept only; nothing here checks it.
        public static string LicenseKey { get; set; }

        public List<SmtpServer> SmtpServers { get; } = new List<SmtpServer>();
        public EmailAddress From { get; } = new EmailAddress();
        public EmailAddressCollection To { get; } = new EmailAddressCollection();
        public EmailAddressCollection Cc { get; } = new EmailAddressCollection();
        public EmailAddressCollection Bcc { get; } = new EmailAddressCollection();
        public string Subject { get; set; }
        public string BodyPlainText { get; set; }

        public void AddAttachment(string path)
        {
            attachments.Add(path);
        }

        // Sends through the first server; a failure throws as System.Net.Mail does.
        public bool Send()
        {
            SmtpServer server = SmtpServers[0];
            using (MailMessage message = new MailMessage())
            using (SmtpClient client = new SmtpClient(server.Name, server.Port))
            {
                message.From = new MailAddress(From.AsString);
                AddAddresses(message.To, To.AsString);
                AddAddresses(message.CC, Cc.AsString);
                AddAddresses(message.Bcc, Bcc.AsString);
                message.Subject = Subject;
                message.Body = BodyPlainText;
                foreach (string path in attachments)
                {
                    message.Attachments.Add(new Attachment(path));
                }
                if (server.AccountName != null)
                {
                    client.Credentials = new NetworkCredential(server.AccountName, server.Password);
                }
                client.Send(message);
            }
            return true;
        }

        // A comma-separated list; an empty one adds nobody.
        private static void AddAddresses(MailAddressCollection addresses, string list)
        {
            if (!string.IsNullOrEmpty(list))
            {
                addresses.Add(list);
            }
        }
    }
}
