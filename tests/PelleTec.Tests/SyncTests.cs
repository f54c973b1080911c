/*
 * Tests Sync with each of its methods. TwoSidedScript gives each test a local temp folder and a
 * server folder named by the same Id. Run builds both from name lists, opens an SFTP session for
 * the body and closes it, and Dispose deletes both folders. Tree lists what is left on a side so
 * it can be compared with an expected array.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>A connected script with a local and a server folder of its own, removed afterwards.</summary>
    public abstract class TwoSidedScript : RemoteScript, System.IDisposable
    {
        /// <summary>
        /// The path is recomputed from Id on each read, so it is the same throughout one test
        /// instance.
        /// </summary>
        protected string Local { get { return Path.Combine(Path.GetTempPath(), Id); } }
        protected string Remote { get { return Path.Combine(Home, Id); } }

        /// <summary>Makes each name ("a.txt", "sub/c.txt", "dir/") under root.</summary>
        protected static void Make(string root, params string[] names)
        {
            // The root is created even when names is empty, so an empty side still exists for
            // Sync.
            Directory.CreateDirectory(root);
            foreach (string name in names)
            {
                string path = Path.Combine(root, name);
                // For "dir/", GetDirectoryName keeps the folder itself, so the folder is made and
                // no file is written. Each file's content is its own name.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (!name.EndsWith("/")) File.WriteAllText(path, name);
            }
        }

        /// <summary>Every file and folder under root, relative, sorted.</summary>
        protected static string[] Tree(string root)
        {
            // Removing root.Length + 1 characters drops the root and its separator. The expected
            // arrays write separators as "/".
            return Directory.GetFileSystemEntries(root, "*", SearchOption.AllDirectories).Select(p => p.Substring(root.Length + 1)).OrderBy(p => p).ToArray();
        }

        /// <summary>Builds both sides (the server's user may change the root-made files), runs body connected.</summary>
        protected string Run(string[] local, string[] remote, System.Action body)
        {
            // The current directory is saved because the body may change it.
            string saved = Directory.GetCurrentDirectory();
            Make(Local, local);
            Make(Remote, remote);
            // The test process creates both trees, so the server folder is opened to everyone to
            // let the SFTP user change and delete its files.
            Process.Start("chmod", "-R a+rwX " + Remote).WaitForExit();
            try
            {
                return Capture(() =>
                {
                    OpenSftp();
                    body();
                    Assert.Equal("", CloseHost());
                });
            }
            finally
            {
                Directory.SetCurrentDirectory(saved);
            }
        }

        public void Dispose()
        {
            foreach (string dir in new[] { Local, Remote })
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }

    /// <summary>Job 8: Sync with its four methods leaves the two sides as the method says.</summary>
    public class SyncTests : TwoSidedScript
    {
        [Fact]
        public void SyncUploadWithSubfoldersSendsEveryFileIncludingNamesWithoutDot()
        {
            // "noext" has no dot and is still sent when the mask is empty.
            Run(new[] { "a.txt", "noext", "sub/c.txt" }, new string[0], () => Assert.Equal("", Sync(Local, Remote, SyncMethod.UPLOAD, true, "")));
            Assert.Equal(new[] { "a.txt", "noext", "sub", "sub/c.txt" }, Tree(Remote));
            Assert.Equal("sub/c.txt", File.ReadAllText(Path.Combine(Remote, "sub", "c.txt")));
        }

        [Fact]
        public void SyncDownloadWithWildcardAndNoSubfoldersTakesOnlyMatchingTopFiles()
        {
            // The mask leaves out q.log and the missing subfolder flag leaves out rs, so not even
            // the rs folder is created locally.
            Run(new string[0], new[] { "r.txt", "q.log", "rs/x.txt" }, () => Assert.Equal("", Sync(Local, Remote, SyncMethod.DOWNLOAD, false, "*.txt")));
            Assert.Equal(new[] { "r.txt" }, Tree(Local));
        }

        [Fact]
        public void SyncUploadDeleteRemovesWhatTheServerHasAndTheLocalSideNot()
        {
            // old.txt, sub/d.txt and the whole gone folder exist only on the server, so they are
            // removed.
            Run(new[] { "a.txt", "sub/c.txt" }, new[] { "old.txt", "sub/d.txt", "gone/x.txt" }, () => Assert.Equal("", Sync(Local, Remote, SyncMethod.UPLOAD_DELETE, true, "")));
            Assert.Equal(new[] { "a.txt", "sub", "sub/c.txt" }, Tree(Remote));
        }

        [Fact]
        public void SyncDownloadDeleteRemovesWhatTheLocalSideHasAndTheServerNot()
        {
            Run(new[] { "old.txt", "sub/d.txt", "gone/x.txt", "keep/k.txt" }, new[] { "a.txt", "sub/c.txt" }, () =>
            {
                // A local folder in the upload exclusion list is not the script's to remove.
                Assert.Equal("", AddExclusion(Location.LOCAL, "keep/"));
                // The exclusion is given relative to the sync root, as "keep/".
                Assert.Equal("", Sync(Local, Remote, SyncMethod.DOWNLOAD_DELETE, true, ""));
            });
            // gone, old.txt and sub/d.txt are removed, while keep and its file survive.
            Assert.Equal(new[] { "a.txt", "keep", "keep/k.txt", "sub", "sub/c.txt" }, Tree(Local));
        }

        [Fact]
        public void SyncUploadComparesALocalNameWithTheServersNameThatDiffersOnlyInCase()
        {
            Run(new[] { "Case.txt" }, new[] { "case.txt" }, () =>
            {
                // The server's copy is the newer one, so nothing is sent.
                File.SetLastWriteTime(Path.Combine(Local, "Case.txt"), new System.DateTime(2020, 1, 1));
                // Sync answers "" even though it sends nothing.
                Assert.Equal("", Sync(Local, Remote, SyncMethod.UPLOAD, false, ""));
            });
            // Only the lowercase name remains, so "Case.txt" was matched to "case.txt" and no
            // second file was created.
            Assert.Equal(new[] { "case.txt" }, Tree(Remote));
        }
    }
}
