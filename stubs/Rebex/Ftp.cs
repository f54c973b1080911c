// Stand-in for the paid Rebex library's FTP client (Rebex.Net.Ftp): only the members PelleTec
// calls, handing the work on to FluentFTP 55.1.0 (FtpClient, synchronous API).
using System;
using System.Collections.Generic;
using System.IO;
using FluentFTP;

namespace Rebex.Net
{
    public class Ftp
    {
        private Session client;
        private string host;
        private int port;
        private SslMode mode;
        private FtpReply lastReply;
        private int timeout;
        private bool passive = true;
        private int maxUploadSpeed;
        private int maxDownloadSpeed;
        private FtpTransferType transferType;
        private FtpTransferMode transferMode;

        public FtpSettings Settings { get; } = new FtpSettings();

#pragma warning disable CS0067 // FluentFTP reports no problems or traversal steps to raise
        public event EventHandler<FtpProblemDetectedEventArgs> ProblemDetected;
        public event EventHandler<FtpTraversingEventArgs> Traversing;
#pragma warning restore CS0067
        public event EventHandler<FtpTransferProgressChangedEventArgs> TransferProgressChanged;
        public event FtpResponseReadEventHandler ResponseRead;
        public event FtpCommandSentEventHandler CommandSent;

        /// <summary>Milliseconds for connecting and for each reply; 0 keeps FluentFTP's defaults.</summary>
        public int Timeout { get { return timeout; } set { timeout = value; Apply(); } }
        public bool Passive { get { return passive; } set { passive = value; Apply(); } }
        /// <summary>Bytes per second; 0 or less is unlimited (FluentFTP limits in whole KB/s).</summary>
        public int MaxUploadSpeed { get { return maxUploadSpeed; } set { maxUploadSpeed = value; Apply(); } }
        public int MaxDownloadSpeed { get { return maxDownloadSpeed; } set { maxDownloadSpeed = value; Apply(); } }
        public FtpTransferType TransferType { get { return transferType; } set { transferType = value; Apply(); } }

        /// <summary>
        /// On a live session the MODE command is sent and the server's reply decides (vsftpd refuses
        /// Z); otherwise the value is only kept. FluentFTP itself moves data in stream mode only.
        /// </summary>
        public FtpTransferMode TransferMode
        {
            get { return transferMode; }
            set
            {
                if (IsConnected)
                {
                    Check(Run(() => client.Execute(value == FtpTransferMode.Zlib ? "MODE Z" : "MODE S")));
                }
                transferMode = value;
            }
        }

        public bool IsConnected
        {
            get { return client != null && client.IsConnected; }
        }

        /// <summary>
        /// Keeps the server and the security mode. FluentFTP connects and logs in as one step, so
        /// the connection is made by Login, and there is no reply to return yet.
        /// </summary>
        public string Connect(string host, int port, SslMode mode)
        {
            this.host = host;
            this.port = port;
            this.mode = mode;
            return "";
        }

        /// <summary>Connects (plain, explicit or implicit TLS), logs in and returns the login reply.</summary>
        public string Login(string user, string password)
        {
            Close();
            client = new Session(host, port, user, password);
            client.LegacyLogger = OnLog;
            client.Config.LogDurations = false;
            client.Config.LogUserName = true;
            // Paths are the script's own: ".." is sent as given, as a plain FTP client does.
            client.Config.SanitizeTraversal = false;
            client.Config.EncryptionMode = mode == SslMode.Implicit ? FtpEncryptionMode.Implicit : mode == SslMode.Explicit ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
            client.Config.ValidateAnyCertificate = Settings.SslAcceptAllCertificates;
            Apply();
            try
            {
                Run(() => { client.Connect(); return 0; });
            }
            catch
            {
                Close();
                throw;
            }
            return client.LoginReply.Code + " " + client.LoginReply.Message;
        }

        public string Disconnect()
        {
            string reply = "";
            if (IsConnected)
            {
                Run(() => { client.Disconnect(); return 0; });
                reply = client.LastReply.Code + " " + client.LastReply.Message;
            }
            Close();
            return reply;
        }

        /// <summary>
        /// Sends one raw command; its reply is what ReadResponse returns. An empty command is
        /// refused at once: the server sends no reply to an empty line, so the read would only end
        /// on the timeout.
        /// </summary>
        public void SendCommand(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                throw new ArgumentException("An FTP command cannot be empty.", "command");
            }
            lastReply = Run(() => client.Execute(command));
        }

        public FtpResponse ReadResponse()
        {
            int code;
            int.TryParse(lastReply.Code, out code);
            return new FtpResponse(code);
        }

        /// <summary>Downloads remotePath to localPath and returns the bytes received.</summary>
        public long GetFile(string remotePath, string localPath)
        {
            return Run(() =>
            {
                long total = client.GetFileSize(remotePath, -1);
                if (client.DownloadFile(localPath, remotePath, FtpLocalExists.Overwrite, FtpVerify.None, Progress(total)) == FtpStatus.Failed)
                {
                    throw ToException(client.LastReply);
                }
                return new FileInfo(localPath).Length;
            });
        }

        /// <summary>Uploads localPath to remotePath and returns the bytes sent.</summary>
        public long PutFile(string localPath, string remotePath)
        {
            return Run(() =>
            {
                long total = new FileInfo(localPath).Length;
                if (client.UploadFile(localPath, remotePath, FtpRemoteExists.Overwrite, false, FtpVerify.None, Progress(total)) == FtpStatus.Failed)
                {
                    throw ToException(client.LastReply);
                }
                return total;
            });
        }

