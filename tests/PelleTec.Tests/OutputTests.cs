/*
 * Tests how output levels decide what reaches the console (returned by Capture) and the log file.
 * Each test instance gets its own temp file as the log path, opens it with LogTo, changes the
 * level with Verbose, Silent, Debug or OutputDetail, and closes it with StopLog before LogLines
 * reads the file back. Dispose closes any log still open and then deletes the file, so a test that
 * fails before StopLog does not leave the file held open.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>
    /// Job 13: output levels and the log. The class is itself a LauncherScript, so its tests may
    /// call the protected commands; Capture returns what Launcher's callbacks printed.
    /// </summary>
    public class OutputTests : LauncherScript, IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, so the log path already exists when a test
        /// starts; that is why the first test expects the "Log file already exists, deleting" line.
        /// </summary>
        private readonly string log = Path.GetTempFileName();

        /// <summary>
        /// The log is closed before it is deleted, because deleting a file that is still held open
        /// can fail.
        /// </summary>
        public void Dispose()
        {
            CloseLogFile();
            File.Delete(log);
        }

        /// <summary>
        /// This is only valid after StopLog, or after a Capture whose body closed the log, so that
        /// everything written has reached the file.
        /// </summary>
        private string[] LogLines()
        {
            return File.ReadAllLines(log);
        }

        [Fact]
        public void PrintAtVerboseReachesTheConsoleAndTheLog()
        {
            string output = Capture(() =>
            {
                Assert.Equal("true", LogTo(log, false));
                Verbose(true);
                Assert.Equal("true", Print("hello"));
                Assert.Equal("true", StopLog());
            });
            // At verbose level the console shows the deletion and creation notices and the server
            // start line before the printed text.
            Assert.Equal("Log file already exists, deleting" + Environment.NewLine + "Creating log file " + log + Environment.NewLine
                + "Starting web server" + Environment.NewLine + "hello" + Environment.NewLine, output);
            // At verbose level the log also receives the server start lines and a blank line, and
            // StopLog ends the log with a "stop_log" line.
            Assert.Equal(new[] { "Starting web server", "OK", "", "hello", "stop_log" }, LogLines());
        }

        [Fact]
        public void PrintAtTheNormalLevelReachesTheConsoleAndTheLogSilentHidesIt()
        {
            string output = Capture(() =>
            {
                Assert.Equal("true", LogTo(log, false));
                Assert.Equal("true", Print("first line"));
                Silent(true);
                Assert.Equal("true", Print("hidden"));
                Assert.Equal("true", StopLog());
            });
            // The newlines on both sides show that "first line" is printed as a line of its own.
            Assert.Contains(Environment.NewLine + "first line" + Environment.NewLine, output);
            Assert.DoesNotContain("hidden", output);
            // Only "first line" is logged: the line printed while silent is missing, and so is the
            // stop_log marker, because Silent was switched on before StopLog.
            Assert.Equal(new[] { "first line" }, LogLines());
        }

        [Fact]
        public void SilentHidesMessagesAndHideableFileActions()
        {
            string output = Capture(() =>
            {
                Silent(true);
                // With no log open, StopLog fails with "4". The same call is repeated after
                // Silent(false), and that second call's failure text is what the output assertion
                // finds.
                Assert.Equal("4", StopLog());
                // The last argument marks the action as hideable. Only the action with true is
                // suppressed while silent, and the one with false still prints as "GET to shown
                // b".
                ShowMessageFileOrFolderAction("GET", "hidden", "a", true);
                ShowMessageFileOrFolderAction("GET", "shown", "b", false);
                Silent(false);
                Assert.Equal("4", StopLog());
            });
            Assert.DoesNotContain("hidden", output);
            Assert.Contains("GET to shown  b", output);
            Assert.Contains("stop_log failed with error code : 4", output);
        }

        [Fact]
        public void DebugMessagesNeedTheDebugLevel()
        {
            string output = Capture(() =>
            {
                // Verbose alone does not show Debug-style messages. Debug(true) and
                // OutputDetail(Debug) both do, Debug(false) hides them again, and
                // OutputDetail(Silent) hides even Normal messages.
                Verbose(true);
                ShowMessage("first", MessageStyle.Debug);
                Debug(true);
                ShowMessage("second", MessageStyle.Debug);
                Debug(false);
                ShowMessage("third", MessageStyle.Debug);
                OutputDetail(OutputDetailType.Debug);
                ShowMessage("fourth", MessageStyle.Debug);
                OutputDetail(OutputDetailType.Silent);
                ShowMessage("fifth", MessageStyle.Normal);
            });
            Assert.DoesNotContain("first", output);
            Assert.Contains("second", output);
            Assert.DoesNotContain("third", output);
            Assert.Contains("fourth", output);
            Assert.DoesNotContain("fifth", output);
        }

        [Fact]
        public void LogMarksHeadersAndServerLinesAndRefusesASecondLog()
        {
            // The file starts with "old" so the test can show that LogTo with false replaces its
            // contents instead of appending.
            File.WriteAllText(log, "old");
            Capture(() =>
            {
                LogTo(log, false);
                Verbose(true);
                ReportServerConversationCallBack("220 ready");
                // A second LogTo while a log is open fails with "3", and the failure header goes
                // into the open log preceded by a blank line.
                Assert.Equal("3", LogTo(log, false));
                StopLog();
            });
            string[] lines = LogLines();
            Assert.DoesNotContain("old", lines);
            Assert.Contains("Server: 220 ready", lines);
            int header = Array.IndexOf(lines, "log_to failed with error code : 3");
            Assert.Equal("", lines[header - 1]);
            Assert.Equal("stop_log", lines[lines.Length - 1]);

            Capture(() =>
            {
                // With true the log is appended to, so the earlier lines must stay as the prefix
                // of the new file.
                LogTo(log, true);
                StopLog();
            });
            Assert.Equal(lines, LogLines().Take(lines.Length));
        }

        [Fact]
        public void FileActionsWithALongPathTakeTwoLogLines()
        {
            // A 200-character path forces the long form: a "GET:" line followed by separate quoted
            // Path and Name lines. The empty path gives the one-line "GET : a.txt".
            string longPath = new string('p', 200);
            Capture(() =>
            {
                LogTo(log, false);
                ShowMessageFileOrFolderAction("GET", "", "a.txt");
                ShowMessageFileOrFolderAction("GET", longPath, "b.txt");
                StopLog();
            });
            Assert.Equal(new[] { "GET : a.txt", "GET:", "Path :\"" + longPath + "\" ", "Name :\"b.txt" }, LogLines());
        }
    }
}
