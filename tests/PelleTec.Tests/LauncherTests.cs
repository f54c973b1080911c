/*
 * Runs the built program as a separate mono process to check its banner and how it handles a
 * script file. LicenseValidator is called in-process to check its answers when no licence can be
 * loaded. RunProgram quotes the program path, reads all standard output before waiting for exit,
 * and returns both the output and the exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using App.Archive;
using Xunit;

namespace PelleTec.Tests
{
    public class LauncherTests
    {
        private static string ExePath
        {
            // The program is expected in the test assembly's own base directory.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelleTec.exe"); }
        }

        private static string RunProgram(string arguments, out int exitCode)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + ExePath + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot block the
                // child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }

        [Fact]
        public void NoArgumentPrintsBannerWithVersionBuildDateAndUsage()
        {
            int exitCode;
            string output = RunProgram("", out exitCode);
            Assert.Equal(0, exitCode);
            // The date shown is the program file's last write time, in the current culture's short
            // date format.
            Assert.Contains("PelleTec  v1.0  Date " + File.GetLastWriteTime(ExePath).ToShortDateString(), output);
            Assert.Contains("usage: PelleTec [mode]  [Script File]", output);
        }

        [Fact]
        public void ScriptIsRefusedAtTheLicenceCheck()
        {
            string script = Path.GetTempFileName();
            try
            {
                int exitCode;
                // An empty temporary file serves as the script. The run ends with code 0 and
                // prints only the console-application message.
                string output = RunProgram("\"" + script + "\"", out exitCode);
                Assert.Equal(0, exitCode);
                Assert.Equal("This is a console application, run it from the command line", output.Trim());
            }
            finally
            {
                File.Delete(script);
            }
        }

        [Fact]
        public void LicenceThatCannotBeLoadedGivesNoValidState()
        {
            // With no licence loaded, the state is Unknown, the message is the version-reading
            // error, and 0 days remain.
            Assert.Equal(LicenseValidator.LicenseState.Unknown, LicenseValidator.GetLicenseState());
            Assert.Equal(AppStrings.Error_getting_the_version_of_this_program_from_the_program_file, LicenseValidator.GetLicenseMessage());
            Assert.Equal(0, LicenseValidator.GetDaysRemaining());

            DateTime expiry, buildDate;
            // Any key is reported as Expired, with the expiry left at DateTime.MinValue. The build
            // date is still read and lies after 2020.
            Assert.Equal(LicenseValidator.TrialCheckResult.Expired, LicenseValidator.CheckTrialStatus("ANY-KEY", out expiry, out buildDate));
            Assert.Equal(DateTime.MinValue, expiry);
            Assert.True(buildDate > new DateTime(2020, 1, 1));
        }
    }
}
