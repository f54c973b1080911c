/*
 * Tests the script's email commands against a local SMTP sink, which stores each message it
 * receives as an .eml file in its mail folder and writes the envelope commands to sink.log. SendTo
 * sets a server with no user or password, sets the port and sends one mail whose Bcc address
 * carries the subject; it returns the command's result, where "" means success. MailsWith then
 * finds stored messages by their Subject header. Each test uses a fresh GUID as its subject or
 * recipient, so mails left by earlier runs in the shared folder never match.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>
    /// Job 11 against the SMTP sink on 127.0.0.1:2525. The test class is itself the Script
    /// subclass, since a lambda outside one cannot call the protected commands; xunit builds a
    /// fresh one, with no email server set, for each test.
    /// </summary>
    public class EmailTests : LauncherScript
    {
        /// <summary>
        /// SERVERS_BASE picks the root of the test servers' folders; without it a fixed folder
        /// under /tmp is used.
        /// </summary>
        private static readonly string SmtpBase = Path.Combine(Environment.GetEnvironmentVariable("SERVERS_BASE") ?? "/tmp/pelletec-servers", "smtp");

        private string SendTo(string port, string subject, string attachment)
        {
            string result = null;
            // Capture returns the printed text, not the command's result, so the result is carried
            // out through the local variable.
            Capture(() =>
            {
                // The server has to be set first; WithoutServerSendAndPortAreRefused shows that
                // the port and the send are refused without it.
                Assert.Equal("", SetEmailServer("127.0.0.1", "", ""));
                Assert.Equal("", SetEmailServerPort(port));
                // The Bcc address holds the subject, so each test can find it in the envelope log
                // and check that it is absent from the message.
                result = SendEmail("from@example.org", "to@example.org", "cc@example.org", "bcc-" + subject + "@example.org", subject, "body text", attachment);
            });
            return result;
        }

        private static string[] MailsWith(string subject)
        {
            // The subject is matched as a substring, so "Subject: X" also matches a mail with
            // subject "X-next". The first check below therefore runs before the "-next" mail
            // exists.
            return Directory.GetFiles(Path.Combine(SmtpBase, "mail"), "*.eml").Select(File.ReadAllText).Where(m => m.Contains("Subject: " + subject)).ToArray();
        }

        [Fact]
        public void SendEmailReachesTheServerWithCcBccAndAttachment()
        {
            // Format "N" gives 32 hex digits, used both as the subject and as the attachment's
            // file name.
            string id = Guid.NewGuid().ToString("N");
            string attachment = Path.Combine(Path.GetTempPath(), id + ".txt");
            File.WriteAllText(attachment, "attached " + id);
            try
            {
                Assert.Equal("", SendTo("2525", id, attachment));
                string mail = MailsWith(id).Single();
                Assert.Contains("To: to@example.org", mail);
                Assert.Contains("Cc: cc@example.org", mail);
                Assert.Contains("body text", mail);
                Assert.Contains("filename=" + id + ".txt", mail);
                // The file holds 41 bytes ("attached " plus 32 digits), which encode to 56 Base64
                // characters. That is short enough that line wrapping cannot split them inside the
                // mail.
                Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(attachment)), mail);
                // The Bcc recipient must reach the server only through the envelope, never through
                // a header.
                Assert.DoesNotContain("bcc-" + id, mail);
                Assert.Contains("bcc-" + id + "@example.org", File.ReadAllText(Path.Combine(SmtpBase, "sink.log")));
                // The next mail from the same script carries no attachment of the last one.
                Assert.Equal("", SendTo("2525", id + "-next", ""));
                Assert.DoesNotContain("filename=", MailsWith(id + "-next").Single());
            }
            finally
            {
                File.Delete(attachment);
            }
        }

        [Fact]
        public void ChosenSecurityProtocolStartsTlsBeforeTheMailIsSent()
        {
            string to = Guid.NewGuid().ToString("N") + "@example.org";
            Capture(() =>
            {
                // The servers' certificate is issued to "localhost" and trusted for the tests.
                Assert.Equal("", SetEmailServer("localhost", "", "", SmtpSecurityProtocol.TLS));
                Assert.Equal("", SetEmailServerPort("2525"));
                Assert.Equal("", SendEmail("from@example.org", to, "", "", "tls", "body text", ""));
            });
            // Single() needs exactly one envelope line for this unique recipient.
            string envelope = File.ReadAllLines(Path.Combine(SmtpBase, "sink.log")).Single(l => l.Contains("RCPT TO: " + to));
            // The sink logs the TLS version in quotes on the RCPT line. This shows that TLS was in
            // place before the recipient was sent.
            Assert.Contains("'TLSv1.", envelope);
        }

        [Fact]
        public void WithoutServerSendAndPortAreRefused()
        {
            string send = null, port = null;
            Capture(() =>
            {
                // xunit builds a fresh instance for each test, so no server is set here and both
                // commands return "1".
                send = SendEmail("from@example.org", "to@example.org", "", "", "no server", "body", "");
                port = SetEmailServerPort("2525");
            });
            Assert.Equal("1", send);
            Assert.Equal("1", port);
        }

        [Fact]
        public void PortOutsideOneTo65535IsRefused()
        {
            string zero = null, over = null;
            Capture(() =>
            {
                SetEmailServer("127.0.0.1", "", "");
                // 0 and 65536 are the two values just outside the allowed range of 1 to 65535.
                zero = SetEmailServerPort("0");
                over = SetEmailServerPort("65536");
            });
            Assert.Equal("1", zero);
            Assert.Equal("1", over);
        }

        [Fact]
        public void MissingAttachmentStopsTheSend()
        {
            string id = Guid.NewGuid().ToString("N");
            Assert.Equal("1", SendTo("2525", id, Path.Combine(Path.GetTempPath(), id + ".missing")));
            // No mail with this subject is stored, so the missing file is caught before anything
            // is sent.
            Assert.Empty(MailsWith(id));
        }

        [Fact]
        public void FailedSendIsReportedNotClaimedAsSent()
        {
            // Port 0 lets the system pick a free port. Once the listener stops, nothing listens
            // there and the connection fails, which gives "3" rather than the refusal code "1".
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string closedPort = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Assert.Equal("3", SendTo(closedPort, Guid.NewGuid().ToString("N"), ""));
        }
    }
}
