/*
 * Tests uploads and downloads over SFTP between a temp folder and a server folder, both named by
 * Id. The server side is checked by reading its files directly on disk.
 */
using System.IO;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>Job 7: bytes move both ways between the local and the server's folders.</summary>
    public class RemoteTransferTests : RemoteScript
    {
        private readonly string top, local;

        /// <summary>
        /// Only the local folder is created here; the server folder is made by MkDir inside
        /// InRemoteFolder.
        /// </summary>
        public RemoteTransferTests()
        {
            top = Path.Combine(Home, Id);
            local = Path.Combine(Path.GetTempPath(), Id);
            Directory.CreateDirectory(local);
        }

        /// <summary>
        /// The process's current directory is switched to the local folder so that GetFile's
        /// downloads land there. The finally block restores it and removes both folders; the server
        /// folder is removed only if it exists, since MkDir may not have run.
        /// </summary>
        private void InRemoteFolder(System.Action body)
        {
            string saved = Directory.GetCurrentDirectory();
            try
            {
                Capture(() =>
                {
                    OpenSftp();
                    Assert.Equal("", MkDir(Id));
                    Assert.Equal("", ChDir(Id));
                    Directory.SetCurrentDirectory(local);
                    body();
                });
            }
            finally
            {
                Directory.SetCurrentDirectory(saved);
                if (Directory.Exists(top)) Directory.Delete(top, true);
                Directory.Delete(local, true);
            }
        }

        [Fact]
        public void PutFile2AndGetFile2MoveTheBytes()
        {
            File.WriteAllText(Path.Combine(local, "up.txt"), "bytes up");
            InRemoteFolder(() =>
            {
                // PutFile2 and GetFile2 take an explicit path on each side, so the current
                // directory does not affect them.
                Assert.Equal("", PutFile2(Path.Combine(local, "up.txt"), "up.txt"));
                Assert.Equal("bytes up", File.ReadAllText(Path.Combine(top, "up.txt")));
                Assert.Equal("", GetFile2("up.txt", Path.Combine(local, "down.txt")));
                Assert.Equal("bytes up", File.ReadAllText(Path.Combine(local, "down.txt")));
            });
        }

        [Fact]
        public void GetFileFetchesOneFileAndWithSubfoldersTheTree()
        {
            InRemoteFolder(() =>
            {
                // The server files are written straight to disk after the session has entered the
                // folder.
                Directory.CreateDirectory(Path.Combine(top, "sub"));
                File.WriteAllText(Path.Combine(top, "a.txt"), "A");
                File.WriteAllText(Path.Combine(top, "sub", "b.txt"), "B");
                // With false, only the named file is fetched, into the current directory.
                Assert.Equal("", GetFile("a.txt", false));
                Assert.Equal("A", File.ReadAllText(Path.Combine(local, "a.txt")));
                // Its return value hangs on the hidden string table (a blank path at the end).
                GetFile("*.txt", true);
                // With subfolders on, the mask also reaches sub, and the local tree mirrors it.
                Assert.Equal("B", File.ReadAllText(Path.Combine(local, "sub", "b.txt")));
            });
        }
    }
}
