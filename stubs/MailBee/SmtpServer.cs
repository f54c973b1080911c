// Stand-in for the paid MailBee library (MailBee.SmtpMail.SmtpServer): the server that Smtp.Send
// hands on to MailKit's SmtpClient.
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
        // None sends over a plain connection, UseStartTls starts TLS first.
        public SslStartupMode SslMode { get; set; }
        // Kept only: MailKit agrees the TLS version with the server.
        public SecurityProtocol SslProtocol { get; set; }
    }
}
