// Stand-in for the paid Rebex library's SFTP types (items, events, private key) that PelleTec
// uses; the work behind them is handed on to SSH.NET 2023.0.0 by Sftp.cs.
using System;
using Renci.SshNet;

namespace Rebex.Net
{
    /// <summary>A private key file (OpenSSH or PEM), read at once by SSH.NET.</summary>
    public class SshPrivateKey
    {
        internal PrivateKeyFile File { get; }

        public SshPrivateKey(string path, string password)
        {
            File = new PrivateKeyFile(path, password);
        }
    }

    public class SftpItem
    {
        public string Name { get; }
        public bool IsFile { get; }
        public bool IsDirectory { get; }

        internal SftpItem(string name, bool isFile, bool isDirectory)
        {
            Name = name;
            IsFile = isFile;
            IsDirectory = isDirectory;
        }
    }

    public class SftpCommandSentEventArgs : EventArgs
    {
        public string Command { get; }
    }

    public class SftpResponseReadEventArgs : EventArgs
    {
        public string Response { get; }
    }

    public class SftpTransferProgressChangedEventArgs : EventArgs
    {
        public long BytesTransferred { get; }
        public long BytesTotal { get; }
        public long BytesPerSecond { get; }

        internal SftpTransferProgressChangedEventArgs(long bytesTransferred, long bytesTotal, long bytesPerSecond)
        {
            BytesTransferred = bytesTransferred;
            BytesTotal = bytesTotal;
            BytesPerSecond = bytesPerSecond;
        }
    }

    public class SftpTraversingEventArgs : EventArgs
    {
    }

    public class SftpProblemDetectedEventArgs : EventArgs
    {
    }
}
