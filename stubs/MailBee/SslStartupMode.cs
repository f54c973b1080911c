// Stand-in for the paid MailBee library (MailBee.Security.SslStartupMode): None sends over a plain
// connection, UseStartTls starts TLS on it (STARTTLS) before anything else is sent.
namespace MailBee.Security
{
    public enum SslStartupMode
    {
        None,
        UseStartTls
    }
}
