/*
 * Tests the file commands against an SFTP server whose home folder lies on the same machine, so
 * the test can check results directly on disk. Each test instance creates a folder named by Id
 * under the server user's home, with a.txt ("hello", with a set write time) and b.log. It then
 * hands the folder to that user with chown. InRemoteFolder opens the session, enters the folder,
 * runs the test body and deletes the folder whatever the outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>Job 9: the file commands answer from, or change, the server's files.</summary>
    public class RemoteFileTests : RemoteScript
    {
        /// <summary>
        /// The folder's local path. Because xUnit creates a new instance per test, every test gets
        /// its own folder.
        /// </summary>
        private readonly string top;

        public RemoteFileTests()
        {
            top = Path.Combine(Home, Id);
            Directory.CreateDirectory(top);
            File.WriteAllText(Path.Combine(top, "a.txt"), "hello");
            File.WriteAllText(Path.Combine(top, "b.log"), "log");
            // A fixed write time gives GetFileTime a known answer to compare against.
            File.SetLastWriteTime(Path.Combine(top, "a.txt"), new DateTime(2021, 3, 4, 5, 6, 7));
            // The SFTP user must own them to set their times.
            Process.Start("chown", "-R tester " + top).WaitForExit();
        }

        /// <summary>
        /// ChDir takes Id relative to the login folder, so the body can use bare file names. The
        /// session is left open, and the finally block removes the folder even when an assertion
        /// fails.
        /// </summary>
        private void InRemoteFolder(Action body)
        {
            try
            {
                Capture(() =>
                {
                    OpenSftp();
                    Assert.Equal("", ChDir(Id));
                    body();
                });
            }
            finally
            {
                Directory.Delete(top, true);
            }
        }

        [Fact]
        public void SizeTimeExistListAndDeleteAnswerFromTheServersFiles()
        {
            InRemoteFolder(() =>
            {
                // "5" is the length of "hello".
                Assert.Equal("5", GetFileSize(Location.REMOTE, "a.txt"));
                Assert.Equal("2021.03.04 05:06:07", GetFileTime(Location.REMOTE, "a.txt"));
                // "0" is found, "1" is not.
                Assert.Equal("0", Exist(ExistWhere.REMOTE, ExistWhat.FILE, "a.txt"));
                // A name that exists as a file still answers "1" when it is asked for as a
                // directory.
                Assert.Equal("1", Exist(ExistWhere.REMOTE, ExistWhat.DIRECTORY, "a.txt"));
                Assert.Equal("1", Exist(ExistWhere.REMOTE, ExistWhat.FILE, "c.txt"));
                // LOCAL lookups resolve relative names against the process's current directory, so
                // it is moved to Home, where Id is a folder, and then restored.
                string saved = Directory.GetCurrentDirectory();
                Directory.SetCurrentDirectory(Home);
                Assert.Equal("0", Exist(ExistWhere.LOCAL, ExistWhat.DIRECTORY, Id));
                Assert.Equal("1", Exist(ExistWhere.LOCAL, ExistWhat.FILE, Id));
                Directory.SetCurrentDirectory(saved);
                string list;
                // The "*.txt" mask leaves out b.log, so the list holds only a.txt.
                GetList("x", out list, GetListWhat.REMOTE_FILES, "*.txt");
                Assert.Equal("a.txt", list);
                Assert.Equal("", DeleteFile("b.log"));
                Assert.False(File.Exists(Path.Combine(top, "b.log")));
            });
        }

        [Fact]
        public void DeleteWithAMaskInAFolderKeepsTheExcludedFile()
        {
            // Adding c.txt makes the mask match two files. The exclusion is given as the full
            // server path, while the delete mask is relative to the login folder; only the
            // excluded a.txt must survive.
            File.WriteAllText(Path.Combine(top, "c.txt"), "c");
            try
            {
                // This test does not use InRemoteFolder because the mask names the folder itself
                // instead of entering it.
                Capture(() =>
                {
                    OpenSftp();
                    Assert.Equal("", AddExclusion(Location.REMOTE, top + "/a.txt"));
                    Assert.Equal("", DeleteFile(Id + "/*.txt"));
                });
                Assert.True(File.Exists(Path.Combine(top, "a.txt")));
                Assert.False(File.Exists(Path.Combine(top, "c.txt")));
            }
            finally
            {
                Directory.Delete(top, true);
            }
        }

        [Fact]
        public void RenameFileRenamesOneFileAndAMask()
        {
            InRemoteFolder(() =>
            {
                Assert.Equal("", RenameFile("a.txt", "c.txt"));
                Assert.True(File.Exists(Path.Combine(top, "c.txt")));
                // A mask is renamed only onto the pure "*." mask, which drops the extension.
                Assert.Equal("11", RenameFile("*.txt", "*.bak"));
                Assert.Equal("", RenameFile("*.txt", "*."));
                Assert.True(File.Exists(Path.Combine(top, "c.")));
            });
        }

        [Fact]
        public void SetFileTimeSetsTheServersFileTimeAndRefusesOtherFormats()
        {
            InRemoteFolder(() =>
            {
                // A dash-separated time is refused with "13"; only the dotted form is accepted,
                // and the new time is read back from the file on disk.
                Assert.Equal("13", SetFileTime(Location.REMOTE, "a.txt", "2020-05-06 07:08:09"));
                Assert.Equal("", SetFileTime(Location.REMOTE, "a.txt", "2020.05.06 07:08:09"));
                Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), File.GetLastWriteTime(Path.Combine(top, "a.txt")));
            });
        }
    }
}
