// Stand-in for the paid Rebex library's SFTP client (Rebex.Net.Sftp): only the members PelleTec
// calls, handing the work on to SSH.NET 2023.0.0 (SftpClient). Failures leave as SSH.NET's own
// exceptions.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Rebex.IO;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace Rebex.Net
{
    public class Sftp
    {
        private SftpClient client;
        private string host;
        private int port;
        // SSH.NET resolves relative paths against the login folder even after ChangeDirectory, so
        // the working folder is kept here and every path is made absolute against it.
        private string directory;

        public SftpSettings Settings { get; } = new SftpSettings();
        /// <summary>Milliseconds for connecting; 0 keeps SSH.NET's default.</summary>
        public int Timeout { get; set; }
        public Encoding Encoding { get; set; }
        /// <summary>Kept only: SSH.NET has no rate limit.</summary>
        public int MaxUploadSpeed { get; set; }
        public int MaxDownloadSpeed { get; set; }

#pragma warning disable CS0067 // SSH.NET reports no commands, replies, problems or traversal steps to raise
        public event EventHandler<SftpProblemDetectedEventArgs> ProblemDetected;
        public event EventHandler<SftpTraversingEventArgs> Traversing;
        public event EventHandler<SftpResponseReadEventArgs> ResponseRead;
        public event EventHandler<SftpCommandSentEventArgs> CommandSent;
#pragma warning restore CS0067
        public event EventHandler<SftpTransferProgressChangedEventArgs> TransferProgressChanged;

        public bool IsConnected
        {
            get { return client != null && client.IsConnected; }
        }

        /// <summary>
        /// Keeps the server: SSH.NET needs the credentials to connect, so Login connects. Port 0
        /// (what an "sftp://" host without SET PORT passes) is the SSH port, 22.
        /// </summary>
        public void Connect(string host, int port)
        {
            this.host = host;
            this.port = port == 0 ? 22 : port;
        }

        public void Login(string user, string password)
        {
            Open(user, new PasswordAuthenticationMethod(user, password));
        }

        public void Login(string user, SshPrivateKey key)
        {
            Open(user, new PrivateKeyAuthenticationMethod(user, key.File));
        }

        public void Login(string user, string password, SshPrivateKey key)
        {
            Open(user, new PasswordAuthenticationMethod(user, password), new PrivateKeyAuthenticationMethod(user, key.File));
        }

        public void Disconnect()
        {
            if (client != null)
            {
                client.Disconnect();
                client.Dispose();
                client = null;
            }
        }

        /// <summary>
        /// Downloads the remote file, or the files its last part matches as a mask (* and ?), from
        /// one folder into localDirectory, overwriting; the only modes PelleTec asks for.
        /// </summary>
        public int Download(string remotePath, string localDirectory, TraversalMode traversalMode, TransferMethod transferMethod, ActionOnExistingFiles actionOnExistingFiles)
        {
            int slash = remotePath.LastIndexOf('/');
            string mask = remotePath.Substring(slash + 1);
            if (mask.IndexOf('*') == -1 && mask.IndexOf('?') == -1)
            {
                GetFile(remotePath, Path.Combine(localDirectory, mask));
                return 1;
            }
            string folder = slash < 0 ? directory : Absolute(remotePath.Substring(0, slash + 1));
            Regex pattern = new Regex("^" + Regex.Escape(mask).Replace("\\*", ".*").Replace("\\?", ".") + "$");
            int count = 0;
            foreach (ISftpFile file in client.ListDirectory(folder))
            {
                if (file.IsRegularFile && pattern.IsMatch(file.Name))
                {
                    GetFile(file.FullName, Path.Combine(localDirectory, file.Name));
                    count++;
                }
            }
            return count;
        }

        /// <summary>Downloads remotePath to localPath and returns the bytes received.</summary>
        public long GetFile(string remotePath, string localPath)
        {
            string path = Absolute(remotePath);
            long total = client.GetAttributes(path).Size;
            using (FileStream output = File.Create(localPath))
            {
                client.DownloadFile(path, output, Progress(total));
                return output.Length;
            }
        }

        /// <summary>Uploads localPath to remotePath and returns the bytes sent.</summary>
        public long PutFile(string localPath, string remotePath)
        {
            using (FileStream input = File.OpenRead(localPath))
            {
                client.UploadFile(input, Absolute(remotePath), true, Progress(input.Length));
                return input.Length;
            }
        }

        public void SetFileDateTime(string path, DateTime time)
        {
            client.SetLastWriteTime(Absolute(path), time);
        }

        public DateTime GetFileDateTime(string path)
        {
            return client.GetLastWriteTime(Absolute(path));
        }

        /// <summary>Lists the working folder, without "." and "..".</summary>
        public List<SftpItem> GetList()
        {
            List<SftpItem> items = new List<SftpItem>();
            foreach (ISftpFile file in client.ListDirectory(directory))
            {
                if (file.Name != "." && file.Name != "..")
                {
                    items.Add(new SftpItem(file.Name, file.IsRegularFile, file.IsDirectory));
                }
            }
            return items;
        }

        public void DeleteFile(string path)
        {
            client.DeleteFile(Absolute(path));
        }

        public long GetFileLength(string path)
        {
            return client.GetAttributes(Absolute(path)).Size;
        }

        public void Rename(string from, string to)
        {
            client.RenameFile(Absolute(from), Absolute(to));
        }

        public string GetCurrentDirectory()
        {
            return directory;
        }

        public void ChangeDirectory(string path)
        {
            client.ChangeDirectory(Absolute(path));
            directory = client.WorkingDirectory;
        }

        /// <summary>Creates one folder and returns its absolute path.</summary>
        public string CreateDirectory(string path)
        {
            string absolute = Absolute(path);
            client.CreateDirectory(absolute);
            return absolute;
        }

        public void RemoveDirectory(string path)
        {
            client.DeleteDirectory(Absolute(path));
        }

        public bool DirectoryExists(string path)
        {
            string absolute = Absolute(path);
            return client.Exists(absolute) && client.GetAttributes(absolute).IsDirectory;
        }

        private void Open(string user, params AuthenticationMethod[] methods)
        {
            Disconnect();
            ConnectionInfo info = new ConnectionInfo(host, port, user, methods);
            if (Timeout > 0)
            {
                info.Timeout = TimeSpan.FromMilliseconds(Timeout);
            }
            if (Encoding != null)
            {
                info.Encoding = Encoding;
            }
            client = new SftpClient(info);
            try
            {
                client.Connect();
            }
            catch
            {
                client.Dispose();
                client = null;
                throw;
            }
            directory = client.WorkingDirectory;
        }

        private string Absolute(string path)
        {
            return path.StartsWith("/") ? path : directory.TrimEnd('/') + "/" + path;
        }

        private Action<ulong> Progress(long total)
        {
            Stopwatch clock = Stopwatch.StartNew();
            return done =>
            {
                if (TransferProgressChanged != null)
                {
                    double seconds = clock.Elapsed.TotalSeconds;
                    TransferProgressChanged(this, new SftpTransferProgressChangedEventArgs((long)done, total, seconds > 0 ? (long)(done / seconds) : 0));
                }
            };
        }
    }

    public class SftpSettings
    {
        /// <summary>Kept only: SSH.NET sizes its own buffers.</summary>
        public bool UseLargeBuffers { get; set; }
    }
}
