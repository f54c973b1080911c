using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>
    /// Job 14's Exec, through stubs/cmd.exe (the stand-in for the Windows command interpreter),
    /// put on PATH from the repository the test assembly was built in. The test class is the Script
    /// subclass, so it may call the protected command.
    /// </summary>
    public class ExecTests : LauncherScript
    {

        private string ExecWithPath(string path, string command)
        {
            string saved = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", path);
            try
            {
                string result = null;
                Capture(() => result = Exec(command));
                return result;
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", saved);
            }
        }

        private static string Stubs()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "cmd.exe")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs");
        }

        [Fact]
        public void ExecRunsTheCommandAndReturnsItsExitCode()
        {
            string file = Path.GetTempFileName();
            try
            {
                string path = Stubs() + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
                Assert.Equal("3", ExecWithPath(path, "echo \"a  b\" > " + file + " && exit 3"));
                Assert.Equal("a  b\n", File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ExecReadsMuchErrorOutputWithoutHanging()
        {
            string path = Stubs() + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            // More than a pipe holds goes to standard error before standard output closes.
            Task<string> exec = Task.Run(() => ExecWithPath(path, "head -c 300000 /dev/zero >&2; exit 4"));
            Assert.True(exec.Wait(TimeSpan.FromSeconds(60)));
            Assert.Equal("4", exec.Result);
        }

        [Fact]
        public void ExecWithoutInterpreterGivesMinusOne()
        {
            Assert.Equal("-1", ExecWithPath(AppDomain.CurrentDomain.BaseDirectory, "exit 0"));
        }
    }
}
