// Stand-in for the paid MailBee library (MailBee.Security.SecurityProtocol); the stand-in hands
// sending on to MailKit, which agrees the TLS version itself.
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
