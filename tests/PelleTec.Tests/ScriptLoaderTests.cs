/*
 * Tests ScriptLoader. LoadScript reads a script file and reports problems through the
 * compilation-error callback, and CompileScript compiles C# source that derives from Script and
 * creates it with the given callbacks. Both give null on failure. Collect stands in for
 * Launcher.ShowCompilationError and records each report, so a test can check how many there were
 * and what they said.
 */
using System;
using System.Collections.Generic;
using System.IO;
using App.Archive;
using PelleTec.Logic;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>Job 3: loading a script behind the licence gate, as Launcher's Main does.</summary>
    public class ScriptLoaderTests
    {
        /// <summary>
        /// Holds the arguments of one call to the compilation-error callback.
        /// </summary>
        private class Report
        {
            public string Message;
            public int Line;
            public int Column;
            public Script.ScriptExtractToShowSyntaxError Extract;
        }

        /// <summary>
        /// Because xUnit creates a new instance per test, this list holds only the current test's
        /// reports.
        /// </summary>
        private readonly List<Report> reports = new List<Report>();

        private void Collect(string message, int line, int column, Script.ScriptExtractToShowSyntaxError extract)
        {
            reports.Add(new Report { Message = message, Line = line, Column = column, Extract = extract });
        }

        [Fact]
        public void MissingScriptIsReportedThroughLauncherAndGivesNull()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pts");
            Script script = null;
            string output = LauncherScript.Capture(() => script = new ScriptLoader().LoadScript(path, Launcher.ShowMessage, Launcher.ShowCompilationError, Launcher.ShowFileOrFolderAction, Launcher.ReportFinished, Launcher.ReportFileTransferProgress, ""));
            Assert.Null(script);
            Assert.Contains("Line 0 col 0", output);
            Assert.Contains(Path.GetFileName(path), output);
        }

        /// <summary>
        /// The file is read, scanned and handed to the translator. On the blank tables every token
        /// but the end of file is dropped and the parse stops there, so the error is placed at the
        /// end of the text: line and column as the scanner counted them.
        /// </summary>
        [Fact]
        public void ScriptErrorIsReportedWithLineColumnAndExtract()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The text mixes CRLF and LF endings and still counts as five lines. The last
                // line, "   CLOSEHOST", is 3 + 9 = 12 characters, so column 13, one past its end,
                // shows that columns start at 1.
                File.WriteAllText(path, "OPENHOST(\"127.0.0.1\",\"user\",\"pw\")\r\n\r\nGETFILE2(\"a.txt\")\n\tPRINT(\"x\")\n   CLOSEHOST");
                Assert.Null(new ScriptLoader().LoadScript(path, Launcher.ShowMessage, Collect, Launcher.ShowFileOrFolderAction, Launcher.ReportFinished, Launcher.ReportFileTransferProgress, ""));
                Report report = Assert.Single(reports);
                Assert.Equal(5, report.Line);
                Assert.Equal(13, report.Column);
                Assert.Equal("GETFILE2(\"a.txt\")", report.Extract.script_line_before_error_2);
                Assert.Equal("\tPRINT(\"x\")", report.Extract.script_line_before_error_1);
                Assert.Equal("   CLOSEHOST", report.Extract.script_error_line_extract);
                // No line follows the error line, so the extract's next line is empty.
                Assert.Equal("", report.Extract.script_line_after_error_1);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TranslationIsCompiledAndCreatedWithTheCallbacks()
        {
            // The source's constructor passes the four callbacks to the base class, and Run uses
            // two of them, so the test can see that they were wired in.
            string source = "public class Translated : PelleTec.Logic.Script {\n"
                + "  public Translated(ShowMessageCallBackType a, ShowFileOrFolderActionMessageCallbackType b, ReportFinishedCallbackType c, ReportFileTransferProgressCallbackType d) : base(a, b, c, d) { }\n"
                + "  public override void Run() { ShowMessage(\"ran\"); report_finished_callback(7, true); }\n}\n";
            List<string> messages = new List<string>();
            int finished = 0;
            // An empty reports list afterwards shows that the source compiled.
            Script script = new ScriptLoader().CompileScript(source, (m, s) => messages.Add(m), Collect, Launcher.ShowFileOrFolderAction, (code, exit) => finished = code, Launcher.ReportFileTransferProgress);
            Assert.Empty(reports);
            script.Run();
            Assert.Equal(new[] { "ran" }, messages);
            Assert.Equal(7, finished);
        }

        [Fact]
        public void CompileErrorIsReportedAtItsLineWithExtractAndGivesNull()
        {
            string source = "public class Translated : PelleTec.Logic.Script {\n"
                + "  public Translated() : base(null, null, null, null) { }\n"
                + "  public override void Run() { int n = \"text\"; }\n}\n";
            Assert.Null(new ScriptLoader().CompileScript(source, Launcher.ShowMessage, Collect, Launcher.ShowFileOrFolderAction, Launcher.ReportFinished, Launcher.ReportFileTransferProgress));
            Report report = Assert.Single(reports);
            Assert.Equal(3, report.Line);
            Assert.Contains("int n", report.Extract.script_error_line_extract);
            // The extract's following line is the class's closing brace.
            Assert.Equal("}", report.Extract.script_line_after_error_1.Trim());
        }
    }
}
