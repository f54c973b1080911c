using System.IO;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>Job 6: the local folder commands change the local folders; blank names are refused.</summary>
    public class LocalFolderTests : LauncherScript
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "ptlocal" + System.Guid.NewGuid().ToString("N").Substring(0, 8));

        private void InRoot(System.Action body)
        {
            string saved = Directory.GetCurrentDirectory();
            Directory.CreateDirectory(root);
            try
            {
                Capture(body);
            }
            finally
            {
                Directory.SetCurrentDirectory(saved);
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void LocalChDirMkDirCwDirAndRmDirChangeTheLocalFolders()
        {
            InRoot(() =>
            {
                Assert.Equal("", LocalChDir(root));
                // A backslash is taken as a separator, as on the system the scripts come from.
                Assert.Equal("", LocalMkDir("a\\b/"));
                Assert.True(Directory.Exists(Path.Combine(root, "a", "b")));
                Assert.Equal("", LocalChDir("a"));
                Assert.Equal(root + "/a", LocalCwDir());
                Assert.Equal("", LocalRmDir("b"));
                Assert.False(Directory.Exists(Path.Combine(root, "a", "b")));
            });
        }

        [Fact]
        public void BlankFolderNameIsRefusedAndLeavesTheWorkingFolder()
        {
            InRoot(() =>
            {
                Assert.Equal("", LocalChDir(root));
                Assert.Equal("-1", LocalChDir(" "));
                Assert.Equal("-1", LocalMkDir(""));
                // A blank name must not become the working folder, which would then be deleted.
                Assert.Equal("-1", LocalRmDir(" "));
                Assert.Equal(root, LocalCwDir());
                Assert.True(Directory.Exists(root));
                Assert.Equal("-1", LocalRmDir("missing"));
            });
        }
    }
}
