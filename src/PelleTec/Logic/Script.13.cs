/*
 * Implements script commands for wildcard matching, character conversion, fixed-answer input,
 * printing, output verbosity and log files. Most commands echo their own call with
 * MessageStyle.Command and return their result as text: "1"/"0", "true" or a character. Exceptions
 * inside the try blocks go to ExceptionHandler with the command name, and its return value becomes
 * the command's result. OutputDetail, Silent, Verbose and Debug share the outputDetail field and
 * ftpClient.LogMessage: the verbose and debug settings attach ReportServerConversationCallBack,
 * while the silent and normal settings set it to null. LogTo and StopLog share logWriter: LogTo
 * fails when it is non-null, and StopLog fails when it is null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using App.Archive;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        //********* Output ***********************
        protected string Match(string s, string wildcard, MatchIgnoreCaseParameter ignore_case)
        {
            try
            {
                // The echo repeats the ignore_case argument as yes or no, so the logged call
                // matches the script form.
                if (ignore_case == MatchIgnoreCaseParameter.Yes)
                    ShowMessage("match(" + s + ",\"" + wildcard + "\", yes)", MessageStyle.Command);
                else
                    ShowMessage("match(" + s + ",\"" + wildcard + "\", no)", MessageStyle.Command);
                // Regex.Escape turns every wildcard character into a literal, so only the escaped
                // \* and \? need converting back into .* and a single-character dot. The ^ and $
                // anchors require the whole string to match. For example, "a*.txt" becomes
                // "^a.*\.txt$", which matches "abc.txt" but not "abc.txt.bak".
                String wc = "^" + System.Text.RegularExpressions.Regex.Escape(wildcard).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
                Regex r;
                if (ignore_case == MatchIgnoreCaseParameter.Yes)
                    r = new Regex(wc, RegexOptions.IgnoreCase);
                else
                    r = new Regex(wc);

                // The boolean result reaches the script as "1" or "0", not as "true"/"false" like
                // the other commands.
                if (r.IsMatch(s))
                {
                    ShowMessage(s + " matches " + wildcard, MessageStyle.Subcommand);
                    return "1";
                }
                else
                {
                    ShowMessage(s + " does not match " + wildcard, MessageStyle.Subcommand);
                    return "0";
                }
            }
            catch (Exception x)
            {
                return ExceptionHandler(x, "match", false);
            }
        }

        protected string ChrOf(string s)
        {
            try
            {
                ShowMessage("chr_of(" + s + ")", MessageStyle.Command);
                int i;
                // Text that is not an integer falls back to 0, so chr_of("x") returns the NUL
                // character.
                if (!Int32.TryParse(s, out i))
                    i=0;
                // In the default unchecked context, the cast keeps only the low 16 bits. For
                // example, 65601 gives 'A' (65), and -1 gives U+FFFF.
                char c = (char)i;
                return c.ToString();
            }
            catch (Exception x)
            {
                return ExceptionHandler(x, "chr_of", false);
            }
        }
        protected string Concat(string a, string b)
        {
            return a + b;
        }
        /// <summary>
        /// Returns an empty answer without showing the prompt or reading any input.
        /// </summary>
        protected string InputStr(string prompt) {
            return "";
        }
        /// <summary>
        /// Ignores the options and always answers "0".
        /// </summary>
        protected string InputChoice(List<String> options)
        {
            return "0";
        }
        /// <summary>
        /// Always answers "1", the same value match uses for a positive result.
        /// </summary>
        protected string InputYesNo() {
            return "1";
        }
        protected string GetTransferredfilescount() {
            return "0";
        }

        protected string Print(string message)
        {
            // An empty command-style line is shown before the message.
            ShowMessage("", MessageStyle.Command);
            ShowMessage(message, MessageStyle.Output);
            return "true";
        }

        protected string OutputDetail(OutputDetailType output_detail)
        {
            // The field is stored before the switch, so a value with no case is still recorded but
            // leaves LogMessage unchanged.
            outputDetail = output_detail;
            switch (output_detail)
            {
                case OutputDetailType.Silent:
                    {
                        // Silent mode shows no echo or OK.
                        ftpClient.LogMessage = null;
                        break;
                    }
                case OutputDetailType.Normal:
                    {
                        ShowMessage("output_detail(normal)", MessageStyle.Command);
                        ShowMessage("OK", MessageStyle.Ok);
                        ftpClient.LogMessage = null;
                        break;
                    }
                case OutputDetailType.Verbose:
                    {
                        ShowMessage("output_detail(verbose)", MessageStyle.Command);
                        ShowMessage("OK", MessageStyle.Ok);
                        // The Debug case sets the same handler, so here the two modes differ only
                        // in the stored outputDetail.
                        ftpClient.LogMessage = new StorageBackend.LogHandler(ReportServerConversationCallBack);
                        break;
                    }
                case OutputDetailType.Debug:
                    {
                        ShowMessage("output_detail(debug)", MessageStyle.Command);
                        ShowMessage("OK", MessageStyle.Ok);
                        ftpClient.LogMessage = new StorageBackend.LogHandler(ReportServerConversationCallBack);
                        break;
                    }
            }
            return "true";
        }
        protected string Silent(bool enable)
        {
            // Enabling silent mode shows nothing, including no echo of the command.
            if (enable)
            {
                outputDetail = OutputDetailType.Silent;
                ftpClient.LogMessage = null;
            }
            else
            {
                ShowMessage("silent(no)", MessageStyle.Command);
                outputDetail = OutputDetailType.Normal;
                ShowMessage("OK", MessageStyle.Ok);
                ShowMessage("OK", MessageStyle.Ok);
                ftpClient.LogMessage = null;
            }
            return "true";
        }

        protected string Verbose(bool enable)
        {
            if (enable)
            {
                ShowMessage("verbose(yes)", MessageStyle.Command);
                // An extra OK is shown only when leaving silent mode.
                if (outputDetail == OutputDetailType.Silent)
                    ShowMessage("OK", MessageStyle.Ok);
                outputDetail = OutputDetailType.Verbose;
                ShowMessage("Starting web server", MessageStyle.Output);
                ShowMessage("OK", MessageStyle.Ok);
                ftpClient.LogMessage = new StorageBackend.LogHandler(ReportServerConversationCallBack);
            }
            else
            {
                ShowMessage("verbose(no)", MessageStyle.Command);
                outputDetail = OutputDetailType.Normal;
                ShowMessage("Stopping web server: ", MessageStyle.Ok);
                ftpClient.LogMessage = null;
            }
            return "true";
        }


        protected string LogTo(string filename, bool append)
        {
            try
            {
                if (append)
                    ShowMessage("log_to(\"" + filename + "\", yes)", MessageStyle.Command);
                else
                    ShowMessage("log_to(\"" + filename + "\", no)", MessageStyle.Command);
                // Only one log can be open at a time. A second log_to fails with error code 3
                // before any file is touched.
                if (logWriter!=null)
                    throw new PelleTecCommandException() { error_message = "log file is already opened", error_code = 3 };
                
                // Without append, an existing file is deleted before OpenLogFile runs. With
                // append, the file is left in place for OpenLogFile.
                if (!append)
                {
                    if (File.Exists(filename))
                    {
                        ShowMessage("Log file already exists, deleting", MessageStyle.Output);
                        File.Delete(filename);
                    }
                }
                ShowMessage("Creating log file " + filename, MessageStyle.Output);
                OpenLogFile(filename);
                return "true";
            }
            catch (Exception x)
            {
                return ExceptionHandler(x, "log_to", false);
            }
        }
        protected string StopLog()
        {
            try
            {
                ShowMessage("stop_log", MessageStyle.Command);
                // If no log is open, stop_log fails with error code 4 and CloseLogFile is never
                // called.
                if (logWriter == null)
                    throw new PelleTecCommandException() { error_message = "log file is not opened", error_code = 4 };
                CloseLogFile();
                ShowMessage("OK", MessageStyle.Ok);
                return "true";
            }
            catch (Exception x)
            {
                return ExceptionHandler(x, "stop_log", false);
            }
        }

        protected string Debug(bool enable)
        {
            if (enable)
            {
                ShowMessage("debug(yes)", MessageStyle.Command);
                if (outputDetail == OutputDetailType.Silent)
                    ShowMessage("OK", MessageStyle.Ok);
                // Works like Verbose(true), except that no trailing OK follows the output line.
                outputDetail = OutputDetailType.Debug;
                ShowMessage("Starting web server", MessageStyle.Output);
                ftpClient.LogMessage = new StorageBackend.LogHandler(ReportServerConversationCallBack);
                
            }
            else
            {
                ShowMessage("debug(no)", MessageStyle.Command);
                // Disabling debug returns to normal mode and removes the server conversation
                // handler.
                outputDetail = OutputDetailType.Normal;
                ShowMessage("Stopping web server: ", MessageStyle.Ok);
                ftpClient.LogMessage = null;
            }
            return "true";
        }
    }
}
