using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>
    /// A script that works against the local servers (shared/servers.md): SFTP on 2222 (login
    /// folder Home), FTP and explicit FTPS on 2122, implicit FTPS on 2990, user tester/testpass.
    /// Remote jobs go through SFTP: the FTP and FTPS clients' IsConnected() probes the server with
    /// a hidden-table command, blank on the stand-ins, so the commands that check it are refused.
    /// </summary>
    public abstract class RemoteScript : LauncherScript
    {
        protected static readonly string Base = Environment.GetEnvironmentVariable("SERVERS_BASE") ?? "/tmp/pelletec-servers";
        protected static readonly string Home = Path.Combine(Base, "home", "tester");
        /// <summary>A fresh name for the folders a test makes on the server and locally.</summary>
        protected readonly string Id = "pt" + Guid.NewGuid().ToString("N").Substring(0, 8);

        protected void OpenSftp()
        {
            Assert.Equal("", SetProtocol(ProtocolType.SFTP));
            Assert.Equal("", SetPort("2222"));
            Assert.Equal("", OpenHost("127.0.0.1", "tester", "testpass"));
        }

        protected static int ClosedPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>Job 4: sessions open, answer and close; bad settings are refused with their codes.</summary>
    public class RemoteConnectTests : RemoteScript
    {
        [Fact]
        public void SftpOpensWithPasswordAndWithAKeyFileAnswersAndCloses()
        {
            Capture(() =>
            {
                OpenSftp();
                Assert.Equal("1", IsConnected());
                Assert.Equal(Home + "/", CwDir());
                Assert.Equal("9016", RawCommand("NOOP"));
                Assert.Equal("", CloseHost());
                Assert.Equal("0", IsConnected());
                Assert.Equal("", SetKeyFile(Base + "/ssh/keys/id_ed25519"));
                Assert.Equal("", OpenHost("127.0.0.1", "tester"));
                Assert.Equal("1", IsConnected());
                Assert.Equal("", CloseHost());
            });
        }

        [Fact]
        public void FtpOpensAnswersAndCloses()
        {
            Capture(() =>
            {
                Assert.Equal("", SetPort("2122"));
                Assert.Equal("", OpenHost("127.0.0.1", "tester", "testpass"));
                Assert.Equal("/", CwDir());
                Assert.Equal("", CloseHost());
            });
        }

        [Fact]
        public void FtpsExplicitAndImplicitOpenAnswerAndClose()
        {
            // The servers' certificate is issued to "localhost" and trusted for the tests
            // (cert-sync in .ci/run); the product keeps checking it. IsConnected is not asked: its
            // probe command is a hidden-table value, blank on the stand-ins.
            Capture(() =>
            {
                Assert.Equal("", SetProtocol(ProtocolType.FTPS_EXPLICIT));
                Assert.Equal("", SetPort("2122"));
                Assert.Equal("", OpenHost("localhost", "tester", "testpass"));
                Assert.Equal("/", CwDir());
                Assert.Equal("", CloseHost());
                Assert.Equal("", SetProtocol(ProtocolType.FTPS_IMPLICIT));
                Assert.Equal("", SetPort("2990"));
                Assert.Equal("", OpenHost("localhost", "tester", "testpass"));
                Assert.Equal("/", CwDir());
                Assert.Equal("", CloseHost());
            });
        }

        [Fact]
        public void ImplicitFtpsWithoutAPortConnectsToPort990()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 990);
            listener.Start();
            try
            {
                // The connection is closed at once, so the TLS handshake fails without waiting.
                Task<TcpClient> accepted = listener.AcceptTcpClientAsync();
                accepted.ContinueWith(t => t.Result.Close());
                Capture(() =>
                {
                    Assert.Equal("", SetProtocol(ProtocolType.FTPS_IMPLICIT));
                    Assert.NotEqual("", OpenHost("127.0.0.1", "tester", "testpass"));
                });
                Assert.True(accepted.IsCompleted);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void SessionSettingsReachTheServerOrAreRefused()
        {
            Capture(() =>
            {
                Assert.Equal("", SetProtocol(ProtocolType.FTPS_EXPLICIT));
                Assert.Equal("", SetPort("2122"));
                Assert.Equal("", OpenHost("localhost", "tester", "testpass"));
                // vsftpd has no MODE Z: its refusal reaches the command as a plain failure.
                Assert.Equal("3", SetModeZ(true));
                Assert.Equal("", SetModeZ(false));
                Assert.Equal("2", SetType(FTPTransferType.EBCDIC));
                Assert.Equal("", SetType(FTPTransferType.ASCII));
                Assert.Equal("", SetPassive(false));
                Assert.Equal("", SetSpeed("65536"));
                Assert.Throws<PelleTecCommandException>(() => SetSpeed("fast"));
                Assert.Equal("", CloseHost());
                OpenSftp();
                Assert.Equal("1", SetType(FTPTransferType.BINARY));
                Assert.Equal("", CloseHost());
            });
        }

        [Fact]
        public void FtpsRefusesACertificateIssuedToAnotherName()
        {
            string output = Capture(() =>
            {
                Assert.Equal("", SetProtocol(ProtocolType.FTPS_EXPLICIT));
                Assert.Equal("", SetPort("2122"));
                Assert.Equal("3004", OpenHost("127.0.0.1", "tester", "testpass"));
            });
            Assert.Contains("Authentication failed", output);
        }

        [Fact]
        public void BadPortTimeoutKeyPathAndClosedPortAreRefused()
        {
            Capture(() =>
            {
                Assert.Equal("-1", SetPort("0"));
                Assert.Equal("-2", SetPort("port"));
                Assert.Equal("-5", SetTimeout("-1"));
                Assert.Equal("-6", SetKeyFile(Base + "/ssh/./keys/id_ed25519"));
                Assert.Equal("-7", SetKeyFile(Base + "/ssh/keys/missing"));
                Assert.Equal("", SetProtocol(ProtocolType.SFTP));
                Assert.Equal("", SetPort(ClosedPort().ToString()));
                Assert.Equal("-1", OpenHost("127.0.0.1", "tester", "testpass"));
                // FluentFTP reports the refused connection as a timeout: 3000 + status 3.
                Assert.Equal("", SetProtocol(ProtocolType.FTPS_EXPLICIT));
                Assert.Equal("3003", OpenHost("127.0.0.1", "tester", "testpass"));
            });
        }
    }
}
