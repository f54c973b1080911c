/*
 * Tests the script's environment commands. Stop and Exit end the process, so tests of those
 * replace BODY in ChildSource with a Run() body and compile it into a separate executable. That
 * executable's Script subclass gets Launcher's four static callbacks, bound by reflection from the
 * assembly that defines Script. RunScriptProcess compiles it against System.dll and the program's
 * own executable, runs it under mono with the given arguments and environment variables, and
 * returns its exit code and standard output. It deletes the executable afterwards. The other tests
 * call the commands in-process through Capture.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.CSharp;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>
    /// Job 14 (Exec has its own tests). Stop and Exit end the process, so they run in a script
    /// program of their own: a Script subclass with Launcher's callbacks, compiled beside the
    /// program as ScriptLoader compiles a translated script.
    /// </summary>
    public class EnvironmentTests : LauncherScript
    {

        /// <summary>
        /// Doubled quotes inside the verbatim string become single quotes in the compiled source. L
        /// looks up App.Archive.Launcher in Script's assembly and turns the named static method
        /// into a delegate of the callback type the base constructor expects.
        /// </summary>
        private const string ChildSource = @"
using System;
using PelleTec.Logic;
public class ChildScript : Script
{
    private static Delegate L(Type type, string name)
    {
        return Delegate.CreateDelegate(type, typeof(Script).Assembly.GetType(""App.Archive.Launcher"").GetMethod(name));
    }
    public ChildScript() : base((ShowMessageCallBackType)L(typeof(ShowMessageCallBackType), ""ShowMessage""),
        (ShowFileOrFolderActionMessageCallbackType)L(typeof(ShowFileOrFolderActionMessageCallbackType), ""ShowFileOrFolderAction""),
        (ReportFinishedCallbackType)L(typeof(ReportFinishedCallbackType), ""ReportFinished""),
        (ReportFileTransferProgressCallbackType)L(typeof(ReportFileTransferProgressCallbackType), ""ReportFileTransferProgress"")) { }
    public override void Run() { BODY }
    public static void Main() { new ChildScript().Run(); }
}";

        /// <summary>Compiles body as a script's Run(), runs it with arguments and variables, returns its exit code.</summary>
        private static int RunScriptProcess(string body, string arguments, out string output, params string[] variables)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Eight hex digits keep child programs apart between tests. The "child" prefix is what
            // WithoutTheVariableTheFirstParameterIsTheProgramItself matches in its output.
            string exe = Path.Combine(dir, "child" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".exe");
            CompilerParameters parameters = new CompilerParameters(new[] { "System.dll", Path.Combine(dir, "PelleTec.exe") }, exe);
            parameters.GenerateExecutable = true;
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, ChildSource.Replace("BODY", body));
            // A BODY that does not compile fails here, before any process starts.
            Assert.Empty(results.Errors);
            try
            {
                // Only the program path is quoted. The arguments are appended as they are, so
                // "hello 7" arrives as two parameters.
                ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                // The variables are read in pairs: a name at each even index, its value right
                // after it.
                for (int i = 0; i < variables.Length; i += 2)
                {
                    info.EnvironmentVariables[variables[i]] = variables[i + 1];
                }
                using (Process process = Process.Start(info))
                {
                    // Standard output is read to the end before waiting. A child that fills the
                    // pipe would otherwise block while the test waits for it to exit.
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            finally
            {
                File.Delete(exe);
            }
        }

        [Fact]
        public void ScriptReadsItsParametersAndEnvironmentAndExitsWithTheGivenCode()
        {
            string output;
            // With SFTP_SCRIPT_COMMANDLINE_EX set to "1", parameter 1 is "hello" and parameter 2
            // is "7". An unset variable reads as empty, and Exit("7") ends the process with code 7
            // before "after" is printed.
            int code = RunScriptProcess("ShowMessage(GetParam(\"1\") + \"|\" + GetEnv(\"PT_VALUE\") + \"|\" + GetEnv(\"PT_UNSET\") + \"|\"); Exit(GetParam(\"2\")); ShowMessage(\"after\");",
                "hello 7", out output, "SFTP_SCRIPT_COMMANDLINE_EX", "1", "PT_VALUE", "v a l");
            Assert.Equal(7, code);
            Assert.Equal("hello|v a l||\n", output);
        }

        [Fact]
        public void StopEndsTheScriptAtOnceWithTheSuccessCode()
        {
            string output;
            // Stop gives exit code 0, and nothing after it runs.
            Assert.Equal(0, RunScriptProcess("ShowMessage(\"before\"); Stop(); ShowMessage(\"after\");", "", out output));
            Assert.Equal("before\n", output);
        }

        [Fact]
        public void WithoutTheVariableTheFirstParameterIsTheProgramItself()
        {
            string output;
            // Without the variable, parameter 1 is the child's own path, "hello" moves to 2 and
            // parameter 3 is empty. That gives "...childXXXXXXXX.exe||".
            RunScriptProcess("ShowMessage(GetParam(\"1\") + \"|\" + GetParam(\"3\") + \"|\"); Exit(\"0\");", "hello", out output);
            Assert.Matches(@"child\w+\.exe\|\|", output);
        }

        [Fact]
        public void GetParamRefusesTextAndNumbersBelowOne()
        {
            Capture(() =>
            {
                // These are the codes for a non-numeric index and for an index of 0.
                Assert.Equal("9008", GetParam("one"));
                Assert.Equal("9012", GetParam("0"));
            });
        }

        [Fact]
        public void GetTimeGivesEachFormatOfTheSameClock()
        {
            DateTime now = DateTime.Now;
            Capture(() =>
            {
                // Formats 0 and 2 put a four-digit year first, with and without seconds. Format 1
                // ends with the year, and format 4 is hours and minutes only.
                Assert.Matches(@"^\d{4}\.\d\d\.\d\d \d\d:\d\d:\d\d$", GetTime(GetTimeFormat.FORMAT0));
                Assert.Matches(@"^\d\d\.\d\d\.\d{4} \d\d:\d\d$", GetTime(GetTimeFormat.FORMAT1));
                Assert.Matches(@"^\d{4}\.\d\d\.\d\d \d\d:\d\d$", GetTime(GetTimeFormat.FORMAT2));
                Assert.Equal(now.ToString("yyyy.MM.dd"), GetTime(GetTimeFormat.FORMAT3));
                Assert.Matches(@"^\d\d:\d\d$", GetTime(GetTimeFormat.FORMAT4));
                Assert.Equal(now.Year.ToString(), GetTime(GetTimeFormat.YEAR));
                // The parts are not padded: March is "3".
                Assert.Equal(now.Month.ToString(), GetTime(GetTimeFormat.MONTH));
                Assert.Equal(now.Day.ToString(), GetTime(GetTimeFormat.DAY));
                foreach (GetTimeFormat part in new[] { GetTimeFormat.HOUR, GetTimeFormat.MIN, GetTimeFormat.SEC })
                {
                    // The parts are not padded, so each value is 0 to 59 written with one or two
                    // digits, such as "7" rather than "07".
                    Assert.Matches(@"^[1-5]?\d$", GetTime(part));
                }
                // The weekday is the English DayOfWeek name, such as "Monday".
                Assert.Equal(now.DayOfWeek.ToString(), GetTime(GetTimeFormat.WEEKDAY));
            });
        }

        [Fact]
        public void SleepWaitsAndRefusesANegativeValue()
        {
            Capture(() =>
            {
                Stopwatch watch = Stopwatch.StartNew();
                // The value is in seconds, so "1" waits at least 1000 ms.
                Assert.Equal("", Sleep("1"));
                Assert.True(watch.ElapsedMilliseconds >= 1000);
                watch.Restart();
                // A negative value still returns "", but it does not wait.
                Assert.Equal("", Sleep("-3"));
                Assert.True(watch.ElapsedMilliseconds < 1000);
            });
        }
    }
}
