// Stand-in for the paid MailBee library (MailBee.Security.SslStartupMode); the stand-in hands
// sending on to System.Net.Mail with a plain connection.
namespace MailBee.Security
{
    public enum SslStartupMode
    {
        None
    }
}
