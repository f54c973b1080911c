using System;
using System.Text.RegularExpressions;
using System.IO;                             // File

using MailBee;
using MailBee.Mime;
using MailBee.Security;

using MailBee.SmtpMail;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        // --------------------------
        //  In email body, prepend
        //-------------------------------
        string filterBody(string email_body)
        {
            // Trim runs first so the '[' test and the sixth-character test look at the real start
            // of the text. A null body throws here.
            string new_email_body = email_body.Trim();

            // rem ends as 0 only when the trimmed body is longer than five characters, starts with
            // '[' and its sixth character is not a newline. Such a body is taken to carry its own
            // type tag and gets no prefix.
            int rem = 1;
            if (new_email_body.Length > 5 
                && new_email_body[0] == '[')
            {
                // have a MIME type, trim it.
                rem = new_email_body[5] == '\n' ? 1:0;                 
            } else {
                // A body that does not start with '[' always gets the "[text/plain]" prefix. For
                // example, "hello" becomes "[text/plain]hello\n", and an empty body becomes
                // "[text/plain]\n".
                rem = 2;
            }

            // remove later format input
            new_email_body = Regex.Replace( new_email_body, "\\[mime\\]", "\n",  RegexOptions.IgnoreCase);
            // add carriage return
            if (new_email_body.Length == 0 || new_email_body[new_email_body.Length-1] != '\n') {
                // Guarantees the body ends in exactly one trailing newline when it has none. The
                // empty case is checked first so the index below is never -1.
                new_email_body += "\n";
            }

            // The decision was made on the text before "[mime]" was replaced. A body that only
            // starts with "[mime]" therefore still gets no prefix, even though its first character
            // is now a newline.
            if (rem != 0) {
                new_email_body = "[text/plain]"  + new_email_body;
            }

            return new_email_body;
        } // end of filter body


        /// <summary>
        /// Builds the shared sender only once. Later calls reuse it, along with its server list and
        /// any addresses set earlier.
        /// </summary>
        void setGlobalEmailServer()
        {
            // The license key is set before the first object is constructed, and only on that
            // first call.
            if (null == cd198c51576ed2cc0d17dbb339e550140)
            {
               Smtp.LicenseKey = "YOUR_MAILBEE_LICENSE_KEY";

               // Create Smtp object.
               cd198c51576ed2cc0d17dbb339e550140 = new Smtp();
            }
        }

        // 'set server' related methods (so you don't have to set the MailBee key each
        // time you set the Smtp server.
        // server: smtp.gmail.com  (some have a trailing .net), ...,   
        protected string SetEmailServer(string server_address, string user_name, string password, SmtpSecurityProtocol security_protocol=SmtpSecurityProtocol.NOT_SET)
        {
            // Any failure, including a null user name or password on the Length checks, is turned
            // into the handler's return string. Nothing is thrown to the caller.
            try
            {
                // This switch only reports the chosen protocol. The same value is applied to the
                // server further down.
                switch (security_protocol) {
                    case SmtpSecurityProtocol.NOT_SET:
                        ShowMessage("Using email server ["+ server_address + "] with "
                            + "SMTP security protocol NOT_SET [NOT_SET]. "
                            + "No secure connections (unless there's an implicit SSL on server-side "
                            + "	  configuration of the server) will be established.",
                            MessageStyle.INFO);
                        break;
                    case SmtpSecurityProtocol.AUTO:
                        ShowMessage("Using email server ["+ server_address + "] with "
                            + "SMTP security protocol AUTO [AUTO]. The protocol is selected based on SslMode.", MessageStyle.INFO);
                        break;
                    case SmtpSecurityProtocol.SSL2:
                        ShowMessage("Using email server ["+ server_address + "] with "
                            + "SMTP security protocol SSL2 [SSL2]. Use ONLY if you are 100.00% sure it is what "
                            + "you need. More secure protocol (i.e. SSL3) is available.", MessageStyle.INFO);
                        break;
                    case SmtpSecurityProtocol.SSL3:
                        ShowMessage("Using email server ["+ server_address + "] with "
                            + "SMTP security protocol SSL3 [SSL3]. The protocol SSL 3.0 will be used.", MessageStyle.INFO);
                        break;
                    case SmtpSecurityProtocol.TLS:
                        ShowMessage("Using email server ["+ server_address + "] with "
                            + "SMTP security protocol TLS [TLS]. "
                            + "The protocol TLS 1.0 (RFC2246) will be used.", MessageStyle.INFO);
                        break;
                }


                // will not recreate the SMTP if already exist
                setGlobalEmailServer();             
                // Clearing first keeps exactly one server in the list. SetEmailServerPort and
                // SendEmail rely on that by using index 0 or a non-zero count.
                cd198c51576ed2cc0d17dbb339e550140.SmtpServers.Clear();


                // Login is used only when both the user name and the password are non-empty. If
                // either is empty, the server is added without credentials.
                SmtpServer smtpServer = (user_name.Length > 0 && password.Length > 0) ?
                    new SmtpServer(server_address, user_name, password):
                    new SmtpServer(server_address);

                // Any chosen security protocol starts TLS on the connection (STARTTLS) before the
                // login and the mail are sent; NOT_SET keeps the connection plain.
                smtpServer.SslMode   = security_protocol == SmtpSecurityProtocol.NOT_SET ? SslStartupMode.None : SslStartupMode.UseStartTls;
                switch(security_protocol)
                {
                    case SmtpSecurityProtocol.NOT_SET:
                        smtpServer.SslProtocol     = SecurityProtocol.NotSet;
                       ShowMessage("set protocol to " + smtpServer.SslProtocol + " for " + server_address, MessageStyle.INFO);
                        break;
                    case SmtpSecurityProtocol.AUTO:
                        smtpServer.SslProtocol     = SecurityProtocol.Auto;
                        ShowMessage("set protocol to " + smtpServer.SslProtocol +" for " + server_address, MessageStyle.INFO);
                        break;
                    case SmtpSecurityProtocol.SSL2:
                        smtpServer.SslProtocol     = SecurityProtocol.Ssl2;
                        ShowMessage("set protocol to [" + smtpServer.SslProtocol + " - Deprecated] for " + server_address, MessageStyle.INFO);
                        break;
                    case SmtpSecurityProtocol.SSL3:
                        smtpServer.SslProtocol     = SecurityProtocol.Ssl3;
                        ShowMessage("set protocol to " + smtpServer.SslProtocol + " for " + server_address, MessageStyle.INFO);
                        break;
                    case SmtpSecurityProtocol.TLS:
                        smtpServer.SslProtocol     = SecurityProtocol.Tls1;
                        ShowMessage("set protocol to " + smtpServer.SslProtocol + " for " + server_address, MessageStyle.INFO);
                        break;
                }
                // The server is added only after its protocol is set, so a failure above leaves
                // the list empty rather than half-configured.
                cd198c51576ed2cc0d17dbb339e550140.SmtpServers.Add(smtpServer);

                return c_NO_ERR;
            } catch (Exception exc)
            {
                return ExceptionHandler(exc, "setting email server.");
            }
        }  // end of set email server.


        // Now send email
        // from:  >>
        //     A string with the sender's email address. This email address will be used
        //    as the sender's address when sending the email, and it will also be used to
        //    return bounced email messages (if any).
        // to:    separated by ,
        protected string SendEmail(string from, string to, string cc, string bcc, string subject, string body, String attachment)
        {
            try
            {
                ShowMessage("sending email from '" + from + "' "
                    + "to '" + to + "'"
                    + "CC '" + cc + "'"
                    + "BCC '" + bcc + "'"
                    + "subject '" + subject + "'"
                    + "body '" + body + "'"
                    + " - "
                    , MessageStyle.INFO);

                // Creates the sender if needed. With no prior SetEmailServer call the list is
                // empty and the check below fails.
                setGlobalEmailServer();

                // should have valid SMTP server on server side.
                if (cd198c51576ed2cc0d17dbb339e550140.SmtpServers.Count == 0)
                {
                    throw new PelleTecCommandException() { error_message = NO_EMAIL_SERVER_SPECIFIED, error_code = SEND_EMAIL_ERROR};
                }


                // These values are written onto the shared object, so a later send reuses the same
                // object and overwrites them. Pass empty strings rather than null for unused cc
                // and bcc. The message is reset first, so no attachment of an earlier send is kept.
                cd198c51576ed2cc0d17dbb339e550140.ResetMessage();
                cd198c51576ed2cc0d17dbb339e550140.From.AsString        = from;
                cd198c51576ed2cc0d17dbb339e550140.To.AsString          = to;
                cd198c51576ed2cc0d17dbb339e550140.Cc.AsString          = cc;
                cd198c51576ed2cc0d17dbb339e550140.Bcc.AsString         = bcc;

                cd198c51576ed2cc0d17dbb339e550140.Subject       = subject;
                cd198c51576ed2cc0d17dbb339e550140.BodyPlainText = body;

                // Add attachment.
                if (attachment.Length > 0)
                {
                    // A missing file stops the send before anything is transmitted. An empty path
                    // means no attachment.
                    if (File.Exists(attachment))
                    {
                        ShowMessage("attaching file [" + attachment + "]", MessageStyle.INFO);
                        cd198c51576ed2cc0d17dbb339e550140.AddAttachment(attachment);
                    }
                    else
                    {
                        throw new PelleTecCommandException() { error_message = "** email attachment ["+ attachment +"] not found. " , error_code = SEND_EMAIL_ERROR};
                    }
                }

                bool retVal = cd198c51576ed2cc0d17dbb339e550140.Send();

                // This is reached only if Send did not throw. Its return value is not checked.
                ShowMessage("Successfully Sent email to '" + to + "'", MessageStyle.INFO);

                return c_NO_ERR;
            } catch (Exception exc)
            {
                return ExceptionHandler(exc, "sending email.");
            }
        }  // end of send email
        // now change port
        protected string SetEmailServerPort(string port_str)
        {
            try
            {
                ShowMessage("Using port: " + port_str +  " ", MessageStyle.INFO);
                setGlobalEmailServer();   
                // A port can be set only after a server exists, because it changes that one
                // server.
                if (cd198c51576ed2cc0d17dbb339e550140.SmtpServers.Count == 0)
                {
                    throw new PelleTecCommandException() { error_message = NO_EMAIL_SERVER_SPECIFIED, error_code = SEND_EMAIL_ERROR};
                }

                int port_number = ParseInt(port_str);
                // Valid ports are 1 to 65535. For example, "0" and "70000" are both rejected.
                if (port_number > 65535 || port_number <= 0)
                {
                    throw new PelleTecCommandException() { error_message = INVALID_PORT_NUMBER, error_code = SEND_EMAIL_ERROR};
                }

                // Only the first server is changed, which is the only one SetEmailServer ever
                // leaves in the list.
                cd198c51576ed2cc0d17dbb339e550140.SmtpServers[0].Port = port_number;
                return c_NO_ERR;
            } catch (Exception exc)
            {
                return ExceptionHandler(exc, "sending email.");
            }
        }  // end of set server port




    } // end of class script
} // end of name space
