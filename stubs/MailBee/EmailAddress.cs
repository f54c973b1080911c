// Stand-in for the paid MailBee library (MailBee.Mime.EmailAddress): the sender's address that
// Smtp.Send hands on to MailKit.
namespace MailBee.Mime
{
    public class EmailAddress
    {
        public string AsString { get; set; }
    }
}
