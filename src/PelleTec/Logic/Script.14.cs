/*
 * Opens and closes the script's remote file-transfer connection, which is kept in the shared
 * ftpClient field. OpenHost reads the scheme prefix of the host string and, when needed, replaces
 * ftpClient with a client of a matching type. The new client takes over the old one's Progress and
 * LogMessage handlers and, depending on keepPartialFiles, either a preset DefaultTimeout or the
 * old client's value. OpenHost then authenticates with the host name minus its prefix. Both
 * methods return an empty string on success, or whatever ExceptionHandler returns for the caught
 * exception.
 */
using System;
using System.Text.RegularExpressions;
using App.Archive;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        protected string OpenHost(string hostname, string user = null, string password = null)
        {
            try
            {
                // Only three credential combinations are accepted, and the password is always
                // masked in the message. A password given without a user reaches the throw, which
                // the catch below turns into the method's return value.
                if (user == null && password == null)
                    ShowMessage("open " + hostname);
                else if (user != null && password == null)
                    ShowMessage("open " + hostname + " user: " + user);
                else if (user != null && password != null)
                    ShowMessage("open " + hostname + " user: " + user + " pass: ******");
                else
                    throw new PelleTecCommandException() { error_message = @"Обязательные параметры host не указаны", error_code = LoggerErrors.COMMAND_PARAM_IS_MISSED };

                // A live connection is dropped before ftpClient can be replaced, so the old client
                // is not left connected once the field points elsewhere.
                if (ftpClient.IsConnected())
                {
                    ShowMessage(@"Чтобы открыть новое соединение, нужно закрыть текущего", MessageStyle.Debug);

                    ftpClient.Disconnect();
                }

                string name = new Regex(@"^(sftp\://|scp\://|ftp\://|ftps\://|ftps---)", RegexOptions.IgnoreCase).Replace(hostname, "");

                if (new Regex(@"^(ftp\://)", RegexOptions.IgnoreCase).IsMatch(hostname))
                {
                    if (ftpClient.GetType() != typeof(FtpTransferClient))
                    {
                        FtpTransferClient ftp = new FtpTransferClient();
                        ftp.Progress = ftpClient.Progress;
                        ftp.LogMessage = ftpClient.LogMessage;
                        int save_port = ftpClient.DefaultTimeout;

                        ShowMessage(@"FTP-соединение будет использоваться для текущего протокола", MessageStyle.Debug);

                        ftpClient = ftp;

                        // With keepPartialFiles false, DefaultTimeout is set to 0 here, to 990 for
                        // FTPS and to 0 for SFTP. With it true, the previous client's value
                        // carries over.
                        if (!keepPartialFiles)
                        {
                            ShowMessage(@"Неуказанный порт авто-устанавливается для FTP протокола", MessageStyle.Debug);

                            (ftpClient as FtpTransferClient).DefaultTimeout = 0;
                        }
                        else
                            (ftpClient as FtpTransferClient).DefaultTimeout = save_port;
                    }
                }
                if (new Regex(@"^(ftps---)", RegexOptions.IgnoreCase).IsMatch(hostname))
                {
                    if (ftpClient.GetType() != typeof(FtpStorageProvider))
                    {
                        FtpStorageProvider ftps = new FtpStorageProvider();
                        // The "ftps---" prefix is the only one that selects implicit SSL mode.
                        ftps.Mode = FtpStorageProvider.ConnectionMode.sslImplicit;
                        ftps.Progress = ftpClient.Progress;
                        ftps.LogMessage = ftpClient.LogMessage;
                        int save_port = ftpClient.DefaultTimeout;

                        ShowMessage(@"FTPS-соединение будет использоваться для текущего протокола", MessageStyle.Debug);

                        ftpClient = ftps;

                        if (!keepPartialFiles)
                        {
                            ShowMessage(@"Неуказанный порт авто-устанавливается для FTPS протокола", MessageStyle.Debug);

                            (ftpClient as FtpStorageProvider).DefaultTimeout = 990;
                        }
                        else
                            (ftpClient as FtpStorageProvider).DefaultTimeout = save_port;
                    }
                }
                if (new Regex(@"^(sftp\://)", RegexOptions.IgnoreCase).IsMatch(hostname))
                {
                    if (ftpClient.GetType() != typeof(SftpStorage))
                    {
                        SftpStorage sftp = new SftpStorage();
                        sftp.Progress = ftpClient.Progress;
                        sftp.LogMessage = ftpClient.LogMessage;
                        int save_port = ftpClient.DefaultTimeout;

                        ShowMessage(@"SFTP-соединение будет использоваться для текущего протокола", MessageStyle.Debug);

                        ftpClient = sftp;

                        if (!keepPartialFiles)
                        {
                            ShowMessage(@"Неуказанный порт авто-устанавливается для SFTP протокола", MessageStyle.Debug);

                            (ftpClient as SftpStorage).DefaultTimeout = 0;
                        }
                        else
                            (ftpClient as SftpStorage).DefaultTimeout = save_port;
                    }
                }

                if (ftpClient == null) ftpClient = new FtpTransferClient();
                if (ftpClient is FtpTransferClient)
                    ShowMessage(@"По умолчанию используется FTP-соединение", MessageStyle.Debug);

                // The hint about the user and password syntax is shown only for FTP or FTPS
                // clients opened without any credentials.
                if ((ftpClient is FtpTransferClient || ftpClient is FtpStorageProvider) && user == null && password == null)
                    ShowMessage(@"Текущее соединение - " + name + @" user: user, password: ""-"" или password: ""--stdin""", MessageStyle.Debug);
                else
                    ShowMessage(@"Текущее соединение - " + name, MessageStyle.Debug);
                if (ftpClient is SftpStorage && keyFilePath != null)
                    ShowMessage(@"Отпечаток сертификата: " + keyFilePath, MessageStyle.Debug);

                // Authentication receives the stripped name together with the shared keyFilePath,
                // whichever client type ended up in ftpClient.
                ftpClient.Authenticate(name, user, password, keyFilePath);

                ShowMessage(@"Подключение завершено", MessageStyle.Debug);
            }
            catch (Exception exc)
            {
                // Any failure in the steps above, including the missing-user case, ends here. The
                // handler's string is returned instead of String.Empty, which signals success.
                return ExceptionHandler(exc, @"open");
            }
            return String.Empty;
        }
        protected string CloseHost()
        {
            try
            {
                ShowMessage(@"Обрыв соединения...", MessageStyle.Debug);

                ftpClient.Disconnect();

                ShowMessage(@"Обрыв завершен", MessageStyle.Debug);
            }
            catch (Exception exc)
            {
                // Closing errors go through the same handler as opening errors, labelled "close"
                // and with false as the third argument.
                return ExceptionHandler(exc, @"close", false);
            }
            return String.Empty;
        }
    }
}
