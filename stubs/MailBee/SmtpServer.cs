// Stand-in for the paid MailBee library (MailBee.SmtpMail.SmtpServer): the server that Smtp.Send
// hands on to System.Net.Mail.SmtpClient.
using MailBee.Security;

namespace MailBee.SmtpMail
{
    public class SmtpServer
    {
        public SmtpServer(string server)
        {
            Name = server;
        }

        public SmtpServer(string server, string user, string password)
        {
            Name = server;
            AccountName = user;
            Password = password;
        }

        public string Name { get; set; }
        public string AccountName { get; set; }
        public string Password { get; set; }
        public int Port { get; set; } = 25;
        // Kept only: System.Net.Mail is used for plain SMTP, which is what None asks for.
        public SslStartupMode SslMode { get; set; }
        public SecurityProtocol SslProtocol { get; set; }
    }
}
