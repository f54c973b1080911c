/*
 * Base class for scripts that run against a remote file server: it holds the transfer client, the
 * log writer and the host's callbacks, and gives subclasses an expression evaluator in which every
 * value is a string. Messages go through ShowMessage, which filters them by the current output
 * detail level, passes the survivors to the host callback and then to the log file if one is open.
 * Transfer progress from the client is forwarded to the host's progress callback. Arithmetic,
 * comparison and logic helpers treat text matching the stamp pattern 8 digits, '#', 6 digits, '#',
 * 3 digits as a date and any other text as an integer, and return "TRUE"/"FALSE", numbers or
 * "INVALID" as text.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

using MailBee.SmtpMail;
using Rebex.Net;
using App.Archive;

namespace PelleTec.Logic
{
	public abstract partial class Script
	{
        /// <summary>
        /// Created in the constructor; its progress events feed ReportFileProgressCallback.
        /// </summary>
        private StorageBackend ftpClient;
        private Script.ExclusionList exclusionList;
        /// <summary>
        /// Null while no log is open; WriteToLog and WriteFileActionToLog treat null as logging
        /// disabled.
        /// </summary>
        private StreamWriter logWriter;
        private int clockDiffSeconds;
        private bool autoOverwrite;
        private bool binaryMode;
        private bool keepPartialFiles;
        private string keyFilePath;
        private Smtp cd198c51576ed2cc0d17dbb339e550140;
        private Script.ShowMessageCallBackType showMessageCallback;
        private Script.ShowFileOrFolderActionMessageCallbackType showFileActionCallback;
        protected Script.ReportFinishedCallbackType report_finished_callback;
        public Script.ReportFileTransferProgressCallbackType report_file_transfer_callback;
        public abstract void Run();
        /// <summary>
        /// Default level is Normal, so headers, normal and printed messages show until the level is
        /// changed.
        /// </summary>
        private Script.OutputDetailType outputDetail = Script.OutputDetailType.Normal;

        /// <summary>
        /// Wires the client's progress handler before storing the callbacks; progress events only
        /// reach the host once report_file_transfer_callback is set here, because the forwarder
        /// checks it for null at each event.
        /// </summary>
        public Script(Script.ShowMessageCallBackType show_message_callback_param, Script.ShowFileOrFolderActionMessageCallbackType show_file_or_folder_action_message_callback_param, Script.ReportFinishedCallbackType report_finished_callback_param, Script.ReportFileTransferProgressCallbackType report_file_transfer_callback_param)
        {
            ftpClient = new FtpTransferClient();
            ftpClient.Progress = new StorageBackend.ProgressHandler(ReportFileProgressCallback);
            showMessageCallback = show_message_callback_param;
            showFileActionCallback = show_file_or_folder_action_message_callback_param;
            report_file_transfer_callback = report_file_transfer_callback_param;
            report_finished_callback = report_finished_callback_param;
            exclusionList = new Script.ExclusionList();
        }
        #region Commmand_Callbacks
        public void ReportServerConversationCallBack(string s)
        {
            ShowMessage(s, MessageStyle.Server_Conversation);
        }
        /// <summary>
        /// Forwards client progress to the host only when a progress callback was supplied, so a
        /// null callback just drops the events.
        /// </summary>
        public void ReportFileProgressCallback(long position, long total, long bytespersecond)
        {
            if (report_file_transfer_callback != null)
            {
                report_file_transfer_callback(position, total, bytespersecond);
            }
        }
        /// <summary>
        /// Turns a failed command into its error code as text and prints a header plus detail line.
        /// The type checks use exact GetType equality, so a subclass of either known exception
        /// falls through to the generic branch. Example: a PelleTecCommandException with error_code
        /// 5 and return_negative_error_code true prints "failed with error code : -5" and returns
        /// "-5"; any other exception returns "3", or "-1" when negated.
        /// </summary>
        protected string ExceptionHandler(System.Exception e, string command_name_originating_the_exception, bool return_negative_error_code = false)
        {
            int error_code;
            //Have to test for the known exception types and extract all possible information
            if (e.GetType() == typeof(PelleTecCommandException))
            {
                PelleTecCommandException fe = e as PelleTecCommandException;
                if (return_negative_error_code == true)
                {
                    error_code = -1 * fe.error_code;
                }
                else { error_code = fe.error_code; }
                ShowMessage(command_name_originating_the_exception + " failed with error code : " + error_code.ToString(), MessageStyle.Command_Header);
                ShowMessage(fe.error_message, MessageStyle.Normal);
                return error_code.ToString();
            }
            if (e.GetType() == typeof(ArchiveException))
            {
                ArchiveException fse = e as ArchiveException;
                if (return_negative_error_code == true)
                {
                    error_code = -1 * fse.ErrorCode;
                }
                else { error_code = fse.ErrorCode; }
                ShowMessage(command_name_originating_the_exception + " failed with error code : " + error_code.ToString(), MessageStyle.Command_Header);
                ShowMessage(fse.Details, MessageStyle.Normal);
                return error_code.ToString();
            }
            //Generic exception catching
            if (return_negative_error_code)
            {
                error_code = -1;
            }
            else
            {
                error_code = 3;
            }
            ShowMessage(command_name_originating_the_exception + " failed with error code : " + error_code.ToString(), MessageStyle.Command_Header);
            ShowMessage(e.Message, MessageStyle.Normal);
            return error_code.ToString();
        }
        /// <summary>
        /// Shows and logs a message only if its style is allowed at the current detail level.
        /// Silent shows nothing. Normal shows headers, normal messages and printed text. Verbose shows
        /// everything except Debug. Debug shows everything.
        /// </summary>
        public void ShowMessage(string msg, MessageStyle message_style = MessageStyle.Normal, ScriptExtractToShowSyntaxError script_extract = null)
        {
            // Stays false for any style/level pair the switches below do not list, such as
            // Print_Message at Silent.
            bool throw_it = false;
            switch (outputDetail)
            {
                case Script.OutputDetailType.Silent:
                    switch (message_style)
                    {
                        case Script.MessageStyle.Command_Header:
                            throw_it = false;
                            break;
                        case Script.MessageStyle.Normal:
                            throw_it = false;
                            break;
                        case Script.MessageStyle.Server_Conversation:
                            throw_it = false;
                            break;
                        case Script.MessageStyle.Debug:
                            throw_it = false;
                            break;
                    }
                    break;
                case Script.OutputDetailType.Normal:
                    switch (message_style)
                    {
                        case Script.MessageStyle.Command_Header:
                            throw_it = true;
                            break;
                        case Script.MessageStyle.Server_Conversation:
                            throw_it = false;
                            break;
                        case Script.MessageStyle.Print_Message:
                        case Script.MessageStyle.Normal:
                            throw_it = true;
                            break;
                        case Script.MessageStyle.Debug:
                            throw_it = false;
                            break;
                    }
                    break;
                case Script.OutputDetailType.Verbose:
                    switch (message_style)
                    {
                        case Script.MessageStyle.Debug:
                            throw_it = false;
                            break;
                        default:
                            throw_it = true;
                            break;
                    }
                    break;
                case Script.OutputDetailType.Debug:
                    throw_it = true;
                    break;
            }
            if (throw_it)
            {
                // The message callback is invoked without a null check, so a message that passes
                // the filter needs the callback given to the constructor; logging happens only
                // after the host has been shown the text.
                showMessageCallback(msg, message_style);
                WriteToLog(msg, message_style);
            }
        }
        /// <summary>
        /// Shown unless hide_on_silent is set and the level is Silent; with hide_on_silent false
        /// the action is shown and logged even at Silent.
        /// </summary>
        public void ShowMessageFileOrFolderAction(string action, string explanation, string path, bool hide_on_silent = false, int indentation_level = 0)
        {
            if (hide_on_silent == false || (hide_on_silent == true && outputDetail != Script.OutputDetailType.Silent))
            {
                // Only this host callback takes the indentation level; the log line ignores it.
                showFileActionCallback(action, explanation, path, indentation_level);
                WriteFileActionToLog(action, explanation, path);
            }
        }
        /// <summary>
        /// Prefixes server traffic with "Server: " and puts a blank line before each command header
        /// so commands stand apart in the log.
        /// </summary>
        private void WriteToLog(string text, Script.MessageStyle message_style)
        {
            try
            {
                //Check if log is enabled
                if (logWriter == null) return;
                string s;
                switch (message_style)
                {
                    case Script.MessageStyle.Server_Conversation:
                        s = "Server: " + text;
                        break;
                    case Script.MessageStyle.Command_Header:
                        logWriter.WriteLine("");
                        s = text;
                        break;
                    default:
                        s = text;
                        break;
                }
                logWriter.WriteLine(s);
            }
            catch (Exception er)
            {
                // Any write failure is swallowed so logging never stops a script, except
                // ThreadAbortException, which is rethrown so an abort of the running thread still
                // takes effect.
                if (er.GetType() == typeof(System.Threading.ThreadAbortException)) throw;
            }
        }
        /// <summary>
        /// Called with (action, explanation, path), so the second argument lands in the parameter
        /// named path and the third in file_folder.
        /// </summary>
        private void WriteFileActionToLog(string action, string path, string file_folder)
        {
            try
            {
                //Check if log is enabled
                if (logWriter == null) return;
                
                // When the second argument is longer than xmlparser.PATH_LENGTH the entry is split
                // over three lines; otherwise it is a single "action : name" line.
                if (path.Length > xmlparser.PATH_LENGTH)
                {
                    logWriter.WriteLine(action + ":" + "\n" + "Path :" + "\"" + path + "\" " + "\n" + "Name :" + "\"" + file_folder);
                }
                else
                {
                    logWriter.WriteLine(action + " : " + file_folder);
                }
            }
            catch (Exception er)
            {
                // Same rule as WriteToLog: errors are ignored but a thread abort is rethrown.
                if (er.GetType() == typeof(System.Threading.ThreadAbortException)) throw;
            }
        }
        /// <summary>
        /// Any open log is closed first so its handle is released. The file is appended to; LogTo
        /// deletes it first when no append is asked. AutoFlush keeps the log complete if the
        /// process ends suddenly.
        /// </summary>
        private void OpenLogFile(string log_file)
        {
            if (logWriter != null)
            {
                logWriter.Close();
            }
            logWriter = new StreamWriter(log_file, true, System.Text.Encoding.UTF8);
            logWriter.AutoFlush = true;
        }
        protected void CloseLogFile()
        {
            if (logWriter != null)
            {
                // Setting the field to null afterwards makes later log writes return at once
                // instead of writing to a closed stream.
                logWriter.Close();
            }
            logWriter = null;
        }
        #endregion
        #region comparisons_math_strings

        /// <summary>
        /// The TryParse result is ignored, so any text that is not a plain Int32, including a date
        /// stamp or an out-of-range number, evaluates as 0.
        /// </summary>
        private int ParseInt (string str)
        {
            int integer_value = 0;
            bool result = Int32.TryParse(str, out integer_value);
            return integer_value;
        }
        protected bool ConvertToBoolean(string s)
        {
            // Case-insensitive and trimmed: " true " is true, while "1", "yes" or an empty string
            // are false.
            return s.ToUpperInvariant().Trim().Equals("TRUE");
        }
        protected string Neg(string a)
        {
            // Purely textual; no numeric check is made, so the result is only a number when the
            // input was one.
            return "-" + a;
        }
        /// <summary>
        /// Two integers give their sum; a date and an integer in either order add that many seconds
        /// to the date; two dates give "INVALID".
        /// </summary>
        protected string Add(string a, string b)
        {
            bool a_is_date = IsDate(a);
            bool b_is_date = IsDate(b);
            if (a_is_date == false && b_is_date == false)
            {
                return (ParseInt(a) + ParseInt(b)).ToString();
            }
            if (a_is_date == true && b_is_date == false)
            {
                return AddDateToSecondsTimeSpan(a, b);
            }
            if (a_is_date == false && b_is_date == true)
            {
                // Arguments are swapped so the date always goes first, making integer+date behave
                // like date+integer.
                return AddDateToSecondsTimeSpan(b, a);
            }
            else
            {
                return "INVALID";
            }
        }
        /// <summary>
        /// Unlike Add, order matters: integer-integer, date minus seconds and date minus date are
        /// handled, while integer minus date falls to "INVALID".
        /// </summary>
        protected string Substract(string a, string b)
        {
            bool a_is_date = IsDate(a);
            bool b_is_date = IsDate(b);
            if (a_is_date == false && b_is_date == false)
            {
                return (ParseInt(a) - ParseInt(b)).ToString();
            }
            if (a_is_date == true && b_is_date == false)
            {
                return SubstractSecondsTimeSpanFromDate(a, b);
            }
            if (a_is_date == true && b_is_date == true)
            {
                // Returns the gap in seconds, possibly fractional or negative, not a date.
                return SubstractDateFromDate(a, b);
            }
            else
            {
                return "INVALID";
            }
        }
        protected string Multiply(string a, string b)
        {
            return (ParseInt(a) * ParseInt(b)).ToString();
        }
        /// <summary>
        /// Integer division truncates toward zero, so "7"/"2" gives "3".
        /// </summary>
        protected string Divide(string a, string b)
        {
            //May throw an exception
            try
            {
                // A zero divisor (including any non-numeric text, which parses as 0) throws, and
                // the catch reports Int32.MinValue as the result.
                return (ParseInt(a) / ParseInt(b)).ToString();
            }
            catch
            {
                return Int32.MinValue.ToString();
            }
        }
        protected string Concatenate(string a, string b)
        {
            return a + b;
        }
        /// <summary>
        /// Dates compare as dates only when both sides are stamps; if only one is, both go through
        /// ParseInt, where the stamp counts as 0. Numbers compare numerically, so IsMore("12","5")
        /// is TRUE although "12" sorts before "5" as text.
        /// </summary>
        protected string IsMore(string a, string b)
        {
            //It might be a date
            if (IsDate(a) == true)
            {
                if (IsDate(b) == true)
                {
                    // A stamp that passes IsDate but has an impossible month or time parses to
                    // DateTime.MinValue, so it compares as the earliest possible date.
                    if (ParseDate(a) > ParseDate(b))
                    {
                        return "TRUE";
                    }
                    else
                    {
                        return "FALSE";
                    }
                }
            }
            if (ParseInt(a) > ParseInt(b))
            {
                return "TRUE";
            }
            else
            {
                return "FALSE";
            }
        }
        /// <summary>
        /// Same date-then-integer rule as IsMore, with &gt;=.
        /// </summary>
        protected string IsMoreOrEqual(string a, string b)
        {
            if (IsDate(a) == true)
            {
                if (IsDate(b) == true)
                {
                    if (ParseDate(a) >= ParseDate(b))
                    {
                        return "TRUE";
                    }
                    else
                    {
                        return "FALSE";
                    }
                }
            }
            if (ParseInt(a) >= ParseInt(b))
            {
                return "TRUE";
            }
            else
            {
                return "FALSE";
            }
        }
        /// <summary>
        /// Same date-then-integer rule as IsMore, with &lt;.
        /// </summary>
        protected string IsLess(string a, string b)
        {
            if (IsDate(a) == true)
            {
                if (IsDate(b) == true)
                {
                    if (ParseDate(a) < ParseDate(b))
                    {
                        return "TRUE";
                    }
                    else
                    {
                        return "FALSE";
                    }
                }
            }
            if (ParseInt(a) < ParseInt(b))
            {
                return "TRUE";
            }
            else
            {
                return "FALSE";
            }
        }
        /// <summary>
        /// Same date-then-integer rule as IsMore, with &lt;=.
        /// </summary>
        protected string IsLessOrEqual(string a, string b)
        {
            if (IsDate(a) == true)
            {
                if (IsDate(b) == true)
                {
                    if (ParseDate(a) <= ParseDate(b))
                    {
                        return "TRUE";
                    }
                    else
                    {
                        return "FALSE";
                    }
                }
            }
            if (ParseInt(a) <= ParseInt(b))
            {
                return "TRUE";
            }
            else
            {
                return "FALSE";
            }
        }
        /// <summary>
        /// Exact ordinal text equality, not numeric: "5" and "05" give FALSE here although
        /// IsLessOrEqual is TRUE in both directions.
        /// </summary>
        protected string IsEqual(string a, string b)
        {
            if (a.Equals(b))
            {
                return "TRUE";
            }
            else
            {
                return "FALSE";
            }
        }
        protected string IsNotEqual(string a, string b)
        {
            if (a.Equals(b) == false)
            {
                return "TRUE";
            }
            else
            {
                return "FALSE";
            }
        }
        /// <summary>
        /// Both sides go through ConvertToBoolean, so any text other than some casing of "TRUE"
        /// counts as false.
        /// </summary>
        protected string And(string a, string b)
        {
            if (ConvertToBoolean(a))
            {
                if (ConvertToBoolean(b))
                {
                    return "TRUE";
                }
            }
            return "FALSE";
        }

        protected string Or(string a, string b)
        {
            if (ConvertToBoolean(a) || ConvertToBoolean(b))
            {
                return "TRUE";
            }
            else
            {
                return "FALSE";
            }
        }
        protected string Not(string s)
        {
            if (ConvertToBoolean(s))
            {
                return "FALSE";
            }
            else
            {
                return "TRUE";
            }
        }
        /// <summary>
        /// The span must parse as an Int32 count of seconds; text like "abc" makes int.Parse throw
        /// and gives "INVALID". An unparseable stamp is not caught here because ParseDate returns
        /// DateTime.MinValue instead of throwing, and subtracting seconds from that minimum can
        /// throw and also yield "INVALID".
        /// </summary>
        protected string AddDateToSecondsTimeSpan(string str_date, string seconds_time_span)
        {
            //GEt the integer
            try
            {
                int a = int.Parse(seconds_time_span);
                // TimeSpan(0, 0, a) lets seconds exceed 59, so 90 adds one minute and thirty
                // seconds; the sum is turned back into stamp text by FormatTimestamp.
                DateTime c = ParseDate(str_date) + new TimeSpan(0, 0, a);
                return FormatTimestamp(c);
            }
            catch
            {
                return "INVALID";
            }
        }
        protected string AddDateToDate(string str_date1, string str_date2)
        {
            return "";
        }
        protected string SubstractSecondsTimeSpanFromDate(string str_date, string str_integer_value)
        {
            //GEt the integer
            try
            {
                int a = int.Parse(str_integer_value);
                // A negative span moves the date forward, since subtracting -60 seconds adds a
                // minute.
                DateTime c = ParseDate(str_date) - new TimeSpan(0, 0, a);
                return FormatTimestamp(c);
            }
            catch
            {
                return "INVALID";
            }
        }
        /// <summary>
        /// Example: two stamps 90 seconds apart, later one first, return "90"; reversed they return
        /// "-90". The milliseconds part is ignored by ParseDate, so stamps that differ only there
        /// give "0".
        /// </summary>
        protected string SubstractDateFromDate(string str_date1, string str_date2)
        {
            try
            {
                DateTime date1 = ParseDate(str_date1);
                DateTime date2 = ParseDate(str_date2);
                double seconds = (date1 - date2).TotalSeconds;
                return seconds.ToString();
            }
            catch
            {
                return "INVALID";
            }
        }
        protected void CompareDatesGreater(string str_date1, string str_date2, string returned)
        {
            return;
        }
        protected void CompareDatesGreaterOrEqual(string str_date1, string str_date2, string returned)
        {
            return;
        }
        protected void CompareDatesLess(string str_date1, string str_date2, string returned)
        {
            return;
        }
        protected void CompareDatesLessOrEqual(string str_date1, string str_date2, string returned)
        {
            return;
        }
        #endregion
        #region Dates
        /// <summary>
        /// Only checks the digit layout, not ranges, so "99999999#999999#999" counts as a date here
        /// although ParseDate cannot read it.
        /// </summary>
        private bool IsDate(string s)
        {
            return Regex.IsMatch(s, @"^\d{8}[#]\d{6}[#]\d{3}$");
        }
        /// <summary>
        /// The trailing three digits are matched but not used, so the result always has zero
        /// milliseconds.
        /// </summary>
        private DateTime ParseDate(string str_date)
        {
            // from YYYYMMDD#HHMMSS#MMM to DateTime
            try
            {
                // Create regex pattern
                Regex re = new Regex(@"^(?<year>\d{4})(?<month>0[1-9]|1[012])(?<day>[0-2][0-9]|3[01])#(?<hour>[0-1][0-9]|2[0-3])(?<minute>[0-5][0-9])(?<second>[0-5][0-9])#(\d{3})$");
                // When the stricter pattern does not match, every group value is empty, int.Parse
                // throws, and the catch returns DateTime.MinValue.
                Match m = re.Match(str_date);
                int year = int.Parse(m.Groups["year"].Value);
                int month = int.Parse(m.Groups["month"].Value);
                int day = int.Parse(m.Groups["day"].Value);

                int hour = int.Parse(m.Groups["hour"].Value);
                int minute = int.Parse(m.Groups["minute"].Value);
                int second = int.Parse(m.Groups["second"].Value);

                // The pattern allows day 31 in any month, so a day past the month's end makes this
                // constructor throw, which also ends in DateTime.MinValue.
                return new DateTime(year, month, day, hour, minute, second);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
        #endregion
    }
}