        public void SetFileDateTime(string path, DateTime time)
        {
            Run(() => { client.SetModifiedTime(path, time); return 0; });
        }

        public DateTime GetFileDateTime(string path)
        {
            DateTime time = Run(() => client.GetModifiedTime(path));
            if (time == DateTime.MinValue)
            {
                throw ToException(client.LastReply);
            }
            return time;
        }

        /// <summary>Lists the current folder.</summary>
        public List<FtpItem> GetList()
        {
            List<FtpItem> items = new List<FtpItem>();
            foreach (FtpListItem item in Run(() => client.GetListing()))
            {
                items.Add(new FtpItem(item.Name, item.Type == FtpObjectType.File, item.Type == FtpObjectType.Directory));
            }
            return items;
        }

        public void DeleteFile(string path)
        {
            Run(() => { client.DeleteFile(path); return 0; });
        }

        public long GetFileLength(string path)
        {
            long length = Run(() => client.GetFileSize(path, -1));
            if (length < 0)
            {
                throw ToException(client.LastReply);
            }
            return length;
        }

        public void Rename(string from, string to)
        {
            Run(() => { client.Rename(from, to); return 0; });
        }

        public string GetCurrentDirectory()
        {
            return Run(() => client.GetWorkingDirectory());
        }

        public void ChangeDirectory(string path)
        {
            Run(() => { client.SetWorkingDirectory(path); return 0; });
        }

        /// <summary>MKD of one folder; returns the path given.</summary>
        public string CreateDirectory(string path)
        {
            Check(Run(() => client.Execute("MKD " + path)));
            return path;
        }

        /// <summary>RMD of one empty folder (FluentFTP's DeleteDirectory would empty it first).</summary>
        public void RemoveDirectory(string path)
        {
            Check(Run(() => client.Execute("RMD " + path)));
        }

        public bool DirectoryExists(string path)
        {
            return Run(() => client.DirectoryExists(path));
        }

        private void Close()
        {
            if (client != null)
            {
                client.Dispose();
                client = null;
            }
        }

        private void Apply()
        {
            if (client == null)
            {
                return;
            }
            if (timeout > 0)
            {
                client.Config.ConnectTimeout = timeout;
                client.Config.ReadTimeout = timeout;
                client.Config.DataConnectionConnectTimeout = timeout;
                client.Config.DataConnectionReadTimeout = timeout;
            }
            client.Config.DataConnectionType = passive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
            client.Config.UploadRateLimit = KiloBytes(maxUploadSpeed);
            client.Config.DownloadRateLimit = KiloBytes(maxDownloadSpeed);
            FtpDataType type = transferType == FtpTransferType.Ascii ? FtpDataType.ASCII : FtpDataType.Binary;
            client.Config.UploadDataType = type;
            client.Config.DownloadDataType = type;
        }

        private static uint KiloBytes(int bytesPerSecond)
        {
            return bytesPerSecond <= 0 ? 0 : (uint)Math.Max(1, bytesPerSecond / 1024);
        }

        private Action<FtpProgress> Progress(long total)
        {
            return p =>
            {
                if (TransferProgressChanged != null)
                {
                    TransferProgressChanged(this, new FtpTransferProgressChangedEventArgs(p.TransferredBytes, total, (long)p.TransferSpeed));
                }
            };
        }

        /// <summary>FluentFTP logs every command and reply; each one is raised as an event.</summary>
        private void OnLog(FtpTraceLevel level, string message)
        {
            foreach (string line in message.Split('\n'))
            {
                string text = line.TrimEnd('\r');
                if (text.StartsWith("Command:  ") && CommandSent != null)
                {
                    CommandSent(this, new FtpCommandSentEventArgs(text.Substring(10)));
                }
                else if (text.StartsWith("Response: ") && ResponseRead != null)
                {
                    ResponseRead(this, new FtpResponseReadEventArgs(text.Substring(10)));
                }
            }
        }

        private static void Check(FtpReply reply)
        {
            if (!reply.Success)
            {
                throw ToException(reply);
            }
        }

        private static FtpException ToException(FtpReply reply)
        {
            return new FtpException(reply.Code + " " + reply.Message, null, reply.Code, reply.Message, NetworkSessionExceptionStatus.ProtocolError);
        }

        /// <summary>Runs a FluentFTP call; any failure leaves as an FtpException.</summary>
        private T Run<T>(Func<T> action)
        {
            if (client == null)
            {
                throw new FtpException("Not connected.", null, null, null, NetworkSessionExceptionStatus.ConnectionClosed);
            }
            try
            {
                return action();
            }
            catch (Exception e) when (!(e is FtpException))
            {
                throw FtpException.From(e, client.LastReply);
            }
        }

        /// <summary>FluentFTP's client, with the reply to the login kept for Login to return.</summary>
        private class Session : FtpClient
        {
            public FtpReply LoginReply;

            public Session(string host, int port, string user, string password)
                : base(host, user, password, port, null, null)
            {
            }

            protected override void Authenticate(string userName, string password, string account)
            {
                base.Authenticate(userName, password, account);
                LoginReply = LastReply;
            }
        }
    }

    public class FtpSettings
    {
        /// <summary>Kept only: FluentFTP sizes its own buffers.</summary>
        public bool UseLargeBuffers { get; set; }
        /// <summary>True accepts any server certificate; false validates it normally.</summary>
        public bool SslAcceptAllCertificates { get; set; }
    }
}
