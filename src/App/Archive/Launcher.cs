/*
 * Console entry point that loads a script file named on the command line and runs it. With no
 * arguments it prints a banner with the version and build date, plus a usage line. If the license
 * state is Unknown it prints a hint and exits instead. The loader gets the console handlers
 * defined here as callbacks, and the script reports messages, compile errors and file actions
 * through them while it loads and runs.
 */
namespace App.Archive
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using PelleTec.Logic;
    using System.Diagnostics;

    internal class Launcher
    {
        /// <summary>
        /// this is our program's entry point
        /// </summary>
        /// <param name="args"></param>
        private static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                Version version = executingAssembly.GetName().Version;
                string labelVersion = version.Major + "." + version.Minor;
                // The date is the linker timestamp read from the running assembly's file, shown as
                // a local short date.
                DateTime dateTime = RetrieveLinkerTimestamp(executingAssembly);
                string labelDate = dateTime.ToShortDateString();
                Console.WriteLine("PelleTec  v" + labelVersion + "  Date " + labelDate + "  \r\n Sam Sample");
                Console.WriteLine(@"usage: PelleTec [mode]  [Script File]  [arg1] [arg2] ...");
                System.Threading.Thread.Sleep(100);
                Environment.ExitCode = 0;
                return;
            }
            // This check comes after the banner branch, so the banner prints with no arguments
            // whatever the license state is.
            if (LicenseValidator.GetLicenseState() == LicenseValidator.LicenseState.Unknown)
            {
                Console.WriteLine("This is a console application, run it from the command line");
                System.Threading.Thread.Sleep(100);
                Environment.ExitCode = 0;
                return;
            }
            int scriptArgsStartIndex = 0;
            if (args.Length >= 1) // we have at least the script name
            {
                ScriptLoader scriptLoader = new ScriptLoader();
                // The first argument is the script path, and the handlers below are passed as
                // callbacks. A null result means loading failed, and nothing runs.
                Script sc = scriptLoader.LoadScript(args[scriptArgsStartIndex], ShowMessage, ShowCompilationError, ShowFileOrFolderAction, ReportFinished, ReportFileTransferProgress, "");
                if (sc != null)
                {
                    sc.Run();
                }
            }

        }

        /// <summary>
        /// Prints the line and column first, then the message. The extract argument is not printed.
        /// </summary>
        public static void ShowCompilationError(string errorMessage, int lineNumber, int colNumber, Script.ScriptExtractToShowSyntaxError scriptExtractToShowSyntaxError)
        {
            Console.WriteLine("Line " + lineNumber.ToString() + " col " + colNumber.ToString());
            Console.WriteLine("error: " + errorMessage);
        }

        public static void ShowMessage(string message, Script.MessageStyle messageStyle)
        {
            // Command headers get a preceding blank line and errors get an "error: " prefix. Other
            // listed styles print as-is, and an unlisted style prints nothing.
            switch (messageStyle)
            {
                case Script.MessageStyle.Command_Header:
                    Console.WriteLine("");
                    Console.WriteLine(message);
                    break;
                case Script.MessageStyle.Debug:
                    Console.WriteLine(message);
                    break;
                case Script.MessageStyle.Error:
                    Console.WriteLine("error: " + message);
                    break;
                case Script.MessageStyle.Normal:
                    Console.WriteLine(message);
                    break;
                case Script.MessageStyle.Print_Message:
                    Console.WriteLine(message);
                    break;
                case Script.MessageStyle.Server_Conversation:
                    Console.WriteLine(message);
                    break;
                default:
                    break;
            }
            return;
        }

        public static void ShowFileOrFolderAction(string fileTranferFromRemotePath, string fileTranferToLocalPath, string transferStatet, int transferredFileCount = 0)
        {
            // The output has the form "source to destination  state" on one line.
            string writeMsg = fileTranferFromRemotePath + " to " + fileTranferToLocalPath + "  " + transferStatet;
            Console.WriteLine(writeMsg);
        }

        public static void ReportFinished(int processId, bool success)
        {
        }

        public static void ReportFileTransferProgress(long bytesTransferred, long sourceFileSize, long transferStartTimeInSeconds)
        {
        }




        /// <summary>
        /// Reads the first 2048 bytes of the assembly file. The int at offset 60 gives where the PE
        /// header starts, and the header's timestamp lies 8 bytes past that, after the 4-byte
        /// signature, 2-byte machine and 2-byte section count. For example, a header at 128 puts
        /// the timestamp at 136. The header must start within the first 2044 bytes or the second
        /// ToInt32 throws.
        /// </summary>
        private static DateTime RetrieveLinkerTimestamp(Assembly assembly)
        {
            TimeZoneInfo target = null;
            var filePath = assembly.Location;

            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;

            var b = new byte[2048];
            System.IO.FileStream s = null;

            try
            {
                s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            var i = System.BitConverter.ToInt32(b, c_PeHeaderOffset);
            // The timestamp counts seconds since 1970-01-01 UTC, so a value of 86400 gives
            // 1970-01-02 00:00 UTC.
            var secondsSince1970 = System.BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
            var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(secondsSince1970);
            if (target == null)
            {
                target = TimeZoneInfo.Local;
            }
            // The UTC instant is shifted to the machine's local time zone before it is returned.
            var localTime = TimeZoneInfo.ConvertTimeFromUtc(dt, target);
            return localTime;
        }
    }
}
