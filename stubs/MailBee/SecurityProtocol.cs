// Stand-in for the paid MailBee library (MailBee.Security.SecurityProtocol); the stand-in hands
// sending on to System.Net.Mail, which does not use this value.
namespace MailBee.Security
{
    public enum SecurityProtocol
    {
        NotSet,
        Auto,
        Ssl2,
        Ssl3,
        Tls1
    }
}
