// Stand-in for the paid Rebex library's FTP types (items, replies, modes, events, exceptions) that
// PelleTec uses; the work behind them is handed on to FluentFTP 55.1.0 by Ftp.cs.
using System;
using System.Net.Sockets;
using System.Security.Authentication;

namespace Rebex.Net
{
    public enum SslMode
    {
        None,
        Implicit,
        Explicit
    }

    public enum FtpTransferMode
    {
        Stream,
        Zlib
    }

    public enum FtpTransferType
    {
        Binary,
        Ascii
    }

    public class FtpItem
    {
        public string Name { get; }
        public bool IsFile { get; }
        public bool IsDirectory { get; }

        internal FtpItem(string name, bool isFile, bool isDirectory)
        {
            Name = name;
            IsFile = isFile;
            IsDirectory = isDirectory;
        }
    }

    public class FtpResponse
    {
        /// <summary>
        /// Only the reply's code is kept, and a reply code that is not a number arrives as 0;
        /// Rebex's FtpResponse also carries the text of the reply.
        /// </summary>
        public int Code { get; }

        internal FtpResponse(int code)
        {
            Code = code;
        }
    }

    /// <summary>Why a session failed; None (0) when there is no such cause.</summary>
    public enum NetworkSessionExceptionStatus
    {
        None,
        ProtocolError,
        ConnectFailure,
        Timeout,
        SecureChannelFailure,
        ConnectionClosed,
        UnclassifiableError
    }

    public class NetworkSessionException : Exception
    {
        /// <summary>The server's reply code, or null when the server gave none.</summary>
        public string ProtocolCode { get; }
        public string ProtocolMessage { get; }
        public NetworkSessionExceptionStatus Status { get; }

        public NetworkSessionException(string message, Exception inner, string protocolCode, string protocolMessage, NetworkSessionExceptionStatus status)
            : base(message, inner)
        {
            ProtocolCode = protocolCode;
            ProtocolMessage = protocolMessage;
            Status = status;
        }
    }

    public class FtpException : NetworkSessionException
    {
        public FtpException(string message, Exception inner, string protocolCode, string protocolMessage, NetworkSessionExceptionStatus status)
            : base(message, inner, protocolCode, protocolMessage, status)
        {
        }

        /// <summary>
        /// A failed reply anywhere in the chain gives its code and the text of that reply (the last
        /// one read); otherwise the cause sets Status.
        /// </summary>
        internal static FtpException From(Exception e, FluentFTP.FtpReply last)
        {
            NetworkSessionExceptionStatus status = NetworkSessionExceptionStatus.UnclassifiableError;
            for (Exception x = e; x != null; x = x.InnerException)
            {
                FluentFTP.Exceptions.FtpCommandException reply = x as FluentFTP.Exceptions.FtpCommandException;
                if (reply != null)
                {
                    string text = last.Code == reply.CompletionCode ? last.Message : reply.Message;
                    return new FtpException(e.Message, e, reply.CompletionCode, text, NetworkSessionExceptionStatus.ProtocolError);
                }
                if (x is TimeoutException || (x as SocketException)?.SocketErrorCode == SocketError.TimedOut)
                {
                    status = NetworkSessionExceptionStatus.Timeout;
                }
                else if (x is SocketException && status == NetworkSessionExceptionStatus.UnclassifiableError)
                {
                    status = NetworkSessionExceptionStatus.ConnectFailure;
                }
                else if (x is AuthenticationException)
                {
                    status = NetworkSessionExceptionStatus.SecureChannelFailure;
                }
            }
            return new FtpException(e.Message, e, null, null, status);
        }
    }

    public class FtpCommandSentEventArgs : EventArgs
    {
        public string Command { get; }

        internal FtpCommandSentEventArgs(string command)
        {
            Command = command;
        }
    }

    public class FtpResponseReadEventArgs : EventArgs
    {
        public string Response { get; }

        internal FtpResponseReadEventArgs(string response)
        {
            Response = response;
        }
    }

    public class FtpTransferProgressChangedEventArgs : EventArgs
    {
        public long BytesTransferred { get; }
        /// <summary>Size of the whole file, or -1 when the server did not give it.</summary>
        public long BytesTotal { get; }
        public long BytesPerSecond { get; }

        internal FtpTransferProgressChangedEventArgs(long bytesTransferred, long bytesTotal, long bytesPerSecond)
        {
            BytesTransferred = bytesTransferred;
            BytesTotal = bytesTotal;
            BytesPerSecond = bytesPerSecond;
        }
    }

    public class FtpTraversingEventArgs : EventArgs
    {
    }

    public class FtpProblemDetectedEventArgs : EventArgs
    {
    }

    public delegate void FtpResponseReadEventHandler(object sender, FtpResponseReadEventArgs e);

    public delegate void FtpCommandSentEventHandler(object sender, FtpCommandSentEventArgs e);
}
