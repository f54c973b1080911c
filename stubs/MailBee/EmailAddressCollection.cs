// Stand-in for the paid MailBee library (MailBee.Mime.EmailAddressCollection): a comma-separated
// address list that Smtp.Send hands on to MailKit.
namespace MailBee.Mime
{
    public class EmailAddressCollection
    {
        public string AsString { get; set; }
    }
}
