/*
 * Tests exclusion lists in two ways. The first two tests go through script commands with local and
 * remote file trees. The last three build a Script.ExclusionList directly and ask its upload and
 * download match methods. Local entries are checked by the upload methods and remote entries by
 * the download methods. A trailing "/" or a true first argument makes an entry a folder entry.
 */
using System.IO;
using PelleTec.Logic;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>Job 10: excluded files and folders are left alone; the matching rules.</summary>
    public class ExclusionTests : TwoSidedScript
    {
        [Fact]
        public void ExcludedFilesAndFoldersAreLeftAloneBySyncAndRmDirUntilCleared()
        {
            // The local files cover a matching pattern (*.log, which also catches c.LOG), an
            // excluded folder (skip) and a pattern added through the legacy command (*.tmp). The
            // remote tree holds an excluded folder (keep) and an excluded pattern (*.bak).
            Run(new[] { "a.txt", "b.log", "x.tmp", "sub/c.txt", "sub/c.LOG", "skip/s.txt" }, new[] { "tree/t.txt", "tree/t.bak", "tree/keep/k.txt" }, () =>
            {
                Assert.Equal("", AddExclusion(Location.LOCAL, "*.log"));
                Assert.Equal("", AddExclusion(Location.LOCAL, "skip/"));
                Assert.Equal("", LegacyAddExclusion(ExclusionListSide.UPLOAD, "*.tmp", Local));
                Assert.Equal("", AddExclusion(Location.REMOTE, Remote + "/tree/keep/"));
                Assert.Equal("", LegacyAddExclusion(ExclusionListSide.REMOTE, "*.bak", Remote + "/tree/"));
                Assert.Equal("", Sync(Local, Remote, SyncMethod.UPLOAD, true, ""));
                // The kept folder stops the tree's own removal; everything else in it goes.
                Assert.NotEqual("", RmDir(Remote + "/tree"));
                // t.txt is gone, while the excluded t.bak and keep/k.txt remain. b.log, x.tmp,
                // sub/c.LOG and skip were never uploaded.
                Assert.Equal(new[] { "a.txt", "sub", "sub/c.txt", "tree", "tree/keep", "tree/keep/k.txt", "tree/t.bak" }, Tree(Remote));
                Assert.Equal("", ClearExclusion());
                // With the list cleared, the second upload carries over the files the first one
                // skipped. The checks after Run confirm this for skip/s.txt and b.log.
                Assert.Equal("", Sync(Local, Remote, SyncMethod.UPLOAD, true, ""));
            });
            Assert.True(File.Exists(Path.Combine(Remote, "skip", "s.txt")));
            Assert.True(File.Exists(Path.Combine(Remote, "b.log")));
        }

        [Fact]
        public void WildcardInTheFolderPartAndBlankPathAreRefused()
        {
            Capture(() =>
            {
                // Wildcards are allowed only in the name part, and here "*" sits in a folder name.
                Assert.NotEqual("", AddExclusion(Location.LOCAL, "/tmp/x*/a.txt"));
                Assert.NotEqual("", AddExclusion(Location.REMOTE, " "));
            });
        }

        [Fact]
        public void FileEntriesMatchFilesAndFolderEntriesMatchFolders()
        {
            Script.ExclusionList list = new Script.ExclusionList();
            list.AddItemRemote(false, "*.bak", "");
            list.AddItemRemote(true, "cache", "");
            Assert.True(list.DoesFileMatchDownloadExclusionList("/srv/", "a.bak"));
            // A file entry never matches a folder of the same name, and the reverse also holds.
            Assert.False(list.DoesDirectoryMatchDownloadExclusionList("/srv/", "a.bak"));
            Assert.True(list.DoesDirectoryMatchDownloadExclusionList("/srv/", "cache"));
            Assert.False(list.DoesFileMatchDownloadExclusionList("/srv/", "cache"));
            // Remote entries are not consulted by the upload check.
            Assert.False(list.DoesFileMatchUploadExclusionList("/srv/", "a.bak"));
        }

        [Fact]
        public void EntryWithAPathAppliesInThatFolderAndBelowOnly()
        {
            Script.ExclusionList list = new Script.ExclusionList();
            // The doubled trailing slash is given on purpose; the checks below still match the
            // folder "/data/in".
            list.AddItemLocal(false, "*.tmp", "/data/in//");
            // Callers pass local folders as the working folder plus "\".
            Assert.True(list.DoesFileMatchUploadExclusionList("/data/in\\", "a.tmp"));
            Assert.True(list.DoesFileMatchUploadExclusionList("/data/in/deep", "a.tmp"));
            Assert.False(list.DoesFileMatchUploadExclusionList("/data", "a.tmp"));
            // "/data/inbox" shares the text prefix but is a different folder, so the entry does
            // not apply.
            Assert.False(list.DoesFileMatchUploadExclusionList("/data/inbox", "a.tmp"));
            // The entry's path must begin the folder path; containing it somewhere later is not
            // enough.
            Assert.False(list.DoesFileMatchUploadExclusionList("/other/data/in", "a.tmp"));
        }

        [Fact]
        public void UploadNamesMatchWithoutCaseDownloadNamesWithCase()
        {
            Script.ExclusionList list = new Script.ExclusionList();
            list.AddItemLocal(false, "Read?e.txt", "");
            list.AddItemRemote(false, "Read?e.txt", "");
            Assert.True(list.DoesFileMatchUploadExclusionList("/", "readme.TXT"));
            Assert.True(list.DoesFileMatchDownloadExclusionList("/", "Readme.txt"));
            // "?" stands for exactly one character, so "Readme" matches. The download check keeps
            // case, though, so "readme" does not match, and "Readmee" has one character too many.
            Assert.False(list.DoesFileMatchDownloadExclusionList("/", "readme.txt"));
            Assert.False(list.DoesFileMatchDownloadExclusionList("/", "Readmee.txt"));
        }
    }
}
