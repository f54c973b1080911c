/*
 * Tests that MkDir, ChDir, CwDir and RmDir change folders on the SFTP server, checking the results
 * on the local disk that holds the server's home. CwDir answers with a trailing "/".
 */
using System.IO;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>Job 5: the server's folders are made, entered and removed as a whole tree.</summary>
    public class RemoteFolderTests : RemoteScript
    {
        [Fact]
        public void MkDirChDirCwDirAndRmDirChangeTheServersFolders()
        {
            // The server folder is also a local path, so the test can inspect it and clean it up
            // directly.
            string top = Path.Combine(Home, Id);
            try
            {
                Capture(() =>
                {
                    OpenSftp();
                    Assert.Equal("", MkDir(Id));
                    Assert.Equal("", ChDir(Id));
                    Assert.Equal(top + "/", CwDir());
                    Assert.Equal("", MkDir("sub"));
                    Assert.Equal("", ChDir(".."));
                    Assert.Equal(Home + "/", CwDir());
                });
                Assert.True(Directory.Exists(Path.Combine(top, "sub")));
                // Files are added between the two Capture blocks, so RmDir must remove a non-empty
                // tree with a nested folder. The session opened in the first block is still in use
                // here.
                File.WriteAllText(Path.Combine(top, "sub", "a.txt"), "a");
                File.WriteAllText(Path.Combine(top, "b.txt"), "b");
                Capture(() =>
                {
                    Assert.Equal("", RmDir(Id));
                    Assert.Equal(Home + "/", CwDir());
                    Assert.Equal("", CloseHost());
                });
                Assert.False(Directory.Exists(top));
            }
            finally
            {
                // This removes the tree if RmDir failed or an assertion stopped the test early.
                if (Directory.Exists(top)) Directory.Delete(top, true);
            }
        }

        [Fact]
        public void ChDirToAMissingFolderIsRefusedAndKeepsTheFolder()
        {
            Capture(() =>
            {
                OpenSftp();
                // Entering a folder that does not exist answers "1" and leaves the current folder
                // at Home.
                Assert.Equal("1", ChDir(Id));
                Assert.Equal(Home + "/", CwDir());
                Assert.Equal("", CloseHost());
            });
        }
    }
}
