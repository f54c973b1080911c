// Stand-in for the paid MailBee library (MailBee.SmtpMail.Smtp): only the members PelleTec calls,
// handing the sending on to MailKit 4.18.2 (plain SMTP, or STARTTLS when the server's SslMode asks for it).
using System.Collections.Generic;
using MailBee.Mime;
using MailBee.Security;
using MailKit.Security;
using MimeKit;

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

        // Starts a new message: the addresses, subject, body and attachments of the last one go.
        public void ResetMessage()
        {
            From.AsString = To.AsString = Cc.AsString = Bcc.AsString = null;
            Subject = BodyPlainText = null;
            attachments.Clear();
        }

        // Sends through the first server; a failure throws as MailKit does. Bcc addresses are
        // recipients only: MailKit leaves their header out of the mail.
        public bool Send()
        {
            SmtpServer server = SmtpServers[0];
            MimeMessage message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(From.AsString));
            AddAddresses(message.To, To.AsString);
            AddAddresses(message.Cc, Cc.AsString);
            AddAddresses(message.Bcc, Bcc.AsString);
            message.Subject = Subject;
            BodyBuilder body = new BodyBuilder { TextBody = BodyPlainText };
            foreach (string path in attachments)
            {
                ((MimePart)body.Attachments.Add(path)).ContentTransferEncoding = ContentEncoding.Base64;
            }
            message.Body = body.ToMessageBody();
            using (MailKit.Net.Smtp.SmtpClient client = new MailKit.Net.Smtp.SmtpClient())
            {
                client.Connect(server.Name, server.Port, server.SslMode == SslStartupMode.UseStartTls ? SecureSocketOptions.StartTls : SecureSocketOptions.None);
                if (server.AccountName != null)
                {
                    client.Authenticate(server.AccountName, server.Password);
                }
                client.Send(message);
                client.Disconnect(true);
            }
            return true;
        }

        // A comma-separated list; an empty one adds nobody.
        private static void AddAddresses(InternetAddressList addresses, string list)
        {
            if (!string.IsNullOrEmpty(list))
            {
                addresses.AddRange(InternetAddressList.Parse(list));
            }
        }
    }
}
